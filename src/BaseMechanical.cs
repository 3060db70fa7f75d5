/*
 * Base for mechanical parts that act only while IsFunctioning is true. Start calls Initialize,
 * which subscribes StopFunction to ViewportManager.physicsIsInactive; OnDestroy removes that
 * handler.
 */
using UnityEngine;

public class BaseMechanical : MonoBehaviour
{
    public bool IsFunctioning;
    public bool AutoFunctioning;
    public bool IsKinematic;

    void Start()
    {
        Initialize();
    }

    void OnDestroy()
    {
        ViewportManager.physicsIsInactive -= StopFunction;
    }

    protected virtual void Initialize()
    {
        ViewportManager.physicsIsInactive += StopFunction;
    }

    void Update()
    {

    }

    public virtual void StartFunction()
    {
        IsFunctioning = true;
        // The Rigidbody is looked up on each start, so a body added after Initialize still gets
        // IsKinematic; parts without one skip this step.
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
            rb.isKinematic = IsKinematic;
    }

    public virtual void StopFunction()
    {
        IsFunctioning = false;
    }

    public virtual void OnToggleSwitch()
    {
        if (IsFunctioning)
        {
            IsFunctioning = false;
        }
        else
        {
            IsFunctioning = true;
        }
    }
}

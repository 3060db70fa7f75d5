/*
 * Mirrors this object's active state onto other objects. Enabling it activates one list and
 * deactivates another; disabling it does the same with two further lists.
 */
using UnityEngine;

public class OpenOrCloseOtherGameObject : MonoBehaviour
{
    public GameObject[] openGameObjectOnEnable;
    public GameObject[] closeGameObjectOnEnable;
    public GameObject[] OpenGameObjectOnDisable;
    public GameObject[] closeGameObjectOnDisable;
    private void OnEnable()
    {
        // Every array must be non-null, because Length is read directly. An empty array simply
        // skips its step.
        if (openGameObjectOnEnable.Length > 0)
        {
            EnableDisableGameObject(openGameObjectOnEnable, true);
        }
        if (closeGameObjectOnEnable.Length > 0)
        {
            EnableDisableGameObject(closeGameObjectOnEnable, false);
        }

    }
    private void OnDisable()
    {
        if (OpenGameObjectOnDisable.Length > 0)
        {
            EnableDisableGameObject(OpenGameObjectOnDisable, true);
        }
        if (closeGameObjectOnDisable.Length > 0)
        {
            EnableDisableGameObject(closeGameObjectOnDisable, false);
        }


    }

    /// <summary>
    /// Sets every entry to the given state. Each element must be assigned, since none is
    /// null-checked.
    /// </summary>
    void EnableDisableGameObject(GameObject[] gm, bool stat)
    {
        for (int i = 0; i < gm.Length; i++)
        {
            gm[i].SetActive(stat);
        }
    }
}

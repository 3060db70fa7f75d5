/*
 * Switches three effects on and off: wind components on this object, a water holder, and an
 * Earthshaker with a kinematic Rigidbody on the earth holder. Each effect is driven by a bool that
 * flips on every call. Start subscribes to ViewportManager.physicsIsInactive and OnDestroy
 * unsubscribes, so that event can switch everything off.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhysicsManager : MonoBehaviour
{
    public GameObject[] toggles;
    bool isActiveWater = false;
    bool isActiveWind = false;
    bool isActiveEarth = false;
    public Slider windSlider;
    public GameObject waterHolder;
    public GameObject earthHolder;
    public GameObject[] forcesProperties;
    ViewportManager viewportManager;

    private void OnDestroy()
    {
        ViewportManager.physicsIsInactive -= TurnOffAllForces;
    }

    private void Start()
    {
        ViewportManager.physicsIsInactive += TurnOffAllForces;
    }
    /// <summary>
    /// Forces every effect off. It turns the UI toggles off, then sets each flag to true so the
    /// following toggle call flips it to false and removes or disables that effect.
    /// </summary>
    private void TurnOffAllForces()
    {
        foreach(GameObject toggle in toggles)
        {
            toggle.GetComponent<Toggle>().isOn = false;
        }
        isActiveEarth = true;
        isActiveWater = true;
        isActiveWind = true;
        TurnTheEarth();
        TurnTheWater();
        TurnTheWind();
    }

    public void TurnTheWind()
    {
        print("earth triggered from delegate");
        if (isActiveWind == false)
        {
            isActiveWind = true;
            // Adds a WindZone and a kinematic Rigidbody. A SphereCollider and a Wind component
            // must already be on this object.
            gameObject.AddComponent<WindZone>();
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
            gameObject.GetComponent<SphereCollider>().enabled = true;
            gameObject.GetComponent<Wind>().enabled = true;
        }
        else
        {
            isActiveWind = false;
            // Destroy is deferred until the end of the frame, so the removed components still
            // exist for the rest of this frame.
            Destroy(gameObject.GetComponent<WindZone>());
            Destroy(gameObject.GetComponent<Rigidbody>());
            gameObject.GetComponent<SphereCollider>().enabled = false;
            gameObject.GetComponent<Wind>().enabled = false;
        }
    }

    public void TurnTheWater()
    {
        if (isActiveWater == false)
        {
            isActiveWater = true;
        }
        else
        {
            isActiveWater = false;
        }
        waterHolder.SetActive(isActiveWater);
    }

    public void TurnTheEarth()
    {
        if(isActiveEarth == false)
        {
            isActiveEarth = true;
            earthHolder.GetComponent<Earthshaker>().enabled = isActiveEarth;
            // The kinematic Rigidbody added here is the one removed when the effect is turned off.
            earthHolder.AddComponent<Rigidbody>().isKinematic = true;
        }
        else
        {
            isActiveEarth = false;
            Destroy(earthHolder.GetComponent<Rigidbody>());
            earthHolder.GetComponent<Earthshaker>().enabled = isActiveEarth;
        }
    }
}

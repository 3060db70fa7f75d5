// Stand-in for Vuforia's sample scripts (global namespace, as in the package): DefaultTrackableEventHandler, and
// UDTEventHandler as the game adapted it. The camera never tracks by itself: a target is built only when
// BuildNewTarget is called (the player's `call`), and the built target is found at once.
using UnityEngine;
using UnityEngine.UI;

public class DefaultTrackableEventHandler : MonoBehaviour
{
    // Shows what sits on the target.
    public void OnTrackingFound()
    {
        foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = true;
        foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = true;
    }
}

public class UDTEventHandler : MonoBehaviour
{
    public DefaultTrackableEventHandler ImageTargetTemplate;
    // The game's ARControl, reached through its field names (it lives in the game's assembly).
    public MonoBehaviour arControl;
    int targetCounter;

    // A new target from the camera frame: a copy of the template with the AR world on its first child.
    public void BuildNewTarget()
    {
        var target = Instantiate(ImageTargetTemplate, ImageTargetTemplate.transform.parent);
        target.name = "UserDefinedTarget-" + ++targetCounter;
        target.gameObject.SetActive(true);
        var control = arControl.GetType();
        ((Transform)control.GetField("DramerenWorld").GetValue(arControl)).SetParent(target.transform.GetChild(0), false);
        control.GetField("scaned").SetValue(null, true);
        ((Image)control.GetField("QualityMeter").GetValue(arControl)).fillAmount = 1;
        ((Button)control.GetField("StartButton").GetValue(arControl)).interactable = true;
        target.OnTrackingFound();
    }
}

/*
 * Turns a click on a component button into static events. componentIsTriggered carries the
 * object's name and tag. slotComponentIsTriggered carries the name twice, the button transform and
 * the category currently selected in ComponentsManager. OnPointerUp is the user path and
 * InvokeComponent the code path; both switch CreationManager into create mode before raising the
 * events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ComponentInvoker : MonoBehaviour , IPointerUpHandler, ISelectHandler
{
    public delegate void ComponentInvokerDelegate(string compName,string tag);
    public static event ComponentInvokerDelegate componentIsTriggered;
    ComponentsManager componentsManager;

    public delegate void SlotComponentInvokerDelegate(string componentNameData,string prefabAddressData,Transform buttonImage,string categoryComponent);
    public static event SlotComponentInvokerDelegate slotComponentIsTriggered;

    CreationManager creationManager;

    // Start is called before the first frame update
    void Start()
    {
        creationManager = FindObjectOfType<CreationManager>();
        componentsManager = FindObjectOfType<ComponentsManager>();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Ignoring pointer-ups that end a drag lets a list be scrolled without choosing the item
        // under the finger.
        if (eventData.dragging == false)
        {
            OnSelect(eventData);
            creationManager.CreationModeSelector("create");
            creationManager.CreationModeSelector("create");

            // A static event with no subscribers is null, so each raise is guarded.
            if (componentIsTriggered != null)
            {
                componentIsTriggered.Invoke(transform.name,transform.tag);
            }

            if(slotComponentIsTriggered!= null)
            {
                slotComponentIsTriggered.Invoke(transform.name, transform.name, transform, componentsManager.categoryComponent);
            }

            if(Tutorial.OnTutorialTriggered != null)
            {
                Tutorial.OnTutorialTriggered.Invoke(3);
            }

        }
    }
    

    public void OnSelect(BaseEventData eventData)
    {
        
        if (Tutorial.OnTutorialTriggered != null)
        {
            Tutorial.OnTutorialTriggered.Invoke(4);
        }
    }

    /// <summary>
    /// This can run before Start on a component added at runtime, so both managers are looked up
    /// here when still missing.
    /// </summary>
    public void InvokeComponent()
    {
        if (creationManager == null)
        {
            creationManager = FindObjectOfType<CreationManager>();
        }
        creationManager.CreationModeSelector("create");

        if (componentIsTriggered != null)
        {
            componentIsTriggered.Invoke(transform.name, transform.tag);
        }

        if (slotComponentIsTriggered != null)
        {
            if (componentsManager == null)
            {
                componentsManager = FindObjectOfType<ComponentsManager>();

            }
            slotComponentIsTriggered.Invoke(transform.name, transform.name, transform, componentsManager.categoryComponent);
        }
            
    }
}

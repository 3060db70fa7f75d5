/*
 * Applies the selected material when the pointer is released. If the inventory count for this
 * object's name is zero, it opens the store panel instead. Otherwise it puts the material on the
 * first child of every slot in the components container, records it on the material manager and
 * raises the static event. Start must run before any release, because it looks up both managers.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
public class MaterialInvoker : MonoBehaviour,IPointerUpHandler,IPointerDownHandler {

    public delegate void SlotMaterialInvokerDelegate(Material mat);
    public static event SlotMaterialInvokerDelegate slotMaterialIsTriggered;
    public Material material;
    private MaterialManager materialManager;
    private ComponentsManager componentsManager;

    // Use this for initialization
    void Start () {
        materialManager = FindObjectOfType<MaterialManager>();
        componentsManager = FindObjectOfType<ComponentsManager>();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        int isAvailableInStore = UserInventoryManager.current.countItemLimit(this.name);
        if (isAvailableInStore == 0) {

            materialManager.favSlotManager.openStorePanel(this.transform);
            return;
        }

        // Slots with no child, or whose first child has no Renderer, are skipped.
        foreach (Transform t in componentsManager.componentsContainer)
        {

            if (t.childCount > 0)
            {

                if (t.GetChild(0).GetComponent<Renderer>() != null)
                {
                    t.GetChild(0).GetComponent<Renderer>().material = material;
                }
            }
        }
        materialManager.materialSelected = material;
        if (slotMaterialIsTriggered != null)
        {
            slotMaterialIsTriggered(material);
        }
    }
    public void OnPointerDown(PointerEventData eventData)
    {

    }
}

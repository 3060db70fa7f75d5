/*
 * Treats a left-button press and release as a tap only when they are within tapDistance pixels and
 * the press did not start over UI. It then ignores the tap during play, data loading, rectangular
 * selection or any gizmo drag. A raycast finds the hit, BlockAt maps it to a placed block, and the
 * mode decides between Place and showing the block's buttons through arrangeObject. Place checks
 * the inventory limit and computes a position flush with the tapped face. It then either
 * instantiates the item locally or, in a collab room, asks PhotonCreator to load it. NextName
 * gives each new or duplicated object a free _idNNN suffix.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The creation root (CreationHolder): the chosen item and material, the editing mode, and what a tap does:
// in create mode it places the chosen item against the face tapped, otherwise it selects the block tapped.
public class CreationManager : MonoBehaviour
{
    public delegate void ObjectCountEvent();
    /// <summary>
    /// The event is static, so listeners hear changes from any CreationManager.
    /// </summary>
    public static event ObjectCountEvent numberOfObjectIsChanging;

    public GameObject creationHolder;
    public GameObject component;
    public string prefabAddress;
    public Material material;
    public string materialAddress;
    public favoriteSlotManager _favoriteSlotManager;
    public Toggle KinematicToggle;
    public TransformObject arrangeObject;

    /// <summary>
    /// Only "create" is checked; any other value makes a tap select a block.
    /// </summary>
    public string mode = "create";
    public LayerMask tapLayers = Physics.DefaultRaycastLayers;
    public float tapDistance = 20f;
    Vector3 pressPosition;
    bool pressedOnUI;

    void Awake()
    {
        if (creationHolder == null)
        {
            // Without an assigned holder, placed blocks go under this object.
            creationHolder = gameObject;
        }
    }

    public static bool IsPointerOverUIObject()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    public void CreationModeSelector(string mode)
    {
        this.mode = mode;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            pressPosition = Input.mousePosition;
            pressedOnUI = IsPointerOverUIObject();
        }
        // Example with tapDistance 20: a press at (100,100) and a release at (115,100) are 15
        // pixels apart and count as a tap. A release at (130,100) is 30 pixels away and is
        // ignored.
        if (!Input.GetMouseButtonUp(0) || pressedOnUI || Vector3.Distance(pressPosition, Input.mousePosition) > tapDistance)
        {
            return;
        }
        if (DataManager.current.onPlay || EditorManager.current.loadingData || arrangeObject.rectangularSelection.IsSelecting
            || arrangeObject.MoveGizmo.IsMovingObject || arrangeObject.ScaleGizmo.IsScaling || arrangeObject.RotateGizmo.IsRotatingObject)
        {
            return;
        }

        RaycastHit hit;
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000f, tapLayers))
        {
            return;
        }
        Transform block = BlockAt(hit);
        if (mode == "create")
        {
            // In create mode, only a block or an object tagged theWorld accepts a placement; other
            // hits do nothing.
            if (block != null || hit.transform.CompareTag("theWorld"))
            {
                Place(hit, block);
            }
        }
        else if (block != null)
        {
            arrangeObject.ShowButtons(block.gameObject, true);
        }
    }

    // The placed block the hit belongs to (a selected one sits under the selection pivot), or null.
    Transform BlockAt(RaycastHit hit)
    {
        Transform t = hit.transform;
        // Climbs until t is a direct child of the holder or a child of an object named
        // tempTransform. An object outside the holder climbs past its root and ends as null.
        while (t != null && t.parent != creationHolder.transform && (t.parent == null || t.parent.name != "tempTransform"))
        {
            t = t.parent;
        }
        if (t == null || t.CompareTag("theWorld"))
        {
            return null;
        }
        // When t is the tempTransform pivot itself, the result is its first child whose world
        // bounds box contains the hit point.
        if (t.name == "tempTransform")
        {
            foreach (Transform child in t)
            {
                Collider c = child.GetComponent<Collider>();
                if (c != null && c.bounds.Contains(hit.point))
                {
                    return child;
                }
            }
            return null;
        }
        return t;
    }

    void Place(RaycastHit hit, Transform block)
    {
        if (component == null)
        {
            return;
        }
        // A limited item (for blocks, their material) that is used up opens the store instead.
        bool painted = material != null && (component.CompareTag("basic") || component.CompareTag("architectural"));
        // Placement is blocked only when the count is exactly 0. Without an inventory manager, no
        // limit is checked.
        if (UserInventoryManager.current != null && UserInventoryManager.current.countItemLimit(painted ? material.name : component.name) == 0)
        {
            if (painted)
            {
                _favoriteSlotManager.openStorePanelMaterial(material.name);
            }
            else
            {
                _favoriteSlotManager.openStorePanel(_favoriteSlotManager.transform.GetChild(_favoriteSlotManager.slotPosData));
            }
            return;
        }
        Vector3 size = Vector3.Scale(component.GetComponent<BoxCollider>().size, component.transform.localScale);
        Vector3 normal = hit.normal;
        // This is half the item's extent along the face normal; Abs keeps it positive for faces
        // that point down or back. Example: a 1x1x1 collider scaled (2,1,1) on an up normal gives
        // size (2,1,1) and itemHalf 0.5.
        float itemHalf = Mathf.Abs(Vector3.Dot(size, normal)) / 2;
        Vector3 position;
        if (block != null)
        {
            Bounds b = block.GetComponent<Collider>().bounds;
            // Against a block, the item is pushed out from the block's centre by both half
            // extents. A block centred at (0,0.5,0) with size 1 gives (0,1.5,0) for a 1-unit item
            // placed on top.
            position = b.center + normal * (Mathf.Abs(Vector3.Dot(b.size, normal)) / 2 + itemHalf);
        }
        else
        {
            position = hit.point + normal * itemHalf;
            // On the world, x and z snap to whole units while y keeps the surface height. A hit at
            // (2.4,0,3.6) facing up with itemHalf 0.5 gives (2,0.5,4).
            position.x = Mathf.Round(position.x);
            position.z = Mathf.Round(position.z);
        }

        // In a collab room, the position is sent in the holder's local space, with zero rotation,
        // the prefab's scale, and "null" when no material applies.
        if (!DataManager.current.isSingle)
        {
            // In a collab room the item is placed for every player through the room.
            string itemName = NextName(component.name);
            string matName = material != null && (component.CompareTag("basic") || component.CompareTag("architectural")) ? material.name : "null";
            FindObjectOfType<PhotonCreator>().loadGame(new[] { itemName }, new[] { creationHolder.transform.InverseTransformPoint(position) },
                new[] { Vector3.zero }, new[] { component.transform.localScale }, new[] { matName }, true);
            // Activity is recorded only if an object with the new name is under the holder once
            // loadGame returns.
            Transform placed = creationHolder.transform.Find(itemName);
            if (placed != null)
            {
                EditorManager.current.recordActivity(placed, 0);
            }
            if (numberOfObjectIsChanging != null)
            {
                numberOfObjectIsChanging();
            }
            return;
        }
        GameObject item = Instantiate(component, creationHolder.transform);
        item.transform.position = position;
        // The rotation is reset relative to the holder rather than kept from the prefab.
        item.transform.localRotation = Quaternion.identity;
        item.name = NextName(component.name);
        if (material != null && (item.CompareTag("basic") || item.CompareTag("architectural")))
        {
            item.GetComponent<Renderer>().sharedMaterial = material;
        }
        EditorManager.current.recordActivity(item.transform, 0);
        if (UserInventoryManager.current != null)
        {
            // Only the local path refreshes the limits here.
            UserInventoryManager.current.UpdateAllLimitCreation();
        }
        if (numberOfObjectIsChanging != null)
        {
            numberOfObjectIsChanging();
        }
    }

    string NextName(string prefabName)
    {
        int id = 0;
        // GameObject.Find searches the active objects of the whole scene. Ids are padded to three
        // digits, so Cube becomes Cube_id000, then Cube_id001 if that name exists; past 999 the id
        // grows to four digits.
        while (GameObject.Find(prefabName + "_id" + id.ToString("000")) != null)
        {
            id++;
        }
        return prefabName + "_id" + id.ToString("000");
    }

    public GameObject DuplicateObject(GameObject obj)
    {
        // Only objects named with an _id suffix can be duplicated. The base name is everything
        // before the last _id, so Cube_id004 yields Cube and then the next free id.
        if (obj == null || obj.name.LastIndexOf("_id") < 0)
        {
            return null;
        }
        GameObject copy = Instantiate(obj, creationHolder.transform);
        copy.name = NextName(obj.name.Substring(0, obj.name.LastIndexOf("_id")));
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            // The copy is given the original's shared material explicitly.
            copy.GetComponent<Renderer>().sharedMaterial = renderer.sharedMaterial;
        }
        if (numberOfObjectIsChanging != null)
        {
            numberOfObjectIsChanging();
        }
        return copy;
    }
}

/*
 * Drives a three-handle rotation gizmo: clicking or touching a handle on the gizmo layer picks an
 * axis, and each frame of dragging turns the pointer's world-space movement along that axis into a
 * rotation of the selected object. ActivateGizmo places the gizmo on the selected object and sizes
 * the handles from the first child's collider bounds, while DeactivateGizmo hides them and is also
 * subscribed to CreationManager.numberOfObjectIsChanging. Update does nothing until the gizmo is
 * active. Grabbing a handle calls transformObject.setupTransform(0), and releasing it snaps the
 * handles back to their stored rest positions and calls setupTransform(1) and resetParentSize.
 * Rotation is continuous, scaled by DragSensitivity, or comes in 45-degree steps while SnapToggle
 * is on.
 */
using MaterialUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class ObjectRotate : MonoBehaviour {

    /// <summary>
    /// Handle objects; a raycast hit picks its axis by the collider object's name "x", "y" or "z",
    /// not by these references.
    /// </summary>
    public GameObject x, y, z;                

    GameObject SelectedObject;      
    /// <summary>
    /// True from the frame a gizmo-layer collider is hit until the pointer is released or the gizmo
    /// is deactivated.
    /// </summary>
    public bool IsRotatingObject;

    /// <summary>
    /// Degrees per world unit of drag when snapping is off; a drag of 0.3 along x gives a 3-degree
    /// turn.
    /// </summary>
    public float DragSensitivity = 10f;   
    public LayerMask GizmoLayer;  
    /// <summary>
    /// False on the first drag frame, so Move is skipped until touchBegin holds a point from this
    /// same drag.
    /// </summary>
    bool startDrag;             

    /// <summary>
    /// None means no drag is in progress; new grabs are only tested while it is None.
    /// </summary>
    DragAxis currentAxis = DragAxis.None;       
    enum DragAxis { X, Y, Z, None }

    public Toggle SnapToggle;

    Vector2 BtnInitPosition; 
    bool IsGizmoActive;      
    /// <summary>
    /// Gizmo's screen position; its z depth is used to unproject pointer positions onto the gizmo's
    /// depth.
    /// </summary>
    Vector3 screenPoint; 
    /// <summary>
    /// Rest positions the handles return to on release; ActivateGizmo overwrites them with the
    /// sized layout.
    /// </summary>
    Vector3 InitialPosX;
    Vector3 InitialPosY;
    Vector3 InitialPosZ;
    /// <summary>
    /// World point of the pointer on the previous frame; touchMove is the current one.
    /// </summary>
    Vector3 touchBegin = Vector3.zero;
    Vector3 touchMove = Vector3.zero;

    /// <summary>
    /// Running drag total used only while snapping; each component resets to zero once it passes
    /// plus or minus one.
    /// </summary>
    [SerializeField] Vector3 RotateSum;
    public TransformObject transformObject;
    float posModifier = 1.19f;

    private void OnDestroy()
    {
        // Unsubscribes so the event no longer calls into this destroyed component.
        CreationManager.numberOfObjectIsChanging -= DeactivateGizmo;
    }

    private void Start()
    {
        // Rest positions are captured before the first DeactivateGizmo and before the event
        // subscription.
        InitialPosX = x.transform.localPosition;
        InitialPosY = y.transform.localPosition;
        InitialPosZ = z.transform.localPosition;
        DeactivateGizmo();
        CreationManager.numberOfObjectIsChanging += DeactivateGizmo;
    }

    private void Update()
    {
        if (!IsGizmoActive)
        {
            return;
        }

        // The mouse path runs only in the Windows editor or player.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            screenPoint = Camera.main.WorldToScreenPoint(transform.position);

            // A hit on a gizmo-layer collider with another name still sets IsRotatingObject, but
            // the axis stays None, so no rotation follows.
            if (Input.GetMouseButtonDown(0) && currentAxis == DragAxis.None)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, 1000f, GizmoLayer))
                {
                    if (hit.collider.gameObject.name == "x")
                    {
                        currentAxis = DragAxis.X;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name == "y")
                    {
                        currentAxis = DragAxis.Y;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name == "z")
                    {
                        currentAxis = DragAxis.Z;
                        transformObject.setupTransform(0);
                    }
                    IsRotatingObject = true;
                }
            }

            if (Input.GetMouseButton(0))
            {
                if (currentAxis != DragAxis.None)
                {
                    IsRotatingObject = true;
                    // Unprojecting at the gizmo's depth makes the drag distance a world-space
                    // length at the gizmo.
                    Vector3 mousePointWithMovedZ = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                    touchMove = Camera.main.ScreenToWorldPoint(mousePointWithMovedZ);
                    Vector3 dist = touchMove - touchBegin;
                    if (startDrag)
                    {
                        Move(dist);
                    }
                    // touchBegin is refreshed after Move, so the next frame's delta is only the
                    // movement since this frame.
                    mousePointWithMovedZ = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                    touchBegin = Camera.main.ScreenToWorldPoint(mousePointWithMovedZ);
                    startDrag = true;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                startDrag = false;
                currentAxis = DragAxis.None;
                IsRotatingObject = false;
                x.transform.localPosition = InitialPosX;
                y.transform.localPosition = InitialPosY;
                z.transform.localPosition = InitialPosZ;
                transformObject.setupTransform(1);
                transformObject.resetParentSize(transformObject.ObjTransform.transform);
            }
        }

        // The touch path runs on every platform and reads only the first touch.
        if (Input.touchCount > 0)
        {
            screenPoint = Camera.main.WorldToScreenPoint(transform.position);

            if (Input.GetTouch(0).phase == TouchPhase.Began && currentAxis == DragAxis.None)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, 1000f, GizmoLayer))
                {
                    if (hit.collider.gameObject.name == "x")
                    {
                        currentAxis = DragAxis.X;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name == "y")
                    {
                        currentAxis = DragAxis.Y;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name == "z")
                    {
                        currentAxis = DragAxis.Z;
                        transformObject.setupTransform(0);
                    }
                    IsRotatingObject = true;
                }
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                if (currentAxis != DragAxis.None)
                {
                    IsRotatingObject = true;
                    Vector3 touchPointWithMovedZ = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, screenPoint.z);
                    touchMove = Camera.main.ScreenToWorldPoint(touchPointWithMovedZ);
                    Vector3 dist = touchMove - touchBegin;
                    if (startDrag)
                    {
                        Move(dist);
                    }
                    touchPointWithMovedZ = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, screenPoint.z);
                    touchBegin = Camera.main.ScreenToWorldPoint(touchPointWithMovedZ);
                    startDrag = true;
                }
            }

            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
            {
                startDrag = false;
                currentAxis = DragAxis.None;
                IsRotatingObject = false;
                x.transform.localPosition = InitialPosX;
                y.transform.localPosition = InitialPosY;
                z.transform.localPosition = InitialPosZ;
                transformObject.setupTransform(1);
                transformObject.resetParentSize(transformObject.ObjTransform.transform);
            }
        }

        // Keeps touchBegin current every frame on Windows, even when no drag is happening.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Vector3 mousePointWithMovedZ = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
            touchBegin = Camera.main.ScreenToWorldPoint(mousePointWithMovedZ);
        }
    }

    /// <summary>
    /// Shows the handles around selectedObject and sizes them from its first child's collider; the
    /// gizmo itself is moved to the object's position.
    /// </summary>
    public void ActivateGizmo(GameObject selectedObject, Vector3 midPoint)
    {
        IsGizmoActive = true;

        x.SetActive(true);
        y.SetActive(true);
        z.SetActive(true);

        SelectedObject = selectedObject;
        transform.position = selectedObject.transform.position;

        // Stays one on each axis when the object has no children.
        Vector3 latestRelativeScale = Vector3.one;;

        if (SelectedObject.transform.childCount > 0)
        {
            // The first child must carry a Collider; bounds.size is its world-space extent.
            Collider col = SelectedObject.transform.GetChild(0).GetComponent<Collider>();
            latestRelativeScale = col.bounds.size;
        }

        if (transformObject.MobileUI != null)
            transformObject.MobileUI.ShowSnapButton();
        else
            SnapToggle.gameObject.SetActive(true);



        // This local posModifier is the one used here, not the 1.19 field.
        float posModifier = 1.995f;
        float sizeModifier = 2f;
        float perSizeIncreasePercentage = 0.203f;

        // Offsets grow with object size: a bounds x of 2 gives 1.995 + 0.203 × 2 = 2.401. The
        // values are also stored as rest positions, so a release returns the handles here.
        x.transform.localPosition = InitialPosX = new Vector3(posModifier + (perSizeIncreasePercentage * latestRelativeScale.x), 0, 0);
        y.transform.localPosition = InitialPosY = new Vector3(0, posModifier + (perSizeIncreasePercentage * latestRelativeScale.y), 0);
        z.transform.localPosition = InitialPosZ = new Vector3(0, 0, posModifier + (perSizeIncreasePercentage * latestRelativeScale.z));

        // Each handle's local y scale stretches the same way: a size of 2 gives 2 + 0.406 = 2.406.
        x.transform.localScale = new Vector3(x.transform.localScale.x, sizeModifier + (perSizeIncreasePercentage * latestRelativeScale.x), x.transform.localScale.z);
        y.transform.localScale = new Vector3(y.transform.localScale.x, sizeModifier + (perSizeIncreasePercentage * latestRelativeScale.y), y.transform.localScale.z);
        z.transform.localScale = new Vector3(z.transform.localScale.x, sizeModifier + (perSizeIncreasePercentage * latestRelativeScale.z), z.transform.localScale.z);
    }

    /// <summary>
    /// Hides the handles and the snap control and stops Update from processing input.
    /// </summary>
    public void DeactivateGizmo()
    {
        IsGizmoActive = false;
        IsRotatingObject = false;

        x.SetActive(false);
        y.SetActive(false);
        z.SetActive(false);
        if (transformObject.MobileUI != null)
            transformObject.MobileUI.HideSnapButton();
        else
            SnapToggle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies one frame of drag along currentAxis to the handle and rotates SelectedObject by it.
    /// </summary>
    private void Move(Vector3 dist)
    {
        // In a networked session, asks for ownership of every PhotonView under the object that the
        // local player does not own before rotating it.
        if (!DataManager.current.isSingle && Extensions.GetPhotonViewsInChildren(SelectedObject) != null)
        {
            foreach (var item in Extensions.GetPhotonViewsInChildren(SelectedObject))
            {
                if (item.GetComponent<PhotonView>().ownerId != PhotonNetwork.player.ID)
                    item.GetComponent<PhotonView>().RequestOwnership();
            }
        }

        Vector3 modDist = Vector3.zero;
        switch (currentAxis)
        {
            // The drag is reduced to the chosen axis, and the grabbed handle slides by the same
            // world amount as visual feedback.
            case DragAxis.X: dist.y = 0; dist.z = 0;  x.transform.position += new Vector3(dist.x, 0, 0); break;
            case DragAxis.Y: dist.x = 0; dist.z = 0;  y.transform.position += new Vector3(0, dist.y, 0); break;
            case DragAxis.Z: dist.x = 0; dist.y = 0;  z.transform.position += new Vector3(0, 0, dist.z); break;
        }
        // Snap example: x drags of 0.4 per frame sum to 0.4, 0.8, then 1.2. On the third frame the
        // sum resets to 0 and the object turns 45 degrees, so each axis turns at most 45 degrees
        // per frame.
        if (SnapToggle.isOn)
        {
            RotateSum += dist;
            if (RotateSum.x > 1f)
            {
                RotateSum.x = 0;
                modDist.x = 45;
            }
            if (RotateSum.x < -1f)
            {
                RotateSum.x = 0;
                modDist.x = -45;
            }

            if (RotateSum.y > 1f)
            {
                RotateSum.y = 0;
                modDist.y = 45;
            }
            if (RotateSum.y < -1f)
            {
                RotateSum.y = 0;
                modDist.y = -45;
            }

            if (RotateSum.z > 1f)
            {
                RotateSum.z = 0;
                modDist.z = 45;
            }
            if (RotateSum.z < -1f)
            {
                RotateSum.z = 0;
                modDist.z = -45;
            }
        } 
        else 
        {
            modDist = dist * DragSensitivity;
        }
        // Rotate takes the vector as Euler angles in degrees, in the object's local space.
        SelectedObject.transform.Rotate(modDist);
    }

    /// <summary>
    /// Moves the selected object onto the gizmo's current position.
    /// </summary>
    private void MoveObject()
    {
        Vector3 PosPlusDist = transform.position;
        SelectedObject.transform.position = PosPlusDist;
    }

    /// <summary>
    /// Returns the handles to their rest positions and clears the snap total. It then lays the
    /// handles out again from the selected object's own collider, without updating the stored rest
    /// positions.
    /// </summary>
    public void Reset()
    {
        x.transform.localPosition = InitialPosX;
        y.transform.localPosition = InitialPosY;
        z.transform.localPosition = InitialPosZ;
        RotateSum = Vector3.zero;
        // With nothing selected the size stays zero, giving offset 1.995 and scale 2 on every
        // axis.
        Vector3 latestRelativeScale = Vector3.zero;

        if (SelectedObject != null)
        {
            // Reads the Collider on the selected object itself, unlike ActivateGizmo, which reads
            // its first child.
            Collider col = SelectedObject.GetComponent<Collider>();
            latestRelativeScale = col.bounds.size;
        }

        float posModifier = 1.995f;
        float sizeModifier = 2f;
        float perSizeIncreasePercentage = 0.203f;

        x.transform.localPosition = new Vector3(posModifier + (perSizeIncreasePercentage * latestRelativeScale.x), 0, 0);
        y.transform.localPosition = new Vector3(0, posModifier + (perSizeIncreasePercentage * latestRelativeScale.y), 0);
        z.transform.localPosition = new Vector3(0, 0, posModifier + (perSizeIncreasePercentage * latestRelativeScale.z));

        x.transform.localScale = new Vector3(x.transform.localScale.x, sizeModifier + (perSizeIncreasePercentage * latestRelativeScale.x), x.transform.localScale.z);
        y.transform.localScale = new Vector3(y.transform.localScale.x, sizeModifier + (perSizeIncreasePercentage * latestRelativeScale.y), y.transform.localScale.z);
        z.transform.localScale = new Vector3(z.transform.localScale.x, sizeModifier + (perSizeIncreasePercentage * latestRelativeScale.z), z.transform.localScale.z);
    }
}

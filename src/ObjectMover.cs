/*
 * Moves a selected scene object with a three-handle gizmo whose colliders on GizmoLayer are named
 * "x", "y" and "z". ActivateGizmo must run first: it stores the object, places the gizmo on it and
 * sizes the handles. While active, Update raycasts a press against the handles to pick an axis. On
 * each held frame it turns the pointer into a world point at the gizmo's depth, moves the gizmo
 * along that axis by the change since the last frame, and copies the gizmo position onto the
 * object, snapped when SnapToggle is on. DeactivateGizmo hides everything and also runs when
 * CreationManager.numberOfObjectIsChanging fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class ObjectMover : MonoBehaviour
{
    public GameObject x;
    public GameObject y;
    public GameObject z;
    private GameObject SelectedObject;
    public bool IsMovingObject;
    public LayerMask GizmoLayer;
    /// <summary>
    /// False on the first frame of a drag, so that frame only records touchBegin and movement
    /// starts on the next one.
    /// </summary>
    private bool startDrag = false;
    private DragAxis currentAxis = DragAxis.None;
    public Toggle SnapToggle;
    private Vector2 BtnInitPosition = new Vector2();
    private bool IsGizmoActive = false;
    /// <summary>
    /// Screen position of the gizmo; only its z is used, so pointer positions are projected at the
    /// gizmo's distance from the camera.
    /// </summary>
    private Vector3 screenPoint;
    public Camera UICamera;
    private float posModifier = 1.19f;
    /// <summary>
    /// Pointer world point from the previous frame; its difference to touchMove is the drag step.
    /// </summary>
    Vector3 touchBegin = Vector3.zero;
    Vector3 touchMove = Vector3.zero;
    /// <summary>
    /// Divided by 10 in Move, so the default of 10 moves the gizmo one-to-one with the pointer.
    /// </summary>
    public float DragSensitivity = 10;
    public TransformObject transformObject;

    void OnDestroy()
    {
        // The event is reached through the type, not an instance, so the handler is removed here
        // to stop it calling a destroyed mover.
        CreationManager.numberOfObjectIsChanging -= DeactivateGizmo;
    }

    void Start()
    {
        DeactivateGizmo();

        CreationManager.numberOfObjectIsChanging += DeactivateGizmo;
    }

    void Update()
    {
        // Nothing is handled until ActivateGizmo has run.
        if (IsGizmoActive == false)
            return;

        //  Editor logic
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (currentAxis == DragAxis.None)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, 1000f, GizmoLayer))
                    {
                        // The hit object's name selects the axis; a hit on any other object in the
                        // layer leaves the axis at None, so no drag follows.
                        if (hit.collider.gameObject.name == "x")
                        {
                            currentAxis = DragAxis.X;
                            // Every drag is bracketed by setupTransform(0) on grab and by
                            // setupTransform(1) plus resetParentSize on release.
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
                        IsMovingObject = true;
                    }
                }
            }

            if (Input.GetMouseButton(0))
            {
                screenPoint = Camera.main.WorldToScreenPoint(transform.position);

                // Example with DragSensitivity 10 on an X drag: the pointer world x goes from 3.0
                // to 3.4, distMoved.x is 0.4, and the gizmo moves 0.4.
                if (currentAxis != DragAxis.None)
                {
                    IsMovingObject = true;
                    Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                    touchMove = Camera.main.ScreenToWorldPoint(curScreenPoint);
                    Vector3 distMoved = touchMove - touchBegin;

                    //Move object logic here
                    if (startDrag) {
                        Move(distMoved);
                        MoveObject();
                    }

                    // touchBegin is refreshed after moving, so each step is measured from the
                    // previous frame rather than from the start of the drag.
                    curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                    touchBegin = Camera.main.ScreenToWorldPoint(curScreenPoint);

                    startDrag = true;
                    SetButtonPosition();
                }
            }
            
            if (Input.GetMouseButtonUp(0))
            {
                startDrag = false;
                currentAxis = DragAxis.None;
                IsMovingObject = false;
                transformObject.setupTransform(1);
                transformObject.resetParentSize(transformObject.ObjTransform.transform);
            }
        }

        //  Smartphone logic
        if (Input.touchCount > 0)
        {
            // Only the first touch is read; further fingers are ignored.
            screenPoint = Camera.main.WorldToScreenPoint(transform.position);

            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                if (currentAxis == DragAxis.None)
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

                        IsMovingObject = true;
                    }
                }
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                if (currentAxis != DragAxis.None)
                {
                    IsMovingObject = true;
                    Vector3 curScreenPoint = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, screenPoint.z);
                    touchMove = Camera.main.ScreenToWorldPoint(curScreenPoint);
                    Vector3 distMoved = touchMove - touchBegin;

                    //Move object logic here
                    if (startDrag) {
                        Move(distMoved);
                        MoveObject();
                    }

                    curScreenPoint = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, screenPoint.z);
                    touchBegin = Camera.main.ScreenToWorldPoint(curScreenPoint);

                    startDrag = true;
                }
                SetButtonPosition();
            }

            // A canceled touch ends the drag the same way a lifted one does, resetting the axis.
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
            {
                startDrag = false;
                currentAxis = DragAxis.None;
                IsMovingObject = false;
                transformObject.setupTransform(1);
                transformObject.resetParentSize(transformObject.ObjTransform.transform);
            }
        }

        //Editor logic
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Keeps touchBegin following the cursor on every editor frame, so a new drag starts
            // from the current position.
            Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
            touchBegin = Camera.main.ScreenToWorldPoint(curScreenPoint);
        }
    }

    public void ActivateGizmo(GameObject selectedObject, Vector3 midPoint)
    {
        IsGizmoActive = true;
        this.x.SetActive(true);
        this.y.SetActive(true);
        this.z.SetActive(true);
        SelectedObject = selectedObject;

        // The gizmo jumps to the object; from then on, the object follows the gizmo.
        transform.position = selectedObject.transform.position;

        Vector3 bounds = Vector3.one;

        // Bounds come from the first child's collider; an object with no children keeps the unit
        // default.
        if (SelectedObject.transform.childCount > 0)
        {
            Collider collider = SelectedObject.transform.GetChild(0).GetComponent<Collider>();
            bounds = collider.bounds.size;
        }

        // The mobile UI, when present, shows its own snap button instead of SnapToggle; MoveObject
        // still reads SnapToggle.isOn in both cases.
        if (transformObject.MobileUI != null)
        {
            transformObject.MobileUI.ShowSnapButton();
        }
        else
        {
            SnapToggle.gameObject.SetActive(true);
        }

        float basePosition = 1.995f;
        float baseSize = 2;
        float modifier = 0.203f;
        // Example: a child collider 2 units wide gives the x handle local position 1.995 + 0.203 ×
        // 2 = 2.401 and length scale 2 + 0.406 = 2.406, so larger objects get longer handles
        // placed further out.
        x.transform.localPosition = new Vector3(basePosition + (modifier * bounds.x), 0, 0);
        y.transform.localPosition = new Vector3(0, basePosition + (modifier * bounds.y), 0);
        z.transform.localPosition = new Vector3(0, 0, basePosition + (modifier * bounds.z));
        x.transform.localScale = new Vector3(x.transform.localScale.x, baseSize + (modifier * bounds.x), x.transform.localScale.z);
        y.transform.localScale = new Vector3(y.transform.localScale.x, baseSize + (modifier * bounds.y), y.transform.localScale.z);
        z.transform.localScale = new Vector3(z.transform.localScale.x, baseSize + (modifier * bounds.z), z.transform.localScale.z);
    }

    public void DeactivateGizmo()
    {
        IsGizmoActive = false;
        IsMovingObject = false;
        this.x.SetActive(false);
        this.y.SetActive(false);
        this.z.SetActive(false);

        if (transformObject.MobileUI != null)
        {
            transformObject.MobileUI.HideSnapButton();
        }
        else
        {
            SnapToggle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the active axis component changes, so pointer motion off that axis has no effect; with
    /// None, nothing moves.
    /// </summary>
    void Move(Vector3 dist)
    {
        float axis = 0;
        switch (currentAxis)
        {
            case DragAxis.X:
                axis = dist.x * (DragSensitivity / 10);
                transform.position = new Vector3(transform.position.x + axis, transform.position.y, transform.position.z);
                break;
            case DragAxis.Y:
                axis = dist.y * (DragSensitivity / 10);
                transform.position = new Vector3(transform.position.x, transform.position.y + axis, transform.position.z);
                break;
            case DragAxis.Z:
                axis = dist.z * (DragSensitivity / 10);
                transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + axis);
                break;
        }
    }

    void MoveObject()
    {
        // The gizmo keeps its unsnapped position, so small steps add up: at gizmo x 2.3 the object
        // sits at 2, and another 0.3 reaches 2.6 and moves it to 3.
        Vector3 targetPosition = transform.position;

        if (SnapToggle.isOn)
        {
            // Rounding away from zero maps 2.5 to 3, -2.5 to -3 and 2.4 to 2.
            targetPosition.x = (float)System.Math.Round(targetPosition.x, MidpointRounding.AwayFromZero);
            targetPosition.y = (float)System.Math.Round(targetPosition.y, MidpointRounding.AwayFromZero);
            targetPosition.z = (float)System.Math.Round(targetPosition.z, MidpointRounding.AwayFromZero);
        }

        SelectedObject.transform.position = targetPosition;
    }

    void SetButtonPosition()
    {

    }

    public void Reset()
    {
        // Unlike ActivateGizmo, this reads the collider on the selected object itself and starts
        // from zero bounds, so with no selection the handles return to position 1.995 and length
        // 2.
        Vector3 bounds = Vector3.zero;
        if (SelectedObject != null)
        {
            Collider collider = SelectedObject.GetComponent<Collider>();
            bounds = collider.bounds.size;
        }

        float basePosition = 1.995f;
        float baseSize = 2;
        float modifier = 0.203f;
        x.transform.localPosition = new Vector3(basePosition + (modifier * bounds.x), 0, 0);
        y.transform.localPosition = new Vector3(0, basePosition + (modifier * bounds.y), 0);
        z.transform.localPosition = new Vector3(0, 0, basePosition + (modifier * bounds.z));
        x.transform.localScale = new Vector3(x.transform.localScale.x, baseSize + (modifier * bounds.x), x.transform.localScale.z);
        y.transform.localScale = new Vector3(y.transform.localScale.x, baseSize + (modifier * bounds.y), y.transform.localScale.z);
        z.transform.localScale = new Vector3(z.transform.localScale.x, baseSize + (modifier * bounds.z), z.transform.localScale.z);
    }

    enum DragAxis
    {
        X,
        Y,
        Z,
        None
    }
}

/*
 * Drives a 3D scale gizmo for one selected object. While the gizmo is active, Update raycasts
 * mouse presses or the first touch against the gizmo layer and picks an axis from the name of the
 * collider it hits. On each drag frame it turns the world-space pointer delta into a scale step
 * through Scale. ActivateGizmo must run first: it sets SelectedObject, seeds the starting scale
 * and height, and sizes the handles. The shared TransformObject receives setupTransform(0) when a
 * drag starts, and setupTransform(1) plus resetParentSize on release. PreserveSize chooses between
 * the uniform handle and the three axis handles, and SnapToggle rounds the result.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;
using System;
public class ObjectScale : MonoBehaviour
{
    public GameObject GizmoObject;
    public GameObject x;
    public GameObject y;
    public GameObject z;
    public GameObject SelectedObject;
    public bool IsGizmoActive;
    public LayerMask GizmoLayer;
    /// <summary>
    /// False until one drag frame has stored touchBegin, so the first frame of a press only records
    /// a baseline and applies no delta.
    /// </summary>
    bool startDrag;
    /// <summary>
    /// Screen-space position of the gizmo. Only its z depth is reused, so pointer positions
    /// unproject onto the plane at the gizmo's distance from the camera.
    /// </summary>
    Vector3 screenPoint;
    public bool IsScaling;
    public Toggle SnapToggle;
    /// <summary>
    /// Running unsnapped scale. Snapping writes rounded values to the object but keeps this total,
    /// so small drags add up until they cross a rounding step.
    /// </summary>
    Vector3 roundedScale;
    /// <summary>
    /// Running unsnapped world height of the selected object. Uniform and Y drags raise it by the
    /// delta, which is half the scale change applied in the same step.
    /// </summary>
    float posY;
    public Toggle PreserveSize;
    /// <summary>
    /// World-space pointer point from the previous drag frame; touchMove below holds the current
    /// one.
    /// </summary>
    Vector3 touchBegin = Vector3.zero;
    Vector3 touchMove = Vector3.zero;
    ScaleAxis CurrentAxis;
    float posModifier = 1.19f;
    public TransformObject transformObject;
    /// <summary>
    /// None means no drag is in progress, and ALL is the single uniform handle.
    /// </summary>
    enum ScaleAxis
    {
        X,
        Y,
        Z,
        ALL,
        None
    }

    /// <summary>
    /// Starts with every handle and toggle hidden, so nothing reacts until ActivateGizmo is called.
    /// </summary>
    void Start()
    {
        DeactivateGizmo();
    }

    // Update is called once per frame
    void Update()
    {

        // All input is ignored until ActivateGizmo sets this flag.
        if (IsGizmoActive == false)
            return;

        // Mouse input is read only in the Windows editor and in WebGL. The touch block below runs
        // on any platform whenever touches exist.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WebGLPlayer)
        {
            if (Input.GetMouseButtonDown(0))
            {
                
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000f, GizmoLayer))
                {

                    // The handle is identified by substring tests on the collider name, checked in
                    // this order. A name containing "scale" wins over x, y or z, and a hit
                    // matching none of them leaves IsScaling unchanged.
                    if (hit.collider.gameObject.name.Contains("scale"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.ALL;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name.Contains("x"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.X;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name.Contains("y"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.Y;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name.Contains("z"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.Z;
                        transformObject.setupTransform(0);
                    }
                }

                // Runs on every press, even when the ray missed. The accumulated scale is resynced
                // with the object, so changes made elsewhere since the last drag are not
                // overwritten.
                roundedScale = SelectedObject.transform.localScale;
                
            }

            if (Input.GetMouseButton(0))
            {
                if (IsScaling == true)
                {
                    if (CurrentAxis != ScaleAxis.None)
                    {
                        // The depth is recomputed every frame because the gizmo's screen position
                        // can change during a drag.
                        screenPoint = Camera.main.WorldToScreenPoint(transform.position);

                        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);

                        touchMove = Camera.main.ScreenToWorldPoint(curScreenPoint);

                        // This is the frame-to-frame delta, not the total drag. For example, a
                        // pointer moving from world x 1.0 to 1.25 gives move.x 0.25 for this frame
                        // only.
                        Vector3 move = touchMove - touchBegin;
                        // On the first frame touchBegin still holds a reset or stale value, so the
                        // step is skipped.
                        if (startDrag == true)
                        {

                            Scale(move);
                        }


                        // The current point becomes the baseline for the next frame's delta.
                        curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                        touchBegin = Camera.main.ScreenToWorldPoint(curScreenPoint);
                        startDrag = true;
                    }
                }
            }

            // Release clears all drag state, so the next press starts fresh with startDrag false.
            if (Input.GetMouseButtonUp(0))
            {
                IsScaling = false;
                startDrag = false;
                CurrentAxis = ScaleAxis.None;
                touchMove = Vector3.zero;
                touchBegin = Vector3.zero;
                transformObject.setupTransform(1);
                transformObject.resetParentSize(transformObject.ObjTransform.transform); 
            }
        } 

        // Only the first touch is read. Begin, move and end follow the same steps as the mouse
        // path.
        if(Input.touchCount > 0)
        {
            // The depth is taken once per frame here and used for every touch phase below.
            screenPoint = Camera.main.WorldToScreenPoint(transform.position);
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000f, GizmoLayer))
                {

                    if (hit.collider.gameObject.name.Contains("scale"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.ALL;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name.Contains("x"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.X;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name.Contains("y"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.Y;
                        transformObject.setupTransform(0);
                    }
                    else if (hit.collider.gameObject.name.Contains("z"))
                    {
                        IsScaling = true;
                        CurrentAxis = ScaleAxis.Z;
                        transformObject.setupTransform(0);
                    }
                }

            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                if (IsScaling == true)
                {
                    if (CurrentAxis != ScaleAxis.None)
                    {

                        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);

                        touchMove = Camera.main.ScreenToWorldPoint(curScreenPoint);

                        Vector3 move = touchMove - touchBegin;
                        if (startDrag == true)
                        {

                            Scale(move);
                        }


                        curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                        touchBegin = Camera.main.ScreenToWorldPoint(curScreenPoint);
                        startDrag = true;
                    }
                }
            }

            // Ended and Canceled both end the drag exactly like a mouse release.
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
            {
                IsScaling = false;
                startDrag = false;
                touchMove = Vector3.zero;
                touchBegin = Vector3.zero;
                CurrentAxis = ScaleAxis.None;
                transformObject.setupTransform(1);
                transformObject.resetParentSize(transformObject.ObjTransform.transform);
            }
        }
    }

    /// <summary>
    /// Binds the object and places and rotates the gizmo onto it. It seeds roundedScale and posY
    /// from the object, shows the handles that match PreserveSize, and lays them out by the
    /// object's size.
    /// </summary>
    public void ActivateGizmo(GameObject selectedObject, Vector3 midPoint)
    {
        //Selection Parameters
        SelectedObject = selectedObject;
        transform.position = selectedObject.transform.position;
        roundedScale = SelectedObject.transform.localScale;
        posY = SelectedObject.transform.position.y;

        IsGizmoActive = true;
        if (PreserveSize.isOn == false)
        {
            x.SetActive(true);
            y.SetActive(true);
            z.SetActive(true);
            GizmoObject.SetActive(false);
        }
        else
        {
            x.SetActive(false);
            y.SetActive(false);
            z.SetActive(false);
            GizmoObject.SetActive(true);
        }

        // The size comes from the first child's collider, which must exist because its bounds are
        // read directly. With no children, a unit size is used.
        Vector3 bounds = Vector3.one;
        if (SelectedObject.transform.childCount > 0)
        {
            var coll = SelectedObject.transform.GetChild(0).GetComponent<Collider>();
            bounds = coll.bounds.size;
        }

        // Each handle is placed and lengthened in proportion to the size on its axis. For example,
        // bounds.x 5 adds 0.203 * 5 = 1.015, putting the x handle at 3.01 with length 3.015 and
        // the uniform handle at 3.089.
        float basePosition = 1.995f; float baseSize = 2.0f; float modifier = 0.203f;

        GizmoObject.transform.localPosition = new Vector3(2.074f + (modifier * bounds.x), GizmoObject.transform.localPosition.y, GizmoObject.transform.localPosition.z);
        GizmoObject.transform.localScale = new Vector3(GizmoObject.transform.localScale.x, baseSize + (modifier * bounds.x), GizmoObject.transform.localScale.z);

        x.transform.localPosition = new Vector3(basePosition  + (modifier * bounds.x), 0, 0);
        y.transform.localPosition = new Vector3(0f, basePosition + (modifier * bounds.y), 0);
        z.transform.localPosition = new Vector3(0f, 0f, basePosition + (modifier * bounds.z));
        
        x.transform.localScale = new Vector3(x.transform.localScale.x, baseSize + (modifier * bounds.x), x.transform.localScale.z);
        y.transform.localScale = new Vector3(y.transform.localScale.x, baseSize + (modifier * bounds.y), y.transform.localScale.z);
        z.transform.localScale = new Vector3(z.transform.localScale.x, baseSize + (modifier * bounds.z), z.transform.localScale.z);

        // When a mobile UI exists, its buttons stand in for the snap and proportion toggles.
        if(transformObject.MobileUI != null)
        {
            transformObject.MobileUI.ShowSnapButton();
            transformObject.MobileUI.ShowProportionButton();
        }
        else
        {
            SnapToggle.gameObject.SetActive(true);
            PreserveSize.gameObject.SetActive(true);
        }
        

        // The gizmo's rotation is matched to the object, so the local handle axes line up with the
        // object's axes.
        transform.eulerAngles = SelectedObject.transform.eulerAngles;
    }

    /// <summary>
    /// Hides the handles and toggles and stops scaling. SelectedObject is left set, so Reset can
    /// still read it afterwards.
    /// </summary>
    public void DeactivateGizmo()
    {
        IsGizmoActive = false;
        IsScaling = false;
        GizmoObject.SetActive(false);
        x.SetActive(false);
        y.SetActive(false);
        z.SetActive(false);
        if(transformObject.MobileUI != null)
        {
            transformObject.MobileUI.HideSnapButton();
            transformObject.MobileUI.HideProportionButton();
            
        }
        else
        {
            SnapToggle.gameObject.SetActive(false);
            PreserveSize.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// The toggle argument is not read; the handle set comes from PreserveSize.isOn directly.
    /// </summary>
    public void SetAxisOptions(bool toggle)
    {
        if (PreserveSize.isOn)
        {
            GizmoObject.SetActive(true);
            x.SetActive(false);
            y.SetActive(false);
            z.SetActive(false);
        }
        else
        {
            GizmoObject.SetActive(false);
            x.SetActive(true);
            y.SetActive(true);
            z.SetActive(true);
        }
    }

    /// <summary>
    /// Turns one frame's pointer delta into a scale step on the current axis. It keeps the
    /// unsnapped totals in roundedScale and posY, and moves and lengthens the matching handle by
    /// half the delta.
    /// </summary>
    private void Scale(Vector3 move)
    {
        // Uniform scaling uses only the horizontal world delta, copied to all three components.
        if (CurrentAxis == ObjectScale.ScaleAxis.ALL)
        {
            move.y = move.x;
            move.z = move.x;
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.X)
        {
            move.y = 0f;
            move.z = 0f;
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.Y)
        {
            move.x = 0f;
            move.z = 0f;
        }
        else
        {
            // Z falls through to here. None never reaches Scale, because Update checks for it
            // first.
            move.x = 0f;
            move.y = 0f;
        }

        // Scale grows by twice the pointer delta. For example, move.x 0.25 on a scale of 1.0 gives
        // 1.5.
        roundedScale += new Vector3(move.x, move.y, move.z) * 2f;
        Vector3 newScale = roundedScale;
        float newPosY = posY;

        if (SnapToggle.isOn == true)
        {
            // Each component is rounded to a whole unit, with halves going away from zero: 1.5
            // becomes 2 and -0.5 becomes -1. roundedScale still keeps 1.5.
            newScale.x = (float)Math.Round(roundedScale.x, MidpointRounding.AwayFromZero);
            newScale.y = (float)Math.Round(roundedScale.y, MidpointRounding.AwayFromZero);
            newScale.z = (float)Math.Round(roundedScale.z, MidpointRounding.AwayFromZero);

            if (CurrentAxis == ScaleAxis.ALL)
            {
                posY += move.x;
                // Height snaps to half units. For example, posY 1.3 doubles to 2.6, rounds to 3,
                // and halves to 1.5.
                newPosY = (float)System.Math.Round(posY * 2, MidpointRounding.AwayFromZero) / 2;
            }
            else if (CurrentAxis == ScaleAxis.Y)
            {
                posY += move.y;
                newPosY = (float)System.Math.Round(posY * 2, MidpointRounding.AwayFromZero) / 2;
            }
        }
        else if (CurrentAxis == ScaleAxis.ALL || CurrentAxis == ScaleAxis.Y)
        {
            posY += CurrentAxis == ScaleAxis.ALL ? move.x : move.y;
            newPosY = posY;
        }

        // Only ALL and Y write a new height; X and Z leave the object's position untouched.
        if (CurrentAxis == ObjectScale.ScaleAxis.ALL)
        {
            SelectedObject.transform.localScale = new Vector3(newScale.x, newScale.y, newScale.z );
            SelectedObject.transform.position = new Vector3(SelectedObject.transform.position.x, newPosY, SelectedObject.transform.position.z);
            GizmoObject.transform.localPosition += new Vector3(move.x / 2, 0f, 0f);
            GizmoObject.transform.localScale += new Vector3(0f, move.x / 2, 0f);
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.X)
        {
            SelectedObject.transform.localScale = new Vector3(newScale.x, SelectedObject.transform.localScale.y, SelectedObject.transform.localScale.z );
            x.transform.localPosition += new Vector3(move.x / 2, 0f, 0f);
            x.transform.localScale += new Vector3(0f, move.x / 2, 0f);
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.Y)
        {
            SelectedObject.transform.localScale = new Vector3(SelectedObject.transform.localScale.x, newScale.y, SelectedObject.transform.localScale.z);
            SelectedObject.transform.position = new Vector3(SelectedObject.transform.position.x, newPosY, SelectedObject.transform.position.z);
            y.transform.localPosition += new Vector3(0f, move.y / 2, 0f);
            y.transform.localScale += new Vector3(0f, move.y / 2, 0f);
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.Z)
        {
            SelectedObject.transform.localScale = new Vector3(SelectedObject.transform.localScale.x, SelectedObject.transform.localScale.y, newScale.z );
            z.transform.localPosition += new Vector3(0f, 0f, move.z / 2);
            z.transform.localScale += new Vector3(0f, move.z / 2, 0f);
        }
    }

    /// <summary>
    /// Coroutine that asks for ownership of every PhotonView under the object not owned by the
    /// local player. It waits one frame, then applies the same scale step as Scale.
    /// </summary>
    IEnumerator RequestOwnership(Vector3 move)
    {
        if (SelectedObject.GetPhotonViewsInChildren() != null)
        {
            foreach (var kid in SelectedObject.GetPhotonViewsInChildren())
            {
                if (kid.GetComponent<PhotonView>().ownerId != PhotonNetwork.player.ID)
                    kid.GetComponent<PhotonView>().RequestOwnership();
            }
        }
        // Yielding 0 resumes on the next frame, after the ownership requests have been sent.
        yield return 0;

        if (CurrentAxis == ObjectScale.ScaleAxis.ALL)
        {
            move.y = move.x;
            move.z = move.x;
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.X)
        {
            move.y = 0f;
            move.z = 0f;
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.Y)
        {
            move.x = 0f;
            move.z = 0f;
        }
        else
        {
            move.x = 0f;
            move.y = 0f;
        }

        roundedScale += new Vector3(move.x, move.y, move.z) * 2f;
        Vector3 newScale = roundedScale;
        float newPosY = posY;

        if (SnapToggle.isOn == true)
        {
            newScale.x = (float)Math.Round(roundedScale.x, MidpointRounding.AwayFromZero);
            newScale.y = (float)Math.Round(roundedScale.y, MidpointRounding.AwayFromZero);
            newScale.z = (float)Math.Round(roundedScale.z, MidpointRounding.AwayFromZero);

            if (CurrentAxis == ScaleAxis.ALL)
            {
                posY += move.x;
                newPosY = (float)System.Math.Round(posY * 2, MidpointRounding.AwayFromZero) / 2;
            }
            else if (CurrentAxis == ScaleAxis.Y)
            {
                posY += move.y;
                newPosY = (float)System.Math.Round(posY * 2, MidpointRounding.AwayFromZero) / 2;
            }
        }
        else if (CurrentAxis == ScaleAxis.ALL || CurrentAxis == ScaleAxis.Y)
        {
            posY += CurrentAxis == ScaleAxis.ALL ? move.x : move.y;
            newPosY = posY;
        }

        if (CurrentAxis == ObjectScale.ScaleAxis.ALL)
        {
            SelectedObject.transform.localScale = new Vector3(newScale.x, newScale.y, newScale.z);
            SelectedObject.transform.position = new Vector3(SelectedObject.transform.position.x, newPosY, SelectedObject.transform.position.z);
            GizmoObject.transform.localPosition += new Vector3(move.x / 2, 0f, 0f);
            GizmoObject.transform.localScale += new Vector3(0f, move.x / 2, 0f);
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.X)
        {
            SelectedObject.transform.localScale = new Vector3(newScale.x, SelectedObject.transform.localScale.y, SelectedObject.transform.localScale.z);
            x.transform.localPosition += new Vector3(move.x / 2, 0f, 0f);
            x.transform.localScale += new Vector3(0f, move.x / 2, 0f);
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.Y)
        {
            SelectedObject.transform.localScale = new Vector3(SelectedObject.transform.localScale.x, newScale.y, SelectedObject.transform.localScale.z);
            SelectedObject.transform.position = new Vector3(SelectedObject.transform.position.x, newPosY, SelectedObject.transform.position.z);
            y.transform.localPosition += new Vector3(0f, move.y / 2, 0f);
            y.transform.localScale += new Vector3(0f, move.y / 2, 0f);
        }
        else if (CurrentAxis == ObjectScale.ScaleAxis.Z)
        {
            SelectedObject.transform.localScale = new Vector3(SelectedObject.transform.localScale.x, SelectedObject.transform.localScale.y, newScale.z);
            z.transform.localPosition += new Vector3(0f, 0f, move.z / 2);
            z.transform.localScale += new Vector3(0f, move.z / 2, 0f);
        }
    }

    /// <summary>
    /// Lays the handles out again from the selected object's own collider, which it must have. With
    /// no selection the size stays zero, so the handles return to base placement: x at 1.995 with
    /// length 2.0, and the uniform handle at 2.074.
    /// </summary>
    public void Reset()
    {
        var size = Vector3.zero;
        if (SelectedObject != null)
        {
            Collider coll = SelectedObject.GetComponent<Collider>();
            size = coll.bounds.size;
            transform.eulerAngles = SelectedObject.transform.eulerAngles;
        }
        // The first child is detached before its scale is set. That makes the 0.3 a world-space
        // scale, unaffected by the gizmo's stretched local scale.
        Transform origt = GizmoObject.transform.GetChild(0);
        origt.parent = null;
        origt.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        origt.parent = GizmoObject.transform;
        // After reparenting, the child is put back at its fixed offset below the handle.
        origt.localPosition = new Vector3(0f, -1.077848f, 0f);

        float basePosition = 1.995f; float baseSize = 2.0f; float modifier = 0.203f;

        GizmoObject.transform.localPosition = new Vector3(2.074f + (modifier * size.x), GizmoObject.transform.localPosition.y, GizmoObject.transform.localPosition.z);
        GizmoObject.transform.localScale = new Vector3(GizmoObject.transform.localScale.x, baseSize + (modifier * size.x), GizmoObject.transform.localScale.z);

        x.transform.localPosition = new Vector3(basePosition  + (modifier * size.x), 0, 0);
        y.transform.localPosition = new Vector3(0f, basePosition + (modifier * size.y), 0);
        z.transform.localPosition = new Vector3(0f, 0f, basePosition + (modifier * size.z));

        x.transform.localScale = new Vector3(x.transform.localScale.x, baseSize + (modifier * size.x), x.transform.localScale.z);
        y.transform.localScale = new Vector3(y.transform.localScale.x, baseSize + (modifier * size.y), y.transform.localScale.z);
        z.transform.localScale = new Vector3(z.transform.localScale.x, baseSize + (modifier * size.z), z.transform.localScale.z);
    }
}

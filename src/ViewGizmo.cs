/*
 * Drives a small axis gizmo that mirrors the main camera's orientation and snaps the camera to
 * axis-aligned views. Each frame, Update counter-rotates the gizmo to match the camera and casts a
 * ray from the UI camera. In the editor, hovering highlights a cone and a click selects it, while
 * on phones a touch start does both. SetView targets the newest child of the creation holder and
 * derives an angle and a position from the hit object's name. It then tweens the camera there and
 * switches it to orthographic. Init must run first so the original axis materials can be restored.
 */
using UnityEngine;
using DigitalRuby.Tween;
using TMPro;

public class ViewGizmo : MonoBehaviour
{
    public enum ViewMode
    {
        Perspective,
        Top,
        Bottom,
        Left,
        Right,
        Front,
        Back
    }

    [SerializeField] public Camera mainCamera;
    [SerializeField] private Camera UICamera;
    [SerializeField] private LayerMask TargetMask;
    [SerializeField] private Material HighlightMaterial;
    /// <summary>
    /// One material per Axis entry, captured in Init so SetInitMaterial can undo a highlight.
    /// </summary>
    private Material[] InitMaterials;
    [SerializeField] private Transform[] Axis;
    CreationManager creationManager;

    Transform target;
    public TextMeshProUGUI ViewModeText;
    public Vector3 DebugRotation;
    /// <summary>
    /// Distance from the target along the chosen axis when the camera snaps to a view.
    /// </summary>
    public float ViewDistance = 7.5f;

    void Start()
    {
        Init();
    }

    void Init()
    {
        creationManager = FindObjectOfType<CreationManager>();

        InitMaterials = new Material[Axis.Length];
        for (int i = 0; i < Axis.Length; i++)
        {
            MeshRenderer mesh = Axis[i].GetComponent<MeshRenderer>();
            // Reading .material gives each renderer its own instance, and that instance is what
            // gets saved and later restored.
            InitMaterials[i] = mesh.material;
        }
    }

    void SetTarget()
    {
        // The most recently added child is the target, and with no children the camera centres on
        // the holder itself.
        if (creationManager.creationHolder.transform.childCount > 0)
        {
            target = creationManager.creationHolder.transform.GetChild(creationManager.creationHolder.transform.childCount - 1);
        }
        else
        {
            target = creationManager.creationHolder.transform;
        }
    }

    void SetInitMaterial()
    {
        for (int i = 0; i < Axis.Length; i++)
        {
            MeshRenderer mesh = Axis[i].GetComponent<MeshRenderer>();
            mesh.material = InitMaterials[i];
        }
    }

    void Update()
    {
        // Zeroing the child's world rotation leaves its local angles holding the inverse of the
        // camera's rotation, which the gizmo copies so its axes counter-rotate against the camera.
        mainCamera.transform.GetChild(0).eulerAngles = Vector3.zero;
        transform.localEulerAngles = mainCamera.transform.GetChild(0).localEulerAngles;

        // Editors use the mouse, while iOS and Android use the first touch; on other platforms
        // nothing is picked.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            Ray ray = UICamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // A hit on the mask whose name lacks "viewGizmo" leaves any highlight in place, and
            // only a complete miss restores the materials.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, TargetMask))
            {
                if (hit.collider.gameObject.name.Contains("viewGizmo"))
                {
                    HighlightCone(hit.collider.gameObject);

                    if (Input.GetMouseButtonDown(0))
                    {
                        SetView(hit.collider.gameObject.name);
                    }
                }
            }
            else
            {
                SetInitMaterial();
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    Ray ray = UICamera.ScreenPointToRay(Input.GetTouch(0).position);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity, TargetMask))
                    {
                        if (hit.collider.gameObject.name.Contains("viewGizmo"))
                        {
                            HighlightCone(hit.collider.gameObject);
                            // Highlight, view change and material reset all happen in one frame,
                            // so on touch devices the highlight does not stay visible.
                            SetView(hit.collider.gameObject.name);
                            SetInitMaterial();
                        }
                    }

                }
            }
        }
    }

    void HighlightCone(GameObject obj)
    {
        SetInitMaterial();
        MeshRenderer mesh = obj.GetComponent<MeshRenderer>();
        mesh.material = HighlightMaterial;
    }

    public void SetView(string objName)
    {
        SetTarget();

        Vector3 angle = mainCamera.transform.eulerAngles;
        Vector3 position = mainCamera.transform.position;

        // Contains is case-sensitive and checked in the order X, Y, Z, so the first capital letter
        // found picks the axis. A name with none of them keeps the current pose and leaves the
        // mode unchanged.
        if (objName.Contains("X"))
        {
            float tempAngle;
            float tempPosition;
            if (objName.Contains("Opposite"))
            {
                tempAngle = 90;
                tempPosition = -ViewDistance;
                // With the default distance, an "X Opposite" cone puts the camera at target +
                // (-7.5, 0.5, 0) with a yaw of 90, looking along +X.
                SetMode(ViewMode.Left);
            }
            else
            {
                tempAngle = -90;
                tempPosition = ViewDistance;
                SetMode(ViewMode.Right);
            }

            angle = new Vector3(0, tempAngle, 0);
            position = new Vector3(tempPosition, 0.5f, 0) + target.position;
        }
        else if (objName.Contains("Y"))
        {
            float tempAngle;
            float tempPosition;
            if (objName.Contains("Opposite"))
            {
                tempAngle = -90;
                tempPosition = -ViewDistance;
                SetMode(ViewMode.Bottom);
            }
            else
            {
                tempAngle = 90;
                tempPosition = ViewDistance;
                SetMode(ViewMode.Top);
            }

            // A pitch of 90 looks straight down from above the target, and -90 looks up from
            // below; these views get no 0.5 height offset.
            angle = new Vector3(tempAngle, 0, 0);
            position = new Vector3(0, tempPosition, 0) + target.position;
        }
        else if (objName.Contains("Z"))
        {
            float tempAngle;
            float tempPosition;
            if (objName.Contains("Opposite"))
            {
                tempAngle = 0;
                tempPosition = -ViewDistance;
                SetMode(ViewMode.Back);
            }
            else
            {
                // A yaw of -180 faces -Z from the +Z side, and a yaw of 0 faces +Z from the -Z
                // side.
                tempAngle = -180;
                tempPosition = ViewDistance;
                SetMode(ViewMode.Front);
            }

            angle = new Vector3(0, tempAngle, 0);
            position = new Vector3(0, 0.5f, tempPosition) + target.position;
        }

        MoveCamera(angle, position);
    }

    void MoveCamera(Vector3 targetAngle, Vector3 targetPos)
    {
        Vector3 currentAngle = mainCamera.transform.eulerAngles;
        // Euler angles read back in the 0 to 360 range are wrapped to -180 to 180, so a yaw of 270
        // becomes -90 and needs no turn to reach a -90 target instead of a full sweep.
        currentAngle.x =  (currentAngle.x > 180) ? currentAngle.x - 360 : currentAngle.x; 
        currentAngle.y =  (currentAngle.y > 180) ? currentAngle.y - 360 : currentAngle.y; 
        currentAngle.z =  (currentAngle.z > 180) ? currentAngle.z - 360 : currentAngle.z; 

        // Rotation is interpolated in Euler angles and rebuilt as a quaternion each step, in
        // parallel with the half-second position tween.
        TweenFactory.Tween(mainCamera.transform.rotation , currentAngle, targetAngle, .5f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            mainCamera.transform.rotation = Quaternion.Euler(t.CurrentValue);
        });

        TweenFactory.Tween(mainCamera.transform.position, mainCamera.transform.position, targetPos, .5f, TweenScaleFunctions.QuadraticEaseOut, t =>
        {
            mainCamera.transform.position = t.CurrentValue;
        });
    }

    public void SetMode(ViewMode mode)
    {
        // Every view chosen by SetView is axis-aligned and turns orthographic on; only Perspective
        // turns it off, and each flag is written only when it changes.
        ViewModeText.text = mode.ToString();

        if (mode == ViewMode.Perspective)
        {
            if (mainCamera.orthographic) mainCamera.orthographic = false;
        }
        else
        {
            if (!mainCamera.orthographic) mainCamera.orthographic = true;
        }
    }
}

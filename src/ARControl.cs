using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;

public class ARControl : MonoBehaviour {
    public GameObject tutorAndroid;
    public Transform DramerenWorld;
    public float minsize, maxsize;
    private float jarakMove;
    private float TouchBegin;
    private float TouchMove;
    private  bool doubleTouch, singleTouch;
    public ARManager arm;
    private Transform objectEdit;
    public GameObject ARNotif;
    public UDTEventHandler userDefineTarget;
    [SerializeField]
    public static bool scaned = false;
    RectangularSelection rectangularSelection;
    TransformObject transformObject;
    public Image QualityMeter;
    public Button StartButton;
    public GameObject ResetButton;

    public Vector3 ARSize;
    public Vector3 ARRotation;
    
    private bool ARKitSupport = true;

    // Use this for initialization
    void Start () {
        ARKitSupport = arm.supportARKit;
        rectangularSelection = FindObjectOfType<RectangularSelection>();
        transformObject = FindObjectOfType<TransformObject>();
        if (!ARKitSupport)
        {
            tutorAndroid.SetActive(true);
        }
        else
        {
            ResetButton.SetActive(true);
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        // no target holds the world until one is scanned: nothing to turn or scale
        if (!ARKitSupport && DramerenWorld.parent == null)
            return;

        // Single-finger rotation only runs when no pinch is in progress and no gizmo is moving,
        // scaling, rotating or box-selecting.
        if (Input.touchCount == 1 && !doubleTouch && !rectangularSelection.IsSelecting 
            && !transformObject.MoveGizmo.IsMovingObject && !transformObject.ScaleGizmo.IsScaling
            && !transformObject.RotateGizmo.IsRotatingObject)
        {
            if (!ARKitSupport)
            {
                // Without ARKit, the object turned and scaled is the grandparent of DramerenWorld.
                // It is looked up again each frame, since scanning can re-parent the world.
                objectEdit = DramerenWorld.parent.parent;
            }

            Touch tapone = Input.GetTouch(0);
            jarakMove = 0;
            if (!singleTouch)
            {
                singleTouch = true;
                TouchBegin = Input.GetTouch(0).position.x;
                doubleTouch = false;
            }

            if (tapone.phase == TouchPhase.Moved)
            {
                TouchMove = Input.GetTouch(0).position.x;
                // This is the horizontal drag in pixels since the last Moved frame, because
                // TouchBegin is reset just below. One pixel turns the object one degree about its
                // Y axis.
                jarakMove = -(TouchBegin - TouchMove);
                TouchBegin = Input.GetTouch(0).position.x;
                objectEdit.Rotate(0, -jarakMove, 0);
            }
            
            if (tapone.phase == TouchPhase.Ended)
            {
                singleTouch = false;
            }
        }

        if (Input.touchCount == 2)
        {
            if (!ARKitSupport)
            {
                objectEdit = DramerenWorld.parent.parent;
            }

            // kumpulan dari tap pertama
            Touch tapone = Input.GetTouch(0);

            // kumpulan dari tap kedua
            Touch taptwo = Input.GetTouch(1);

            // mencari posisi tap pertama di frame sebelumnya dengan cara mengurangi posisi tap pertama saat ini dengan perbedaan posisi sekarang dengan posisi sebelumnya
            Vector2 tapOnePValue = tapone.position - tapone.deltaPosition;

            // mencari posisi tap kedua di frame sebelumnya dengan cara mengurangi posisi dari tap kedua dengan perbedaan posisi sekarang dan posisi sebelumnya
            Vector2 tapTwoPValue = taptwo.position - taptwo.deltaPosition;

            //mencari jarak antara kedua tap di frame sebelumnya
            float prevMagnitude = (tapOnePValue - tapTwoPValue).magnitude;

            // mencari jarak antara kedua tap saat ini
            float currentMagnitude = (tapone.position - taptwo.position).magnitude;

            //cari perbedaan jarak antara jarak sebelumnya dan sekarang
            float magnitudeDiff = prevMagnitude - currentMagnitude;

            if (!doubleTouch)
            {
                doubleTouch = true;
                singleTouch = false;
            }

            if (!CreationManager.IsPointerOverUIObject())
            {
                // Pinch distance change in pixels is scaled by ten over the screen width. Example:
                // fingers closing by 108 px on a 1080 px wide screen shrink the scale by 1.0.
                // Spreading the fingers makes magnitudeDiff negative and grows the scale.
                objectEdit.localScale -= new Vector3(magnitudeDiff / Screen.width * 10, magnitudeDiff / Screen.width * 10, magnitudeDiff / Screen.width * 10);
                Vector3 tmpGravity = Physics.gravity;
                // Gravity follows the scale: at scale 1 it is -0.981, at scale 2 it is -1.962.
                tmpGravity.y = -9.81f * objectEdit.localScale.x * 0.1f;
                Physics.gravity = tmpGravity;
            }

            // Only x is checked, because all three axes are always changed by the same amount. The
            // clamp runs even when the pinch was over UI.
            if (objectEdit.localScale.x < minsize)
            {
                objectEdit.localScale = new Vector3(minsize, minsize, minsize);
            }
            else if (objectEdit.localScale.x > maxsize)
            {
                objectEdit.localScale = new Vector3(maxsize, maxsize, maxsize);
            }

            if (tapone.phase == TouchPhase.Ended || taptwo.phase == TouchPhase.Ended)
            {
                // The pinch ends when either finger lifts. Until then the single-finger branch
                // stays blocked.
                doubleTouch = false;
            }
        }
    }

    /// <summary>
    /// The tracked target's object is disabled, then the scanner is reopened with repos set, so the
    /// world is always hidden and reset.
    /// </summary>
    public void RepositionAR()
    {
        if (FindObjectOfType<DefaultTrackableEventHandler>() != null)
        {
            FindObjectOfType<DefaultTrackableEventHandler>().gameObject.SetActive(false);
        }
        ShowScanner(true);
    }

    /// <summary>
    /// This only acts without ARKit. If nothing is scanned yet, or a reposition is asked for, the
    /// world is detached and scaled to zero. Update then returns early until a target holds it
    /// again.
    /// </summary>
    public void ShowScanner(bool repos)
    {
        if(!ARKitSupport)
        {
            arm.vm.HideSidePanel(false);
            DramerenWorld.localPosition = Vector3.zero;
            DramerenWorld.localEulerAngles = Vector3.zero;
            if (!scaned || repos)
            {
                DramerenWorld.SetParent(null);

                arm.vm.SetLandscapesARMode(false);
                DramerenWorld.localScale = Vector3.zero;
                tutorAndroid.SetActive(true);
                ResetButton.SetActive(false);
                StartButton.interactable = false;
                QualityMeter.fillAmount = 0;
            }
            else
            {
                arm.vm.SetLandscapesARMode(true);
                ResetButton.SetActive(true);
                DramerenWorld.localScale = Vector3.one;
            }
        }
    }
}

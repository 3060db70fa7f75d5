/*
 * Moves the camera with touch or mouse gestures: a one-finger drag orbits it around a pivot, a
 * two-finger drag slides it, and a pinch moves it along its view axis, with its position clamped
 * to configured bounds. Start, and again restart, create the three recognizers, hook their
 * StateUpdated events, register them with FingersScript and let them run at the same time. Each
 * handler first returns while arrangeObject reports a move, scale or rotate gizmo drag or a
 * rectangular selection, so object editing wins over camera motion. The orbit and slide handlers
 * also stop this component's coroutines and switch viewGizmo from orthographic to perspective.
 */
using UnityEngine;
using DigitalRubyShared;

public class GesturesManager : MonoBehaviour
{
    [SerializeField]
	private Camera cam;
    [SerializeField]
	private LayerMask LandLayer;
	public TransformObject arrangeObject;
	public ViewGizmo viewGizmo;
	[SerializeField]
	private ScaleGestureRecognizer scaleGesture;
    [SerializeField]
	private PanGestureRecognizer rotateGesture;
	[SerializeField]
	private PanGestureRecognizer panGesture;
    /// <summary>
    /// Last orbit step in degrees, one fifth of the gesture's pixel delta on each axis.
    /// </summary>
    Vector2 rotateDistance = Vector2.zero;
    [SerializeField]
    Vector2 zoomSize = new Vector2(10,90);
    [SerializeField]
    Vector2[] panBounds = {
        new Vector2(-50,50),
        new Vector2(-50,50),
        new Vector2(1,50),
    };
    /// <summary>
    /// Orbit pivot, recomputed on every orbit update.
    /// </summary>
    Vector3 posHit = Vector3.zero;
    private Transform CreationHolder;

    public int arah = 1;
    void Start()
    {
        // Needs an object named CreationHolder in the scene, or reading .transform throws.
        CreationHolder = GameObject.Find("CreationHolder").transform;

        //Zoom Action
        scaleGesture = new ScaleGestureRecognizer()
        {
            ZoomSpeed = 13f,
        };
        scaleGesture.StateUpdated += Gesture_Updated;
        FingersScript.Instance.AddGesture(scaleGesture);

        //Rotate Action
        rotateGesture = new PanGestureRecognizer()
        {
            MaximumNumberOfTouchesToTrack = 1,
        };
        rotateGesture.StateUpdated += RotateGesture_Updated;
        FingersScript.Instance.AddGesture(rotateGesture);

        // Pan action
        panGesture = new PanGestureRecognizer()
        {
            MinimumNumberOfTouchesToTrack = 2,
            MaximumNumberOfTouchesToTrack = 2,
        };
        panGesture.StateUpdated += PanGesture_Updated;
        FingersScript.Instance.AddGesture(panGesture);

		// Lets pinch and two-finger pan run together, so one two-finger gesture can zoom and slide
		// at once.
		panGesture.AllowSimultaneousExecutionWithAllGestures();
		scaleGesture.AllowSimultaneousExecutionWithAllGestures();
		rotateGesture.AllowSimultaneousExecutionWithAllGestures();

		// Resets the camera's first child to world-aligned rotation and copies that rotation to
		// the gizmo; the camera must have at least one child.
		if (viewGizmo != null)  {
			cam.transform.GetChild(0).eulerAngles = Vector3.zero;
			viewGizmo.transform.localEulerAngles = cam.transform.GetChild(0).localEulerAngles;
		}
    }

	/// <summary>
	/// Repeats Start's setup: re-finds CreationHolder and builds, wires and registers three new
	/// recognizers.
	/// </summary>
	public void restart(){
        CreationHolder = GameObject.Find("CreationHolder").transform;

        //Zoom Action
        scaleGesture = new ScaleGestureRecognizer()
        {
            ZoomSpeed = 13f,
        };
        scaleGesture.StateUpdated += Gesture_Updated;
        FingersScript.Instance.AddGesture(scaleGesture);

        //Rotate Action
        rotateGesture = new PanGestureRecognizer()
        {
            MaximumNumberOfTouchesToTrack = 1,
        };
        rotateGesture.StateUpdated += RotateGesture_Updated;
        FingersScript.Instance.AddGesture(rotateGesture);

        // Pan action
        panGesture = new PanGestureRecognizer()
        {
            MinimumNumberOfTouchesToTrack = 2,
            MaximumNumberOfTouchesToTrack = 2,
        };
        panGesture.StateUpdated += PanGesture_Updated;
        FingersScript.Instance.AddGesture(panGesture);

		panGesture.AllowSimultaneousExecutionWithAllGestures();
		scaleGesture.AllowSimultaneousExecutionWithAllGestures();
		rotateGesture.AllowSimultaneousExecutionWithAllGestures();

		if (viewGizmo != null)  {
			cam.transform.GetChild(0).eulerAngles = Vector3.zero;
			viewGizmo.transform.localEulerAngles = cam.transform.GetChild(0).localEulerAngles;
		}
	}
    
	void PanGesture_Updated(GestureRecognizer gesture)
	{
		if (arrangeObject.MoveGizmo.IsMovingObject || arrangeObject.ScaleGizmo.IsScaling || arrangeObject.RotateGizmo.IsRotatingObject || arrangeObject.rectangularSelection.IsSelecting) { return; }

		if (panGesture.State == GestureRecognizerState.Executing)
		{
			// LeftCommand lets a desktop mouse drag stand in for the two-finger touch.
			if (Input.touchCount == 2 || Input.GetKey(KeyCode.LeftCommand))
			{
				// Stops every coroutine started by this component before the camera is moved by
				// hand.
				StopAllCoroutines();

				// Deltas are negated and divided by 50 and applied in the camera's local space, so
				// a 100-pixel drag to the right moves the camera 2 units left.
				Vector3 cameraTrans = new Vector3(-panGesture.DeltaX / 50, -panGesture.DeltaY / 50, 0);
				cam.transform.Translate(cameraTrans);

				Vector3 localPos = cam.transform.localPosition;
				// Same clamp as LimitCameraMovement: with bounds (-50, 50), a local x of 60
				// becomes 50.
				localPos.x = Mathf.Clamp(cam.transform.localPosition.x, panBounds[0].x, panBounds[0].y);
				localPos.z = Mathf.Clamp(cam.transform.localPosition.z, panBounds[1].x, panBounds[1].y);
				localPos.y = Mathf.Clamp(cam.transform.localPosition.y, panBounds[2].x, panBounds[2].y);

				cam.transform.localPosition = localPos;

                // Any manual pan leaves the orthographic view for perspective.
                if ((viewGizmo != null) && (viewGizmo.mainCamera.orthographic == true))
                { viewGizmo.SetMode(ViewGizmo.ViewMode.Perspective); }
            }
		}
	}

	void RotateGesture_Updated(GestureRecognizer gesture)
    {
		if (arrangeObject.MoveGizmo.IsMovingObject || arrangeObject.ScaleGizmo.IsScaling || arrangeObject.RotateGizmo.IsRotatingObject || arrangeObject.rectangularSelection.IsSelecting) { return; }
		if (rotateGesture.State == GestureRecognizerState.Executing)
        {

			if (Input.touchCount == 1 || Input.GetKey(KeyCode.LeftCommand))
            {
				StopAllCoroutines();
                // Picks the orbit pivot by casting a ray straight out of the camera's centre
                // against LandLayer.
                Ray ray = new Ray(cam.transform.position,cam.transform.forward);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, LandLayer))
                {
                    // The pivot is the hit object's origin, not the hit point, except on the
                    // "hiderecord" layer, where the exact hit point is used.
                    posHit = hit.collider.gameObject.transform.position;
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer("hiderecord"))
                    {
                        posHit = hit.point;
                    }
                }
                else
                {
                    // With no hit, the camera orbits a point 25 units ahead of it.
                    posHit = cam.transform.position + (cam.transform.forward* 25);
                }
                 

                // A 10-pixel horizontal drag yields a 2-degree turn.
                rotateDistance = new Vector2((rotateGesture.DeltaX / 5), rotateGesture.DeltaY / 5);

                // Horizontal drag yaws around the world up axis through the pivot.
                cam.transform.RotateAround(posHit, Vector3.up, rotateDistance.x);

                // The vertical step is limited to ±2 degrees per update.
                rotateDistance.y = Mathf.Clamp(rotateDistance.y, -2f, 2f);

                if (rotateDistance.y > 0)
                {
                    // eulerAngles.x is in [0, 360), so this allows tilting up while pitch is above
                    // 275 or below 90; at 270 both tests fail. The test runs before the step, so
                    // the limit can be passed by up to one step.
                    if((cam.transform.localRotation.eulerAngles.x-360) > -85 || (cam.transform.localRotation.eulerAngles.x - 360) < -270)
                    {
                        cam.transform.RotateAround(posHit, cam.transform.TransformDirection(Vector3.right), -rotateDistance.y);
                    }
                }
                else if (rotateDistance.y < 0)
                {
                    // Allows tilting down while pitch is above 270 or below 85, so the camera
                    // stops near 85 degrees looking down.
                    if ( (cam.transform.localRotation.eulerAngles.x - 360) > -90 ||
                           cam.transform.localRotation.eulerAngles.x < 85)
                    {
                        cam.transform.RotateAround(posHit, cam.transform.TransformDirection(Vector3.right), -rotateDistance.y);
                    }
                }

                if ((viewGizmo != null) && (viewGizmo.mainCamera.orthographic == true))
                { viewGizmo.SetMode(ViewGizmo.ViewMode.Perspective); }
            }
		}
	}

	void Gesture_Updated(GestureRecognizer gesture)
    {
		if (arrangeObject.MoveGizmo.IsMovingObject || arrangeObject.ScaleGizmo.IsScaling || arrangeObject.RotateGizmo.IsRotatingObject || arrangeObject.rectangularSelection.IsSelecting) { return; }

		// Ignores updates when the pinch isn't executing, and skips unchanged-scale updates during
		// two-touch or LeftCommand input.
		if ((scaleGesture.State != GestureRecognizerState.Executing) || (scaleGesture.ScaleMultiplier == 1f && (Input.touchCount == 2 || Input.GetKey(KeyCode.LeftCommand)))) { return; }

		// A spread gives a multiplier above 1 and a forward move: 1.2 gives zoom -0.2 and moves
		// the camera 0.2 units forward, while 0.8 moves it 0.2 units back.
		float zoom = 1.0f - scaleGesture.ScaleMultiplier;
        Vector3 zoomDist = cam.transform.position + cam.transform.forward * -1 * zoom;

        // A step that would end 90 or more units from the origin is dropped for this update.
        if(Vector3.Distance(zoomDist,Vector3.zero) < zoomSize.y)
        {
            cam.transform.Translate((cam.transform.forward * -1 * zoom), Space.World);

            // Keeps the zoomed position inside the same per-axis bounds as panning.
            LimitCameraMovement();
        }
    }

	void LimitCameraMovement()  {
        Vector3 localPos = cam.transform.localPosition;
		localPos.x = Mathf.Clamp(cam.transform.localPosition.x, panBounds[0].x, panBounds[0].y);
		localPos.z = Mathf.Clamp(cam.transform.localPosition.z, panBounds[1].x, panBounds[1].y);
		localPos.y = Mathf.Clamp(cam.transform.localPosition.y, panBounds[2].x, panBounds[2].y);

		cam.transform.localPosition = localPos;
	}
}

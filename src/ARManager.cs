using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Vuforia;

public class ARManager : MonoBehaviour {
    private enum Mode { TwoD, VR }
    public GameObject[] objectARMode, object3DMode, objectVRMode;
    public Transform assemblerWorld, parentMarker, playerVR;
    private Mode mode;
    public bool tablet, realSize = true;
    public GameObject lanscapes;
    public Camera[] camera3D;
    public ViewportManager vm;
    float Delay = 0.5f;
    public bool supportARKit;
    public GameObject[] lightingObj;

    ComponentsManager componentManager;
    public TransformObject transformObject;

    /// <summary>
    /// 0 means 3D, 1 means AR and 2 means VR. Each switch method is skipped when that mode is
    /// already active.
    /// </summary>
    public int posMode = 0;

    // Use this for initialization
    void Start () {
        componentManager = FindObjectOfType<ComponentsManager>();
        mode = Mode.TwoD;
        if (Application.platform != RuntimePlatform.OSXEditor)
        {
            tablet = TabletDetector.TabletDevice();
        }

        tablet = true;
        DetectARKitSupport();
    }

    /// <summary>
    /// Without ARKit, the second child of objectARMode[0] is kept and realSize is turned off. With
    /// ARKit, the first child is kept and the array is cut to its first three entries, so it must
    /// hold at least three.
    /// </summary>
    public void DetectARKitSupport()
    {
        supportARKit = true;
        supportARKit = false;
        if(!supportARKit)
        {
            realSize = false;
            // Destroy is deferred to the end of the frame, so child 0 is deactivated first to hide
            // it at once.
            objectARMode[0].transform.GetChild(0).gameObject.SetActive(false);
            objectARMode[0].transform.GetChild(1).gameObject.SetActive(true);
            // Destroy only takes effect at the end of the frame, so child 0 is deactivated first
            // to hide it right away. Without ARKit, child 1 is the view that stays.
            Destroy(objectARMode[0].transform.GetChild(0).gameObject);
        }
        else
        {
            Destroy(objectARMode[0].transform.GetChild(1).gameObject);

            GameObject[] newobjectARMode = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                newobjectARMode[i] = objectARMode[i];
            }

            objectARMode = newobjectARMode;
        }
    }

    /// <summary>
    /// The toggle only rescales inside AR. ARKit scales the world's parent, Vuforia scales the
    /// world itself. Outside AR gravity goes back to -9.81.
    /// </summary>
    public void changeSize(Toggle tg)
    {
        vm.TurnOffPhysics();
        realSize = tg.isOn;
        Vector3 grap = Physics.gravity;
        if (objectARMode[0].activeInHierarchy)
        {
            if (supportARKit)
            {
                if(realSize)
                {
                    realSize = true;
                    grap.y = -3.2373002f;
                    Physics.gravity = grap;
                    assemblerWorld.parent.localScale = new Vector3(3.33f, 3.33f, 3.33f);
                }
                else
                {
                    realSize = false;
                    grap.y = -0.98100007f;
                    Physics.gravity = grap;
                    assemblerWorld.parent.localScale = new Vector3(1, 1, 1);
                }
            }
            else
            {
                if (realSize)
                {
                    realSize = true;
                    grap.y = -3.2373002f;
                    Physics.gravity = grap;
                    assemblerWorld.localScale = new Vector3(3.33f, 3.33f, 3.33f);
                }
                else
                {
                    realSize = false;
                    grap.y = -0.98100007f;
                    Physics.gravity = grap;
                    assemblerWorld.localScale = new Vector3(1, 1, 1);
                }
            }
        }
        else
        {
            grap.y = -9.81f;
            Physics.gravity = grap;
        }
    }

    public void SwitchARMode()
    {
        if(posMode != 1)
            StartCoroutine(SwitchARModeFcn());
    }

    /// <summary>
    /// HideButtons runs under the old highlight mode and again under the new one, with a frame end
    /// in between.
    /// </summary>
    IEnumerator SwitchARModeFcn()
    {
        if (transformObject != null)
        {
            transformObject.HideButtons();
            yield return new WaitForEndOfFrame();
            transformObject.HighlightMode = TransformObject.Mode.material;
            transformObject.HideButtons();
        }

        componentManager.hidePanel();
        if(!supportARKit)
            ActiveRender(false);
        if (!tablet && mode == Mode.VR)
        {
            mode = Mode.TwoD;
            // A device named by LoadDeviceByName is loaded at the end of the frame, so XR is
            // disabled only after waiting one frame.
            XRSettings.LoadDeviceByName("None");
            yield return null;
            XRSettings.enabled = false;
        }
        Vector3 grap = Physics.gravity;
        activeObject(object3DMode, false);
        activeObject(objectVRMode, false);
        activeObject(objectARMode, true);
        if (supportARKit)
        {
            assemblerWorld.SetParent(parentMarker);
            assemblerWorld.localPosition = new Vector3(0, 0.5f, 0);
            assemblerWorld.localEulerAngles = Vector3.zero;
            assemblerWorld.localScale = new Vector3(1, 1, 1);
            if (lightingObj[0] != null)
            {
                lightingObj[0].SetActive(false);
            }
            if (lightingObj[1] != null)
            {
                lightingObj[1].SetActive(true);
            }
        }
        else
        {
            // Before the first scan the world has no parent and is left as it is.
            if (assemblerWorld.parent != null)
            {
                assemblerWorld.parent.parent.localScale = new Vector3(0.03333334f, 0.03333334f, 0.03333334f);
                assemblerWorld.localPosition = new Vector3(0f, 0f, 0f);
                assemblerWorld.localEulerAngles = Vector3.zero;
                if (realSize)
                {
                    grap.y = -3.2373002f;
                    Physics.gravity = grap;
                    assemblerWorld.localScale = new Vector3(3.33f, 3.33f, 3.33f);
                }
                else
                {
                    grap.y = -0.98100007f;
                    Physics.gravity = grap;
                    assemblerWorld.localScale = new Vector3(1, 1, 1);
                }
            }
        }
        vm.SetLandscapesARMode(false);
        lanscapes.SetActive(false);
        vm.TurnOffPhysics();
        // Index 3 exists only when the array was not cut to three, which happens without ARKit.
        if(objectARMode.Length >= 4) objectARMode[3].SetActive(false);
        // Without ARKit, ShowScanner(false) keeps an already scanned target shown and reopens the
        // scanner otherwise.
        if (!supportARKit)
            objectARMode[0].GetComponent<ARControl>().ShowScanner(false);
        else if (ARControl.scaned)
        {
            objectARMode[0].GetComponent<ARControl>().ResetButton.SetActive(true);
        }
        posMode = 1;
        if (!ARControl.scaned)
        {
            vm.HideSidePanel(false);
        }
        else
        {
            vm.HideSidePanel(true);

        }
        vm.hideGrid(false);
    }

    public void Switch3DMode()
    {
        
        if(posMode != 0)
            StartCoroutine(Switch3DModeFcn());
    }

    IEnumerator Switch3DModeFcn()
    {
        if (posMode != 0)
        {
            if (transformObject != null)
            {
                transformObject.HideButtons();
                yield return new WaitForEndOfFrame();
                transformObject.HighlightMode = TransformObject.Mode.cakeslice;
                transformObject.HideButtons();
            }

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if (!tablet && mode == Mode.VR)
            {
                mode = Mode.TwoD;
                StartCoroutine(LoadDevice("None", false));
                yield return new WaitForSeconds(Delay);
            }
            Vector3 grap = Physics.gravity;
            grap.y = -9.81f;
            Physics.gravity = grap;
            activeObject(objectARMode, false);
            activeObject(objectVRMode, false);
            activeObject(object3DMode, true);
            camera3D[1].gameObject.SetActive(true);
            assemblerWorld.SetParent(null);
            assemblerWorld.localPosition = Vector3.zero;
            assemblerWorld.localEulerAngles = Vector3.zero;
            assemblerWorld.localScale = Vector3.one;
            lanscapes.SetActive(true);
            realSize = true;
            vm.TurnOffPhysics();
            vm.SetLandscapesARMode(true);
            vm.LandscapeChooser(vm.dropdown.value);
            if (!supportARKit)
                ActiveRender(true);
            else
            {
                if (lightingObj[0] != null)
                {
                    lightingObj[0].SetActive(true);
                }
                if (lightingObj[1] != null)
                {
                    lightingObj[1].SetActive(false);
                }
            }
            posMode = 0;
            objectARMode[0].GetComponent<ARControl>().ResetButton.SetActive(false);
            vm.HideSidePanel(true);
            vm.hideGrid(true);
        }
    }

    /// <summary>
    /// Every entry must be non-null.
    /// </summary>
    void activeObject(GameObject[] gm, bool stat)
    {
        for (int i = 0; i < gm.Length; i++)
        {
            gm[i].SetActive(stat);
        }
    }

    /// <summary>
    /// On phones (not tablet), VR loads the Cardboard device and uses LookToMove, and extra panels
    /// are hidden. Phones need at least five objectVRMode and four object3DMode entries. Tablets
    /// keep the 2D VRViewer.
    /// </summary>
    public void switchVRMode()
    {
        if (posMode != 2)
        {
            Vector3 grap = Physics.gravity;
            grap.y = -9.81f;
            Physics.gravity = grap;
            activeObject(object3DMode, false);
            activeObject(objectARMode, false);
            if (!tablet)
                camera3D[1].gameObject.SetActive(false);
            activeObject(objectVRMode, true);
            playerVR.transform.localPosition = new Vector3(0, 1f, 0);
            playerVR.transform.localEulerAngles = Vector3.zero;
            assemblerWorld.SetParent(null);
            assemblerWorld.localPosition = Vector3.zero;
            assemblerWorld.localEulerAngles = Vector3.zero;
            assemblerWorld.localScale = Vector3.one;
            if (!supportARKit)
                ActiveRender(true);
            else
            {
                if (lightingObj[0] != null)
                {
                    lightingObj[0].SetActive(true);
                }
            }
            
            if (!tablet)
            {
                playerVR.GetComponent<VRViewer>().enabled = false;
                playerVR.GetComponent<LookToMove>().enabled = true;
                objectVRMode[1].SetActive(false);
                objectVRMode[2].SetActive(false);
                objectVRMode[3].SetActive(false);
                object3DMode[3].SetActive(false);
                objectVRMode[4].SetActive(false);
                // The device is loaded only on the first entry from TwoD. Returning to 3D or AR
                // sets mode back.
                if (mode == Mode.TwoD)
                {
                    mode = Mode.VR;
                    StartCoroutine(LoadDevice("cardboard", true));
                }
            }
            else
            {
                objectVRMode[1].SetActive(true);
                objectVRMode[4].SetActive(false);
                playerVR.GetComponent<VRViewer>().enabled = true;
                playerVR.GetComponent<LookToMove>().enabled = false;
            }
            vm.TurnOffPhysics();

            vm.SetLandscapesARMode(true);
            vm.LandscapeChooser(vm.dropdown.value);
            vm.HideSidePanel(true);

            objectARMode[0].GetComponent<ARControl>().ResetButton.SetActive(false);
            posMode = 2;
            vm.hideGrid(true);

        }
    }

    /// <summary>
    /// When disabling, the method waits Delay after the one-frame load and then resets every
    /// camera's aspect, so it is taken from the screen again.
    /// </summary>
    IEnumerator LoadDevice(string newDevice, bool stat)
    {
        XRSettings.LoadDeviceByName(newDevice);
        yield return null;
        XRSettings.enabled = stat;
        if (!stat)
        {
            yield return new WaitForSeconds(Delay);
            for (int i = 0; i < camera3D.Length; i++)
            {
                camera3D[i].ResetAspect();
            }
        }
    }

    public void ActiveRender(bool active)
    {
        // Passing true includes inactive children, so hidden parts are toggled too.
        Renderer[] renderers = assemblerWorld.GetComponentsInChildren<Renderer>(true);
        Collider[] colliders = assemblerWorld.GetComponentsInChildren<Collider>(true);
        foreach (Renderer rend in renderers)
        {
            rend.enabled = active;
        }
        foreach (Collider col in colliders)
        {
            col.enabled = active;
        }
    }

    public void switchCamera()
    {
        if (!supportARKit)
        {
            CameraDevice.CameraDirection currentDir = CameraDevice.Instance.GetCameraDirection();
            // Vuforia only. DEFAULT counts as back, so the first switch goes to the front camera,
            // mirrored.
            if (currentDir == CameraDevice.CameraDirection.CAMERA_BACK || currentDir == CameraDevice.CameraDirection.CAMERA_DEFAULT)
            {
                RestartCamera(CameraDevice.CameraDirection.CAMERA_FRONT, true);
            }
            else
            {
                RestartCamera(CameraDevice.CameraDirection.CAMERA_BACK, false);
            }
        }
    }

    void RestartCamera(CameraDevice.CameraDirection newDir, bool mirror)
    {
        // The camera must be stopped and deinitialised before Init with a new direction. It is
        // started only after the mirroring config is applied.
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();
        CameraDevice.Instance.Init(newDir);
        VuforiaRenderer.VideoBGCfgData config = VuforiaRenderer.Instance.GetVideoBackgroundConfig();
        config.reflection = mirror ? VuforiaRenderer.VideoBackgroundReflection.ON : VuforiaRenderer.VideoBackgroundReflection.OFF;
        VuforiaRenderer.Instance.SetVideoBackgroundConfig(config);
        CameraDevice.Instance.Start();
    }
}

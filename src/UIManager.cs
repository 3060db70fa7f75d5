/*
 * Hands this scene's UI references to manager objects at startup. Awake either locates each
 * manager with FindObjectOfType or uses a serialized reference, then copies the matching inspector
 * fields onto it. It then switches listed objects on or off and removes this component. The
 * presence of a StartUpManager decides which of two loading setups receives the loading-panel
 * references. Apart from a few guarded fields, every manager used here has to exist, or the first
 * assignment to it throws a NullReferenceException.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    #region Resources Component Manager
    [Header("Resources Component Manager")]
    [SerializeField] private Animator uiDrawerAnim;
    [SerializeField] private GameObject componentParent;
    [SerializeField] private Transform componentsContainer;
    [SerializeField] private Transform downloadStatus;

    [SerializeField] private Toggle ObjectPickerToggle;
    [SerializeField] private RectTransform AnimatedPanel;
    [SerializeField] private Vector2 ShowPosition;
    [SerializeField] private Vector2 HidePosition;
    /// <summary>
    /// Passed on as ComponentsManager.ShowHideObjects, under a different name from the one it has
    /// here.
    /// </summary>
    [SerializeField] private GameObject[] Panels;
    [SerializeField] private Toggle ColorPickerToggle;
    #endregion

    #region Resources Material Manager
    [Header("Resources Material Manager")]
    [SerializeField] private Animator materialAnim;
    [SerializeField] private Transform materialContainer, colorContainer;
    /// <summary>
    /// Five property groups passed one-to-one to the MaterialManager fields of the same names.
    /// </summary>
    [SerializeField] private Transform[] basicGeometryProperties,
                                        customComponentsProperties,
                                        mechanicalComponentsProperties,
                                        switchComponentsProperties,
                                        colorPickerComponentsProperties;
    [SerializeField] private Transform defaultMessage;
    [SerializeField] RectTransform HighlightIndicator;
    /// <summary>
    /// Copied unchanged to MaterialManager together with HighlightIndicator.
    /// </summary>
    [SerializeField] Vector2[] HighlightPos;
    [SerializeField] CUIColorPicker ColorPicker;
    [SerializeField] CUIColorPicker ExtraColorPicker;
    #endregion

    #region Resources Gesture Manager
    [Header("Resources Gesture Manager")]
    [SerializeField] TransformObject arrangeObject;
    [SerializeField] ViewGizmo viewGizmo;
    #endregion

    #region Resources AR Manager
    [Header("Resources AR Manager")]
    [SerializeField] Toggle toogleResize;
    [SerializeField] ViewportManager vm;
    /// <summary>
    /// Mode-specific object sets copied to ARManager, one array per view mode.
    /// </summary>
    [SerializeField] GameObject[] objectARMode, object3DMode, objectVRMode;
    [SerializeField] Camera[] Camera3D;
    [SerializeField] TransformObject transformObject;
    [SerializeField] GameObject ViewMode;
    #endregion

    #region Resources Startup Manager
    [Header("Resources Startup Manager")]
    [SerializeField] favoriteSlotManager favoriteslotManager;
    [SerializeField] GameObject loadingPanel;
    [SerializeField] Animator LoadingAnimator;
    /// <summary>
    /// Tutorial, FriendStatus and tutorialPanel reach only the StartUpManager, so a creation-viewer
    /// scene never receives them.
    /// </summary>
    [SerializeField] GameObject Tutorial;
    [SerializeField] GameObject FriendStatus;
    [SerializeField] RectTransform PhysicsToggler;
    [SerializeField] GameObject tutorialPanel;
    #endregion

    #region Resources Creation Manager
    [Header("Resources Creation Manager")]
    [SerializeField] Toggle KinematicToggle;
    #endregion

    #region Resources Physics Manager
    [Header("Resources Physics Manager")]
    [SerializeField] Slider windSlider;
    [SerializeField] GameObject[] physicToggles;
    [SerializeField] GameObject[] forcesProperties;

    [Header("Resources Wind")]
    public Wind wind;
    [SerializeField] Dropdown windDirDropdown;

    [Header("Resources Water")]
    public Water water;
    [SerializeField] Slider waterSlider;
    #endregion

    #region Resources Editor Manager
    [Header("Resources Editor Manager")]
    [SerializeField] EditorManager editorManager;
    [SerializeField] Image loadingFill;
    [SerializeField] Confirmation OKConfirmation;
    [SerializeField] GameObject notifPanel;
    [SerializeField] GameObject captureBorder;
    #endregion

    #region Resources Earth Shaker
    [Header("Resources Earth Shaker")]
    [SerializeField] Earthshaker earthShaker;
    [SerializeField] Slider quakeSlider;
    #endregion

    #region Resources Object Mover, Object Scale, Object Rotate
    [Header("Resources Object Mover, Object Scale, Object Rotate")]
    [SerializeField] Toggle snapToggle;
    #endregion

    #region Resources Object Scale
    [Header("Resources Object Scale")]
    [SerializeField] Toggle preserveSize;
    #endregion

    #region Resources Switch Manager

    [Header("Resources Switch Manager")]
    [SerializeField] SwitchManager switchManager;
    [SerializeField] Dropdown MechanicalSelection;
    [SerializeField] Transform SwitchUIContainer;
    [SerializeField] GameObject Prefab;
    #endregion

    #region Confirmation Window

    [Header("Confirmation Window")] 
    [SerializeField] Confirmation ConfirmationWindow;
    #endregion

    #region Resources AR Control

    [Header("Resources AR Control")] 
    [SerializeField] ARControl ARControl;
    [SerializeField] GameObject tutorAndroid;
    [SerializeField] GameObject ARNotif;
    [SerializeField] GameObject ResetButton;
    [SerializeField] Image QualityMeter;
    [SerializeField] Button StartButton;

    #endregion

    #region Resources Screen Capture

    [Header("Resources Screen Capture")]
    [SerializeField] Vector2 CapturePositionUIOn;
    [Header("Resources Screen Capture")]
    [SerializeField] Vector2 CapturePositionUIOff;

    #endregion

    #region Active/Inactive Objects

    [Header("Active/Inactive Objects")]
    [SerializeField] GameObject[] ActiveObjects;
    [SerializeField] GameObject[] InactiveObjects;

    #endregion

	#region photonCreator
	[Header("PhotonCreator")]
	public PhotonCreator photonCreator;
	#endregion

    void Awake()
    {
        // FindObjectOfType returns null when no such object is loaded, and the field assignments
        // below would then throw.
        ComponentsManager compMan = FindObjectOfType<ComponentsManager>();

        compMan.uiDrawerAnim = uiDrawerAnim;
        compMan.componentParent = componentParent;
        compMan.componentsContainer = componentsContainer;
        compMan.downloadStatus = downloadStatus;

        compMan.ObjectPickerToggle = ObjectPickerToggle;
        compMan.AnimatedPanel = AnimatedPanel;
        compMan.ShowHideObjects = Panels;
        compMan.ShowPanelPosition = ShowPosition;
        compMan.HidePanelPosition = HidePosition;
        // The same favoriteslotManager reference is also given to MaterialManager, StartUpManager
        // and transformObject, so all of them work with one instance.
        compMan.favSlotManager = favoriteslotManager;
        compMan.ColorPickerToggle = ColorPickerToggle;

        MaterialManager materialMan = FindObjectOfType<MaterialManager>();

        materialMan.anim = materialAnim;
        materialMan.materialContainer = materialContainer;
        materialMan.colorContainer = colorContainer;
        materialMan.basicGeometryProperties = basicGeometryProperties;
        materialMan.customComponentsProperties = customComponentsProperties; 
        materialMan.mechanicalComponentsProperties = mechanicalComponentsProperties;
        materialMan.switchComponentsProperties = switchComponentsProperties;
        materialMan.colorPickerComponentsProperties = colorPickerComponentsProperties;
        materialMan.defaultMessage = defaultMessage;
        materialMan.HighlightIndicator = HighlightIndicator;
        materialMan.HighlightPos = HighlightPos;
        materialMan.ColorPicker = ColorPicker;
        materialMan.favSlotManager = favoriteslotManager;
        // The extra picker is optional, and when it is unassigned MaterialManager keeps whatever
        // ColorPickerExtra it already had.
        if(ExtraColorPicker != null)materialMan.ColorPickerExtra = ExtraColorPicker;

        GesturesManager gestureMan = FindObjectOfType<GesturesManager>();
        // arrangeObject also goes to CreationManager and, as transformObject, to ObjectMover,
        // ObjectScale and ObjectRotate, so all of them act on one TransformObject.
        gestureMan.arrangeObject = arrangeObject;
        gestureMan.viewGizmo = viewGizmo;

        ARManager arMan = FindObjectOfType<ARManager>();
        arMan.objectARMode = objectARMode;
        arMan.object3DMode = object3DMode;
        arMan.objectVRMode = objectVRMode;
        // ARManager is given transformObject, a separate serialized field from arrangeObject.
        arMan.transformObject = transformObject;
        arMan.vm = vm;
        arMan.camera3D = Camera3D;

        StartUpManager startupMan = FindObjectOfType<StartUpManager>();
        // A scene is treated either as a startup scene or as a creation viewer. The viewer branch
        // receives only the loading panel, its animator and the physics toggler. If neither
        // manager exists, creationView is null and the assignment that follows throws.
        if (startupMan != null)
        {
            startupMan.favoriteslotManager = favoriteslotManager;
            startupMan.loadingPanel = loadingPanel;
            startupMan.LoadingAnimator = LoadingAnimator;
            startupMan.Tutorial = Tutorial;
            startupMan.FriendStatus = FriendStatus;
            startupMan.PhysicsToggler = PhysicsToggler;
            startupMan.tutorialPanel = tutorialPanel;
        }
        else
        {
            CreationViewerManager creationView = FindObjectOfType<CreationViewerManager>();
            creationView.loadingPanel = loadingPanel;
            creationView.LoadingAnimator = LoadingAnimator;
            creationView.PhysicsToggler = PhysicsToggler;
        }

        CreationManager creationMan = FindObjectOfType<CreationManager>();
        creationMan.KinematicToggle = KinematicToggle;
        creationMan.arrangeObject = arrangeObject;

        PhysicsManager physicMan = FindObjectOfType<PhysicsManager>();
        physicMan.windSlider = windSlider;
        physicMan.toggles = physicToggles;
        physicMan.forcesProperties = forcesProperties;

        // wind, water, editorManager, earthShaker, switchManager and ARControl are serialized
        // references rather than search results, so each must be assigned in the inspector.
        wind.windDirDropdown = windDirDropdown;
        water.waterSlider = waterSlider;

        editorManager.loadingFill = loadingFill;
        editorManager.OKConfirmationPanel = OKConfirmation;
        editorManager.popUpPanel = notifPanel;
        editorManager.CaptureBorder = captureBorder;

        earthShaker.quakeSlider = quakeSlider;

        ObjectMover objMove = FindObjectOfType<ObjectMover>();
        // One snapToggle is shared by the mover, the scaler and the rotator, so a single toggle
        // controls snapping for all three, while preserveSize goes only to the scaler.
        objMove.SnapToggle = snapToggle;
        objMove.transformObject = arrangeObject;

        ObjectScale objScale = FindObjectOfType<ObjectScale>();
        objScale.SnapToggle = snapToggle;
        objScale.PreserveSize = preserveSize;
        objScale.transformObject = arrangeObject;

        ObjectRotate objRotate = FindObjectOfType<ObjectRotate>();
        objRotate.SnapToggle = snapToggle;
        objRotate.transformObject = arrangeObject;

        switchManager.MechanicalSelection = MechanicalSelection;
        switchManager.Prefab = Prefab;
        switchManager.SwitchUIContainer = SwitchUIContainer;

        // Configuration for confirmation window
        if (transformObject != null)
        {
            // Unlike most targets here, transformObject is null-checked, so the confirmation
            // wiring is skipped when it is unassigned.
            transformObject.favslotmanager = favoriteslotManager;
            transformObject.confirmWindow = ConfirmationWindow;
        }

        this.ARControl.tutorAndroid = tutorAndroid;
        this.ARControl.ARNotif = ARNotif;
        this.ARControl.ResetButton = ResetButton;
        this.ARControl.QualityMeter = QualityMeter;
        this.ARControl.StartButton = StartButton;

        RecordManager recMan = FindObjectOfType<RecordManager>();
        // Capture positions for the UI-shown and UI-hidden states are handed to RecordManager.
        recMan.CapturePositionUIOn = CapturePositionUIOn;
        recMan.CapturePositionUIOff = CapturePositionUIOff;

        // Activation runs before deactivation, so an object listed in both arrays ends up
        // inactive.
        for (int i = 0; i < ActiveObjects.Length; i++)
        {
            ActiveObjects[i].SetActive(true);
        }

        for (int i = 0; i < InactiveObjects.Length; i++)
        {
            InactiveObjects[i].SetActive(false);
        }

		if (photonCreator != null) {
			// photonCreator is optional; when it is present it shares the same ViewportManager
			// that ARManager received.
			photonCreator.viewportManager = vm;
		}

        // Only this component is removed, and the GameObject stays. The wiring runs once, and the
        // references held here are not kept afterwards.
        Destroy(gameObject.GetComponent<UIManager>());
    }
}

// The editor's (Main) view modes and share panel, added to the scene Main.cs builds: the AR mode (Vuforia: the
// user-defined-target builder, the image target template at 1/30 scale, the scan tutorial with its quality meter and
// Start, Reset, size toggle, switch camera), the VR player (VRViewer, gaze walk, VRCamera) with its controls, the
// AR and VR buttons of the 3D UI, and CreationShare's capture frame, cover preview and publish window.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class MainShareAR
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Reads an instance field of any visibility by name and casts it. A missing name throws
        /// NullReferenceException, and a field of the wrong type throws InvalidCastException.
        /// </summary>
        static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, Fields).GetValue(o); }

        internal static void Build(UIManager ui)
        {
            var arControl = Get<ARControl>(ui, "ARControl");
            var arm = arControl.arm;
            var vm = Get<ViewportManager>(ui, "vm");
            var world = Get<EditorManager>(ui, "editorManager").transform;
            // The canvas is taken as the parent of the capture border, so the mode and share UI is
            // placed beside it.
            var canvas = Get<GameObject>(ui, "captureBorder").transform.parent;

            // Vuforia: the world goes on the Anchor of a target built from the template
            var vuforia = arControl.transform.Find("Vuforia");
            Go("ARCamera", vuforia).AddComponent<Camera>();
            var template = Go("ImageTarget", vuforia, false);
            // Scaled to 1/30, about 0.033 on each axis, so the Anchor child and anything under it
            // are scaled by that factor too.
            template.transform.localScale = Vector3.one / 30f;
            Go("Anchor", template.transform);
            var udt = Go("UserDefinedTargetBuilder", vuforia).AddComponent<UDTEventHandler>();
            udt.ImageTargetTemplate = template.AddComponent<DefaultTrackableEventHandler>();
            udt.arControl = arControl;
            arControl.userDefineTarget = udt;
            // The chained assignment gives arControl and arm the same world transform.
            arControl.DramerenWorld = arm.assemblerWorld = world;
            arControl.minsize = 0.01f; arControl.maxsize = 0.1f;
            // Only the first landscape is handed to arm.
            arm.lanscapes = vm.landscapes[0];

            var arCanvas = Ui("ARCanvas", null, false).transform;
            var tutorial = Ui("ScanTutorial", arCanvas, false);
            Label("Hint", tutorial.transform, "Point the camera at a flat, textured surface");
            var start = Button("Start", tutorial.transform, "Start");
            // Start is not clickable at first. When clicked, it hides the tutorial and then calls
            // ShowScanner with false, in the order the listeners are added.
            start.interactable = false;
            start.onClick.AddPersistentListener(tutorial, "SetActive", false);
            start.onClick.AddPersistentListener(arControl, "ShowScanner", false);
            var reset = Wire("Reset", arCanvas, arControl, "RepositionAR");
            reset.gameObject.SetActive(false);
            var size = Ui<Toggle>("RealSize", arCanvas);
            Label("Label", size.transform, "Real size");
            // The toggle passes itself to changeSize.
            size.onValueChanged.AddPersistentListener(arm, "changeSize", size);
            Wire("SwitchCamera", arCanvas, arm, "switchCamera");
            Wire("3D", arCanvas, arm, "Switch3DMode");
            Set(ui, "tutorAndroid", tutorial);
            Set(ui, "ResetButton", reset.gameObject);
            Set(ui, "QualityMeter", Ui<Image>("Quality", tutorial.transform));
            Set(ui, "StartButton", start);
            Set(ui, "objectARMode", new[] { arControl.gameObject, arCanvas.gameObject });
            // A side panel is made only when the viewport has none, so a panel the scene already
            // set is kept.
            if (vm.sidePanel == null) vm.sidePanel = Ui("SidePanel", arCanvas, false);

            // VR: the player walks where the VR camera looks (LookToMove) or looks around (VRViewer)
            var player = Go("VRPlayer", null, false);
            player.AddComponent<VRViewer>();
            var walk = player.AddComponent<LookToMove>();
            // LookToMove starts disabled, and the player object itself is created with its third
            // argument false.
            walk.enabled = false;
            walk._cc = player.AddComponent<CharacterController>();
            walk.VRCamera = Go("VRCamera", player.transform).AddComponent<Camera>().transform;
            walk.slowSpeed = 1;
            walk.arm = arm;
            arm.playerVR = player.transform;
            var vrControls = Ui("VRControls", null, false);
            Wire("3D", vrControls.transform, arm, "Switch3DMode");
            Set(ui, "objectVRMode", new[] { player, vrControls, Go("Cardboard", null, false), Go("Reticle", null, false), Go("VRTutorial", null, false) });
            // Camera3D becomes two cameras: UICamera's, then the first of the array already on ui,
            // which is read before Set replaces it. GameObject.Find sees only active objects, so
            // UICamera must exist and be active.
            Set(ui, "Camera3D", new[] { GameObject.Find("UICamera").GetComponent<Camera>(), Get<Camera[]>(ui, "Camera3D")[0] });

            // play mode's holders, which PhysicsManager turns off when the mode changes (unless the scene set them)
            var physics = Object.FindObjectOfType<PhysicsManager>();
            // MainPlay.Build sets earthHolder and adds a Wind and a SphereCollider to its
            // PhysicsManager. When it has already run on this same manager, this block is skipped
            // and no second pair is added. Otherwise, earthShaker and water must already be set on
            // ui.
            if (physics.earthHolder == null)
            {
                physics.earthHolder = Get<Earthshaker>(ui, "earthShaker").gameObject;
                physics.waterHolder = ui.water.gameObject;
                physics.gameObject.AddComponent<SphereCollider>().enabled = false;
                physics.gameObject.AddComponent<Wind>().enabled = false;
            }

            // the 3D mode's own UI
            var modes = Ui("Modes", canvas).transform;
            Wire("AR", modes, arm, "SwitchARMode");
            Wire("VR", modes, arm, "switchVRMode");
            // The Landscape dropdown is added only when the viewport has none.
            if (vm.dropdown == null) vm.dropdown = Ui<Dropdown>("Landscape", modes);
            Set(ui, "object3DMode", new[] { modes.gameObject });
            Share(ui, canvas);
        }

        // The Share toggle (on the tool bar) opens the share panel; the editor's capture frame holds its buttons.
        static void Share(UIManager ui, Transform canvas)
        {
            // Tools is found by name under the canvas, and the whole bar also becomes
            // RecordButtons below.
            var tools = canvas.Find("Tools");
            var toggle = Ui<Toggle>("Share", tools);
            Label("Label", toggle.transform, "Share");
            var share = Ui("SharePanel", canvas, false).AddComponent<CreationShare>();
            toggle.onValueChanged.AddPersistentListener(share.gameObject, "SetActive");
            var s = share.transform;
            var border = Get<GameObject>(ui, "captureBorder").transform;
            Ui<Image>("Frame", border);
            // Cancel turns the toggle off through its isOn setter, named here as set_isOn. A
            // change of isOn raises onValueChanged, which reaches the SharePanel's SetActive
            // listener.
            Button("Cancel", border, "Cancel").onClick.AddPersistentListener(toggle, "set_isOn", false);
            Label("CoverHint", border, "Set your artwork cover");
            Wire("Capture", border, share, "CaptureCreation");
            Set(share, "CaptureBorder", border.gameObject);
            Set(share, "CaptureTitle", Tmp("CaptureTitle", s));
            var preview = Ui<CanvasGroup>("Preview", s);
            // The preview starts at alpha 0, with its captured image hidden.
            preview.alpha = 0;
            Set(share, "PreviewGroup", preview);
            var capture = Ui<RawImage>("Captured", preview.transform);
            capture.gameObject.SetActive(false);
            Set(share, "CaptureTarget", capture);
            Wire("UseCover", preview.transform, share, "ShowShareWindow");
            // Retake calls CaptureCreation again, the same method as the border's Capture button.
            Wire("Retake", preview.transform, share, "CaptureCreation");

            var window = (RectTransform)Ui("ShareWindow", s, false).transform;
            // The share window starts 2000 units below its anchor and is created with its third
            // argument false.
            window.anchoredPosition = new Vector2(0, -2000);
            Set(share, "ShareCreationRT", window);
            Set(share, "Preview", Ui<RawImage>("Cover", window));
            Set(share, "Title", Field("Title", window));
            Set(share, "Description", Field("Description", window));
            var privacy = Ui<TMP_Dropdown>("Privacy", window);
            privacy.options.Add(new Dropdown.OptionData("Private"));
            // The option indices are Private at 0 and Public at 1.
            privacy.options.Add(new Dropdown.OptionData("Public"));
            Set(share, "Privacy", privacy);
            Set(share, "Tags", Field("Tags", window));
            Wire("Publish", window, share, "Publish");
            Wire("Close", window, share, "CloseShareWindow");
            Set(share, "RecordButtons", tools.gameObject);
            Set(share, "shareNotif", Get<GameObject>(ui, "notifPanel"));
            Set(share, "shareTogle", toggle);
        }
    }
}

// The editor (Main): the creation holder with TheWorld as child 0, the camera with its view gizmo, the move,
// rotate and scale gizmos (handles x, y, z and scale), the managers, the UI that UIManager hands out, and the
// confirmation windows. Also the Resources prefabs the editor loads, the content download scene
// (getallassetbundle), and the commands `where` (an object's transform and
// screen point), `pinch` and `drag2` (two-finger gestures).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class MainScene
    {
        /// <summary>
        /// Handles live on this layer. Taps on the creation exclude it, and the gizmos receive it
        /// as a mask (1 &lt;&lt; 8 = 256).
        /// </summary>
        public const int GizmoLayer = 8;

        [Scene("ContentDownload")]
        static void ContentDownload()
        {
            var canvas = Ui("Canvas").transform;
            Go("AssetDownloader").AddComponent<getallassetbundle>().txtt = Label("Status", canvas);
        }

        [Persistent(30)]
        static void EditorResources()
        {
            Resources.Registry["Limit"] = Engine.Asset(() => Badge("Limit"));
            Resources.Registry["LimitMaterial"] = Engine.Asset(() => Badge("LimitMaterial"));
        }
        // The count badge of a limited item: an image with the count under it.
        static GameObject Badge(string name)
        {
            var badge = Ui<Image>(name).gameObject;
            Tmp("Count", Ui<Image>("Background", badge.transform).transform);
            return badge;
        }

        static RectTransform Rect(string name, Transform parent) { return (RectTransform)Ui(name, parent).transform; }
        static Toggle Toggle(string name, Transform parent, Action<bool> onChange = null)
        {
            var t = Ui<Toggle>(name, parent);
            Label("Label", t.transform, name);
            if (onChange != null) t.onValueChanged.AddListener(v => onChange(v));
            return t;
        }
        static GameObject Handle(string name, Transform gizmo, Vector3 euler)
        {
            var h = Go(name, gizmo);
            h.layer = GizmoLayer;
            h.transform.localEulerAngles = euler;
            // The collider is long along local y, and each handle's rotation turns that length
            // along its own axis. For x, -90 degrees about z sends (0, 1, 0) to (1, 0, 0); for z,
            // 90 degrees about x sends it to (0, 0, 1).
            h.AddComponent<BoxCollider>().size = new Vector3(0.4f, 1f, 0.4f);
            h.AddComponent<MeshRenderer>();
            return h;
        }
        static T Gizmo<T>(string name) where T : Component
        {
            var g = Go(name);
            // Handles sit 2 units out on their axis under the names x, y and z. MainEditor finds
            // them by these names.
            Handle("x", g.transform, new Vector3(0, 0, -90)).transform.localPosition = new Vector3(2, 0, 0);
            Handle("y", g.transform, Vector3.zero).transform.localPosition = new Vector3(0, 2, 0);
            Handle("z", g.transform, new Vector3(90, 0, 0)).transform.localPosition = new Vector3(0, 0, 2);
            return g.AddComponent<T>();
        }
        [Scene("Main")]
        static void MainEditor()
        {
            // The name matches the materialName given to the grey favourite slots below.
            var plain = new Material(Shader.Find("Standard")) { name = "01_bricks_bricks-payne-grey" };
            Add<EventSystem>("EventSystem");

            // camera, view gizmo
            var cam = Add<Camera>("MainCamera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 10, -10);
            cam.transform.eulerAngles = new Vector3(45, 0, 0);
            Go("ViewOrientation", cam.transform);
            var uiCam = Add<Camera>("UICamera");
            uiCam.transform.position = new Vector3(0, 0, -2000); // its view gizmo (top right) lies beyond the editor's taps
            var follow = Go("FollowCamera", null, false);
            follow.AddComponent<Camera>();
            follow.AddComponent<CameraFollow>().offset = new Vector3(0, 4, -6);

            // the creation
            var holder = Go("CreationHolder");
            var world = Go("TheWorld", holder.transform);
            world.tag = "theWorld";
            // A unit box collider scaled to height 1 and placed at y -0.5 puts its top face at the
            // holder's y. The ground spans 50 by 50.
            world.transform.localPosition = new Vector3(0, -0.5f, 0);
            world.transform.localScale = new Vector3(50, 1, 50);
            world.AddComponent<BoxCollider>();
            world.AddComponent<MeshRenderer>();
            var creation = holder.AddComponent<CreationManager>();
            creation.material = plain;
            // Taps ignore layer 2 (Unity's Ignore Raycast) and the gizmo layer: ~((1 << 2) | (1 <<
            // 8)) clears bits 2 and 8.
            creation.tapLayers = ~((1 << 2) | (1 << GizmoLayer));
            var editor = holder.AddComponent<EditorManager>();
            editor.TheWorld = world;

            // gizmos
            var move = Gizmo<ObjectMover>("MoveGizmo");
            var rotate = Gizmo<ObjectRotate>("RotateGizmo");
            var scale = Gizmo<ObjectScale>("ScaleGizmo");
            // A mask, not a layer index: 1 << 8 = 256.
            move.GizmoLayer = rotate.GizmoLayer = scale.GizmoLayer = 1 << GizmoLayer;
            // Found by the names Gizmo gives them; renaming a handle there breaks these lookups.
            scale.x = scale.transform.Find("x").gameObject; scale.y = scale.transform.Find("y").gameObject; scale.z = scale.transform.Find("z").gameObject;
            move.x = move.transform.Find("x").gameObject; move.y = move.transform.Find("y").gameObject; move.z = move.transform.Find("z").gameObject;
            rotate.x = rotate.transform.Find("x").gameObject; rotate.y = rotate.transform.Find("y").gameObject; rotate.z = rotate.transform.Find("z").gameObject;
            // The extra scale handle takes the x handle's rotation and stays at the gizmo's
            // origin.
            scale.GizmoObject = Handle("scale", scale.transform, new Vector3(0, 0, -90));
            Go("Knob", scale.GizmoObject.transform);

            var canvas = Ui("Canvas").transform;
            var viewGizmo = Ui<ViewGizmo>("ViewGizmo", canvas);
            viewGizmo.mainCamera = cam;
            viewGizmo.ViewModeText = Tmp("ViewMode", canvas, "Perspective");
            // This puts the view gizmo at (3, 7, -1980), 20 units in front of the UI camera.
            viewGizmo.transform.position = uiCam.transform.position + new Vector3(3, 7, 20);
            var axis = new Transform[6];
            // Names and directions are paired by index, and each axis is followed by its opposite.
            string[] cones = { "viewGizmoX", "viewGizmoXOpposite", "viewGizmoY", "viewGizmoYOpposite", "viewGizmoZ", "viewGizmoZOpposite" };
            Vector3[] ends = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            for (int i = 0; i < 6; i++)
            {
                axis[i] = Go(cones[i], viewGizmo.transform).transform; axis[i].gameObject.AddComponent<MeshRenderer>().sharedMaterial = plain;
                // Cones sit 1.5 units out along each direction on layer 5 (Unity's UI layer). The
                // TargetMask below selects that layer as 1 << 5 = 32.
                axis[i].localPosition = ends[i] * 1.5f; axis[i].gameObject.layer = 5; axis[i].gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.6f;
            }
            Set(viewGizmo, "TargetMask", (LayerMask)(1 << 5));
            Set(viewGizmo, "Axis", axis);
            Set(viewGizmo, "UICamera", uiCam);
            Set(viewGizmo, "HighlightMaterial", new Material(Shader.Find("Standard")) { name = "GizmoHighlight" });

            // managers
            var gestures = Add<GesturesManager>("GesturesManager");
            Set(gestures, "cam", cam);
            // Mask 1 selects layer 0 only.
            Set(gestures, "LandLayer", (LayerMask)1);
            var components = Add<ComponentsManager>("ComponentsManager");
            var materials = Add<MaterialManager>("MaterialManager");
            var startUp = Add<StartUpManager>("StartUpManager");
            var physics = Add<PhysicsManager>("PhysicsManager");
            var record = Add<RecordManager>("RecordManager");
            var viewport = Add<ViewportManager>("ViewportManager");
            viewport.grid = Go("Grid");
            viewport.landscapes = new[] { Go("Landscape") };
            var arManager = Add<ARManager>("ARManager");
            var arMode = Go("ARMode", null, false);
            Go("ARKit", arMode.transform); Go("Vuforia", arMode.transform);
            var arControl = arMode.AddComponent<ARControl>();
            arControl.arm = arManager;

            // the editor UI
            var transformUI = Ui<TransformObject>("TransformPanel", canvas);
            var t = transformUI.transform;
            transformUI.CreationHolder = holder.transform;
            transformUI.MoveGizmo = move; transformUI.RotateGizmo = rotate; transformUI.ScaleGizmo = scale;
            transformUI.HighlightMaterial = new Material(Shader.Find("Standard")) { name = "Outline" }; // the selection highlight of the AR mode
            transformUI.ButtonTransform = (RectTransform)t;
            transformUI.ShowButtonPosition = new Vector2(0, 0); transformUI.HideButtonPosition = new Vector2(0, -300);
            transformUI.MoveToggle = Toggle("Move", t, transformUI.Moving);
            transformUI.RotateToggle = Toggle("Rotate", t, transformUI.Rotating);
            transformUI.ScaleToggle = Toggle("Scale", t, transformUI.Scaling);
            transformUI.FlipToggle = Toggle("Flip", t, transformUI.ShowFlipAxis);
            transformUI.FlipAxisXButton = (RectTransform)Wire("FlipX", t, transformUI, "FlipObjects", "x").transform;
            transformUI.FlipAxisYButton = (RectTransform)Wire("FlipY", t, transformUI, "FlipObjects", "y").transform;
            transformUI.FlipAxisZButton = (RectTransform)Wire("FlipZ", t, transformUI, "FlipObjects", "z").transform;
            Wire("Duplicate", t, transformUI, "CopyObjects");
            Wire("Delete", t, transformUI, "ShowDeleteSelectionConfirmation");
            Wire("Done", t, transformUI, "HideButtons");
            transformUI.SelectAllButton = (RectTransform)Wire("SelectAll", canvas, transformUI, "SelectAll").transform;
            transformUI.RectSelectionButton = (RectTransform)Toggle("RectSelect", canvas, transformUI.ActivateRectSelection).transform;
            var rect = Add<RectangularSelection>("RectangularSelection");
            rect.transformObject = transformUI;
            transformUI.rectangularSelection = rect;
            var tools = Ui("Tools", canvas).transform;
            transformUI.UndoButton = Wire("Undo", tools, editor, "UndoFunction");
            transformUI.RedoButton = Wire("Redo", tools, editor, "RedoFunction");
            Wire("Save", tools, editor, "SaveGame", "");
            Wire("SaveAndExit", tools, editor, "SaveAndExitGame");
            Wire("Shop", tools, editor, "openStore");
            Wire("ResetTransform", tools, transformUI, "ResetTransform");
            Wire("CreateMode", tools, creation, "CreationModeSelector", "create");
            Wire("SelectMode", tools, creation, "CreationModeSelector", "select");
            var snap = Toggle("Snap", tools);
            var proportion = Toggle("Proportion", tools, scale.SetAxisOptions);

            var mobile = Ui<AdditionalUI>("AdditionalUI", canvas);
            mobile.TransformObject = transformUI;
            mobile.TransformButtons = mobile.gameObject.AddComponent<CanvasGroup>();
            mobile.Snap = (RectTransform)snap.transform; mobile.Proportion = (RectTransform)proportion.transform;
            mobile.ShowSnapPos = new Vector2(0, 0); mobile.HideSnapPos = new Vector2(0, -200);
            mobile.ShowPropPos = new Vector2(100, 0); mobile.HidePropPos = new Vector2(100, -200);
            mobile.HideShowPanels = new RectTransform[0]; mobile.HidePanelPositions = mobile.ShowPanelPositions = new Vector2[0];
            mobile.MaterialTransform = Rect("MaterialTransform", mobile.transform);

            // favourite slots: the ten items at hand
            var slots = Ui<favoriteSlotManager>("FavoriteSlots", Ui("SlotBar", canvas).transform);
            slots.creationManager = creation;
            slots.componentsManager = components;
            slots.favoriteList = slots.gameObject.AddComponent<GridLayoutGroup>();
            slots.itemList = Ui<GridLayoutGroup>("ItemList", canvas);
            slots.posSelected = Rect("SelectedSlot", canvas);
            // Ten entries, and the cube and sphere appear twice. The arrays set from them below
            // run parallel to this list, and one slot button is built per entry.
            string[] items = { "01_basicgeometry_01_cube", "01_basicgeometry_02_sphere", "01_architectural_01_wall", "01_animals_01_cat", "01_mechanical_01_flap",
                               "01_basicgeometry_01_cube", "01_basicgeometry_02_sphere", "01_architectural_02_arch", "01_animals_02_dog", "01_mechanical_02_magnet" };
            slots.componentName = new System.Collections.Generic.List<string>(items);
            // The category is the second part split on underscores: "01_basicgeometry_01_cube"
            // gives "basicgeometry".
            Set(slots, "categoryComponent", Array.ConvertAll(items, n => n.Split('_')[1]));
            // For example "_basicgeometry/01_basicgeometry_01_cube".
            Set(slots, "prefabAddress", Array.ConvertAll(items, n => "_" + n.Split('_')[1] + "/" + n));
            // Basic and architectural items get a brick material: red for spheres, grey otherwise.
            // The rest get the text "null", not a null reference.
            Set(slots, "materialName", Array.ConvertAll(items, n => n.Contains("basic") || n.Contains("architectural") ? (n.EndsWith("sphere") ? "02_bricks_bricks-red" : "01_bricks_bricks-payne-grey") : "null"));
            for (int i = 0; i < items.Length; i++)
            {
                var slot = Button("Slot" + i, slots.transform);
                // Each slot passes its own transform to UpdateSlotPosition.
                slot.onClick.AddPersistentListener(slots, "UpdateSlotPosition", slot.transform);
            }
            slots.downloadStatus = Ui("DownloadStatus", canvas, false);
            slots.panelStore = Ui("StorePanel", canvas, false);
            slots.panelDownload = Ui("DownloadPanel", canvas, false);
            slots.progressDownload = Ui<Image>("Progress", Ui("Bar", Ui("Box", slots.panelDownload.transform).transform).transform);
            slots.ColorSwatches = new System.Collections.Generic.List<ColorSwatch>();
            slots.ColorSwatchParent = Ui("Swatches", canvas).transform;
            Tmp("NameOfComponent", canvas);

            // what UIManager hands out
            var ui = Add<UIManager>("UIManager");
            Set(ui, "componentsContainer", Ui("ComponentsContainer", canvas).transform);
            Set(ui, "componentParent", Ui("ComponentsPanel", canvas, false));
            Set(ui, "AnimatedPanel", Rect("ItemsPanel", canvas));
            Set(ui, "Panels", new GameObject[0]);
            Set(ui, "ObjectPickerToggle", Toggle("ObjectPicker", canvas));
            Set(ui, "ColorPickerToggle", Toggle("ColorPickerToggle", canvas));
            Set(ui, "materialAnim", Ui<Animator>("MaterialPanel", canvas));
            Set(ui, "materialContainer", Ui("MaterialContainer", canvas).transform);
            Set(ui, "colorContainer", Ui("ColorContainer", canvas).transform);
            foreach (var f in new[] { "basicGeometryProperties", "customComponentsProperties", "mechanicalComponentsProperties", "switchComponentsProperties", "colorPickerComponentsProperties" })
                Set(ui, f, new Transform[0]);
            Set(ui, "HighlightIndicator", Rect("MaterialHighlight", canvas));
            Set(ui, "HighlightPos", new[] { new Vector2(0, 0), new Vector2(100, 0), new Vector2(200, 0) });
            Set(ui, "ColorPicker", Ui<CUIColorPicker>("ColorPicker", canvas));
            Set(ui, "arrangeObject", transformUI);
            Set(ui, "transformObject", transformUI);
            Set(ui, "viewGizmo", viewGizmo);
            Set(ui, "vm", viewport);
            Set(ui, "objectARMode", new[] { arMode });
            Set(ui, "object3DMode", new[] { canvas.gameObject });
            Set(ui, "objectVRMode", new GameObject[0]);
            Set(ui, "Camera3D", new[] { cam });
            Set(ui, "favoriteslotManager", slots);
            Set(ui, "loadingPanel", Ui<Image>("LoadingPanel", canvas).gameObject);
            Set(ui, "LoadingAnimator", Ui<Animator>("LoadingAnimation", canvas));
            Set(ui, "FriendStatus", Ui("FriendStatus", canvas, false));
            Set(ui, "PhysicsToggler", Rect("PhysicsToggler", canvas));
            Set(ui, "KinematicToggle", Toggle("Kinematic", canvas));
            MainPlay.Build(ui, editor, physics, viewport, canvas);
            Set(ui, "editorManager", editor);
            var fill = Ui<Image>("LoadingFill", canvas);
            Set(ui, "loadingFill", fill);
            Set(ui, "OKConfirmation", LoginScenes.ConfirmationWindow("LoadError", canvas, false));
            Set(ui, "ConfirmationWindow", LoginScenes.ConfirmationWindow("ConfirmationWindow", canvas));
            var notice = Ui("Notice", canvas, false);
            var noticeBox = Ui("Box", notice.transform).transform;
            Tmp("Message", noticeBox); Ui<Image>("Icon", noticeBox);
            Set(ui, "notifPanel", notice);
            Set(ui, "captureBorder", Ui("CaptureBorder", canvas, false));
            Set(ui, "snapToggle", snap);
            Set(ui, "preserveSize", proportion);
            Set(ui, "ARControl", arControl);
            Set(ui, "ActiveObjects", new GameObject[0]);
            Set(ui, "InactiveObjects", new GameObject[0]);
            MainPalettes.Build(canvas, ui, slots, components, materials);
            MainShareAR.Build(ui);
            MainOnline.Build(canvas, editor, ui);
            // Transform.Find searches direct children, so this finds the ObjectPicker toggle made
            // under the canvas above, and the call must come after it. Because the toggle is
            // non-null, BackKey builds no exit panel here.
            Misc.BackKey(canvas, canvas.Find("ObjectPicker").GetComponent<Toggle>());
        }

        // pinch X Y FROM TO: two fingers centred at X Y, FROM pixels apart, moving to TO pixels apart.
        [Command("pinch")]
        static void Pinch(string[] a)
        {
            // The fingers sit half the spacing either side of the centre. Example: pinch 500 500
            // 100 300 starts at (450, 500) and (550, 500) and ends at (350, 500) and (650, 500).
            var c = new Vector2(N(a[0]), N(a[1])); var from = new Vector2(N(a[2]) / 2, 0); var to = new Vector2(N(a[3]) / 2, 0);
            Input.TwoFingers(c - from, c + from, c - to, c + to);
        }
        // drag2 X1 Y1 X2 Y2: two fingers 200 pixels apart dragged together from X1 Y1 to X2 Y2.
        [Command("drag2")]
        static void Drag2(string[] a)
        {
            // 100 pixels either side of the point, so the fingers are 200 apart.
            var from = new Vector2(N(a[0]), N(a[1])); var to = new Vector2(N(a[2]), N(a[3])); var gap = new Vector2(100, 0);
            Input.TwoFingers(from - gap, from + gap, to - gap, to + gap);
        }
        static float N(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // where PATH: the object's local position, rotation and scale, its world position and screen point.
        [Command("where")]
        static void Where(string[] args)
        {
            var t = GameSession.Find(args[0]).transform;
            // Camera.main is the first enabled camera tagged MainCamera, or null. When it is null,
            // the screen point is left out.
            var cam = Camera.main;
            Console.WriteLine(t.name + "  local " + V(t.localPosition) + " rot " + V(t.localEulerAngles) + " scale " + V(t.localScale)
                + "  world " + V(t.position) + (cam != null ? "  screen " + V(cam.WorldToScreenPoint(t.position)) : ""));
        }
        static string V(Vector3 v)
        {
            // Each component is rounded to two decimals and printed with a dot.
            return "(" + string.Join(", ", new[] { v.x, v.y, v.z }.Select(f => Math.Round(f, 2).ToString(CultureInfo.InvariantCulture))) + ")";
        }
    }
}

// Sound, the connection check and analytics (persistent objects), the clips and the offline banner the
// Resources folders held, builders for the tutorial videos panel, SoundPlayer buttons and the back key, and the
// dev bench: a scratch scene for the dev scripts with the `add` and `set` commands, which put a script on an object
// and fill its inspector fields (or move an object or set it active) as the editor's inspector would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class Misc
    {
        [Persistent(20)]
        static void SoundConnectionAnalytics()
        {
            Add<SoundManager>("SoundManager");
            Add<CheckConnection>("CheckConnection");
            Add<GoogleAnalyticsV4>("GAv4");
            Add<Analytics>("Analytics");
            Clip(SoundManager.SOUND_BGM_PATH, "theme", 30f);
            Clip(SoundManager.SOUND_SFX_PATH, "click", 0.2f);
            Clip(SoundManager.SOUND_SFX_PATH, "place", 0.5f);
            Resources.Registry["ConnectionOffline"] = Engine.Asset(() =>
            {
                var root = Ui("ConnectionOffline");
                var box = Ui("Box", Ui("Panel", root.transform).transform).transform;
                Label("Message", box, "No internet connection.");
                Button("Retry", box, "Retry");
                return root;
            });
        }
        /// <summary>
        /// The key is the folder and the name joined with nothing between them, so a lookup has to
        /// use the same concatenation.
        /// </summary>
        static void Clip(string folder, string name, float length) { Resources.Registry[folder + name] = new AudioClip(name, length); }

        // A button that plays an effect through the scene's SoundPlayer.
        public static Button SoundButton(string name, Transform parent, string label, string clip)
        {
            var b = Button(name, parent, label);
            // GetComponentInParent looks at the button first, then its ancestors. A SoundPlayer is
            // added to the button only when none is found.
            var player = b.GetComponentInParent<SoundPlayer>() ?? b.gameObject.AddComponent<SoundPlayer>();
            b.onClick.AddPersistentListener(player, "PlaySFX", clip);
            return b;
        }

        // The tutorial videos: a "Tutorial" button opens the panel, which plays each video in turn.
        public static TutorialVideoController TutorialPanel(Transform canvas)
        {
            string[] titles = { "Place", "Move", "Paint" };
            var overlay = Ui<Image>("TutorialOverlay", canvas);
            // Hidden until the panel is shown.
            overlay.gameObject.SetActive(false);
            var panel = Ui<TutorialVideoController>("TutorialPanel", canvas);
            // The panel starts at its hide position, 1920 units below its anchor.
            panel.HidePosition = new Vector2(0, -1920);
            ((RectTransform)panel.transform).anchoredPosition = panel.HidePosition;
            panel.Overlay = overlay;
            panel.Player = Ui<VideoPlayer>("Video", panel.transform);
            panel.Player.gameObject.AddComponent<RawImage>();
            // One URL per title, in the same order; "Place" gives .../Tutorial/place.mp4 under
            // StreamingAssets. Title, Descriptions and the list items rely on this index order.
            panel.URLs = titles.Select(t => "file://" + Application.streamingAssetsPath + "/Tutorial/" + t.ToLower() + ".mp4").ToArray();
            panel.Title = titles;
            panel.Descriptions = new[] { "Choose an item and tap the world to place it.", "Drag the handles to move, rotate and scale.", "Pick a material and tap a block to paint it." };
            var list = Ui("Tutorials", panel.transform).transform;
            panel.Tutorials = titles.Select((t, i) =>
            {
                var item = Tmp("Tutorial" + i, list);
                // Each list item passes its own index to ChangeVideo, so titles, URLs and
                // descriptions must keep the same length and order.
                item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(panel, "ChangeVideo", i);
                return item.transform;
            }).ToArray();
            panel.CurrentTutorial = Ui<Image>("Current", list).transform;
            panel.Description = Tmp("Description", panel.transform);
            SoundButton("Close", panel.transform, "Close", "click").onClick.AddPersistentListener(panel, "HidePanel");
            SoundButton("Tutorial", canvas, "Tutorial", "click").onClick.AddPersistentListener(panel, "ShowPanel");
            return panel;
        }

        // The Android back key: on a menu (no menu toggle) it asks before quitting; in the editor it deselects and
        // returns to the menu toggle.
        public static ExitApplicationAndroid BackKey(Transform canvas, Toggle menuToggle)
        {
            var exit = Ui<ExitApplicationAndroid>("BackKey", canvas);
            exit.MenuToggle = menuToggle;
            // With a menu toggle no exit panel is built. The confirmation panel exists only for a
            // screen without one.
            if (menuToggle != null) return exit;
            exit.exitPanel = Ui("ExitPanel", canvas, false);
            Label("Question", exit.exitPanel.transform, "Press back again to exit.");
            Button("Cancel", exit.exitPanel.transform, "Cancel").onClick.AddPersistentListener(exit, "CancelExit");
            return exit;
        }

        // ---- the dev bench --------------------------------------------------------------------------------
        // The prefabs of the bench, which the inspector (`set`) names as it names scene objects.
        static readonly Dictionary<string, GameObject> benchAssets = new Dictionary<string, GameObject>();
        /// <summary>
        /// 36 indices: three per triangle, two triangles per face. They index the eight vertices
        /// built in DevBench.
        /// </summary>
        static readonly int[] cubeTriangles = { 1, 3, 7, 1, 7, 5, 0, 4, 6, 0, 6, 2, 2, 6, 7, 2, 7, 3, 0, 1, 5, 0, 5, 4, 4, 5, 7, 4, 7, 6, 0, 2, 3, 0, 3, 1 };

        [Scene("DevBench")]
        static void DevBench()
        {
            var cam = Add<Camera>("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            Label("Title", Ui("Canvas").transform);
            Go("Bench", null, false);
            Go("PanelA"); Go("PanelB", null, false);
            Go("Viewer");
            Go("Block", Go("Creation").transform).AddComponent<BoxCollider>();
            var shape = Go("Shape");
            shape.transform.position = new Vector3(0, -3, 0);
            // Vertex i takes its x, y and z from bits 0, 1 and 2 of i. Vertex 5 (binary 101) is
            // (0.5, -0.5, 0.5). The result is a unit cube centred on the object.
            var mesh = new Mesh { name = "cube", vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)).ToArray() };
            mesh.triangles = cubeTriangles;
            shape.AddComponent<MeshCollider>().sharedMesh = mesh;
            // An empty array rather than none, so the collider has no snap points.
            shape.AddComponent<ColliderSnapData>().snapDataPosition = new Vector3[0];
            // Rebuilding the scene replaces the prefabs rather than keeping those of an earlier
            // build.
            benchAssets.Clear();
            foreach (var name in new[] { "Cube", "Sphere", "Marker" })
                benchAssets[name] = Engine.Asset(() => Go(name));
            // Only Cube gets a collider, so a Collider field set to Sphere or Marker receives
            // null.
            benchAssets["Cube"].AddComponent<BoxCollider>();
            // what POIObject and BoundingBox act on: triggers and the kinematic bodies moved in and out of them
            Go("Label", Box("Signpost", Vector3.zero, true).transform);
            Box("Walker", new Vector3(5, 0, 0), false).tag = "Player";
            Box("BoundingBox", new Vector3(0, 10, 0), true);
            // The Crate body starts at the BoundingBox trigger's position, inside it.
            Box("Crate", new Vector3(0, 10, 0), false);
        }
        // A box trigger, or a body: a box collider with a kinematic Rigidbody.
        static GameObject Box(string name, Vector3 at, bool trigger)
        {
            var go = Go(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = trigger;
            // Triggers get no Rigidbody. Bodies are kinematic, so physics forces do not move them.
            if (!trigger) go.AddComponent<Rigidbody>().isKinematic = true;
            return go;
        }

        // add PATH Component: puts a script on an existing object
        [Command("add")]
        static void AddScript(string[] words)
        {
            GameSession.Find(words[0]).AddComponent(GameSession.Script(words[1]));
        }

        // set PATH active on|off            set PATH position X Y Z            set PATH Component.field VALUE...
        [Command("set")]
        static void Set(string[] words)
        {
            var go = GameSession.Find(words[0]);
            // Any word other than "on" deactivates the object.
            if (words[1] == "active") { go.SetActive(words[2] == "on"); return; }
            // Local position, relative to the parent.
            if (words[1] == "position") { go.transform.localPosition = (Vector3)Value(typeof(Vector3), words.Skip(2).ToArray()); return; }
            var parts = words[1].Split('.');
            // Matched on the type's short name, without namespace. The first matching component on
            // the object wins.
            var component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[0]);
            // GetField with only a name finds public fields, so private serialized fields and
            // properties cannot be set this way.
            var field = component?.GetType().GetField(parts[1]);
            if (field == null) throw new ArgumentException(go.name + " has no field " + words[1]);
            field.SetValue(component, Value(field.FieldType, words.Skip(2).ToArray()));
        }
        static object Value(Type type, string[] words)
        {
            // Parses word i; too few words throw.
            Func<int, float> n = i => float.Parse(words[i], CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                // an element takes as many words as its value: three for a vector, four (RGBA) for a colour
                int size = type.GetElementType() == typeof(Vector3) ? 3 : type.GetElementType() == typeof(Color) ? 4 : 1;
                // Integer division drops a trailing remainder. Seven words for a Vector3[] make
                // two elements, and the seventh word is ignored.
                var array = Array.CreateInstance(type.GetElementType(), words.Length / size);
                for (int i = 0; i < array.Length; i++) array.SetValue(Value(type.GetElementType(), words.Skip(i * size).Take(size).ToArray()), i);
                return array;
            }
            if (type == typeof(Vector3)) return new Vector3(n(0), n(1), n(2));
            // Alpha defaults to 1 when only three words are given.
            if (type == typeof(Color)) return new Color(n(0), n(1), n(2), words.Length > 3 ? n(3) : 1f);
            var text = string.Join(" ", words);
            GameObject asset;
            // A bench prefab name takes precedence over other conversions, but only for GameObject
            // and Component fields.
            if (benchAssets.TryGetValue(text, out asset) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                return type == typeof(GameObject) ? (object)asset : asset.GetComponent(type);
            return GameSession.Convert(text, type);
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;
using GamePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The network up: the connection check's host (google.com) answers from loopback.
    sealed class Network : IDisposable
    {
        readonly HttpListener server = new HttpListener();
        public Network()
        {
            // The port is random in 20000–39999, which makes clashes between runs less likely.
            int port = 20000 + new System.Random().Next(20000);
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Task.Run(() => { while (server.IsListening) try { var c = server.GetContext(); c.Response.StatusCode = 200; c.Response.Close(); } catch (Exception) { } });
            // Net.Resolve sends google.com to this listener; any other host stays unreachable.
            Environment.SetEnvironmentVariable("UNITY_HOSTS", "google.com=127.0.0.1:" + port);
        }
        /// <summary>
        /// Clearing UNITY_HOSTS makes every host unmapped again, which behaves as no network.
        /// </summary>
        public void Dispose() { server.Stop(); Environment.SetEnvironmentVariable("UNITY_HOSTS", null); }
    }

    public class EditorTests
    {
        /// <summary>
        /// Names of the first cube and the first sphere placed in a room (id000).
        /// </summary>
        const string Cube = "01_basicgeometry_01_cube_id000", Sphere = "01_basicgeometry_02_sphere_id000";

        // The content copied as a first start does, then the editor opened on a room of a signed-in user.
        // offline: a local room of a signed-out user; otherwise the room of a signed-in one.
        internal static Play Editor(string room = "-R1", Action before = null, bool offline = true)
        {
            // before is handed to Play; the tests use it to lay down server and local copies
            // before the room opens.
            var p = new Play("ContentDownload", before);
            OpenRoom(p, room, offline);
            return p;
        }
        internal static void OpenRoom(Play p, string room, bool offline)
        {
            Engine.RunOnMain(() =>
            {
                // The offline and single-player flags are set on the main thread before Main
                // loads, so the editor reads them when it starts.
                GameStatic.IsOffline = offline; GameStatic.IsSinglePlayer = true;
                Backend.Instance._GameDataModule.CurrentRoomID = room;
                SceneManager.LoadScene("Main");
            });
            Settle(p);
        }
        // Runs frames until the editor has loaded or shows its load error (the connection check takes real time).
        internal static void Settle(Play p)
        {
            // At most 100 rounds of 0.2 s game time plus 50 ms of real sleep each; if neither
            // condition is met, it returns anyway and the later asserts fail.
            for (int i = 0; i < 100; i++)
            {
                p.Run("wait 0.2");
                // GameObject.Find skips inactive objects, so a LoadingPanel that has been hidden
                // counts as loaded.
                if (!GameObject.Find("LoadingPanel") || GameObject.Find("LoadError/Panel")) return;
                System.Threading.Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Single quotes become double quotes so the JSON can be written inline; Wait blocks until
        /// the value is stored.
        /// </summary>
        internal static void Put(string path, string json) { FirebaseDatabase.DefaultInstance.RootReference.Child(path).SetRawJsonValueAsync(json.Replace('\'', '"')).Wait(); }
        internal static Transform T(string name) { return GameObject.Find(name).transform; }
        /// <summary>
        /// Strips " (Instance)" so that a copied material compares by its asset name.
        /// </summary>
        internal static string Mat(string name) { return T(name).GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)", ""); }
        static Vector3 Screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }
        internal static string Tap(Vector3 world) { var s = Screen(world); return "tap " + F(s.x) + " " + F(s.y); }
        // A drag from the object's screen point by dx, dy pixels.
        static string Drag(string path, float dx, float dy) { var s = Screen(GameSession.Find(path).transform.position); return "drag " + F(s.x) + " " + F(s.y) + " " + F(s.x + dx) + " " + F(s.y + dy); }
        /// <summary>
        /// Invariant culture with up to two decimals, e.g. 12.345f gives "12.35" and 3f gives "3".
        /// </summary>
        static string F(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
        // The placed blocks with their local transforms, as a text to compare.
        static string Creation(bool precise = false)
        {
            // Skips the first child and the selection holder tempTransform, and orders by name so
            // the text is stable; precise uses F4 so that undo steps compare exactly.
            return string.Join("\n", T("CreationHolder").Cast<Transform>().Skip(1).Where(t => t.name != "tempTransform").OrderBy(t => t.name)
                .Select(t => t.name + " " + t.localPosition.ToString(precise ? "F4" : "F1") + " " + t.localEulerAngles.ToString(precise ? "F4" : "F1") + " " + t.localScale.ToString(precise ? "F4" : "F1")));
        }
        /// <summary>
        /// The first tap places the default cube at the origin; the sphere is then chosen and
        /// placed at x = 4.
        /// </summary>
        static string[] PlaceCubeAndSphere() { return new[] { Tap(Vector3.zero), "click FavoriteSlots/01_basicgeometry_02_sphere", Tap(new Vector3(4, 0, 0)) }; }

        [Fact]
        public void ContentDownloadCopiesManifestButtonsBasicAndMaterialsOnce()
        {
            using (var p = new Play())
            {
                var ios = Path.Combine(Application.persistentDataPath, "Resources", "ios");
                Directory.CreateDirectory(Path.Combine(ios, "button"));
                File.WriteAllText(Path.Combine(ios, "button", "animals.drameren"), "item kept");
                p.Start("ContentDownload");
                foreach (var f in new[] { "ios", "button/basicgeometry.drameren", "button/mechanical.drameren", "basicgeometry/basic.drameren", "materials.drameren", "materials/button/colors.drameren" })
                    Assert.True(File.Exists(Path.Combine(ios, f)), f);
                Assert.False(Directory.Exists(Path.Combine(ios, "architectural")));
                Assert.Equal("item kept", File.ReadAllText(Path.Combine(ios, "button", "animals.drameren")));
                Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void OpeningARoomFromTheMenuLoadsSlotsMaterialsAndTheCreation()
        {
            using (new Network())
            using (var p = new Play("ContentDownload"))
            {
                string uid = FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("ann@example.com", "secret123").Result.UserId;
                Put("UserProfile/" + uid, "{'Name':'Ann'}");
                Put("DBrooms/-A1", "{'ID':'-A1','Name':'Castle','HostID':'" + uid + "','Mode':0,'FriendsID':[],'CreatedTime':'2020-01-01 10:00:00'}");
                // One cube at (2, 0.5, 0), turned 90° about y, twice as tall, in red bricks, as
                // asserted below.
                Put("build-data/-A1", "{'nameObject':['" + Cube + "'],'positionObject':[{'x':2,'y':0.5,'z':0}],'rotationObject':[{'x':0,'y':90,'z':0}],'sizeObject':[{'x':1,'y':2,'z':1}],'materialNameObject':['02_bricks_bricks-red'],'SaveTime':'2020-01-01 10:00:00'}");
                Engine.RunOnMain(() => SceneManager.LoadScene("MenuProfile"));
                p.Run("wait 1", "click -A1");
                Settle(p);
                Assert.Equal("Main", SceneManager.GetActiveScene().name);
                Assert.Contains("01_animals_01_cat  image 01_animals_01_cat", p.Show("FavoriteSlots"));
                Assert.Contains("02_bricks_bricks-red", p.Show("MaterialContainer"));
                Assert.Equal(Cube + " (2.0, 0.5, 0.0) (0.0, 90.0, 0.0) (1.0, 2.0, 1.0)", Creation());
                Assert.Equal("02_bricks_bricks-red", Mat(Cube));
                Assert.Contains("LoadingPanel  (inactive)", p.Show("LoadingPanel"));
            }
        }

        static string Build(float x, string time)
        {
            // x goes in with the current culture; the whole numbers used here give the same text
            // in any culture.
            return ("{'nameObject':['" + Cube + "'],'positionObject':[{'x':" + x + ",'y':0.5,'z':0}],'rotationObject':[{'x':0,'y':0,'z':0}],"
                + "'sizeObject':[{'x':1,'y':1,'z':1}],'materialNameObject':['null'],'SaveTime':'" + time + "'}").Replace('\'', '"');
        }
        /// <summary>
        /// The server and local copies differ in x and SaveTime, so the loaded x shows which copy
        /// won.
        /// </summary>
        internal static void Copies(string room, float serverX, string serverTime, float localX, string localTime)
        {
            Put("build-data/" + room, Build(serverX, serverTime));
            var dir = Path.Combine(Application.persistentDataPath, "Resources", "localData");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, room + ".txt"), Build(localX, localTime));
        }

        [Fact]
        public void TheNewerOfLocalCopyAndServerLoadsAndNoCopyOfflineShowsTheError()
        {
            using (new Network())
            {
                // Local copy newer (June over May): local x 3 loads and is written to the server.
                using (var p = Editor("-R2", () => Copies("-R2", 1, "2021-05-01 10:00:00", 3, "2021-06-01 10:00:00"), false))
                {
                    Assert.Equal(3f, T(Cube).localPosition.x);
                    Assert.Equal(3, (double)p.Db("build-data/-R2/positionObject/0/x"));
                }
                // Server copy newer (July over June): server x 1 loads.
                using (var p = Editor("-R3", () => Copies("-R3", 1, "2021-07-01 10:00:00", 3, "2021-06-01 10:00:00"), false))
                    Assert.Equal(1f, T(Cube).localPosition.x);
                // A server copy with an empty SaveTime loses to the local one.
                using (var p = Editor("-R5", () => Copies("-R5", 1, "", 3, "2021-06-01 10:00:00"), false))
                    Assert.Equal(3f, T(Cube).localPosition.x);
            }
            // Outside Network no host answers, so with no copy of the room the load error shows.
            using (var p = Editor("-R4", null, false))
            {
                Assert.Contains("\"Error while loading project. Check your internet connection and try again.\"", p.Show("LoadError"));
                p.Run("click LoadError/Panel/OK");
                Assert.Equal("MenuProfile", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void WithoutTheMaterialsBundleTheRoomStillOpensWithItsSlotsAndTheMaterialsListOnceItIsBack()
        {
            using (var p = new Play("ContentDownload"))
            {
                // The materials bundle is removed after the content copy; the room then opens
                // offline from a file in localFiles.
                string bundle = Path.Combine(DataManager.current.saveDataPath, "ios", "materials.drameren"), local = Path.Combine(DataManager.current.saveDataPath, "localFiles");
                File.Delete(bundle);
                File.WriteAllText(Path.Combine(local, "-M1.txt"), Build(2, "2021-01-01 10:00:00"));
                OpenRoom(p, "-M1", true);
                Assert.Contains("LoadingPanel  (inactive)", p.Show("LoadingPanel"));
                Assert.Equal(new Vector3(2, 0.5f, 0), T(Cube).localPosition);
                Assert.Equal("01_basicgeometry_02_sphere", T("FavoriteSlots").GetChild(1).name);
                p.Run("click FavoriteSlots/01_basicgeometry_02_sphere", Tap(new Vector3(-3, 0, 0)));
                Assert.Contains("\"SPHERE\"", p.Show("NameOfComponent"));
                Assert.NotNull(GameObject.Find(Sphere));
                // Once the bundle is copied back from the server path, opening a category lists
                // its materials.
                File.Copy(Path.Combine(new Uri(DataManager.current.serverPath).LocalPath, "ios", "materials.drameren"), bundle);
                p.Run("click MaterialCategories/colors");
                Assert.Equal(new[] { "01_colors_red", "02_colors_blue" }, T("MaterialContainer").Cast<Transform>().Select(t => t.name));
            }
        }

        [Fact]
        public void TappingTheWorldOrABlockPlacesTheChosenItemAgainstTheFace()
        {
            using (var p = Editor())
            {
                // The second tap hits the top face of the cube (centre y 0.5, height 1), so the
                // sphere lands at y 1.5.
                p.Run(Tap(Vector3.zero), "click FavoriteSlots/01_basicgeometry_02_sphere", Tap(new Vector3(0, 1, 0)));
                Assert.Equal(Cube + " (0.0, 0.5, 0.0) (0.0, 0.0, 0.0) (1.0, 1.0, 1.0)\n" + Sphere + " (0.0, 1.5, 0.0) (0.0, 0.0, 0.0) (1.0, 1.0, 1.0)", Creation());
                Assert.Equal("01_bricks_bricks-payne-grey", Mat(Cube));
                Assert.Equal("02_bricks_bricks-red", Mat(Sphere));
                // One undo entry for each placement.
                Assert.Equal(2, EditorManager.current.undoRedoData.Count);
            }
        }

        [Fact]
        public void TapsRectangleAndSelectAllSelectAndDoneDeselects()
        {
            using (var p = Editor())
            {
                p.Run(PlaceCubeAndSphere());
                var selection = UnityEngine.Object.FindObjectOfType<TransformObject>().SelectedList;
                // Taps aim at block centres (y 0.5); selected blocks move under tempTransform and
                // get an Outline.
                p.Run("click SelectMode", Tap(new Vector3(0, 0.5f, 0)), Tap(new Vector3(4, 0.5f, 0)));
                Assert.Equal(new[] { Cube, Sphere }, selection.Select(g => g.name));
                Assert.Equal("tempTransform", T(Cube).parent.name);
                Assert.NotNull(T(Cube).GetComponent<cakeslice.Outline>());
                // Tapping a selected block again deselects it.
                p.Run(Tap(new Vector3(0, 0.5f, 0)));
                Assert.Equal(new[] { Sphere }, selection.Select(g => g.name));
                p.Run("click Done", "click SelectAll");
                Assert.Equal(2, selection.Count);
                p.Run("click Done");
                Assert.Empty(selection);
                Assert.Equal("CreationHolder", T(Cube).parent.name);
                var s = Screen(new Vector3(4, 0.5f, 0));
                // A rectangle of ±60 px around the sphere's screen point leaves the cube, 4 units
                // away, outside.
                p.Run("toggle RectSelect on", "drag " + F(s.x - 60) + " " + F(s.y - 60) + " " + F(s.x + 60) + " " + F(s.y + 60));
                Assert.Equal(new[] { Sphere }, selection.Select(g => g.name));
            }
        }

        [Fact]
        public void GizmoHandlesMoveScaleRotateAndFlipTheSelection()
        {
            using (var p = Editor())
            {
                // The expected numbers depend on pixel drags through the starting camera with snap
                // on; if the camera changes, so do they.
                p.Run(Tap(Vector3.zero), "click SelectMode", Tap(new Vector3(0, 0.5f, 0)), "toggle Snap on", "toggle Move on");
                p.Run(Drag("MoveGizmo/x", 200, 0), "toggle Move off", "toggle Scale on");
                Assert.Equal(new Vector3(2, 1, 0), T(Cube).position);
                p.Run(Drag("ScaleGizmo/x", 150, 0), "toggle Scale off", "toggle Rotate on");
                var turn = Drag("RotateGizmo/y", 0, 300);
                p.Run(turn, turn, "toggle Rotate off", "click FlipZ", "click Done");
                var t = T(Cube);
                Assert.Equal("CreationHolder", t.parent.name);
                Assert.Equal(new Vector3(2, 1, 0), t.localPosition);
                Assert.Equal(135f, t.localEulerAngles.y, 3);
                // Absolute values are used because a flip negates a scale component; a negative
                // x*z product shows that exactly one axis is flipped.
                Assert.Equal("(3.0, 1.0, 1.0)", new Vector3(Mathf.Abs(t.localScale.x), t.localScale.y, Mathf.Abs(t.localScale.z)).ToString());
                Assert.True(t.localScale.x * t.localScale.z < 0, "flipped");
            }
        }

        [Fact]
        public void DuplicateCopiesTheSelectionAndDeleteAsksFirst()
        {
            using (var p = Editor())
            {
                p.Run(Tap(Vector3.zero), "click SelectMode", Tap(new Vector3(0, 0.5f, 0)), "click Duplicate", "click Done");
                // The copy takes the next id (id001) and sits one unit left of the original.
                const string copy = "01_basicgeometry_01_cube_id001";
                Assert.Equal(new Vector3(-1, 0.5f, 0), T(copy).localPosition);
                Assert.Equal(Mat(Cube), Mat(copy));
                p.Run(Tap(new Vector3(-1, 0.5f, 0)), "click Delete");
                Assert.Contains("\"Delete selection?\"", p.Show("ConfirmationWindow"));
                // No keeps the block; Delete is then clicked again and confirmed with Yes.
                p.Run("click ConfirmationWindow/Panel/No", "click Delete", "click ConfirmationWindow/Panel/Yes", "click Done");
                Assert.Null(GameObject.Find(copy));
                Assert.NotNull(GameObject.Find(Cube));
            }
        }

        [Fact]
        public void UndoAndRedoRestoreEachStepExactly()
        {
            using (var p = Editor())
            {
                // Snapshots start with the empty creation, and one more is added after each step.
                var steps = new System.Collections.Generic.List<string> { Creation(true) };
                Action<string[]> step = lines => { p.Run(lines); steps.Add(Creation(true)); };
                Action<string, string, float> handle = (gizmo, axis, dy) =>
                {
                    p.Run(Tap(T(Cube).position), "toggle " + gizmo + " on");
                    // A handle with dy 0 is dragged 150 px sideways; otherwise it is dragged dy px
                    // upwards.
                    step(new[] { Drag(gizmo + "Gizmo/" + axis, dy == 0 ? 150 : 0, dy), "toggle " + gizmo + " off", "click Done" });
                };
                step(new[] { Tap(Vector3.zero) });
                step(new[] { "click FavoriteSlots/01_basicgeometry_02_sphere", Tap(new Vector3(4, 0, 0)), "click SelectMode" });
                handle("Move", "x", 0);
                handle("Rotate", "y", 120);
                handle("Scale", "y", 150);
                foreach (var action in new[] { new[] { "click FlipX" }, new[] { "click Duplicate" }, new[] { "click Delete", "click ConfirmationWindow/Panel/Yes" } })
                    step(new[] { Tap(T(Cube).position) }.Concat(action).Concat(new[] { "click Done" }).ToArray());
                // Every snapshot differs from the others, so each undo and redo is visible in the
                // text.
                Assert.Equal(steps.Count, steps.Distinct().Count());
                // The first snapshot has no undo entry, so there is one entry fewer than
                // snapshots.
                Assert.Equal(steps.Count - 1, EditorManager.current.undoRedoData.Count);
                // Undo walks back from the second-to-last snapshot; redo then walks forward to the
                // last.
                for (int i = steps.Count - 2; i >= 0; i--) { p.Run("click Undo"); Assert.Equal(steps[i], Creation(true)); }
                for (int i = 1; i < steps.Count; i++) { p.Run("click Redo"); Assert.Equal(steps[i], Creation(true)); }
            }
        }

        [Fact]
        public void SaveWritesTheLocalFileAndBuildDataAndReopeningShowsTheSameCreation()
        {
            using (new Network())
            using (var p = Editor("-S1", null, false))
            {
                p.Run(PlaceCubeAndSphere());
                p.Run("click SelectMode", Tap(new Vector3(0, 0.5f, 0)), "toggle Snap on", "toggle Move on");
                p.Run(Drag("MoveGizmo/x", 200, 0), "click Save");
                string saved = Creation(true);
                var local = JsonUtility.FromJson<GameSaveManager>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Resources", "localData", "-S1.txt")));
                // The local save lists the sphere before the cube, each with its material at the
                // same index.
                Assert.Equal(new[] { Sphere, Cube }, local.nameObject);
                Assert.Equal(new[] { "02_bricks_bricks-red", "01_bricks_bricks-payne-grey" }, local.materialNameObject);
                Assert.Equal(local.SaveTime, (string)p.Db("build-data/-S1/SaveTime"));
                Assert.Equal(local.positionObject[0].x, (double)p.Db("build-data/-S1/positionObject/0/x"));
                Assert.StartsWith("file://", (string)p.Db("DBrooms/-S1/thumbnail"));
                p.Run("click SaveAndExit");
                Assert.Equal("MenuProfile", SceneManager.GetActiveScene().name);
                OpenRoom(p, "-S1", false);
                Assert.Equal(saved, Creation(true));
                Assert.Equal("02_bricks_bricks-red", Mat(Sphere));
            }
        }

        [Fact]
        public void APaintedWallKeepsItsPaintThroughRedoAndSaveAndReopen()
        {
            using (var p = Editor("-S2"))
            {
                // The second wall is placed after painting and goes through undo and redo before
                // Save; reopening offline reads the local save.
                p.Run("click FavoriteSlots/01_architectural_01_wall", Tap(Vector3.zero), "click SelectMode", Tap(new Vector3(0, 0.5f, 0)), "click MaterialCategories/bricks",
                    "click MaterialContainer/02_bricks_bricks-red", "click Done", "click CreateMode", Tap(new Vector3(3, 0, 0)), "click Undo", "click Redo", "click Save");
                OpenRoom(p, "-S2", true);
                Assert.Equal("02_bricks_bricks-red", Mat("01_architectural_01_wall_id000"));
                Assert.Equal("02_bricks_bricks-red", Mat("01_architectural_01_wall_id001"));
            }
        }

        [Fact]
        public void ViewGizmoSetsTopAndFrontAndGesturesOrbitPanAndZoom()
        {
            using (var p = Editor())
            {
                var cam = Camera.main.transform;
                // A one-finger 200 px drag orbits the camera, which keeps height 10 and distance
                // 10 while turning to yaw 40.
                p.Run("drag 540 960 740 960");
                Assert.Equal(10f, cam.position.y, 3);
                Assert.Equal(40f, cam.eulerAngles.y, 3);
                Assert.Equal(10f, new Vector2(cam.position.x, cam.position.z).magnitude, 3);
                var orbit = cam.position;
                p.Run("drag2 540 960 640 960");
                // A 100 px two-finger drag pans the camera 2 units against its right vector.
                Assert.Equal(-2f, Vector3.Dot(cam.position - orbit, cam.right), 3);
                var pan = cam.position;
                p.Run("pinch 540 960 200 600");
                Assert.True(Vector3.Dot(cam.position - pan, cam.forward) > 1f, "zoomed in");
                // Twenty long pans stop at 50 units out on x or z.
                for (int i = 0; i < 20; i++) p.Run("drag2 940 960 140 960");
                Assert.Equal(50f, Mathf.Max(Mathf.Abs(cam.localPosition.x), Mathf.Abs(cam.localPosition.z)), 3);
                for (int i = 0; i < 5; i++) p.Run("drag2 540 160 540 1760"); // panned down, the camera stops above the ground
                Assert.Equal(1f, cam.localPosition.y, 3);
                // The view gizmo is drawn by UICamera, so its tap point comes from that camera.
                var top = GameObject.Find("UICamera").GetComponent<Camera>().WorldToScreenPoint(T("viewGizmoY").position);
                p.Run("click SelectMode", "tap " + F(top.x) + " " + F(top.y));
                Assert.Equal("(0.0, 7.0, 0.0) (90.0, 0.0, 0.0)", cam.position + " " + cam.eulerAngles);
                Assert.True(Camera.main.orthographic);
                Assert.Contains("\"Top\"", p.Show("ViewMode"));
                p.Run("call ViewGizmo ViewGizmo.SetView viewGizmoZ");
                Assert.Equal("(0.0, 0.0, 7.5) (0.0, 180.0, 0.0)", cam.position + " " + cam.eulerAngles);
                Assert.Contains("\"Front\"", p.Show("ViewMode"));
                // Any orbit drag leaves the Top or Front view and turns perspective back on.
                p.Run("drag 540 960 740 960");
                Assert.Contains("\"Perspective\"", p.Show("ViewMode"));
                Assert.False(Camera.main.orthographic);
            }
        }
    }
}

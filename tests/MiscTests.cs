using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class MiscTests
    {
        /// <summary>
        /// Passes while the two points lie within 1e-4 units of each other; the failure message
        /// prints both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual); }

        [Fact]
        public void MusicAndEffectsStartStopAndMuteEvenBeforeTheFirstSound()
        {
            using (var p = new Play("LoginScene"))
            {
                // Muting effects before any sound has played still applies: the click starts at
                // volume 0, while the music keeps its own 0.8.
                p.Run("call SoundManager SoundManager.SetMuteSFX true", "call SoundManager SoundManager.PlayBGM theme 0.8",
                    "call SoundManager SoundManager.PlaySFX click");
                Assert.Contains("BGM theme  audio theme playing loop volume 0.8", p.Show("SoundManager"));
                Assert.Contains("SFX click  audio click playing volume 0\n", p.Show("SoundManager"));
                // Muting the music drops its volume to 0 but leaves it playing.
                p.Run("call SoundManager SoundManager.SetMuteSFX false", "wait 1", "call SoundManager SoundManager.PlaySFX place 0.5 true",
                    "call SoundManager SoundManager.SetMuteBGM true");
                var shown = p.Show("SoundManager");
                Assert.Contains("BGM theme  audio theme playing loop volume 0\n", shown);
                // the one-shot click had ended, so its source plays the looping effect now
                Assert.Contains("SFX place  audio place playing loop volume 0.5", shown);
                Assert.DoesNotContain("SFX click", shown);
                // Unmuting gives the music back its 0.8 rather than leaving it at 0. Stopping
                // keeps each source's loop flag and volume.
                p.Run("call SoundManager SoundManager.SetMuteBGM false", "call SoundManager SoundManager.StopSFXByClipName place", "call SoundManager SoundManager.StopBGM");
                Assert.Contains("BGM theme  audio theme stopped loop volume 0.8", p.Show("SoundManager"));
                Assert.Contains("SFX place  audio place stopped loop volume 0.5", p.Show("SoundManager"));
            }
        }

        [Fact]
        public void TutorialPanelPlaysEachVideoInTurnAndShowsItsOverlayAgain()
        {
            using (var p = new Play("MenuProfile"))
            {
                // Opening the panel plays the click effect and starts the first of the three
                // videos.
                p.Run("click Tutorial");
                Assert.Contains("SFX click  audio click", p.Show("SoundManager"));
                Assert.EndsWith("/Tutorial/place.mp4 playing\n", p.Show("TutorialPanel/Video"));
                Assert.Contains("\"Choose an item and tap the world to place it.\"", p.Show("TutorialPanel/Description"));
                // After 2 seconds the second clip plays. After 4 more the third clip is shown,
                // without the playing state.
                p.Run("wait 2");
                Assert.EndsWith("/Tutorial/move.mp4 playing\n", p.Show("TutorialPanel/Video"));
                p.Run("wait 4");
                Assert.EndsWith("/Tutorial/paint.mp4\n", p.Show("TutorialPanel/Video"));
                p.Run("click Close");
                // GameObject.Find returns only active objects, so this checks that Close leaves no
                // active overlay, and the next click shows it again.
                Assert.False(GameObject.Find("TutorialOverlay"));
                p.Run("click Tutorial");
                Assert.True(GameObject.Find("TutorialOverlay"));
            }
        }

        [Fact]
        public void OfflineBannerAppearsAndItsRetryRemovesItOnceTheConnectionAnswers()
        {
            // Binding to port 0 makes the system pick a free port. Its number is read and the
            // listener released, so the server below can take it later.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start(); int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
            using (var p = new Play("LoginScene"))
            {
                // set after the start, so that the player's own servers keep their hosts
                var hosts = Environment.GetEnvironmentVariable("UNITY_HOSTS");
                // The new mapping is appended to the existing hosts. Nothing listens on the port
                // yet, so the connectivity check gets no answer.
                Environment.SetEnvironmentVariable("UNITY_HOSTS", hosts + ",8.8.8.8=127.0.0.1:" + port);
                var server = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    // The banner appears within 7 seconds of the failed check.
                    Assert.Contains("Offline", p.Run("wait 7"));
                    Assert.Contains("Message  \"No internet connection.\"", p.Show("ConnectionOffline"));
                    // The server starts only before Retry, so the retry is the first check that
                    // gets an answer.
                    server.Start();
                    p.Run("click ConnectionOffline/Panel/Box/Retry");
                    Assert.Null(GameObject.Find("ConnectionOffline"));
                }
                finally { server.Stop(); Environment.SetEnvironmentVariable("UNITY_HOSTS", hosts); }
            }
        }

        [Fact]
        public void AnalyticsRecordsEachSceneOpenedInItsSession()
        {
            using (var p = new Play())
            {
                // Both statics must be set before LoadingScene starts, since it reads them to open
                // ExplorePage as a single scene.
                GameStatic.NextScene = "ExplorePage";
                GameStatic.LoadingType = "single";
                p.Start("LoadingScene");
                // Stopping the session writes the closing line, so the file can be compared whole.
                p.Session.Stop();
                // the first scene is open before Analytics starts listening, as in Unity
                Assert.Equal("session start\nscreen ExplorePage\nsession stop\n", File.ReadAllText(Path.Combine(p.Data, "persistent", "analytics.txt")));
            }
        }

        [Fact]
        public void BackKeyAsksBeforeQuittingOnAMenuAndDeselectsInTheEditor()
        {
            using (var p = new Play("MenuProfile"))
            {
                p.Run("key Escape");
                Assert.Contains("Question  \"Press back again to exit.\"", p.Show("ExitPanel"));
                // Cancel closes the panel. The next press opens it again, and a second press
                // straight after it does not quit yet.
                p.Run("click Cancel", "key Escape", "key Escape");
                Assert.True(GameObject.Find("ExitPanel") && !Application.isQuitting);
                // A press once 1.1 seconds have passed does quit.
                p.Run("wait 1.1", "key Escape");
                Assert.True(Application.isQuitting);
            }
            using (var p = EditorTests.Editor())
            {
                // The block on the ground is selected and the picker is turned off, so Escape has
                // both to undo.
                p.Run(EditorTests.Tap(Vector3.zero), "click SelectMode", EditorTests.Tap(new Vector3(0, 0.5f, 0)), "toggle ObjectPicker off");
                Assert.NotEmpty(Object.FindObjectOfType<TransformObject>().SelectedList);
                // In the editor, Escape clears the selection and turns the picker back on; it
                // never asks about quitting.
                p.Run("key Escape");
                Assert.Empty(Object.FindObjectOfType<TransformObject>().SelectedList);
                Assert.Contains("ObjectPicker  on", p.Show("ObjectPicker"));
                Assert.Null(GameObject.Find("ExitPanel"));
            }
        }

        [Fact]
        public void DevScriptsSpawnedOnTheBenchDoTheirWork()
        {
            using (var p = new Play("DevBench"))
            {
                Assert.Equal("click", p.Run("spawn testClick", "tap 10 10").Trim());
                Assert.Equal("UINameChecker", p.Run("spawn UINameChecker", "click UINameChecker").Trim());
                // Bench is switched on only after every field is set, so the scripts' OnEnable
                // sees the final values. closeGameObjectOnDisable is set with no value, so it is
                // left empty.
                p.Run("spawn testlighting Bench", "set testlighting testlighting.colorsize 0.2 0.3 0.4",
                    "spawn OpenOrCloseOtherGameObject Bench",
                    "set OpenOrCloseOtherGameObject OpenOrCloseOtherGameObject.openGameObjectOnEnable PanelB",
                    "set OpenOrCloseOtherGameObject OpenOrCloseOtherGameObject.closeGameObjectOnEnable PanelA",
                    "set OpenOrCloseOtherGameObject OpenOrCloseOtherGameObject.OpenGameObjectOnDisable PanelA",
                    "set OpenOrCloseOtherGameObject OpenOrCloseOtherGameObject.closeGameObjectOnDisable",
                    "spawn pinchzoomrotate Bench", "set pinchzoomrotate pinchzoomrotate.TitleText Title",
                    "set pinchzoomrotate pinchzoomrotate.ObjectCreate Cube Sphere", "set pinchzoomrotate pinchzoomrotate.ParentObject Viewer",
                    "set pinchzoomrotate pinchzoomrotate.objEdit Viewer", "set pinchzoomrotate pinchzoomrotate.axis y",
                    "set Bench active on", "call pinchzoomrotate pinchzoomrotate.NextObject", "drag 500 900 530 900");
                // The three colour values set on testlighting become the ambient colour, with
                // alpha 1.
                Assert.Contains("ambient RGBA(0.200, 0.300, 0.400, 1.000)", p.Show());
                // On enable, PanelB opens and PanelA closes.
                Assert.True(GameObject.Find("PanelB") && !GameObject.Find("PanelA"));
                // NextObject moves from Cube to Sphere and puts the new object's name in the
                // title.
                Assert.Contains("Title  \"Sphere\"", p.Show());
                Assert.Contains("Viewer\n    Sphere(Clone)", p.Show());
                // The drag runs from x 500 to 530, 30 pixels. The y angle reads 330, that is -30
                // degrees.
                Assert.Equal(330f, GameObject.Find("Viewer").transform.eulerAngles.y, 2);
                p.Run("set Bench active off");
                // On disable, PanelA opens again. The close list is empty, so PanelB stays open.
                Assert.True(GameObject.Find("PanelA") && GameObject.Find("PanelB"));

                // getFace writes the snap data of the mesh's faces; testraycast snaps blocks onto faces and boxes
                var faces = p.Run("spawn getFace", "set getFace getFace.gm Marker", "set getFace getFace.parent Creation", "tap 540 480");
                Assert.Contains("10 = 36 normal 0", faces);
                Assert.Contains("  obj11", p.Show("Shape"));
                var snap = GameObject.Find("Shape").GetComponent<ColliderSnapData>();
                // Face 10's snap point, compared with the Near tolerance.
                Near(new Vector3(-1f / 6, 1f / 6, -0.5f), snap.snapDataPosition[10]);
                p.Run("set getFace active off", "spawn testraycast", "set testraycast testraycast.perfab Cube",
                    "set testraycast testraycast.parentt Creation", "tap 540 480", "tap 540 960", "tap 540 960");
                var placed = GameObject.Find("Creation").GetComponentsInChildren<BoxCollider>();
                // Creation's own collider plus one block for each of the three taps.
                Assert.Equal(4, placed.Length);
                Near(new Vector3(-1f / 6, -3 + 1f / 6, -1f), placed[1].transform.position);
                // The repeated tap at 540 960 hits the block just placed, so the next one sits one
                // unit further along -z, at z -2.
                Near(new Vector3(0, 0, -1), placed[2].transform.position);
                Near(new Vector3(0, 0, -2), placed[3].transform.position);
            }
        }

        [Fact]
        public void BenchKeysBeforeAnyDataAreHarmlessAndOneSideItemsFaceWhereTheyArePut()
        {
            using (var p = new Play("DevBench"))
            {
                // U before any mesh is edited; S when the bundle is not there
                Assert.DoesNotContain("Exception", p.Run("spawn getFace", "key U", "set getFace active off",
                    "spawn testShareMaterial", "set testShareMaterial testShareMaterial.mat", "key S"));
                // snap data set by hand (a vector array), an item snapped onto a face, then one put on it unsnapped
                string faces = string.Concat(Enumerable.Repeat(" 0 0 -0.5", 12));
                p.Run("set Shape ColliderSnapData.snapDataPosition" + faces, "set Shape ColliderSnapData.snapDataRotation" + faces.Replace("-0.5", "0"),
                    "add Walker ColliderSnapData", "set Walker ColliderSnapData.oneSideSnap true", "set Walker ColliderSnapData.sideLength 1",
                    "spawn testraycast", "set testraycast testraycast.perfab Walker", "set testraycast testraycast.parentt Creation",
                    "tap 540 400", "set testraycast testraycast.snap false", "tap 540 400");
                Assert.Empty(Engine.Errors);
                var placed = GameObject.Find("Creation").GetComponentsInChildren<Rigidbody>();
                // Snapped onto the face, the walker sits one unit in front of the shape. With
                // snapping off, it still lands at z -2.
                Near(new Vector3(0, -3, -1), placed[0].transform.position);
                Assert.Equal(-2f, placed[1].transform.position.z, 4);
                // With oneSideSnap, both placed items keep facing +z, snapped or not.
                foreach (var item in placed) Near(Vector3.forward, item.transform.forward);
            }
        }

        [Fact]
        public void SignpostShowsItsLabelToTheWalkerACrateLeavingTheBoundsIsSentAwayAndTheCompassFollowsTheCamera()
        {
            using (var p = new Play("DevBench"))
            {
                // Setting the walker first at the sign and then 5 units away leaves the label
                // hidden.
                p.Run("add Signpost POIObject", "set Signpost POIObject.Child Label", "spawn Compass Canvas",
                    "set Walker position 0 0 0", "set Walker position 5 0 0");
                Assert.DoesNotContain("Label", p.Show("Signpost"));
                p.Run("set Walker position 0 0 0");
                Assert.Contains("Label", p.Show("Signpost"));
                // A crate set at y 12 lies outside the bounds and is moved to (0, 60, 0).
                Assert.Contains("world (0, 60, 0)", p.Run("add Crate BoundingBox", "set Crate position 0 12 0", "where Crate"));
                // Unity objects are touched only on the main thread, so the camera is turned
                // through RunOnMain.
                Engine.RunOnMain(() => Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0));
                p.Run("wait 0.1");
                // The compass's z angle follows the camera's yaw of 90.
                Assert.Equal(90f, GameObject.Find("Compass").transform.eulerAngles.z, 1);
            }
        }

        [Fact]
        public void DevScriptsLoadTheirBundlesAndSeedItemData()
        {
            using (var p = new Play())
            {
                // Every bundle and list must be in place before DevBench starts, because the dev
                // scripts read them when spawned.
                Directory.CreateDirectory(Path.Combine(p.Data, "data/StreamingAssets/Resources"));
                // Items and prices pair up by position: cube costs 10 and bricks-red costs 5.
                p.File("data/StreamingAssets/listItem.txt", "01_basicgeometry_01_cube,02_bricks_bricks-red");
                p.File("data/StreamingAssets/listPrice.txt", "10,5");
                p.File("data/StreamingAssets/testgetitem.drameren", "item testgetitem");
                p.File("data/StreamingAssets/Resources/first.drameren", "button cube-button\nprefab first AssetBundleManager buttonComponent=cube-button");
                p.File("data/StreamingAssets/Resources/second.drameren", "button sphere-button\nprefab second AssetBundleManager buttonComponent=sphere-button");
                p.File("data/StreamingAssets/Resources/basicGeometry22.drameren", "material red 1 0 0\nitem cube\nprefab basicGeometry AssetBundleManager material=red component=cube");
                p.Start("DevBench");
                // Pressing S twice makes two clones from the bundle.
                var printed = p.Run("spawn InputItemData", "spawn testGetItem", "spawn testasset Bench", "set testasset testasset.data first second", "set Bench active on",
                    "spawn testShareMaterial", "set testShareMaterial testShareMaterial.mat", "set testShareMaterial testShareMaterial.parrr Creation", "key S", "key S");
                Assert.Equal("cube", (string)p.Db("ItemData/01_basicgeometry_01_cube/DisplayName"));
                Assert.Equal("10", (string)p.Db("ItemData/01_basicgeometry_01_cube/Coin"));
                Assert.Equal(1, (int)p.Db("ItemData/02_bricks_bricks-red/Type"));
                Assert.Equal("testgetitem", Object.FindObjectOfType<testGetItem>().testPrefab.name);
                Assert.Contains("cube-button\nsphere-button\ncube-button\nada material", printed);
                var clones = GameObject.Find("Creation").GetComponentsInChildren<MeshRenderer>();
                Assert.Equal(2, clones.Length);
                // Both clones hold the same material instance, not equal copies.
                Assert.Same(clones[0].sharedMaterial, clones[1].sharedMaterial);
            }
        }
    }
}

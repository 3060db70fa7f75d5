using System;
using System.IO;
using GamePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Vuforia;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// End-to-end checks of sharing, viewing in 3D and the AR and VR modes, all on one device
    /// signed in as u1 whose room is r1.
    /// </summary>
    public class ShareARTests
    {
        const string Cube = "01_basicgeometry_01_cube_id000";
        /// <summary>
        /// Single quotes stand in for double quotes and are swapped before writing, so no value
        /// here may contain an apostrophe; CUBE is replaced by the Cube id.
        /// </summary>
        const string Records = @"{'.auth':{'u1':{'email':'ann@example.com'}},'UserProfile':{'u1':{'Name':'Ann','Username':'annie'}},'usernames':{'annie':'u1'},
 'DBrooms':{'r1':{'ID':'r1','Name':'Castle','HostID':'u1','Mode':0,'CreatedTime':'2020-01-01 10:00:00','thumbnail':''}},'explore-featured':{'f1':{'project-id':'r1'}},
 'build-data':{'r1':{'nameObject':['CUBE'],'positionObject':[{'x':2,'y':0.5,'z':0}],'rotationObject':[{'x':0,'y':0,'z':0}],'sizeObject':[{'x':1,'y':1,'z':1}],'materialNameObject':['null'],'SaveTime':'2020-01-01 10:00:00'}}}";

        // Ann signed in on a device that has copied the content, online, at `scene` (Main opens her room r1).
        static Play Device(string scene)
        {
            var p = new Play(null, null);
            // The firebase folder must exist before the auth file is written into it.
            Directory.CreateDirectory(Path.Combine(p.Data, "persistent", "firebase"));
            p.File("persistent/firebase/auth-user.txt", "u1");
            p.File("persistent/PlayerPrefs.json", "{\"FirebaseID\":\"u1\"}");
            // All files are written before Start so the game finds them at startup.
            p.File("db.json", Records.Replace('\'', '"').Replace("CUBE", Cube));
            p.Start("ContentDownload");
            Engine.RunOnMain(() =>
            {
                // Scene loads and game state go through the main thread, and the flags are set
                // before the load so the scene starts with them.
                GameStatic.IsOffline = false; GameStatic.IsSinglePlayer = true;
                Backend.Instance._GameDataModule.CurrentRoomID = "r1";
                SceneManager.LoadScene(scene);
            });
            Settle(p);
            return p;
        }
        // Runs frames until the loading panel has gone (the connection check takes real time).
        static void Settle(Play p)
        {
            // At least three rounds run even if the panel has not appeared yet, and at most 100
            // (about 25 s). GameObject.Find skips inactive objects, so a hidden panel counts as
            // gone. On timeout it returns quietly and the next assert fails.
            for (int i = 0; i < 100 && (i < 3 || GameObject.Find("LoadingPanel")); i++) { p.Run("wait 0.2"); System.Threading.Thread.Sleep(50); }
        }
        static Transform T(string name) { return GameObject.Find(name).transform; }
        /// <summary>
        /// Checks the renderer, not whether the object is active: hidden objects still exist and
        /// keep their transform.
        /// </summary>
        static bool Shown(string name) { return T(name).GetComponent<Renderer>().enabled; }
        static readonly string[] ShareWithCover = { "toggle Share on", "click Capture", "click UseCover", "type Description A castle by the sea" };

        [Fact]
        public void SharingPubliclyPublishesTheRoomWithItsCoverAndItShowsOnTheCreatorsPage()
        {
            using (new Network())
            using (var p = Device("Main"))
            {
                p.Run(ShareWithCover);
                // Privacy index 1 is public; the private test leaves the default.
                p.Run("select Privacy 1", "click Publish");
                Assert.True((bool)p.Db("DBrooms/r1/Published"));
                Assert.Equal("A castle by the sea", (string)p.Db("DBrooms/r1/Description"));
                var cover = (string)p.Db("DBrooms/r1/PublishedThumbnail");
                Assert.Equal(cover, (string)p.Db("published-projects/r1/thumbnailURL"));
                Assert.Equal("u1", (string)p.Db("published-projects/r1/userID"));
                var picture = new Texture2D(1, 1);
                // The cover is a file URI, so its local path is read back to check the saved image
                // is 320 pixels wide.
                Assert.True(picture.LoadImage(File.ReadAllBytes(new Uri(cover).LocalPath)) && picture.width == 320);
                // The quoted text is matched character for character against what the game shows.
                Assert.Contains("\"Your project has been submited publicly\"", p.Show("Notice"));
                Assert.Contains("(inactive)", p.Show("SharePanel"));
                Engine.RunOnMain(() => SceneManager.LoadScene("ExplorePage"));
                p.Run("wait 0.5", "type SearchBar annie", "click Search", "click SearchResults/User(Clone)");
                Assert.Contains("Description  \"A castle by the sea\"", p.Show("Profile"));
            }
        }

        [Fact]
        public void SharingPrivatelyKeepsTheCoverButNotThePublishedRecord()
        {
            using (new Network())
            using (var p = Device("Main"))
            {
                p.Run(ShareWithCover);
                p.Run("click Publish");
                Assert.False((bool)p.Db("DBrooms/r1/Published"));
                Assert.StartsWith("file://", (string)p.Db("DBrooms/r1/PublishedThumbnail"));
                // A private share writes no published-projects node at all.
                Assert.Null(p.Db("published-projects"));
                Assert.Contains("\"Your project has been submited privately\"", p.Show("Notice"));
            }
        }

        [Fact]
        public void ViewIn3DFromTheDetailPageLoadsTheBuildAndBundlesAndShowsTheObjects()
        {
            using (new Network())
            using (var p = Device("ExplorePage"))
            {
                p.Run("click Tile(Clone)", "click View");
                Settle(p);
                Assert.Equal("CreationViewer", SceneManager.GetActiveScene().name);
                Assert.Equal(new Vector3(2, 0.5f, 0), T(Cube).localPosition);
                // Objects are placed at their saved position but stay hidden until 3D is chosen.
                Assert.False(Shown(Cube));
                // Gives the bundle download time to write its file before it is checked.
                p.Run("wait 1.5");
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Resources", "ios", "architectural", "architectural.drameren")));
                p.Run("click 3D");
                Assert.True(Shown(Cube));
                p.Run("click Back");
                Assert.Equal("DetailExplorePage", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void ARHidesTheWorldUntilATargetIsBuiltThenSizesItAnd3DAndVRRestoreIt()
        {
            using (new Network())
            using (var p = Device("Main"))
            {
                p.Run("click AR");
                // A tap before any target is built must not throw.
                Assert.DoesNotContain("Exception", p.Run("tap 540 960"));
                Assert.False(Shown(Cube));
                Assert.Contains("Start  disabled", p.Show("ScanTutorial"));
                p.Run("call UserDefinedTargetBuilder UDTEventHandler.BuildNewTarget");
                Assert.True(Shown(Cube) && ARControl.scaned);
                Assert.Equal("Anchor", T("CreationHolder").parent.name);
                p.Run("click Start", "toggle RealSize on");
                // Real size scales gravity by 0.33: −9.81 × 0.33 = −3.2373, the odd digits coming
                // from float rounding, so exact equality relies on the same product.
                Assert.Equal(3.33f, T("CreationHolder").localScale.x);
                Assert.Equal(-3.2373002f, Physics.gravity.y);
                p.Run("toggle RealSize off");
                Assert.Equal(1f, T("CreationHolder").localScale.x);
                // Without real size the factor is 0.1: −9.81 × 0.1 ≈ −0.981.
                Assert.Equal(-0.98100007f, Physics.gravity.y);
                p.Run("click SwitchCamera");
                Assert.Equal(CameraDevice.CameraDirection.CAMERA_FRONT, CameraDevice.Instance.GetCameraDirection());
                // The front camera comes with a mirrored video background.
                Assert.Equal(VuforiaRenderer.VideoBackgroundReflection.ON, VuforiaRenderer.Instance.GetVideoBackgroundConfig().reflection);
                p.Run("click 3D");
                // 3D detaches the holder from the AR anchor and restores full gravity.
                Assert.Null(T("CreationHolder").parent);
                Assert.True(Shown(Cube));
                Assert.Equal(-9.81f, Physics.gravity.y);
                p.Run("click VR");
                Assert.Equal(new Vector3(0, 1, 0), T("VRPlayer").position);
                Assert.True(T("VRPlayer").GetComponent<VRViewer>().enabled);
                // the gaze walk, as on a phone: looking 25 degrees down walks forward at the fast speed
                Engine.RunOnMain(() => { T("VRPlayer").GetComponent<LookToMove>().enabled = true; T("VRCamera").localEulerAngles = new Vector3(25, 0, 0); });
                p.Run("wait 1");
                // The player starts at z = 0, so one second of walking lands at about 1.85.
                Assert.InRange(T("VRPlayer").position.z, 1.8f, 1.9f);
                p.Run("tap 100 1800");
                Assert.Contains("(inactive)", p.Show("VRPlayer"));
            }
        }
    }
}

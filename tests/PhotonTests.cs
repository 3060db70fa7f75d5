using System;
using System.IO;
using System.Linq;
using Firebase.Auth;
using Firebase.Database;
using GamePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests of the collaborative room over Photon. Each one opens Ann's room -C1 through
    /// CollabRoom inside a Network scope.
    /// </summary>
    public class PhotonTests
    {
        const string Cube = "01_basicgeometry_01_cube_id000";
        /// <summary>
        /// Single quotes become double quotes so the JSON can be written inside C# literals, which
        /// means no value may contain an apostrophe. The write is awaited so the scene reads the
        /// data afterwards.
        /// </summary>
        static void Put(string path, string json) { FirebaseDatabase.DefaultInstance.RootReference.Child(path).SetRawJsonValueAsync(json.Replace('\'', '"')).Wait(); }
        static GameObject Obj(string name) { return GameObject.Find(name); }
        static PhotonView View(string name) { return Obj(name).GetComponent<PhotonView>(); }
        /// <summary>
        /// Unity adds " (Instance)" to materials it instantiates, so it is cut to compare with the
        /// saved material names.
        /// </summary>
        static string Mat(string name) { return Obj(name).GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)", ""); }
        /// <summary>
        /// Invariant formatting keeps the dot as the decimal separator whatever the machine
        /// culture.
        /// </summary>
        static string Tap(Vector3 world) { var s = Camera.main.WorldToScreenPoint(world); return FormattableString.Invariant($"tap {s.x} {s.y}"); }
        /// <summary>
        /// The first child of CreationHolder is not an item, so it is skipped. Sorting makes the
        /// result independent of placement order.
        /// </summary>
        static string[] Items() { return Obj("CreationHolder").transform.Cast<Transform>().Skip(1).Select(t => t.name).OrderBy(n => n).ToArray(); }

        // Ann's collab room -C1 (a red cube in its build data), opened from her room list in MenuProfile.
        static Play CollabRoom(Action before = null)
        {
            var p = new Play("ContentDownload");
            string uid = FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("ann@example.com", "secret123").Result.UserId;
            Put("UserProfile/" + uid, "{'Name':'Ann'}");
            Put("DBrooms/-C1", "{'ID':'-C1','Name':'Team Fort','HostID':'" + uid + "','Mode':1,'FriendsID':['bea'],'CreatedTime':'2020-01-01 10:00:00'}");
            Put("build-data/-C1", "{'nameObject':['01_basicgeometry_01_cube_id007'],'positionObject':[{'x':2,'y':0.5,'z':0}],'rotationObject':[{'x':0,'y':0,'z':0}],"
                + "'sizeObject':[{'x':1,'y':1,'z':1}],'materialNameObject':['02_bricks_bricks-red'],'SaveTime':'2020-01-01 10:00:00'}");
            // This runs after the room data is written and before the menu loads, so it can change
            // the data or the environment the scene reads.
            before?.Invoke();
            Engine.RunOnMain(() => SceneManager.LoadScene("MenuProfile"));
            p.Run("wait 1", "click -C1");
            // This polls up to 100 times (0.2 s of game time plus 50 ms each) until Main is active
            // and no LoadingPanel exists. It returns even if that never happens, and the
            // assertions then fail.
            for (int i = 0; i < 100 && (SceneManager.GetActiveScene().name != "Main" || Obj("LoadingPanel")); i++)
            {
                p.Run("wait 0.2");
                System.Threading.Thread.Sleep(50);
            }
            return p;
        }

        [Fact]
        public void ACollabTileConnectsJoinsTheRoomByItsIdAndOpensMainInMultiplayer()
        {
            using (new Network())
            using (var p = CollabRoom())
            {
                Assert.Equal("Main", SceneManager.GetActiveScene().name);
                Assert.Equal("-C1", PhotonNetwork.room.Name);
                Assert.Equal("Ann", PhotonNetwork.player.NickName);
                Assert.Equal("multiplayer", GameStatic.LoadingType);
                Assert.False(GameStatic.IsOffline || DataManager.current.isSingle);
                Assert.Contains("Online", p.Show("FriendStatus"));
                // the room's creation placed through the room: named after its view id, owned by this player
                Assert.Equal(new[] { "01_basicgeometry_01_cube_id1001" }, Items());
                Assert.Equal(1, View("01_basicgeometry_01_cube_id1001").ownerId);
                Assert.Equal("02_bricks_bricks-red", Mat("01_basicgeometry_01_cube_id1001"));
                // The room opening must not write an initialReset node.
                Assert.Null(p.Db("build-data/initialReset"));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void PlaceMovePaintAndDeleteGoThroughTheRoomAndUndoPlacesAgain()
        {
            using (new Network())
            using (var p = CollabRoom())
            {
                p.Run(Tap(new Vector3(-4, 0, 0)));
                // A newly placed block keeps the _id000 name and takes the next view id, 1002,
                // after the room's 1001.
                Assert.Equal(1002, View(Cube).viewID);
                p.Run("click SelectMode", Tap(new Vector3(-4, 0.5f, 0)), "toggle Move on");
                // Synchronization is off while the block is being moved and goes back to
                // Unreliable after Done.
                Assert.Equal(ViewSynchronization.Off, View(Cube).synchronization);
                var handle = Camera.main.WorldToScreenPoint(GameSession.Find("MoveGizmo/x").transform.position);
                // A 200-pixel drag on the x handle moves the cube from -4 to past -3.
                p.Run(FormattableString.Invariant($"drag {handle.x} {handle.y} {handle.x + 200} {handle.y}"), "toggle Move off");
                Engine.RunOnMain(() => UnityEngine.Object.FindObjectOfType<CUIColorPicker>().SelectColor(new Color(0, 0, 1)));
                p.Run("click Done");
                Assert.True(Obj(Cube).transform.position.x > -3);
                Assert.Equal(ViewSynchronization.Unreliable, View(Cube).synchronization);
                Assert.Equal("11_colors_picked_0_0_1", Mat(Cube));

                p.Run(Tap(Obj(Cube).transform.position), "click Delete", "click ConfirmationWindow/Panel/Yes", "click Done");
                // A destroyed object compares as false through Unity's bool conversion.
                Assert.False(Obj(Cube));
                p.Run("click Undo");
                // Undo brings the block back with the paint it had when deleted.
                Assert.Equal("11_colors_picked_0_0_1", Mat(Cube));

                // out of the room nothing reaches the creation
                PhotonNetwork.Disconnect();
                p.Run("click CreateMode", Tap(new Vector3(-6, 0, 0)));
                // The tap at -6 adds nothing. Only the undone cube and the room's own block are
                // listed.
                Assert.Equal(new[] { Cube, "01_basicgeometry_01_cube_id1001" }, Items());
            }
        }
            /// <summary>
            /// This never fails by itself, so each caller asserts the same condition afterwards.
            /// </summary>
            static void Until(Play p, Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) { p.Run("wait 0.2"); System.Threading.Thread.Sleep(50); }
        }

        [Fact]
        public void TheBuildDataIsSharedThroughTheTmpSaveAndLoadedOnceFromTheMaster()
        {
            const string cube = "01_basicgeometry_01_cube_id1001";
            using (new Network())
            using (var p = CollabRoom())
            {
                p.Run("call CreationHolder EditorManager.SaveGame -C1_tmp");
                Assert.Equal(cube, (string)p.Db("build-data/-C1_tmp/nameObject/0"));
                // The tmp save also records each item's view id, beside its name.
                Assert.Equal(1001, (int)p.Db("build-data/-C1_tmp/viewID/0"));
                // the server's shared copy is older than the device's, which goes back to the shared copy, not to the room
                Put("build-data/-C1_tmp/SaveTime", "'2019-01-01 10:00:00'");
                // a player whose copy differs gets the master's message and loads the shared copy
                Engine.RunOnMain(() => Obj(cube).transform.localPosition = new Vector3(9, 0.5f, 0));
                p.Run("call PhotonCreator PhotonCreator.LoadDataFromMaster -C1_tmp");
                Until(p, () => Obj(cube).transform.localPosition.x == 2);
                Assert.Equal(2, Obj(cube).transform.localPosition.x);
                Assert.Equal(1001, View(cube).viewID);
                Assert.Equal(new[] { cube }, Items());
                // Loading the shared copy writes a newer SaveTime back to it.
                Assert.NotEqual("2019-01-01 10:00:00", (string)p.Db("build-data/-C1_tmp/SaveTime"));
                // The room's own build data keeps its saved name, untouched by the tmp copy.
                Assert.Equal("01_basicgeometry_01_cube_id007", (string)p.Db("build-data/-C1/nameObject/0"));
                // later messages find the creation loaded already
                Engine.RunOnMain(() => Obj(cube).transform.localPosition = new Vector3(9, 0.5f, 0));
                // There is nothing to poll for when no change is expected, so this is a fixed
                // wait.
                p.Run("call PhotonCreator PhotonCreator.LoadDataFromMaster -C1_tmp", "wait 2");
                Assert.Equal(9, Obj(cube).transform.localPosition.x);
            }
        }

        [Fact]
        public void DuplicatingAnotherPlayersBlockOutOfTheRoomPutsTheSelectedCopyBesideItWithAnUndoStep()
        {
            using (new Network())
            using (var p = CollabRoom())
            {
                // The shared copy holds a block with view id 2001, which is not this player's.
                Put("build-data/-C1_tmp", "{'nameObject':['01_basicgeometry_01_cube_id2001'],'positionObject':[{'x':2,'y':0.5,'z':0}],'rotationObject':[{'x':0,'y':0,'z':0}],"
                    + "'sizeObject':[{'x':1,'y':1,'z':1}],'materialNameObject':['02_bricks_bricks-red'],'viewID':[2001],'SaveTime':'2020-01-01 10:00:00'}");
                p.Run("call PhotonCreator PhotonCreator.LoadDataFromMaster -C1_tmp");
                Until(p, () => Obj("01_basicgeometry_01_cube_id2001"));
                // out of the room the block stays another player's, so its copy is selected only after the ownership wait
                p.Run("click Connect", "click SelectMode", Tap(new Vector3(2, 0.5f, 0)), "wait 1", "click Duplicate", "wait 1");
                // The copy lands one unit beside the original: x 2 becomes 1.
                Assert.Equal(new Vector3(1, 0.5f, 0), Obj(Cube).transform.position);
                Assert.Equal("tempTransform", Obj(Cube).transform.parent.name);
                // The duplication is exactly one undo step.
                Assert.Single(EditorManager.current.undoRedoData);
            }
        }

        [Fact]
        public void TheOnlinePanelListsThePlayersWithPicturesAndReconnectRejoinsTheRoom()
        {
            // The finally clears PHOTON_PLAYERS so later tests do not see it.
            try
            {
                using (new Network())
                using (var p = CollabRoom(() =>
                {
                    Environment.SetEnvironmentVariable("PHOTON_PLAYERS", "bea=Bea");
                    string png = Path.Combine(Application.persistentDataPath, "bea.png");
                    // The picture is 32 by 24. Its width is checked below to show the sprite came
                    // from this file.
                    File.WriteAllBytes(png, new Texture2D(32, 24).EncodeToPNG());
                    Put("UserProfile/bea", "{'Name':'Bea','ProfilePictureURL':'file://" + png + "'}");
                }))
                {
                    var panel = Obj("FriendStatus").GetComponent<OnlineStatusPanel>();
                    p.Run("click Online");
                    Assert.Equal("Bea", panel.FriendsName[0].text);
                    Assert.Equal(32, panel.FriendsName[0].transform.Find("Picture").GetComponent<UnityEngine.UI.Image>().sprite.texture.width);
                    Assert.Equal("Ann", panel.myNickName.text);
                    Assert.Equal("Joined", panel.connectStatus.text);
                    Assert.Contains("\"Disconnect\"", p.Show("FriendStatus/Connect"));

                    // Connect toggles: while joined, the first click disconnects and the label
                    // turns to "Connect".
                    p.Run("click Connect", "click Online");
                    Assert.False(PhotonNetwork.connected);
                    Assert.Contains("\"Connect\"", p.Show("FriendStatus/Connect"));
                    p.Run("click Connect", "click Online");
                    Assert.Equal("-C1", PhotonNetwork.room.Name);
                    Assert.Equal("Main", SceneManager.GetActiveScene().name);
                    // After rejoining, the room's block carries view id 2001 rather than 1001.
                    Assert.Equal(new[] { "01_basicgeometry_01_cube_id2001" }, Items());
                    Assert.Equal("Bea", panel.FriendsName[0].text);
                    Assert.Contains("\"Disconnect\"", p.Show("FriendStatus/Connect"));
                    // connecting again while connected waits for the disconnect, then rejoins
                    p.Run("call PhotonConnectionManager PhotonConnectionManager.ConnectPhoton");
                    Assert.Equal("-C1", PhotonNetwork.room?.Name);
                    // out of the editor the panel no longer hears of profiles
                    p.Run("click SaveAndExit");
                    Until(p, () => SceneManager.GetActiveScene().name == "MenuProfile");
                    // With no handlers left, an empty array stands in for the null invocation
                    // list.
                    Assert.DoesNotContain(Backend.Instance._UserDataModule.OnGetFollowerProfile?.GetInvocationList() ?? new Delegate[0], d => d.Target is OnlineStatusPanel);
                }
            }
            finally { Environment.SetEnvironmentVariable("PHOTON_PLAYERS", null); }
        }

        [Fact]
        public void AnItemNotOnTheDeviceStandsAsABoxUntilItsBundleIsDownloaded()
        {
            using (new Network())
            using (var p = CollabRoom(() =>
            {
                // The content folder is copied into a server folder so extra bundles can be added,
                // and serverPath then points at the copy.
                string content = new Uri(DataManager.current.serverPath).LocalPath, server = Path.Combine(Application.persistentDataPath, "server");
                foreach (var f in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
                {
                    string to = Path.Combine(server, Path.GetRelativePath(content, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to);
                }
                File.WriteAllText(Path.Combine(server, "ios", "animals", "01_animals_03_fox.drameren"), "item 01_animals_03_fox");
                File.WriteAllText(Path.Combine(server, "ios", "architectural", "01_architectural_09_tower.drameren"), "item 01_architectural_09_tower architectural");
                DataManager.current.serverPath = "file://" + server + "/";
                // The room's item becomes one the device does not hold yet.
                Put("build-data/-C1/nameObject/0", "'01_animals_03_fox_id000'");
            }))
            {
                const string fox = "01_animals_03_fox_id1001";
                // The box is replaced only once the downloaded bundle has been saved under
                // saveDataPath.
                Until(p, () => Obj(fox) && !Obj(fox).GetComponent<NoPrefabBox>());
                Assert.True(File.Exists(Path.Combine(DataManager.current.saveDataPath, "ios", "animals", "01_animals_03_fox.drameren")));
                Assert.Equal(new[] { fox }, Items());
                Assert.Null(Obj(fox).GetComponent<NoPrefabBox>());
                Assert.Equal(new Vector3(2, 0.5f, 0), Obj(fox).transform.localPosition);
                Assert.Equal(1001, View(fox).viewID);
                // a box painted (another player's buffered RPCs arriving together) keeps that paint once its item arrives
                const string tower = "01_architectural_09_tower_id1002";
                Engine.RunOnMain(() =>
                {
                    var creator = UnityEngine.Object.FindObjectOfType<PhotonCreator>();
                    // The tower takes view id 1002 and is repainted straight away, before its
                    // bundle has arrived.
                    creator.LoadAssetFunction("01_architectural_09_tower", "01_bricks_bricks-payne-grey", new Vector3(-2, 0.5f, 0), tower, 1002, Vector3.zero, Vector3.one);
                    creator.ChangeMaterial(tower, "02_bricks_bricks-red");
                });
                Until(p, () => Obj(tower) && !Obj(tower).GetComponent<NoPrefabBox>());
                Assert.Equal("02_bricks_bricks-red", Mat(tower));
            }
        }

        [Fact]
        public void WithoutTheMaterialsBundleEveryItemOfTheRoomStillLoads()
        {
            using (new Network())
            using (var p = CollabRoom(() =>
            {
                // The materials bundle is removed before the room loads. Both items must still
                // come in under view ids 1001 and 1002.
                File.Delete(Path.Combine(DataManager.current.saveDataPath, "ios", "materials.drameren"));
                Put("build-data/-C1", "{'nameObject':['01_basicgeometry_01_cube_id007','01_basicgeometry_02_sphere_id008'],'positionObject':[{'x':2,'y':0.5,'z':0},{'x':4,'y':0.5,'z':0}],"
                    + "'rotationObject':[{'x':0,'y':0,'z':0},{'x':0,'y':0,'z':0}],'sizeObject':[{'x':1,'y':1,'z':1},{'x':1,'y':1,'z':1}],'materialNameObject':['02_bricks_bricks-red','02_bricks_bricks-red'],'SaveTime':'2020-01-01 10:00:00'}");
            }))
            {
                Assert.Equal(new[] { "01_basicgeometry_01_cube_id1001", "01_basicgeometry_02_sphere_id1002" }, Items());
                p.Run("click Save");
                // Saving keeps the sphere at index 1 under its view-id name.
                Assert.Equal("01_basicgeometry_02_sphere_id1002", (string)p.Db("build-data/-C1/nameObject/1"));
            }
        }
    }
}

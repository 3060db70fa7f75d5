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
    public class PhotonTests
    {
        const string Cube = "01_basicgeometry_01_cube_id000";
        static void Put(string path, string json) { FirebaseDatabase.DefaultInstance.RootReference.Child(path).SetRawJsonValueAsync(json.Replace('\'', '"')).Wait(); }
        static GameObject Obj(string name) { return GameObject.Find(name); }
        static PhotonView View(string name) { return Obj(name).GetComponent<PhotonView>(); }
        static string Mat(string name) { return Obj(name).GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)", ""); }
        static string Tap(Vector3 world) { var s = Camera.main.WorldToScreenPoint(world); return FormattableString.Invariant($"tap {s.x} {s.y}"); }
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
            before?.Invoke();
            Engine.RunOnMain(() => SceneManager.LoadScene("MenuProfile"));
            p.Run("wait 1", "click -C1");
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
                Assert.Equal(1002, View(Cube).viewID);
                p.Run("click SelectMode", Tap(new Vector3(-4, 0.5f, 0)), "toggle Move on");
                Assert.Equal(ViewSynchronization.Off, View(Cube).synchronization);
                var handle = Camera.main.WorldToScreenPoint(GameSession.Find("MoveGizmo/x").transform.position);
                p.Run(FormattableString.Invariant($"drag {handle.x} {handle.y} {handle.x + 200} {handle.y}"), "toggle Move off");
                Engine.RunOnMain(() => UnityEngine.Object.FindObjectOfType<CUIColorPicker>().SelectColor(new Color(0, 0, 1)));
                p.Run("click Done");
                Assert.True(Obj(Cube).transform.position.x > -3);
                Assert.Equal(ViewSynchronization.Unreliable, View(Cube).synchronization);
                Assert.Equal("11_colors_picked_0_0_1", Mat(Cube));

                p.Run(Tap(Obj(Cube).transform.position), "click Delete", "click ConfirmationWindow/Panel/Yes", "click Done");
                Assert.False(Obj(Cube));
                p.Run("click Undo");
                Assert.Equal("11_colors_picked_0_0_1", Mat(Cube));

                // out of the room nothing reaches the creation
                PhotonNetwork.Disconnect();
                p.Run("click CreateMode", Tap(new Vector3(-6, 0, 0)));
                Assert.Equal(new[] { Cube, "01_basicgeometry_01_cube_id1001" }, Items());
            }
        }
    }
}

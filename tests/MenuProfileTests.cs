using System;
using System.Collections.Generic;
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
    /// These cases seed through the Firebase API itself, inside Play's before action, so the
    /// records exist when the scene loads.
    /// </summary>
    public class MenuProfileTests
    {
        static DatabaseReference Db { get { return FirebaseDatabase.DefaultInstance.RootReference; } }
        /// <summary>
        /// Single quotes become double quotes, so values may hold no apostrophe. The call waits for
        /// the write to finish.
        /// </summary>
        static void Put(string path, string json) { Db.Child(path).SetRawJsonValueAsync(json.Replace('\'', '"')).Wait(); }
        /// <summary>
        /// Local time in the stored format. Ago(2) is shown as "2 hours ago".
        /// </summary>
        static string Ago(double hours) { return DateTime.Now.AddHours(-hours).ToString("yyyy-MM-dd HH:mm:ss"); }

        // An account, signed in on the device, with its UserProfile record.
        static string Account(string email, string profile)
        {
            // secret123 is the password the later SignInWithEmail calls use. The call blocks on
            // the task, and the new account is left signed in.
            string uid = FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync(email, "secret123").Result.UserId;
            Put("UserProfile/" + uid, profile);
            return uid;
        }
        static void Room(string id, string name, string host, int mode = 0, string friends = "[]")
        {
            // Collab rooms here use Mode 1 and a FriendsID array. A room is listed for a user who
            // hosts it or who appears in FriendsID.
            Put("DBrooms/" + id, "{'ID':'" + id + "','Name':'" + name + "','HostID':'" + host + "','Mode':" + mode + ",'FriendsID':" + friends + ",'CreatedTime':'" + Ago(2) + "'}");
        }
        // Signs in as the login page's buttons do; the menu is then opened again ("click Home").
        static void SignIn(Action<Backend> how) { Engine.RunOnMain(() => how(Backend.Instance)); Engine.RunUntilIdle(); }

        [Fact]
        public void OwnProfileShowsNameCountsAndWalletWithOneDailyRewardADay()
        {
            string uid = null;
            using (var p = new Play("MenuProfile", () =>
            {
                uid = Account("ann@example.com", "{'Name':'Ann Lee','Username':'annlee','Bio':'I build castles','Coin':120,'Diamond':7}");
                Put("followers/" + uid, "{'u1':true,'u2':true,'u3':true}");
                Put("following/" + uid, "{'u1':true}");
            }))
            {
                // Coin is seeded as 120 and shows 130, because opening the menu adds a 10-coin
                // daily reward.
                foreach (var line in new[] { "DisplayName  \"Ann Lee\"", "Username  \"@annlee\"", "Bio  \"I build castles\"",
                    "Followers  \"3\"", "Following  \"1\"", "Coin  \"130\"", "Diamond  \"7\"" })
                    Assert.Contains(line, p.Show("Profile"));
                Assert.Equal("3", GameSession.Find("DetailFollowers").GetComponent<TMPro.TMP_Text>().text);
                p.Run("click Home");
                // Opening the menu again the same day adds nothing: it still shows 130, and 130 is
                // stored.
                Assert.Contains("Coin  \"130\"", p.Show("Profile"));
                Assert.Equal(130, (long)p.Db("UserProfile/" + uid + "/Coin"));
            }
        }

        [Fact]
        public void EditProfileRefusesATakenUsernameSavesAFreeOneAndSignsOutAndIn()
        {
            string uid = null;
            using (var p = new Play("MenuProfile", () =>
            {
                uid = Account("ann@example.com", "{'Name':'Ann','Username':'ann'}");
                Put("usernames", "{'ann':'" + uid + "','bob':'someone'}");
            }))
            {
                // 'Bob' is refused even though only the lowercase 'bob' is taken, and the profile
                // keeps 'ann'.
                p.Run("click EditProfile", "type EditUsername Bob", "click Save");
                Assert.Contains("Message  \"Username is not available.\"", p.Show("Confirmation"));
                Assert.Equal("ann", (string)p.Db("UserProfile/" + uid + "/Username"));
                p.Run("click Yes", "type EditUsername ann_builds", "type EditBio Towers", "click Save");
                Assert.Equal("Towers", (string)p.Db("UserProfile/" + uid + "/Bio"));
                // Saving a free name writes the new index entry and removes the old one.
                Assert.Equal(uid, (string)p.Db("usernames/ann_builds"));
                Assert.Null(p.Db("usernames/ann"));
                Assert.Contains("Bio  \"Towers\"", p.Show("Profile"));

                p.Run("click Logout");
                Assert.Contains("SignedOut", p.Show("Profile"));
                SignIn(b => b.SignInWithEmail("ann@example.com", "secret123", Console.WriteLine));
                p.Run("click Home");
                Assert.Contains("Username  \"@ann_builds\"", p.Show("Profile"));
                // Signing out and back in must show the saved username and raise no engine errors.
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void RoomListShowsHostedAndInvitedRoomsAsTiles()
        {
            using (var p = new Play(null, () =>
            {
                string uid = Account("ann@example.com", "{'Name':'Ann'}");
                string file = Path.Combine(Application.persistentDataPath, "castle.png");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllBytes(file, new Texture2D(64, 48).EncodeToPNG());
                Room("-A1", "Castle", uid);
                Put("DBrooms/-A1/thumbnail", "'file://" + file + "'");
                Room("-B1", "Team Fort", "bob", 1, "['x','" + uid + "']");
                Room("-C1", "Not mine", "bob", 1, "['x']");
            }))
            {
                p.Start("MenuProfile");
                string list = p.Show("RoomList");
                Assert.Contains("Title  \"Castle\"", p.Show("-A1"));
                Assert.Contains("Created  \"2 hours ago\"", p.Show("-A1"));
                Assert.DoesNotContain("Collab", p.Show("-A1"));
                Assert.Contains("Title  \"Team Fort\"", p.Show("-B1"));
                Assert.Contains("Collab  \"Collab\"", p.Show("-B1"));
                // -C1 is a collab room, but its FriendsID lists only x, not this user.
                Assert.DoesNotContain("Not mine", list);
                // The 64×48 thumbnail loads both into BuildMenu's cache and onto the tile.
                Assert.Equal(64, UnityEngine.Object.FindObjectOfType<BuildMenu>().roomTextures["-A1"].width);
                Assert.Equal(64, GameSession.Find("-A1").GetComponent<RoomObject>().RoomImage.sprite.texture.width);
                // the invited tile has a place of its own, after the hosted one and before the add button
                var places = new[] { "-A1", "-B1", "AddRoom" }.Select(n => ((RectTransform)GameSession.Find(n).transform).anchoredPosition);
                Assert.Equal(3, places.Distinct().Count());
            }
        }

        [Fact]
        public void CreatedRoomsBecomeTilesAndTheInvitedFriendSeesTheCollabRoom()
        {
            string bea = null;
            using (var p = new Play(null, () =>
            {
                bea = Account("bea@example.com", "{'Name':'Bea','FacebookID':'fb-bea'}");
                Put("facebook-users", "{'fb-bea':'" + bea + "'}");
                // Signed out, so the device starts with nobody and the Facebook sign-in below
                // comes first.
                FirebaseAuth.DefaultInstance.SignOut();
            }))
            {
                string fb = Path.Combine(p.Data, "fb.json");
                File.WriteAllText(fb, "{\"id\":\"fb-ann\",\"name\":\"Ann\",\"email\":\"ann@example.com\",\"friends\":[{\"id\":\"fb-zed\",\"name\":\"Zed\"},{\"id\":\"fb-yan\",\"name\":\"Yan\"},{\"id\":\"fb-bea\",\"name\":\"Bea\"}]}");
                // The Facebook profile comes from this file. Of its friends, only fb-bea has an
                // account, mapped through facebook-users. Play's constructor clears the setting
                // for later tests.
                Environment.SetEnvironmentVariable("FACEBOOK_USER", fb);
                p.Start("MenuProfile");
                SignIn(b => b.SignInWithFacebook(Console.WriteLine));
                p.Run("click Home");
                // The friend tile is named by the friend's uid.
                Assert.Equal(200, GameSession.Find(bea).GetComponent<FriendObject>().Picture.sprite.texture.width);
                p.Run("click AddRoom", "type PersonalRoomName Solo", "click CreatePersonalRoom",
                    "click " + bea, "type CollabRoomName Team", "click CreateCollabRoom");
                string list = p.Show("RoomList");
                Assert.Contains("Title  \"Solo\"", list);
                Assert.Contains("Title  \"Team\"", list);
                var team = p.Db("DBrooms").AsObject().Select(r => r.Value).Single(r => (string)r["Name"] == "Team");
                // FriendsID is stored under the key "0" and holds only bea.
                Assert.Equal("{\"0\":\"" + bea + "\"}", team["FriendsID"].ToJsonString());

                // two friends without an account (the second gets no tile of its own) do not upset the sign-out
                p.Run("click Logout");
                Assert.Contains("SignedOut", p.Show("Profile"));
                SignIn(b => b.SignInWithEmail("bea@example.com", "secret123", Console.WriteLine));
                p.Run("click Home");
                // Signed in as bea, only the room she is invited to shows, and it is marked
                // Collab.
                list = p.Show("RoomList");
                Assert.Contains("Title  \"Team\"", list);
                Assert.Contains("Collab  \"Collab\"", list);
                Assert.DoesNotContain("Solo", list);
                Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
            }
        }

        [Fact]
        public void ARoomNeedsANameAndSignedOutRoomsStayOnTheDevice()
        {
            using (var p = new Play("MenuProfile"))
            {
                // An empty name is refused with a printed message, and no tile is made.
                Assert.Contains("isi room name", p.Run("click CreatePersonalRoom"));
                Assert.DoesNotContain("Title", p.Show("RoomList"));
                p.Run("type PersonalRoomName Sandbox", "click CreatePersonalRoom", "click Home");
                Assert.Contains("Title  \"Sandbox\"", p.Show("RoomList"));
                // Signed out, the room is kept on the device only, and nothing is written to
                // DBrooms.
                Assert.Null(p.Db("DBrooms"));
            }
        }

        [Fact]
        public void OpeningAPersonalRoomGoesThroughLoadingToTheEditorAsSinglePlayer()
        {
            using (var p = new Play("MenuProfile", () => Room("-A1", "Castle", Account("ann@example.com", "{'Name':'Ann'}"))))
            {
                // Set to false first, so the assert proves the click sets it.
                GameStatic.IsSinglePlayer = false;
                var scenes = new List<string>();
                Action record = () => scenes.Add(SceneManager.GetActiveScene().name);
                // The scene name is taken after every frame to catch LoadingScene, which is gone
                // by the end.
                Engine.AfterFrame += record;
                try { p.Run("click -A1"); } finally { Engine.AfterFrame -= record; }
                Assert.True(GameStatic.IsSinglePlayer);
                Assert.Equal("single", GameStatic.LoadingType);
                Assert.Contains("LoadingScene", scenes);
                Assert.Equal("Main", scenes.Last());
                Assert.Equal("-A1", Backend.Instance._GameDataModule.CurrentRoomID);
                Assert.Equal("Castle", Backend.Instance._GameDataModule.CurrentRoom.Name);
            }
        }

        [Fact]
        public void LongPressEditsRoomsDeletingOnlyAfterYesAndLeavingInvitedOnes()
        {
            string uid = null;
            using (var p = new Play("MenuProfile", () =>
            {
                uid = Account("ann@example.com", "{'Name':'Ann','Username':'ann'}");
                Room("-A1", "Castle", uid);
                Room("-A2", "Tower", uid);
                Room("-B1", "Team Fort", "bob", 1, "['x','" + uid + "']");
            }))
            {
                p.Run("hold -A1", "click -A1/EditMode/Delete");
                Assert.Contains("Message  \"Delete this room?\"", p.Show("Confirmation"));
                // A later Yes in the edit-profile dialog must not carry out the delete that No
                // declined.
                p.Run("click No", "click EditProfile", "type EditUsername x", "click Save", "click Yes");
                Assert.NotNull(p.Db("DBrooms/-A1"));
                p.Run("click -A1/EditMode/Delete", "click Yes", "click -B1/EditMode/Delete", "click Yes");
                Assert.Null(p.Db("DBrooms/-A1"));
                // Removing an invited room keeps the room and drops only this user from FriendsID.
                Assert.Equal("{\"0\":\"x\"}", p.Db("DBrooms/-B1/FriendsID").ToJsonString());
                Assert.DoesNotContain("-A1", p.Show("RoomList"));
                Assert.DoesNotContain("-B1", p.Show("RoomList"));
                p.Run("click -A2/EditMode/Rename", "type RenameField Tall Tower", "click SaveName");
                Assert.Equal("Tall Tower", (string)p.Db("DBrooms/-A2/Name"));
                Assert.Contains("Title  \"Tall Tower\"", p.Show("-A2"));
            }
        }

        [Fact]
        public void BottomMenuGuardsPagesWhenSignedOutAndTabsSlide()
        {
            using (var p = new Play("MenuProfile"))
            {
                // Signed out, Hunt is absent, and Missions refuses without loading its popup.
                Assert.DoesNotContain("Hunt", p.Show("BottomMenu"));
                p.Run("click Missions");
                Assert.Contains("Message  \"Sign in required.\"", p.Show("Confirmation"));
                Assert.Equal(new[] { "MenuProfile" }, Engine.LoadedScenes.Select(s => s.name));
                p.Run("click RoomsTab");
                // RoomsTab slides the pages one screen width to the left.
                Assert.Equal(-Screen.currentResolution.width, ((RectTransform)GameSession.Find("Pages").transform).anchoredPosition.x);
            }
        }

        [Fact]
        public void ALikedProjectMakesItsMissionClaimableAndClaimsRaiseTheWallet()
        {
            string uid = null;
            using (var p = new Play("MenuProfile", () => uid = Account("ann@example.com", "{'Name':'Ann','Coin':100}")))
            {
                // 100 seeded plus the 10-coin daily reward.
                Assert.Contains("Coin  \"110\"", p.Show("Profile"));
                SignIn(b => b._ExploreDataModule.LikeProject("-P1"));
                p.Run("click Missions");
                Assert.Equal(new[] { "MenuProfile", "DailyMissionPopup" }, Engine.LoadedScenes.Select(s => s.name));
                Assert.DoesNotContain("disabled", p.Show("Mission0"));
                Assert.Contains("Claim  disabled", p.Show("Mission1"));
                p.Run("click Mission0/Claim");
                Assert.Contains("Claimed", p.Show("Mission0"));
                // 110 + 50 for mission 0. CollectAll then adds 20 more, for 180.
                Assert.Equal(160, (long)p.Db("UserProfile/" + uid + "/Coin"));
                Assert.Contains("Coin  \"160\"", p.Show("Profile"));
                p.Run("click CollectAll");
                Assert.Equal(180, (long)p.Db("UserProfile/" + uid + "/Coin"));
                // Stored under today's local date.
                Assert.Equal(2, (long)p.Db("daily-missions/" + uid + "/" + DateTime.Now.ToString("yyyy-MM-dd") + "/3"));
            }
        }

        [Fact]
        public void MyPageOpensTheUsersPublicPage()
        {
            string uid = null;
            using (var p = new Play("MenuProfile", () => uid = Account("ann@example.com", "{'Name':'Ann'}")))
            {
                p.Run("click MyPage");
                Assert.Equal("UserProfilePage", SceneManager.GetActiveScene().name);
                Assert.Equal(uid, Backend.Instance._ExploreDataModule.SelectedUserID);
                // PreviousScene is set to the menu the page was opened from.
                Assert.Equal("MenuProfile", GameStatic.PreviousScene);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GamePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Drives the explore, profile, detail and admin scenes against a db.json built from Records.
    /// Unless a case says otherwise, the device is signed in as u2, who follows nobody and owns
    /// nothing.
    /// </summary>
    public class ExploreTests
    {
        // Ann (u1) has two published projects and a draft and follows Cat (u3); Cat has a photo and one project and follows Ann.
        const string Records = @"{'.auth':{'u1':{'email':'ann@example.com','password':'ANN'},'u2':{'email':'bob@example.com'}},
 'UserProfile':{'u1':{'Name':'Ann','Username':'annie','Bio':'I build castles'},'u2':{'Name':'Bob','Username':'bobby'},'u3':{'Name':'Cat','Username':'anna','ProfilePictureURL':'PIC'}},
 'usernames':{'annie':'u1','bobby':'u2','anna':'u3'},
 'DBrooms':{'r1':{'ID':'r1','Name':'Castle','HostID':'u1','Published':true,'Description':'A castle with towers','thumbnail':'PIC'},
  'r2':{'ID':'r2','Name':'Bridge','HostID':'u1','Published':true,'Description':'A long bridge','thumbnail':'PIC'},
  'r3':{'ID':'r3','Name':'Boat','HostID':'u3','Published':true,'Description':'A small boat','thumbnail':'PIC'},
  'r4':{'ID':'r4','Name':'Draft','HostID':'u1','Published':false}},
 'explore-featured':{'f1':{'project-id':'r1'},'f2':{'project-id':'r3','screenshot-url':'PIC'}},
 'explore-project-likes':{'r3':{'u1':true}},
 'explore-project-comments':{'r1':{'-c1':{'ID':'-c1','UserID':'u3','Message':'Nice towers!'}}},
 'followers':{'u1':{'u3':true},'u3':{'u1':true}},'following':{'u3':{'u1':true},'u1':{'u3':true}}";

        // The records, and the device signed in as `user` (null: nobody) from an earlier session.
        static Play Explore(string scene, string user = "u2", string more = "")
        {
            var p = new Play();
            var pic = p.File("pic.png", "");
            File.WriteAllBytes(pic, new Texture2D(4, 3).EncodeToPNG());
            // Uppercase hex SHA-256 of "u1:secret1", stored as u1's password. The sign-in in
            // SignedInOwnerReceivesTheNotificationRecords types secret1, so the two must agree.
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("u1:secret1")));
            // Records is left open, so `more` goes before the closing brace and must begin with a
            // comma. Every single quote becomes a double quote, so no record may hold an
            // apostrophe. PIC becomes the PNG's file URL and ANN becomes the hash.
            p.File("db.json", (Records + more + "}").Replace('\'', '"').Replace("PIC", "file://" + pic).Replace("ANN", hash));
            if (user != null)
            {
                // File.WriteAllText does not create folders, so this folder must exist before both
                // files below are written into it.
                Directory.CreateDirectory(Path.Combine(p.Data, "persistent", "firebase"));
                p.File("persistent/firebase/auth-user.txt", user);
                p.File("persistent/PlayerPrefs.json", "{\"FirebaseID\":\"" + user + "\"}");
            }
            // Started only after db.json and the sign-in files exist, so the first scene reads
            // them.
            p.Start(scene);
            return p;
        }
        /// <summary>
        /// 'annie' is a prefix of no other username ('ann' would also match 'anna'), so the result
        /// clicked is u1.
        /// </summary>
        static readonly string[] OpenAnnsPage = { "type SearchBar annie", "click Search", "click SearchResults/User(Clone)" };
        static int Notifications(Play p, string message)
        {
            // Counts only u2's notifications to u1 carrying this message. It returns 0 when u1 has
            // none at all.
            var all = p.Db("Notification/u1")?.AsObject();
            return all == null ? 0 : all.Count(n => (string)n.Value["message"] == message && (string)n.Value["user_id"] == "u2");
        }

        [Fact]
        public void FeaturedTilesShowCreatorDescriptionAndCounts()
        {
            using (var p = Explore("ExplorePage"))
            {
                var tiles = p.Show("Featured");
                Assert.Contains("Name  \"@annie\"\n    Description  \"A castle with towers\"", tiles);
                // r1 has no likes and the one comment. r3 has u1's like and no comments.
                Assert.Contains("LikeCount  \"0\"\n    CommentCount  \"1\"", tiles);
                Assert.Contains("Name  \"@anna\"\n    Description  \"A small boat\"", tiles);
                Assert.Contains("LikeCount  \"1\"\n    CommentCount  \"0\"", tiles);
                // Both tiles show a picture, though only f2 gives a screenshot-url.
                Assert.Equal(2, tiles.Split("Thumbnail  image").Length - 1);
            }
        }

        [Fact]
        public void LikeThenUnlikeFromATileChangesTheCountAndNotifiesTheOwnerOnce()
        {
            using (var p = Explore("ExplorePage"))
            {
                p.Run("click Tile(Clone)/Like");
                Assert.Contains("\"1\"", p.Show("Tile(Clone)/LikeCount"));
                Assert.True((bool)p.Db("explore-project-likes/r1/u2"));
                // The like must survive a fresh session: after the restart, the same click
                // unlikes.
                p.Restart("ExplorePage");
                p.Run("click Tile(Clone)/Like");
                Assert.Contains("\"0\"", p.Show("Tile(Clone)/LikeCount"));
                // u2 was r1's only liker, so unliking removes the whole r1 node, not just the u2
                // key.
                Assert.Null(p.Db("explore-project-likes/r1"));
                // The unlike adds no second notification.
                Assert.Equal(1, Notifications(p, "like"));
            }
        }

        [Fact]
        public void LikeFromTheDetailPageNotifiesOnceAndStatusChecksDoNot()
        {
            // This key follows the one in Records and is expected to take effect, so u2 already
            // likes r1. The first click therefore unlikes and the second likes again.
            using (var p = Explore("ExplorePage", more: ",'explore-project-likes':{'r1':{'u2':true}}"))
            {
                p.Run("click Tile(Clone)", "click Detail/Like");
                Assert.Contains("\"0\"", p.Show("Detail/LikeCount"));
                p.Run("click Detail/Like");
                Assert.Contains("\"1\"", p.Show("Detail/LikeCount"));
                p.Run("click Back", "click Tile(Clone)");
                // Reopening the detail page checks the like status. Only the one like click may
                // notify.
                Assert.Equal(1, Notifications(p, "like"));
            }
        }

        [Fact]
        public void SearchListsUsersByPrefixOrSaysNotFoundAndOpensTheProfile()
        {
            using (var p = Explore("ExplorePage"))
            {
                // As a prefix, 'ann' matches both annie and anna, and bobby must not appear.
                p.Run("type SearchBar ann", "click Search");
                var found = p.Show("SearchResults");
                Assert.Contains("\"anna\"", found);
                Assert.Contains("\"annie\"", found);
                Assert.DoesNotContain("bobby", found);
                p.Run("type SearchBar zed", "click Search");
                // A search with no match says so and hides the result list.
                Assert.Contains("Username not found", p.Show("Confirmation"));
                Assert.Contains("(inactive)", p.Show("SearchResults"));
                p.Run(OpenAnnsPage);
                Assert.Equal("UserProfilePage", SceneManager.GetActiveScene().name);
                // The profile page picks its user from SelectedUserID.
                Assert.Equal("u1", Backend.Instance._ExploreDataModule.SelectedUserID);
            }
        }

        [Fact]
        public void ProfilePageShowsTheUserCountsAndPublishedProjects()
        {
            using (var p = Explore("ExplorePage"))
            {
                p.Run(OpenAnnsPage);
                var page = p.Show("Profile");
                // u1 has three projects, but r4 is unpublished, so the count is 2. u1 follows and
                // is followed by u3 only, and u2 does not follow u1 yet.
                foreach (var text in new[] { "Name  \"Ann\"", "Username  \"@annie\"", "Bio  \"I build castles\"", "ProjectCount  \"2\"", "FollowerCount  \"1\"", "FollowingCount  \"1\"", "Label  \"Follow\"" })
                    Assert.Contains(text, page);
                Assert.Contains("Castle\n", page);
                Assert.Contains("Description  \"A long bridge\"", page);
                Assert.DoesNotContain("Draft", page);
            }
        }

        [Fact]
        public void FollowAndUnfollowWriteAndRemoveBothRecordsAndTheListsFollowToo()
        {
            using (var p = Explore("ExplorePage"))
            {
                p.Run(OpenAnnsPage);
                p.Run("click Followers");
                Assert.Equal(1, p.Show("FollowLists/List").Split("Person(Clone)").Length - 1);
                p.Run("click Profile/Follow");
                // One click writes both sides of the follow: following/u2 and followers/u1.
                Assert.True((bool)p.Db("following/u2/u1"));
                Assert.True((bool)p.Db("followers/u1/u2"));
                Assert.Contains("\"Unfollow\"", p.Show("Profile/Follow"));
                Assert.Contains("\"2\"", p.Show("FollowerCount"));
                Assert.Equal(1, Notifications(p, "follow"));
                p.Run("click Followers");
                var list = p.Show("FollowLists/List");
                Assert.Contains("Name  \"Bob\"", list);
                Assert.Contains("Username  \"@anna\"", list);
                p.Run("click Profile/Follow");
                // u2 followed only u1, so unfollowing leaves following/u2 empty and the node
                // disappears.
                Assert.Null(p.Db("following/u2"));
                Assert.Null(p.Db("followers/u1/u2"));
                Assert.Contains("\"Follow\"", p.Show("Profile/Follow"));
                // u1's following list holds u3. Following from a list row writes the same records
                // as the profile button.
                p.Run("click Following", "click Person(Clone)/Follow");
                Assert.True((bool)p.Db("followers/u3/u2"));
                Assert.Contains("\"Unfollow\"", p.Show("Person(Clone)/Follow"));
            }
        }

        [Fact]
        public void DetailPageShowsCommentsAndPostsOneThatNotifiesTheOwner()
        {
            using (var p = Explore("ExplorePage"))
            {
                p.Run("click Tile(Clone)");
                Assert.Equal("DetailExplorePage", SceneManager.GetActiveScene().name);
                var page = p.Show("Detail");
                Assert.Contains("Creator  \"@annie\"", page);
                Assert.Contains("Description  \"A castle with towers\"", page);
                // Comments show the username without @ and the message after a newline.
                Assert.Contains("Username  \"anna\"\n      Message  \"\nNice towers!\"", page);
                // Post is disabled while the field is empty, and again after a post.
                Assert.Contains("Post  disabled", page);
                p.Run("type CommentField Lovely castle", "click Post");
                Assert.Contains("\"2\"", p.Show("Detail/CommentCount"));
                Assert.Contains("Username  \"bobby\"\n    Message  \"\nLovely castle\"", p.Show("Comments"));
                Assert.Contains("Post  disabled", p.Show("Detail"));
                Assert.Equal(2, p.Db("explore-project-comments/r1").AsObject().Count);
                // Single: the comment notifies u1 once, tagged with the project.
                Assert.Equal("r1", (string)p.Db("Notification/u1").AsObject().Single().Value["project_id"]);
            }
        }

        [Fact]
        public void SecondTileOpensItsProjectEachCommentCountsAndAReturnVisitShowsEveryCount()
        {
            using (var p = Explore("ExplorePage"))
            {
                // #2 picks the second tile, r3, and both posts there must be counted.
                p.Run("click Tile(Clone)#2", "type CommentField One", "click Post", "type CommentField Two", "click Post");
                Assert.Contains("Description  \"A small boat\"", p.Show("Detail"));
                Assert.Contains("\"2\"", p.Show("Detail/CommentCount"));
                p.Run("click Back");
                var tiles = p.Show("Featured");
                Assert.Contains("LikeCount  \"0\"\n    CommentCount  \"1\"", tiles);
                // Back on the list, r1 keeps 0 likes and 1 comment, while r3 shows 1 like and 2
                // comments.
                Assert.Contains("LikeCount  \"1\"\n    CommentCount  \"2\"", tiles);
            }
        }

        [Fact]
        public void SignedOutUsersAreAskedToSignInToOpenOrComment()
        {
            // With user null nobody is signed in, so every write is refused with the sign-in
            // message and nothing reaches the records.
            using (var p = Explore("ExplorePage", null))
            {
                p.Run("click Tile(Clone)/Like");
                Assert.Contains("Sign in required.", p.Show("Confirmation"));
                Assert.Null(p.Db("explore-project-likes/r1"));
                p.Run("click OK", "click Tile(Clone)");
                Assert.Contains("Sign in required.", p.Show("Confirmation"));
                Assert.Equal("ExplorePage", SceneManager.GetActiveScene().name);
                // Profiles still open when signed out. Only following and commenting ask to sign
                // in.
                p.Run(OpenAnnsPage);
                p.Run("click Profile/Follow");
                Assert.Contains("Sign in required.", p.Show("Confirmation"));
                p.Run("click Projects/Castle", "type CommentField hi", "click Post");
                Assert.Contains("Sign in required.", p.Show("Confirmation"));
                Assert.Single(p.Db("explore-project-comments/r1").AsObject());
            }
        }

        [Fact]
        public void SignedInOwnerReceivesTheNotificationRecords()
        {
            const string notes = ",'Notification':{'u1':{'-n1':{'message':'like','user_id':'u2'},'-n2':{'message':'comment','user_id':'u2','project_id':'r1'},'-n3':{'message':'follow','user_id':'u3'}}}";
            using (var p = Explore("LoginScene", null, notes))
            {
                var got = new List<Notification>();
                // Subscribed before signing in so that no record is missed. They arrive in key
                // order, -n1 to -n3, each naming the sender by username.
                Backend.Instance._ExploreDataModule.OnNotificationAdded += got.Add;
                p.Run("call LoginForm LoginFormController.ShowWindow", "type Email ann@example.com", "type Password secret1", "click SignIn");
                Assert.Equal(new[] { "bobby liked your project.", "bobby commented on your project.", "anna started following you." }, got.Select(n => n.Message));
                Assert.Equal("r1", got[1].ProjectID);
            }
        }

        [Fact]
        public void AdminFindsAUsersProjectsAndAProjectByIdAndOpensIt()
        {
            using (var p = Explore("AdminScene"))
            {
                // 'ann' lists anna and annie. The first one opened is anna (u3), whose only
                // project is r3.
                p.Run("type SearchBar ann", "click Search", "click Users/User(Clone)");
                Assert.Contains("Projects by : \"anna\"", p.Show("Admin/Title"));
                // Admin tiles carry the project name in Description, plus the creator's picture.
                Assert.Contains("Description  \"Boat\"", p.Show("Projects"));
                Assert.Contains("Creator  image", p.Show("Projects"));
                // Filter 1 searches by project ID, so 'r1' finds the castle alone.
                p.Run("click Back", "click Back", "select Filter 1", "type SearchBar r1", "click Search");
                var projects = p.Show("Projects");
                Assert.Contains("Name  \"@annie\"\n    Description  \"Castle\"", projects);
                Assert.DoesNotContain("Boat", projects);
                // a late picture of a project not in the list (an earlier search's) leaves the list's pictures alone
                var other = p.File("other.png", "");
                File.WriteAllBytes(other, new Texture2D(8, 8).EncodeToPNG());
                Engine.RunOnMain(() => Backend.Instance._ExploreDataModule.LoadThumbnail("r3", "file://" + other));
                p.Run("wait 0.1");
                // Still 4 wide: the r1 tile keeps its 4×3 picture rather than taking r3's 8×8 one.
                Assert.Equal(4, GameSession.Find("Projects/Project(Clone)").GetComponent<ExploreRoomObject>().Thumbnail.sprite.texture.width);
                p.Run("click Projects/Project(Clone)");
                Assert.Equal("CreationViewer", SceneManager.GetActiveScene().name);
                Assert.Equal("r1", Backend.Instance._GameDataModule.CurrentRoomID);
                Assert.False(DataManager.current.isOffline);
            }
        }

        [Fact]
        public void TutorialShowsOnTheFirstVisitOnlyAndNewProjectGoesToTheRooms()
        {
            using (var p = Explore("ExplorePage"))
            {
                // Shown on the first visit. Dismissing it is remembered across a restart.
                Assert.Contains("GotIt", p.Show("Tutorial"));
                p.Run("click GotIt");
                Assert.Contains("(inactive)", p.Show("Tutorial"));
                p.Restart("ExplorePage");
                Assert.Contains("(inactive)", p.Show("Tutorial"));
                p.Run("click NewProject");
                Assert.Equal("MenuProfile", SceneManager.GetActiveScene().name);
                Assert.True(PlayerPrefs.HasKey("create"));
            }
        }

        [Fact]
        public void TakenUsernameIsNotWrittenAndProfilesKeepTheirOwnId()
        {
            using (var p = Explore("ExplorePage"))
            {
                UserInfo seen = null;
                var users = Backend.Instance._UserDataModule;
                users.OnGetExploreProfile += u => seen = u;
                // Runs as u2, asking for 'annie', which u1 holds, so neither the usernames index
                // nor u2's profile may change. Both calls run on the main thread, and the wait
                // lets their callbacks land.
                Engine.RunOnMain(() => { users.SetUsername("annie", "hello", "Bob"); users.GetExploreProfile("u3"); });
                p.Run("wait 0.1");
                Assert.Equal("u1", (string)p.Db("usernames/annie"));
                Assert.Equal("bobby", (string)p.Db("UserProfile/u2/Username"));
                // The profile fetched for u3 carries u3's id, not the signed-in u2's.
                Assert.Equal("u3", seen.FirebaseID);
            }
        }
    }
}

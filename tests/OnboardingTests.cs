using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class OnboardingTests
    {
        /// <summary>
        /// u2 (Dan) is reachable as Facebook friend fb2. u3 hosts r1, the featured room, and so is
        /// offered as a creator.
        /// </summary>
        const string Users = "{\"UserProfile\":{\"u2\":{\"Name\":\"Dan\",\"Username\":\"danny\"},\"u3\":{\"Name\":\"Eve\",\"Username\":\"evey\"}}," +
            "\"usernames\":{\"danny\":\"u2\",\"evey\":\"u3\"},\"facebook-users\":{\"fb2\":\"u2\"}," +
            "\"DBrooms\":{\"r1\":{\"ID\":\"r1\",\"Name\":\"Castle\",\"HostID\":\"u3\"}},\"explore-featured\":{\"f1\":{\"project-id\":\"r1\"}}}";

        static Play NewUser(string moreFriends = "")
        {
            var p = new Play();
            p.File("db.json", Users);
            // The text from moreFriends goes inside the friends array after Dan, so it must start
            // with a comma.
            Environment.SetEnvironmentVariable("FACEBOOK_USER", p.File("fb.json", "{\"id\":\"fb1\",\"name\":\"Bob\",\"email\":\"bob@fb.example\",\"friends\":[{\"id\":\"fb2\",\"name\":\"Dan\"}" + moreFriends + "]}"));
            // An 8x8 PNG is used as the photo the image picker returns.
            var photo = new Texture2D(8, 8).EncodeToPNG();
            File.WriteAllBytes(Path.Combine(p.Data, "photo.png"), photo);
            Environment.SetEnvironmentVariable("IMAGE_PICKER_FILE", Path.Combine(p.Data, "photo.png"));
            // Start comes last so the scene finds the database, the Facebook user and the photo
            // already in place.
            p.Start("LoginScene");
            return p;
        }

        [Fact]
        public void NewUserChoosesNameAndPhotoFollowsFriendAndCreatorThenOpensMenu()
        {
            using (var p = NewUser())
            {
                p.Run("type Username bobby", "click SelectPhoto", "click UsernamePage/Continue", "click Facebook",
                      "toggle Friends/u2 on", "click FriendPage/Continue", "toggle Creators/u3 on", "click Finish");
                var me = Backend.Instance.CurrentUser.UserId;
                Assert.Equal("MenuProfile", SceneManager.GetActiveScene().name);
                foreach (var other in new[] { "u2", "u3" })
                {
                    // Following is written both ways: under the follower's id and under the
                    // followed user's id.
                    Assert.True((bool)p.Db("following/" + me + "/" + other));
                    Assert.True((bool)p.Db("followers/" + other + "/" + me));
                }
                Assert.Equal(me, (string)p.Db("usernames/bobby"));
                Assert.Equal("bobby", (string)p.Db("UserProfile/" + me + "/Username"));
                // The chosen photo is saved as a local file URL.
                Assert.StartsWith("file://", (string)p.Db("UserProfile/" + me + "/ProfilePictureURL"));
            }
        }

        [Fact]
        public void FriendPageAlsoListsFacebookFriendsNotOnTheGame()
        {
            using (var p = NewUser(",{\"id\":\"fb9\",\"name\":\"Zed\"}"))
            {
                p.Run("type Username bobby", "click UsernamePage/Continue", "click Facebook");
                var friends = p.Show("Friends");
                Assert.Contains("displayname  \"Dan\"", friends);
                // A Facebook friend who has no account is still listed under the Facebook id,
                // unticked.
                Assert.Contains("fb9  off\n    displayname  \"Zed\"", friends);
                Assert.DoesNotContain("Retrieving friends", p.Show("Notification"));
            }
        }

        [Fact]
        public void UsernameCheckRefusesShortAndTakenNames()
        {
            using (var p = NewUser())
            {
                // Three letters is too short, so Continue stays disabled. The five-letter bobby is
                // accepted further on.
                p.Run("type Username bob");
                Assert.Contains("disabled", p.Show("UsernamePage/Continue"));
                // danny is already a key in usernames, so the page refuses it and stays open.
                p.Run("type Username danny", "click UsernamePage/Continue");
                Assert.Contains("Username is not available.", p.Show("Notification"));
                Assert.Contains("UsernamePage", p.Show("NewUser"));
                p.Run("click Notification/Panel/OK", "type Username bobby", "click UsernamePage/Continue");
                Assert.DoesNotContain("UsernamePage", p.Show("NewUser"));
                Assert.Contains("LoginWindow", p.Show("LoginForm"));
            }
        }

        [Fact]
        public void ReturningUserStartsAtTheLoginPageAndGoesToTheMenu()
        {
            using (var p = new Play())
            {
                // The AppOpened flag marks a returning user, so LoginScene opens on the login page
                // instead of the username step.
                PlayerPrefs.SetInt("AppOpened", 1);
                p.Start("LoginScene");
                Assert.Contains("LoginPage", p.Show("NewUser"));
                Assert.DoesNotContain("UsernamePage", p.Show("NewUser"));
                p.Run("type Name Ann", "type Email ann@example.com", "type Password secret1", "click SignUp");
                Assert.Equal("MenuProfile", SceneManager.GetActiveScene().name);
            }
        }
    }
}

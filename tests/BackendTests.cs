using System.Linq;
using GamePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BackendTests
    {
        /// <summary>
        /// Shows the login window first, so that the typed fields are on screen, then fills name,
        /// email and password and submits sign-up.
        /// </summary>
        static string[] SignUp(string email, string password, string name)
        {
            return new[] { "call LoginForm LoginFormController.ShowWindow", "type Name " + name, "type Email " + email, "type Password " + password, "click SignUp" };
        }

        [Fact]
        public void StartCreatesThePersistentObjectsThenOpensTheScene()
        {
            using (var p = new Play("LoginScene"))
            {
                // Each name must start a line after two spaces of indent in the dump, so a name
                // that only appears inside another line does not count.
                foreach (var name in new[] { "Backend", "DataManager", "SoundManager", "IAPManager", "PhotonConnectionManager", "UserInventoryManager", "DailyMissionManager", "CheckConnection", "Analytics" })
                    Assert.Contains("\n  " + name, p.Show());
                Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
                Assert.StartsWith(Application.persistentDataPath, DataManager.current.saveDataPath);
            }
        }

        [Fact]
        public void IntroSlidesLeadToTheLoginFormAndAreSkippedNextTime()
        {
            using (var p = new Play("LoginScene"))
            {
                // Four Next clicks in all: the first reaches the slide with the "Build" title, and
                // three more reach the login form.
                p.Run("click Next");
                Assert.Contains("\"Build\"", p.Show("Introduction/Title"));
                p.Run("click Next", "click Next", "click Next");
                Assert.Contains("LoginWindow", p.Show("LoginForm"));
                // The intro flag is kept in PlayerPrefs, so after a restart the Introduction
                // object stays inactive.
                Assert.True(PlayerPrefs.HasKey("introduced"));
                p.Restart("LoginScene");
                Assert.Contains("(inactive)", p.Show("Introduction"));
            }
        }

        [Fact]
        public void EmailSignUpWritesTheProfileAndSignsIn()
        {
            using (var p = new Play("LoginScene"))
            {
                p.Run(SignUp("ann@example.com", "secret1", "Ann"));
                var uid = Backend.Instance.CurrentUser.UserId;
                Assert.Equal("ann@example.com", (string)p.Db("UserProfile/" + uid + "/Email"));
                Assert.Equal("Ann", (string)p.Db("UserProfile/" + uid + "/Name"));
                Assert.True(Backend.Instance._UserDataModule.IsEmailSignedIn);
                Assert.DoesNotContain("LoginWindow", p.Show("LoginForm"));
            }
        }

        [Fact]
        public void TakenOrEmptyEmailIsRefused()
        {
            using (var p = new Play("LoginScene"))
            {
                p.Run(SignUp("ann@example.com", "secret1", "Ann"));
                p.Run("call Backend Backend.SignOut");
                // Signs out first so that the second sign-up with the same email is a fresh
                // attempt; it and the empty-email attempt must both fail.
                p.Run(SignUp("ann@example.com", "other12", "Other"));
                Assert.Contains("already in use", p.Show("Error"));
                p.Run(SignUp("", "other12", "Other"));
                Assert.Contains("email address must be provided", p.Show("Error"));
                Assert.Null(Backend.Instance.CurrentUser);
                // Both failed sign-ups leave the database with only Ann's profile.
                Assert.Single(p.Db("UserProfile").AsObject());
            }
        }

        [Fact]
        public void EmailSignInRefusesAWrongPassword()
        {
            using (var p = new Play("LoginScene"))
            {
                p.Run(SignUp("ann@example.com", "secret1", "Ann"));
                p.Run("call Backend Backend.SignOut", "call LoginForm LoginFormController.ShowWindow", "type Password wrong99", "click SignIn");
                Assert.Contains("password is invalid", p.Show("Error"));
                Assert.Null(Backend.Instance.CurrentUser);
                p.Run("type Password secret1", "click SignIn");
                Assert.Equal("Ann", Backend.Instance._UserDataModule.CurrentUserInfo.Name);
            }
        }

        [Fact]
        public void FacebookSignInLinksTheFacebookUser()
        {
            using (var p = new Play("LoginScene"))
            {
                // With FACEBOOK_USER unset, the Facebook sign-in reports that it was cancelled.
                p.Run("call LoginForm LoginFormController.ShowWindow", "click Facebook");
                Assert.Contains("cancelled", p.Show("Error"));
                // FACEBOOK_USER names a JSON file holding the Facebook user; it is set before the
                // second click.
                System.Environment.SetEnvironmentVariable("FACEBOOK_USER", p.File("fb.json", "{\"id\":\"fb1\",\"name\":\"Bo\",\"email\":\"bo@fb.example\",\"friends\":[]}"));
                p.Run("click Facebook");
                var uid = (string)p.Db("facebook-users/fb1");
                Assert.Equal(Backend.Instance.CurrentUser.UserId, uid);
                Assert.Equal("fb1", (string)p.Db("UserProfile/" + uid + "/FacebookID"));
                Assert.Equal("Bo", (string)p.Db("UserProfile/" + uid + "/Name"));
                // After a restart the saved Facebook sign-in must come back without any
                // access-token message.
                Assert.DoesNotContain("access token", p.Restart(GameSession.FirstScene));
                Assert.NotNull(Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture);
            }
        }

        [Fact]
        public void ALaterStartBringsTheSignedInUserBackToTheMenu()
        {
            using (var p = new Play(GameSession.FirstScene))
            {
                // The username is chosen before sign-up, so that usernames/annie can be checked
                // against the new user's id at the end.
                p.Run("type Username annie", "click UsernamePage/Continue");
                p.Run(SignUp("ann@example.com", "secret1", "Ann"));
                p.Run("click FriendPage/Continue", "click Finish");
                var uid = Backend.Instance.CurrentUser.UserId;
                p.Restart(GameSession.FirstScene);
                Assert.Equal("MenuProfile", SceneManager.GetActiveScene().name);
                Assert.Contains("\"@annie\"", p.Show("Profile/Username"));
                Assert.Equal(uid, (string)p.Db("usernames/annie"));
            }
        }

        [Fact]
        public void InputLabelsFloatAndPopupsShowTheirMessage()
        {
            using (var p = new Play("LoginScene"))
            {
                var label = GameObject.Find("Canvas").transform.Find("LoginForm/LoginWindow/Email/Label");
                // The rest position is read before any typing: one typed character raises the
                // label, and clearing the field brings it back exactly.
                var rest = ((RectTransform)label).anchoredPosition;
                p.Run("call LoginForm LoginFormController.ShowWindow", "type Email a");
                Assert.True(((RectTransform)label).anchoredPosition.y > rest.y);
                p.Run("type Email ");
                Assert.Equal(rest, ((RectTransform)label).anchoredPosition);
                p.Run("call Popup UIPopupMessage.ShowPopup MESSAGE_OK Saved!");
                Assert.Contains("\"Saved!\"", p.Show("Popup"));
                Assert.Contains("OK", p.Show("Popup"));
                p.Run("click Popup/OK");
                Assert.DoesNotContain("Saved!", p.Show("Popup"));
            }
        }
    }
}

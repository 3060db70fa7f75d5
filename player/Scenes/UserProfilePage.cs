/*
 * Builds a user's public page in code: a ProfilePageController with the profile fields, a follow
 * button and a project tile template, plus an ExploreProjectManager for the follower and following
 * lists. Both controllers hold the same two count texts. The list's row template is a
 * FollowerObject handed over by field name.
 */
using TMPro;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class UserProfileScene
    {
        // A user's public page: profile, counts, follow button, published projects, and the follower/following lists.
        [Scene("UserProfilePage")]
        static void UserProfilePage()
        {
            var canvas = Ui("Canvas").transform;
            var page = Ui<ProfilePageController>("Profile", canvas);
            var t = page.transform;
            page.ProfilePicture = Ui<Image>("Picture", t);
            page.DisplayName = Label("Name", t);
            page.Username = Label("Username", t);
            page.Bio = Label("Bio", t);
            page.ProjectCount = Tmp("ProjectCount", t);
            page.FollowerCount = Tmp("FollowerCount", t);
            page.FollowingCount = Tmp("FollowingCount", t);
            page.FollowButton = Button("Follow", t);
            page.FollowButton.onClick.AddPersistentListener(page, "Follow");
            // The Follow button is built without text; its label is a separate TMP text child.
            Tmp("Label", page.FollowButton.transform, "Follow");
            Button("Back", t, "Back").onClick.AddPersistentListener(page, "BackToPreviousScene");
            page.Loading = Ui("Loading", t, false);
            page.ProjectLoading = Ui("ProjectLoading", t);
            // ProjectPrefab is an explore tile under Projects whose press calls the page's
            // ViewCreation.
            page.ProjectPrefab = ExploreScenes.Tile("Project", Ui("Projects", t).transform, page, "ViewCreation").gameObject;
            page.confirmation = LoginScenes.ConfirmationWindow("Confirmation", canvas, false);

            var lists = Ui<ExploreProjectManager>("FollowLists", canvas);
            // The lists reuse the page's count texts, so both controllers write to the same
            // objects.
            lists.FollowerCount = page.FollowerCount;
            lists.FollowingCount = page.FollowingCount;
            lists.SettingProfile = (UnityEngine.RectTransform)Ui("ProfileSettings", lists.transform, false).transform;
            // CurrentUser is set by field name and starts as an empty UserInfo.
            ExploreScenes.SetField(lists, "CurrentUser", new UserInfo());
            Button("Followers", lists.transform, "Followers").onClick.AddPersistentListener(lists, "ShowFollower");
            Button("Following", lists.transform, "Following").onClick.AddPersistentListener(lists, "ShowFollowing");
            lists.FollowTitle = Tmp("Title", lists.transform);
            // The Person row under List is the template for each follow row. It has its own Follow
            // button, wired to that row's Follow.
            var row = Ui("Person", Ui("List", lists.transform).transform, false).AddComponent<FollowerObject>();
            row.ProfilePicture = Ui<Image>("Picture", row.transform);
            row.Name = Label("Name", row.transform);
            row.Username = Label("Username", row.transform);
            row.Bio = Label("Bio", row.transform);
            row.FollowButton = Button("Follow", row.transform, "Follow");
            row.FollowButton.onClick.AddPersistentListener(row, "Follow");
            ExploreScenes.SetField(lists, "FollowObjectPrefab", row.gameObject);
        }
    }
}

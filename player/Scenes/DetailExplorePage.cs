/*
 * Builds a project's detail page. It has the picture, the creator's photo and name, a description,
 * like and comment counts, the comments list with an inactive comment prefab, a comment field and
 * Post button, and a confirmation window. Buttons are wired to the ExploreDetailPage's methods. An
 * ExploreRoomObject on the same object is pointed at the page's own components, so filling in the
 * project fills in the page.
 */
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class DetailExploreScene
    {
        // The project's page: picture, creator, description, counts, like, comments and the comment field.
        [Scene("DetailExplorePage")]
        static void DetailExplorePage()
        {
            var canvas = Ui("Canvas").transform;
            var page = Ui<ExploreDetailPage>("Detail", canvas);
            var t = page.transform;
            page.Thumbnail = Ui<Image>("Thumbnail", t);
            page.CreatorPhoto = Ui<Image>("CreatorPhoto", t);
            // The creator's photo doubles as a button that opens the creator's profile.
            page.CreatorPhoto.gameObject.AddComponent<Button>().onClick.AddPersistentListener(page, "ViewCreatorProfile");
            page.Name = Label("Creator", t);
            page.Description = Label("Description", t);
            var like = Button("Like", t);
            like.onClick.AddPersistentListener(page, "LikePost");
            // The page keeps the Like button's Image, not the Button, so it can change the
            // picture.
            page.LikeButton = like.GetComponent<Image>();
            page.LikeCount = Tmp("LikeCount", t);
            page.CommentCount = Tmp("CommentCount", t);
            Button("View", t, "View in 3D").onClick.AddPersistentListener(page, "ViewCreation");
            page.Loading = Ui("Loading", t, false);
            page.CommentContent = Ui("Comments", t).transform;
            // The comment prefab is inactive. Clicking a comment passes that comment object to
            // ViewCommenterProfile.
            var comment = Ui("Comment", page.CommentContent, false).AddComponent<ExploreCommentObject>();
            comment.gameObject.AddComponent<Button>().onClick.AddPersistentListener(page, "ViewCommenterProfile", comment);
            comment.ProfilePicture = Ui<Image>("Picture", comment.transform);
            comment.Username = Label("Username", comment.transform);
            comment.Comment = Label("Message", comment.transform);
            page.CommentObjectPrefab = comment.gameObject;
            page.CommentField = Field("CommentField", t);
            // Every edit of the comment field calls OnCommentValueChanged.
            page.CommentField.onValueChanged.AddPersistentListener(page, "OnCommentValueChanged");
            page.PostButton = Button("Post", t, "Post");
            page.PostButton.onClick.AddPersistentListener(page, "CommentPost");
            Button("Back", t, "Back").onClick.AddPersistentListener(page, "GoToPreviousScene");
            page.ConfirmationPanel = LoginScenes.ConfirmationWindow("Confirmation", canvas, false);
            // The project shown, on the page's own texts and images.
            var room = page.DetailRoomObject = page.gameObject.AddComponent<ExploreRoomObject>();
            // The room object and the page share the same Image, Text and TMP components, so
            // either one sets what is shown.
            room.Thumbnail = page.Thumbnail;
            room.CreatorPicture = page.CreatorPhoto;
            room.HostName = page.Name;
            room.Description = page.Description;
            room.LikeImage = page.LikeButton;
            room.LikeCount = page.LikeCount;
            room.CommentCount = page.CommentCount;
        }
    }
}

/*
 * Runs the detail view of one explore project: its info, like state, counts and comment list.
 * Start fills the page from the backend's SelectedRoomObject, which issues the requests, and then
 * attaches handlers for the backend events that carry the answers. OnDestroy removes the same
 * handlers. Each handler compares the project or user ID in the event with DetailRoomObject, so
 * replies for other projects are ignored. Posting, liking and viewing the creation need a
 * signed-in user; otherwise a sign-in prompt appears. HideDetailPage clears DetailRoomObject and
 * the comment rows, then tweens the panel to HidePosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using DigitalRuby.Tween;

public class ExploreDetailPage : MonoBehaviour
{
    public Image Thumbnail;

    public Text Description;
    public Text Name;

    public TextMeshProUGUI LikeCount;
    public TextMeshProUGUI CommentCount;

    public GameObject Loading;

    public GameObject CommentObjectPrefab;
    public Transform CommentContent;

    public ExploreRoomObject DetailRoomObject;

    public Vector2 ShowPosition;
    public Vector2 HidePosition;

    /// <summary>
    /// Comment rows now on screen. They are destroyed and the list is cleared before each rebuild
    /// and when the page hides.
    /// </summary>
    private List<ExploreCommentObject> CommentObjects = new List<ExploreCommentObject>();
    private RectTransform rectTransform;
    /// <summary>
    /// Set by LikePost just before the like request. SetLikeButton uses it to send a "like"
    /// notification only when the like state follows a tap, not for the first state query in
    /// ShowDetailPage.
    /// </summary>
    private bool Liking;


    public InputField CommentField;
    public Confirmation ConfirmationPanel;

    public Button PostButton;

    #region Creator Profile Page References
    public Image CreatorPhoto;
    #endregion

    #region Like Button Reference
    public Image LikeButton;
    [SerializeField]
    private Color NormalLikeColor;
    [SerializeField]
    private Color LikedLikeColor;
    #endregion
    void Start()
    {
        // The requests are sent here, before the handlers below are attached. Only replies raised
        // after Start returns reach this page.
        ShowDetailPage(Backend.Instance._ExploreDataModule.SelectedRoomObject);
        rectTransform = GetComponent<RectTransform>();
        Backend.Instance._UserDataModule.OnGetProfilePicture += OnGetProfilePicture;
        Backend.Instance._ExploreDataModule.OnGetProjectComments += OnGetProjectComments;
        Backend.Instance._ExploreDataModule.OnGetProjectLikeCount += OnGetLikeCount;
        Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent += SetLikeButton;
        Backend.Instance._ExploreDataModule.OnGetProjectCommentCount += SetCommentCount;
        // The button starts disabled. OnCommentValueChanged enables it while the field holds text.
        PostButton.interactable = false;
    }

    private void OnDestroy()
    {
        Backend.Instance._UserDataModule.OnGetProfilePicture -= OnGetProfilePicture;
        Backend.Instance._ExploreDataModule.OnGetProjectComments -= OnGetProjectComments;
        Backend.Instance._ExploreDataModule.OnGetProjectLikeCount -= OnGetLikeCount;
        Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent -= SetLikeButton;
        Backend.Instance._ExploreDataModule.OnGetProjectCommentCount -= SetCommentCount;
    }

    private void SetLikeButton(string ID, bool active)
    {
        // A null DetailRoomObject, as after HideDetailPage, means every like event is ignored.
        if (DetailRoomObject != null && DetailRoomObject.Data.ID == ID) {
            if (active)
            {
                LikeButton.color = LikedLikeColor;
                if (Liking)
                    Backend.Instance._ExploreDataModule.AddNotification(DetailRoomObject.Data.HostID, "like");
            }
            else
                LikeButton.color = NormalLikeColor;
            // Reset on every matching event, liked or not, so one tap sends at most one
            // notification.
            Liking = false;
        }
    }
    private void OnGetLikeCount(string projectID, long count)
    {
        if (DetailRoomObject != null && DetailRoomObject.Data.ID == projectID)
        {
            // Replaces the count text copied from the tile in ShowDetailPage with the backend's
            // value.
            LikeCount.text = DramerenUtility.ShortenedNumeric(count);
        }
    }
    private void SetCommentCount(string ID, long count)
    {
        if (DetailRoomObject != null && DetailRoomObject.Data.ID == ID)
        {
            CommentCount.text = DramerenUtility.ShortenedNumeric(count);
        }
    }
    /// <summary>
    /// Rebuilds the rows like OnGetProjectComments but shows each UserID as the name. It requests
    /// no profile pictures.
    /// </summary>
    private void OnGetComment(string projectID, List<ExploreComment> comments)
    {
        if (projectID == DetailRoomObject.Data.ID)
        {
            for (int i = 0; i < CommentObjects.Count; i++)
            {
                Destroy(CommentObjects[i].gameObject);
            }
            CommentObjects.Clear();

            for (int i = 0; i < comments.Count; i++)
            {
                GameObject newObject = Instantiate(CommentObjectPrefab, CommentObjectPrefab.transform.position, CommentObjectPrefab.transform.rotation, CommentContent);
                ExploreCommentObject exploreCommentObject = newObject.GetComponent<ExploreCommentObject>();
                exploreCommentObject.Data = comments[i];
                exploreCommentObject.Username.text = DramerenUtility.CheckRTL(comments[i].UserID);
                exploreCommentObject.Comment.text = DramerenUtility.CheckRTL("\n" + comments[i].Message);
                newObject.SetActive(true);
                CommentObjects.Add(exploreCommentObject);
            }
        }
    }

    private void OnGetProjectComments(string projectID, List<ExploreComment> comments)
    {
        // Hidden on any comments reply, even one for another project, because this runs before the
        // ID check.
        Loading.SetActive(false);
        if (DetailRoomObject != null && projectID == DetailRoomObject.Data.ID)
        {
            for (int i = 0; i < CommentObjects.Count; i++)
            {
                Destroy(CommentObjects[i].gameObject);
            }
            CommentObjects.Clear();

            for (int i = 0; i < comments.Count; i++)
            {
                GameObject newObject = Instantiate(CommentObjectPrefab, CommentObjectPrefab.transform.position, CommentObjectPrefab.transform.rotation, CommentContent);
                ExploreCommentObject exploreCommentObject = newObject.GetComponent<ExploreCommentObject>();
                exploreCommentObject.Data = comments[i];
                // ExploreComment must be a reference type for this assignment to compile. The
                // row's Data is the same object, so it also sees "-".
                if (comments[i].Name == "")
                    comments[i].Name = "-";
                exploreCommentObject.Username.text = DramerenUtility.CheckRTL(comments[i].Name);
                exploreCommentObject.Comment.text = DramerenUtility.CheckRTL("\n" + comments[i].Message);
                newObject.SetActive(true);
                // Called after Data is set, because the photo request uses Data.UserID.
                exploreCommentObject.GetProfilePicture();
                CommentObjects.Add(exploreCommentObject);
            }
        }
    }

    /// <summary>
    /// Copies the tile's data, thumbnail, creator picture and count texts into this page. It then
    /// asks for project details and comments, and asks for the like state only for a signed-in
    /// user.
    /// </summary>
    public void ShowDetailPage(ExploreRoomObject exploreObject)
    {
        // Frees loaded assets that are no longer referenced, such as sprites from a page shown
        // earlier.
        Resources.UnloadUnusedAssets();
        Loading.SetActive(true);

        DetailRoomObject.Data = exploreObject.Data;
        Thumbnail.sprite = exploreObject.Thumbnail.sprite;
        LikeCount.text = exploreObject.LikeCount.text;
        CommentCount.text = exploreObject.CommentCount.text;
        Description.text = DramerenUtility.CheckRTL(exploreObject.Data.Description);
        CreatorPhoto.sprite = exploreObject.CreatorPicture.sprite;
        Name.text = DramerenUtility.CheckRTL(exploreObject.Data.Name);
        DetailRoomObject.GetProjectDetail();

        Backend.Instance._ExploreDataModule.RetrieveComments(DetailRoomObject.Data.ID);
        if (Backend.Instance.CurrentUser != null)
        {
            Backend.Instance._ExploreDataModule.SetLikeButton(exploreObject.Data.ID);
        }
    }
    public void HideDetailPage()
    {
        Resources.UnloadUnusedAssets();
        // Later replies and clicks now find no project, so the ID-checked handlers do nothing.
        DetailRoomObject = null;
        for (int i = 0; i < CommentObjects.Count; i++)
        {
            Destroy(CommentObjects[i].gameObject);
        }
        CommentObjects.Clear();


        // animate to hide
        TweenFactory.Tween(rectTransform, rectTransform.anchoredPosition,
                HidePosition, 0.5f, TweenScaleFunctions.QuadraticEaseOut,
                (t) =>
                {
                    // progress
                    rectTransform.anchoredPosition = t.CurrentValue;
                }, null);
        // Clears the draft so a reopened page starts with an empty field.
        CommentField.text = "";
    }

    private void OnGetProfilePicture(string userID, Sprite sprite)
    {
        // Matches the host ID, so only the creator's photo lands here. Comment rows handle their
        // own photos.
        if (DetailRoomObject != null && DetailRoomObject.Data.HostID == userID)
        {
            CreatorPhoto.sprite = sprite;
        }
    }

    #region Comment Feature
    public void CommentPost()
    {
        if (Backend.Instance.CurrentUser != null)
        {
            Backend.Instance._ExploreDataModule.PostComment(DetailRoomObject.Data.ID, CommentField.text);
            // The notification goes to the project host with the project ID as soon as the post is
            // requested, without waiting for the result.
            Backend.Instance._ExploreDataModule.AddNotification(DetailRoomObject.Data.HostID, "comment", DetailRoomObject.Data.ID);
            CommentField.text = "";
            // Disabled directly, so a second tap cannot post an empty comment.
            PostButton.interactable = false;
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }

    public void OnCommentValueChanged(string txt)
    {
        // Any non-empty text counts, including text that is only spaces.
        if(txt.Length > 0)
        {
            PostButton.interactable = true;
        }
        else
        {
            PostButton.interactable = false;
        }
    }
    #endregion
    #region Like Feature
    public void LikePost()
    {
        if (Backend.Instance.CurrentUser != null)
        {
            // Must be set before LikeProject, so the like event it causes is known to come from a
            // tap.
            Liking = true;
            Backend.Instance._ExploreDataModule.LikeProject(DetailRoomObject.Data.ID);
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }
    #endregion

    #region Go To Creator Profile Page
    public void GoToProfilePage()
    {
        ExploreProjectManager exploreProjectManager = FindObjectOfType<ExploreProjectManager>();

        exploreProjectManager.GetExploreProfile(DetailRoomObject.Data.HostID);
        exploreProjectManager.OverlayController.ChangeMenu(0);
        HideDetailPage();
    }
    #endregion

    #region Launch Creation Feature
    public void ViewCreation()
    {
        if (Backend.Instance.CurrentUser != null)
        {
            Backend.Instance._GameDataModule.SetCurrentRoomID(DetailRoomObject.Data.ID);
            // Records where this page came from, so pressing back in CreationViewer can return to
            // this page.
            GameStatic.PreviousScene = "DetailExplorePage";
            GameStatic.LoadingType = "liftbox";
            GameStatic.NextScene = "CreationViewer";
            SceneManager.LoadScene("LoadingScene");
        }
        else
        {
            ConfirmationPanel.ShowPanel("Sign in required.");
            ConfirmationPanel.SetButton(true);
        }
    }
    #endregion

    #region Go To Profile Page Feature
    public void ViewCreatorProfile()
    {
        // The chosen user is left on the shared backend module for the profile scene, which loads
        // next.
        Backend.Instance._ExploreDataModule.SelectedUserID = DetailRoomObject.Data.HostID;
        ChangeSceneMenu("UserProfilePage");
    }

    public void ViewCommenterProfile(ExploreCommentObject commenter)
    {
        Backend.Instance._ExploreDataModule.SelectedUserID = commenter.Data.UserID;
        ChangeSceneMenu("UserProfilePage");
    }
    #endregion

    #region General Scene Method
    public void ChangeSceneMenu(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    public void GoToPreviousScene()
    {
        // Stops back from reloading the same scene. For example, after ViewCreation sets
        // PreviousScene to "DetailExplorePage" and the user returns here, back goes to
        // "ExplorePage" instead.
        if (GameStatic.PreviousScene == SceneManager.GetActiveScene().name)
        {
            GameStatic.PreviousScene = "ExplorePage";
        }
        ChangeSceneMenu(GameStatic.PreviousScene);
    }
    #endregion
}

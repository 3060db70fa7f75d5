/*
 * Shows one comment row on the explore detail page and loads the commenter's profile photo on
 * request. Start subscribes to the backend's profile-picture event. GetProfilePicture asks the
 * backend for the photo of Data.UserID. SetProfilePicture keeps only the reply for that user,
 * stores it in Data and on the image, then unsubscribes. GoToUserProfile opens the commenter's
 * profile in the explore overlay and hides the detail page.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExploreCommentObject : MonoBehaviour
{
    public ExploreComment Data;
    public Text Comment;
    public Text Username;
    public Image ProfilePicture;

    // Start is called before the first frame update
    void Start()
    {
        Backend.Instance._UserDataModule.OnGetProfilePicture += SetProfilePicture;
    }

    private void OnDestroy()
    {
        Backend.Instance._UserDataModule.OnGetProfilePicture -= SetProfilePicture;
    }

    public void GetProfilePicture()
    {
        Backend.Instance._UserDataModule.GetProfilePhoto(Data.UserID);
    }

    private void SetProfilePicture(string userID, Sprite sprite)
    {
        // Every row shares one backend event, so each reply is filtered by user ID. After the
        // first match the row stops listening.
        if(userID == Data.UserID)
        {
            Backend.Instance._UserDataModule.OnGetProfilePicture -= SetProfilePicture;
            Data.CommenterPhoto = sprite;
            ProfilePicture.sprite = sprite;
        }
    }

    public void GoToUserProfile()
    {
        // Both objects are looked up by type in the loaded scenes when the row is tapped.
        ExploreProjectManager exploreProjectManager = FindObjectOfType<ExploreProjectManager>();
        ExploreDetailPage exploreDetailPage = FindObjectOfType<ExploreDetailPage>();

        exploreProjectManager.GetExploreProfile(Data.UserID);
        exploreProjectManager.OverlayController.ChangeMenu(0);

        exploreDetailPage.HideDetailPage();
    }
}

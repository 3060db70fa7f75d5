/*
 * Displays one row of a follower or following list: SetID stores a user ID and asks the backend
 * for that user's profile and follow status. Both answers arrive as shared events heard by every
 * row, so each handler ignores data for any other ID. The Follow button sends a follow request for
 * the row's ID.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

public class FollowerObject : MonoBehaviour
{
    public Text Name;
    public Text Username;
    public Text Bio;
    public Image ProfilePicture;
    public Button FollowButton;

    /// <summary>
    /// Set by SetID; both event handlers compare incoming IDs against it.
    /// </summary>
    private string UserID;
    [SerializeField]
    private Color FollowColor;
    [SerializeField]
    private Color UnfollowColor;

    // Start is called before the first frame update
    void Start()
    {
        Backend.Instance._ExploreDataModule.OnGetFollowStatus += SetFollowStatus;
        Backend.Instance._UserDataModule.OnGetFollowerProfile += OnGetFollowerProfile;
    }

    private void OnDestroy()
    {
        Backend.Instance._ExploreDataModule.OnGetFollowStatus -= SetFollowStatus;
        Backend.Instance._UserDataModule.OnGetFollowerProfile -= OnGetFollowerProfile;
    }

    public void SetID (string userID)
    {
        UserID = userID;
        Backend.Instance._UserDataModule.GetFollowerProfile(userID);
        Backend.Instance._ExploreDataModule.SetFollowStatus(userID);
    }

    private void OnGetFollowerProfile(UserInfo user)
    {
        if(user.FirebaseID == UserID)
        {
            Name.text = DramerenUtility.CheckRTL(user.Name);
            Username.text = "@" + DramerenUtility.CheckRTL(user.Username);
            ProfilePicture.sprite = DramerenUtility.ConvertTexture2DToSprite(user.ProfilePicture);
            // The bio is passed through CutText with a limit of 25 before display.
            Bio.text = DramerenUtility.CheckRTL(DramerenUtility.CutText(user.Bio, 25));
        }
    }

    /// <summary>
    /// Same colors and labels as the profile header's button, but applied only to this row.
    /// </summary>
    private void SetFollowStatus(string userID, bool status)
    {
        if (userID != UserID) return;
        if (status)
        {
            FollowButton.image.color = UnfollowColor;
            FollowButton.GetComponentInChildren<Text>().text = "Unfollow";
        }
        else
        {
            FollowButton.image.color = FollowColor;
            FollowButton.GetComponentInChildren<Text>().text = "Follow";
        }
    }

    public void Follow()
    {
        Backend.Instance._ExploreDataModule.FollowOther(UserID);
    }
}

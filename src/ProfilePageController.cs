/*
 * Shows the public profile of the user named by exploreDataModule.SelectedUserID. Start attaches
 * the reply handlers through Init before sending requests for the profile, the published projects,
 * the follow status and both follow counts. The main loading overlay stays up until the profile
 * and both counts have arrived, while the project list has its own indicator. Every scene change
 * records the active scene as PreviousScene so BackToPreviousScene can return to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class ProfilePageController : MonoBehaviour
{
    [Header("Profile")]
    public Text DisplayName;
    public Text Username;
    public Text Bio;
    public Image ProfilePicture;
    public TextMeshProUGUI ProjectCount;
    public TextMeshProUGUI FollowerCount;
    public TextMeshProUGUI FollowingCount;

    [Header("UI References")]
    public GameObject Loading;
    [Header("UI References")]
    public GameObject ProjectLoading;
    public GameObject ProjectPrefab;
    public Button FollowButton;
    public Confirmation confirmation;

    [SerializeField]
    private Color UnfollowCollor;
    [SerializeField]
    private Color FollowColor;

    private bool LoadingProfile;
    private bool LoadingFollower;
    private bool LoadingFollowing;

    private ExploreDataModule exploreDataModule;
    private UserDataModule userDataModule;
    private RoomDataModule roomDataModule;

    private string userID;

    private List<ExploreRoomObject> PublishedProjectObjects = new List<ExploreRoomObject>();
    private List<RoomDB> Projects = new List<RoomDB>();

    void Start()
    {
        Loading.SetActive(true);

        exploreDataModule = Backend.Instance._ExploreDataModule;
        userDataModule = Backend.Instance._UserDataModule;
        roomDataModule = Backend.Instance._RoomDataModule;

        userID = exploreDataModule.SelectedUserID;
        Init();

        userDataModule.GetExploreProfile(userID);
        roomDataModule.LoadExploreProject(userID);
        exploreDataModule.SetFollowStatus(userID);
        exploreDataModule.GetFollower(userID);
        exploreDataModule.GetFollowing(userID);

        // The follow button is hidden only when a signed-in user is viewing their own page.
        if ((Backend.Instance.CurrentUser != null) && (Backend.Instance.CurrentUser.UserId == userID))
            FollowButton.gameObject.SetActive(false);
    }

    void Init()
    {
        userDataModule.OnGetExploreProfile += OnGetExploreProfile;
        roomDataModule.OnGetPublishedProject += OnGetPublishedProject;
        exploreDataModule.OnGetFollowStatus += SetFollowStatus;
        exploreDataModule.OnGetFollowerCount += SetFollowerCount;
        exploreDataModule.OnGetFollowingCount += SetFollowingCount;
    }

    void OnDestroy()
    {
        userDataModule.OnGetExploreProfile -= OnGetExploreProfile;
        roomDataModule.OnGetPublishedProject -= OnGetPublishedProject;
        exploreDataModule.OnGetFollowStatus -= SetFollowStatus;
        exploreDataModule.OnGetFollowerCount -= SetFollowerCount;
        exploreDataModule.OnGetFollowingCount -= SetFollowingCount;
    }

    /// <summary>
    /// Detaches itself, so only the first reply is used. The picture is replaced only when the user
    /// has one; otherwise the existing sprite stays.
    /// </summary>
    void OnGetExploreProfile(UserInfo user)
    {
        userDataModule.OnGetExploreProfile -= OnGetExploreProfile;

        this.DisplayName.text = DramerenUtility.CheckRTL(user.Name);
        this.Username.text = "@"+DramerenUtility.CheckRTL(user.Username);
        this.Bio.text = DramerenUtility.CheckRTL(user.Bio);

        Sprite profilePicture = DramerenUtility.ConvertTexture2DToSprite(user.ProfilePicture);
        if (user.ProfilePicture != null)
        {
            this.ProfilePicture.sprite = profilePicture;
        }

        LoadingProfile = true;
        CheckLoadingProgress();
    }

    /// <summary>
    /// Detaches after the first batch. rooms and textures are paired by index, so textures needs at
    /// least as many entries as rooms. ProjectCount shows how many objects were created, which is
    /// fewer than rooms.Count when AddProject skips a room that is already listed.
    /// </summary>
    void OnGetPublishedProject(List<RoomDB> rooms, Texture2D[] textures)
    {
        roomDataModule.OnGetPublishedProject -= OnGetPublishedProject;
        for (int i = 0; i < rooms.Count; i++)
        {
            AddProject(rooms[i], DramerenUtility.ConvertTexture2DToSprite(textures[i]));
        }

        ProjectCount.text = PublishedProjectObjects.Count.ToString();
        ProjectLoading.SetActive(false);
    }

    /// <summary>
    /// A room already in Projects, compared with ==, is skipped. Otherwise ProjectPrefab is cloned
    /// under the same parent and activated, filled from the room and moved to the first sibling
    /// position. Adding rooms A then B therefore shows B above A.
    /// </summary>
    void AddProject(RoomDB room, Sprite sprite)
    {
        if (Projects.Exists(x => x == room)) return;

        GameObject NewFeeds = Instantiate(ProjectPrefab, ProjectPrefab.transform.position, ProjectPrefab.transform.rotation, ProjectPrefab.transform.parent);
        NewFeeds.SetActive(true);

        ExploreRoomObject roomObject = NewFeeds.GetComponent<ExploreRoomObject>();
        roomObject.Data = new ExploreProject();
        roomObject.Data.ID = room.ID;
        roomObject.Data.HostID = room.HostID;
        roomObject.Data.Title = room.Name;
        roomObject.Data.Description = room.Description;
        roomObject.Data.Thumbnail = room.thumbnail;
        roomObject.transform.SetAsFirstSibling();

        roomObject.SetThumbnail(sprite);
        if (roomObject.Description != null)
        {
            roomObject.Description.text = roomObject.Data.Title;
        }

        NewFeeds.name = room.Name;
        Projects.Add(room);
        roomObject.GetCommentAndLike();
        roomObject.GetName();
        roomObject.SetDescription();

        PublishedProjectObjects.Add(roomObject);
    }

    /// <summary>
    /// Replies about any user other than the one shown are ignored. A true status means the shown
    /// user is followed, so the button offers Unfollow. The follower count is then requested again.
    /// </summary>
    void SetFollowStatus(string userID, bool status)
    {
        if (userID == exploreDataModule.SelectedUserID)
        {
            if (status)
            {
                FollowButton.image.color = UnfollowCollor;
                FollowButton.GetComponentInChildren<TextMeshProUGUI>().text = "Unfollow";
            }
            else
            {
                FollowButton.image.color = FollowColor;
                FollowButton.GetComponentInChildren<TextMeshProUGUI>().text = "Follow";
            }
            Backend.Instance._ExploreDataModule.GetFollower(userID);
        }
    }

    void SetFollowerCount(int count)
    {
        FollowerCount.text = DramerenUtility.ShortenedNumeric(count);
        LoadingFollower = true;
        CheckLoadingProgress();
    }

    void SetFollowingCount(int count)
    {
        FollowingCount.text = DramerenUtility.ShortenedNumeric(count);
        LoadingFollowing = true;
        CheckLoadingProgress();
    }

    /// <summary>
    /// The three flags are set as their replies arrive, in any order, and the overlay hides only
    /// once all three are true. Project loading is not part of this check.
    /// </summary>
    void CheckLoadingProgress()
    {
        if (LoadingProfile && LoadingFollower && LoadingFollowing)
        {
            Loading.SetActive(false);
        }
    }

    public void Follow()
    {
        // A guest gets a sign-in message instead of a follow request.
        if (Backend.Instance.CurrentUser == null)
        {
            confirmation.SetButton(true);
            confirmation.ShowPanel("Sign in required.");
        }
        else
        {
            exploreDataModule.FollowOther(exploreDataModule.SelectedUserID);
        }
    }

    public void ViewCreation(ExploreRoomObject exploreRoom)
    {
        exploreDataModule.SelectedRoomObject = exploreRoom;
        ChangeSceneMenu("DetailExplorePage");
    }

    public void ChangeSceneMenu(string scene)
    {
        GameStatic.PreviousScene = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// When PreviousScene names this same scene, it falls back to MenuProfile so the page does not
    /// reload itself. ChangeSceneMenu then overwrites PreviousScene with this scene.
    /// </summary>
    public void BackToPreviousScene()
    {
        if (GameStatic.PreviousScene == SceneManager.GetActiveScene().name)
        {
            GameStatic.PreviousScene = "MenuProfile";
        }
        ChangeSceneMenu(GameStatic.PreviousScene);
    }

    public void OpenAddictedScene(string targetScene)
    {
        SceneManager.LoadScene(targetScene, LoadSceneMode.Additive);
    }
}

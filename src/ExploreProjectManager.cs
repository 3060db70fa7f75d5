/*
 * Drives a profile screen that shows either the signed-in user or another user, with their
 * published and unpublished projects, follower and following counts, and a sliding profile-editing
 * panel. GetExploreProfile resets four load flags and shows the Loading object. It then fills the
 * view from cached current-user data and the build menu's rooms, or subscribes to backend events
 * and requests the profile and projects. Each result sets its flag and calls CheckLoadingProgress,
 * which hides Loading once all four are set. AddProject creates the project cards and records them
 * in two card lists plus Projects, and ClearProjects empties all three together.
 */
using Stores;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using DigitalRuby.Tween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;

public class ExploreProjectManager : MonoBehaviour
{
    public Transform PublishedParent;
    public Transform UnpublishedParent;
    public GameObject PublishedObject;
    public GameObject UnpublishedObject;
    /// <summary>
    /// Card chosen by SelectProject; OnProjectPublishStatus swaps it for a published card and
    /// destroys it, and CancelSelect clears it.
    /// </summary>
    private ExploreRoomObject SelectedProject;
    public InputField DescriptionField;
    public BaseMenuController MenuController;
    public BaseMenuController OverlayController;
    public ExploreRoomObject AddDescriptionRoomObject;

    /// <summary>
    /// Rooms already shown as cards; AddProject checks it with == to skip a room passed in twice.
    /// </summary>
    public List<RoomDB> Projects = new List<RoomDB>();
    /// <summary>
    /// Cards under PublishedParent; its Count is the number ProjectCount displays, so unpublished
    /// cards are never counted.
    /// </summary>
    public List<ExploreRoomObject> PublishedProjectObjects = new List<ExploreRoomObject>();
    public List<ExploreRoomObject> UnpublishedProjectObjects = new List<ExploreRoomObject>();

    public Image CreatorPhoto;

    public TextMeshProUGUI ProjectCount;
    public TextMeshProUGUI FollowingCount;
    public TextMeshProUGUI FollowerCount;
    public Text DisplayName;
    public Text Username;
    public Text Bio;

    /// <summary>
    /// The four flags are reset by GetExploreProfile, and each is set by one loading path; Loading
    /// stays visible until all four are true.
    /// </summary>
    private bool LoadProject;
    private bool LoadFollower;
    private bool LoadFollowing;
    private bool LoadProfile;

    public GameObject Loading;

    /// <summary>
    /// The profile on screen, not necessarily the signed-in user; Follow and SetFollowStatus use
    /// its FirebaseID.
    /// </summary>
    [SerializeField]
    private UserInfo CurrentUser;

    private BuildMenu buildMenu;

    #region Explore Profile
    /// <summary>
    /// These objects are active only while viewing one's own profile, and OtherProfileObjects only
    /// while viewing someone else's.
    /// </summary>
    public GameObject[] SelfProfileObjects;
    public GameObject[] OtherProfileObjects;
    public Button FollowButton;
    public Color FollowColor;
    public Color UnfollowCollor;
    #endregion

    #region Profile Settings
    [Header("Profile Settings")]
    public RectTransform SettingProfile;
    public Image Overlay;
    public Image ProfileUserPicture;
    public CanvasGroup ProfileCanvasGroup;
    public InputField ProfileDisplayName;
    public InputField ProfileUsername;
    public InputField ProfileBio;
    public Confirmation confirmation;

    /// <summary>
    /// Picture loaded by LoadImage and waiting for UpdateProfile to upload it, which then sets it
    /// back to null.
    /// </summary>
    private Texture2D SelectedImage;
    #endregion

    #region Follower/Following
    /// <summary>
    /// Rows built by PopulateFollow; each call destroys the previous rows before creating new ones.
    /// </summary>
    private List<FollowerObject> FollowObjects = new List<FollowerObject>();
    [SerializeField]
    private GameObject FollowObjectPrefab;
    [Header("Follower/Following")]
    public TextMeshProUGUI FollowTitle;
    #endregion

    #region Unity LifeCycle
    void Start()
    {
        // These four handlers stay subscribed for the component's whole life, while the profile
        // and project handlers are added per request in GetExploreProfile; OnDestroy removes all
        // six.
        Backend.Instance._ExploreDataModule.OnGetPublishStatus += OnProjectPublishStatus;
        Backend.Instance._ExploreDataModule.OnGetFollowStatus += SetFollowStatus;
        Backend.Instance._ExploreDataModule.OnGetFollowerCount += SetFollowerCount;
        Backend.Instance._ExploreDataModule.OnGetFollowingCount += SetFollowingCount;
        buildMenu = FindObjectOfType<BuildMenu>();
        // Parks the settings panel 1000 units below its anchor so ShowProfileSetting can slide it
        // up to zero.
        SettingProfile.anchoredPosition = new Vector2(0,-1000);
    }

    private void OnDestroy()
    {
        Backend.Instance._ExploreDataModule.OnGetPublishStatus -= OnProjectPublishStatus;
        Backend.Instance._ExploreDataModule.OnGetFollowStatus -= SetFollowStatus;
        Backend.Instance._ExploreDataModule.OnGetFollowerCount -= SetFollowerCount;
        Backend.Instance._ExploreDataModule.OnGetFollowingCount -= SetFollowingCount;
        // Also removed here because those two handlers unsubscribe themselves only when a response
        // arrives, which may not happen before destruction.
        Backend.Instance._UserDataModule.OnGetExploreProfile -= OnGetExploreProfile;
        Backend.Instance._RoomDataModule.OnGetPublishedProject -= OnGetPublishedProject;
    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion

    #region Public Methods
    
    /// <summary>
    /// Get Logged In User's Profile
    /// </summary>
    private void GetCurrentUserProfile()
    {
        CurrentUser = Backend.Instance._UserDataModule.CurrentUserInfo;
        DisplayName.text = DramerenUtility.CheckRTL(Backend.Instance._UserDataModule.CurrentUserInfo.Name);
        Username.text = "@" + DramerenUtility.CheckRTL(Backend.Instance._UserDataModule.CurrentUserInfo.Username);
        Bio.text = DramerenUtility.CheckRTL(Backend.Instance._UserDataModule.CurrentUserInfo.Bio);

        // A null conversion result falls back to the backend's default photo.
        Sprite sprite = DramerenUtility.ConvertTexture2DToSprite(Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture);
        if(sprite == null)
        {
            sprite = Backend.Instance.DefaultPhotoProfile;
        }

        CreatorPhoto.sprite = sprite;
        ProfileUserPicture.sprite = sprite;

        // Also fills the editing panel's fields with the same values, so the panel opens showing
        // the current data.
        ProfileDisplayName.text = DramerenUtility.CheckRTL(Backend.Instance._UserDataModule.CurrentUserInfo.Name);
        ProfileUsername.text = DramerenUtility.CheckRTL(Backend.Instance._UserDataModule.CurrentUserInfo.Username);
        ProfileBio.text = DramerenUtility.CheckRTL(Backend.Instance._UserDataModule.CurrentUserInfo.Bio);

        // Rooms are listed only when a username exists; without one, the settings panel is opened
        // below instead.
        if (string.IsNullOrEmpty(Backend.Instance._UserDataModule.CurrentUserInfo.Username))
        {
        }
        else
        {
            List<RoomDB> rooms = buildMenu.GetSelfRooms();
            for (int i = 0; i < rooms.Count; i++)
            {
                Sprite sprite2 = null;
                // Rooms without an entry in roomTextures pass a null sprite, which SetThumbnail
                // assigns as is.
                if (buildMenu.roomTextures.ContainsKey(rooms[i].ID))
                {
                    sprite2 = DramerenUtility.ConvertTexture2DToSprite(buildMenu.roomTextures[rooms[i].ID]);
                }
                this.AddProject(rooms[i],sprite2);
            }
            // Only published cards count: 3 published and 2 unpublished rooms display 3.
            ProjectCount.text = PublishedProjectObjects.Count.ToString();
        }

        if (string.IsNullOrEmpty(Backend.Instance._UserDataModule.CurrentUserInfo.Username))
        {
            ShowProfileSetting();
        }
        // Set directly because this path has no profile or project callback; the follower and
        // following flags still wait for their count events.
        LoadProject = true;
        LoadProfile = true;

        CheckLoadingProgress();
    }

    /// <summary>
    /// Passes the signed-in UserId; GetExploreProfile compares it with CurrentUserInfo.FirebaseID
    /// to choose the local path.
    /// </summary>
    public void GetSelfProfile()
    {
        GetExploreProfile(Backend.Instance.CurrentUser.UserId);
    }

    /// <summary>
    /// Get A User's Profile
    /// </summary>
    /// <param name="userID"></param>
    public void GetExploreProfile(string userID)
    {
        // All four flags go false and Loading is shown; CheckLoadingProgress hides it only after
        // each flag has been set again.
        LoadProfile = false;
        LoadFollower = false;
        LoadFollowing = false;
        LoadProject = false;
        Loading.SetActive(true);

        //Clear Projects
        ClearProjects();

        bool user = false;
        // The signed-in user is served from cached data; any other ID goes through backend
        // requests whose results arrive as events.
        if (userID == Backend.Instance._UserDataModule.CurrentUserInfo.FirebaseID)
        {
            GetCurrentUserProfile();
            user = true;
        }
        else
        {
            // Removing before adding keeps one subscription when profiles are opened repeatedly,
            // so a response does not run the handler twice.
            Backend.Instance._UserDataModule.OnGetExploreProfile -= OnGetExploreProfile;
            Backend.Instance._UserDataModule.OnGetExploreProfile += OnGetExploreProfile;
            Backend.Instance._RoomDataModule.OnGetPublishedProject -= OnGetPublishedProject;
            Backend.Instance._RoomDataModule.OnGetPublishedProject += OnGetPublishedProject;
            Backend.Instance._UserDataModule.GetExploreProfile(userID);
            Backend.Instance._RoomDataModule.LoadExploreProject(userID);
            Backend.Instance._ExploreDataModule.SetFollowStatus(userID);
        }

        // user is true only on the local path.
        for (int i = 0; i < SelfProfileObjects.Length; i++)
        {
            SelfProfileObjects[i].SetActive(user);
        }

        for (int i = 0; i < OtherProfileObjects.Length; i++)
        {
            OtherProfileObjects[i].SetActive(!user);
        }

        // Requested on both paths; the count events feed SetFollowerCount and SetFollowingCount,
        // which set the last two flags.
        Backend.Instance._ExploreDataModule.GetFollower(userID);
        Backend.Instance._ExploreDataModule.GetFollowing(userID);
    }

    /// <summary>
    /// Follow a User
    /// </summary>
    public void Follow()
    {
        // Without a signed-in user, a confirmation panel is shown and no request is made.
        if (Backend.Instance.CurrentUser == null)
        {
            confirmation.SetButton(true);
            confirmation.ShowPanel("Sign in required.");
            return;
        }
        // Targets the profile on screen, held in CurrentUser.
        Backend.Instance._ExploreDataModule.FollowOther(CurrentUser.FirebaseID);
    }

    private void SetFollowStatus(string userID, bool status)
    {
        // FollowerObject rows listen to the same event, so only a status for the viewed profile
        // changes this button.
        if (userID == CurrentUser.FirebaseID)
        {
            if (status)
            {
                FollowButton.image.color = UnfollowCollor;
                FollowButton.GetComponentInChildren<Text>().text = "Unfollow";
            }
            else
            {
                FollowButton.image.color = FollowColor;
                FollowButton.GetComponentInChildren<Text>().text = "Follow";
            }
            // Refetches the follower list so the count reflects the change; the result comes back
            // through SetFollowerCount.
            Backend.Instance._ExploreDataModule.GetFollower(userID);
        }
    }

    /// <summary>
    /// Runs on each follower-count event and marks that part of the screen loaded.
    /// </summary>
    private void SetFollowerCount(int count)
    {
        FollowerCount.text = DramerenUtility.ShortenedNumeric(count);
        LoadFollower = true;
        CheckLoadingProgress();
    }

    /// <summary>
    /// Same as SetFollowerCount, for the following count and its flag.
    /// </summary>
    private void SetFollowingCount(int count)
    {
        FollowingCount.text = DramerenUtility.ShortenedNumeric(count);
        LoadFollowing = true;
        CheckLoadingProgress();
    }

    private void OnGetExploreProfile(UserInfo user)
    {
        // Unsubscribes on the first arrival, so each GetExploreProfile call handles one profile
        // response.
        Backend.Instance._UserDataModule.OnGetExploreProfile -= OnGetExploreProfile;
        // Stored so Follow and SetFollowStatus act on this user.
        CurrentUser = user;
        DisplayName.text = DramerenUtility.CheckRTL(CurrentUser.Name);
        Username.text = "@" + DramerenUtility.CheckRTL(CurrentUser.Username);
        Bio.text = DramerenUtility.CheckRTL(CurrentUser.Bio);
        Sprite sprite = DramerenUtility.ConvertTexture2DToSprite(user.ProfilePicture);
        if(sprite == null)
        {
            sprite = Backend.Instance.DefaultPhotoProfile;
        }
        // Unlike the local path, the editing panel's picture is left as it was.
        CreatorPhoto.sprite = sprite;
        LoadProfile = true;
        CheckLoadingProgress();
    }

    private void OnGetPublishedProject(List<RoomDB> rooms, Texture2D[] textures)
    {
        // One-shot like OnGetExploreProfile: removed before processing the response.
        Backend.Instance._RoomDataModule.OnGetPublishedProject -= OnGetPublishedProject;
        for (int i = 0; i < rooms.Count; i++)
        {
            // textures[i] is the thumbnail for rooms[i], so the array needs at least rooms.Count
            // entries.
            Rect rect = new Rect(0, 0, textures[i].width, textures[i].height);
            // Pivot at the bottom-left corner and one pixel per unit.
            Sprite sprite = Sprite.Create(textures[i], rect, new Vector2(0.0f, 0.0f), 1.0f);
            AddProject(rooms[i], sprite);
        }

        ProjectCount.text = PublishedProjectObjects.Count.ToString();

        LoadProject = true;
        CheckLoadingProgress();
    }

    /// <summary>
    /// Destroys every card and empties all three lists, so AddProject's duplicate check starts from
    /// nothing.
    /// </summary>
    public void ClearProjects()
    {
        for (int i = 0; i < PublishedProjectObjects.Count; i++)
        {
            Destroy(PublishedProjectObjects[i].gameObject);
        }
        PublishedProjectObjects.Clear();

        for (int i = 0; i < UnpublishedProjectObjects.Count; i++)
        {
            Destroy(UnpublishedProjectObjects[i].gameObject);
        }
        UnpublishedProjectObjects.Clear();

        Projects.Clear();
    }

    private void CheckLoadingProgress()
    {
        // If any one part has not reported, Loading stays visible.
        if (LoadFollower && LoadFollowing && LoadProfile && LoadProject)
        {
            Loading.SetActive(false);
        }
    }

    /// <summary>
    /// Looks through published cards first, then unpublished, stopping at the first ID match; no
    /// match leaves everything unchanged.
    /// </summary>
    public void SetThumbnail(string projectID, Sprite sprite)
    {
        for(int i = 0; i < PublishedProjectObjects.Count; i++)
        {
            if (PublishedProjectObjects[i].Data.ID == projectID)
            {
                PublishedProjectObjects[i].Thumbnail.sprite = sprite;
                return;
            }
        }

        for (int i = 0; i < UnpublishedProjectObjects.Count; i++)
        {
            if (UnpublishedProjectObjects[i].Data.ID == projectID)
            {
                UnpublishedProjectObjects[i].Thumbnail.sprite = sprite;
                return;
            }
        }
    }

    /// <summary>
    /// The room's Published flag picks the prefab, the parent and the list the new card joins.
    /// </summary>
    public void AddProject(RoomDB room, Sprite sprite)
    {
        // The duplicate check uses == on RoomDB, so passing the same room again adds nothing.
        if (Projects.Exists(x => x == room)) return;
        GameObject project;
        if (room.Published)
        {
            // The clone copies the template's position and rotation under the section parent; the
            // template itself is only copied, never shown in the list.
            project = Instantiate(PublishedObject, PublishedObject.transform.position, PublishedObject.transform.rotation, PublishedParent);
        }
        else
        {
            project = Instantiate(UnpublishedObject, UnpublishedObject.transform.position, UnpublishedObject.transform.rotation, UnpublishedParent);
        }
        project.SetActive(true);
        ExploreRoomObject o = project.GetComponent<ExploreRoomObject>();
        o.Data = new ExploreProject();
        o.Data.ID = room.ID;
        o.Data.HostID = room.HostID;
        o.Data.Title = room.Name;
        o.Data.Description = room.Description;
        o.Data.Thumbnail = room.thumbnail;
        // Moved to the top of its parent so the newest card appears first.
        o.transform.SetAsFirstSibling();
        // The prefab may lack a Description text; when present it shows the title.
        if (o.Description != null)
        {
            o.Description.text = o.Data.Title;
        }

        o.gameObject.name = room.Name;

        Projects.Add(room);
        if (room.Published)
        {
            // Only published cards request comments and likes.
            o.GetCommentAndLike();
            PublishedProjectObjects.Add(o);
        }
        else
        {
            UnpublishedProjectObjects.Add(o);
        }
        // Runs after the card joins its list, because SetThumbnail finds cards through those lists
        // by ID.
        SetThumbnail(o.Data.ID, sprite);
    }
    #region Selection

    /// <summary>
    /// Publishing needs a username; without one, the settings panel opens with a message instead of
    /// switching to menu 2.
    /// </summary>
    public void ShowProjectSelection()
    {
        if (string.IsNullOrEmpty(Backend.Instance._UserDataModule.CurrentUserInfo.Username))
        {
            ShowProfileSetting();
            confirmation.SetButton(true);
            confirmation.ShowPanel("Please set username first.");
            return;
        }
        MenuController.ChangeMenu(2);
    }

    /// <summary>
    /// Copies the chosen card's thumbnail and data into the description card before switching to
    /// menu 3.
    /// </summary>
    public void SelectProject(ExploreRoomObject obj)
    {
        SelectedProject = obj;
        AddDescriptionRoomObject.Thumbnail.sprite = SelectedProject.Thumbnail.sprite;
        AddDescriptionRoomObject.Data = SelectedProject.Data;
        MenuController.ChangeMenu(3);
    }

    /// <summary>
    /// Writes the description field into the selected card's data and into the matching room in
    /// Projects, stopping at the first ID match.
    /// </summary>
    public void PublishProject()
    {
        SelectedProject.Data.Description = DescriptionField.text;
        for(int i = 0; i < Projects.Count; i++)
        {
            if(Projects[i].ID == SelectedProject.Data.ID)
            {
                Projects[i].Description = SelectedProject.Data.Description;
                break;
            }
        }
    }

    public void CancelSelect()
    {
        SelectedProject = null;
    }
    #endregion

    /// <summary>
    /// On success, replaces the selected unpublished card with a new published card that has the
    /// same ID, title, description and thumbnail. It then destroys the old card, returns to menu 0
    /// and refreshes the count. A failure changes nothing.
    /// </summary>
    private void OnProjectPublishStatus(string projectID, bool success)
    {
        if (success)
        {
            // Removed from the list before its object is destroyed, so ClearProjects and
            // SetThumbnail never reach the destroyed card.
            UnpublishedProjectObjects.Remove(SelectedProject);
            GameObject project = Instantiate(PublishedObject, PublishedObject.transform.position, PublishedObject.transform.rotation, PublishedParent);
            project.SetActive(true);
            ExploreRoomObject o = project.GetComponent<ExploreRoomObject>();
            o.Data = new ExploreProject();
            o.Data.ID = SelectedProject.Data.ID;
            o.Data.Title = SelectedProject.Data.Title;
            o.Data.Description = SelectedProject.Data.Description;
            o.transform.SetAsFirstSibling();
            o.Thumbnail.sprite = SelectedProject.Thumbnail.sprite;
            PublishedProjectObjects.Add(o);
            Destroy(SelectedProject.gameObject);
            SelectedProject = null;
            MenuController.ChangeMenu(0);
            ProjectCount.text = PublishedProjectObjects.Count.ToString();
        }
    }
    #endregion

    #region Profile Setting
    /// <summary>
    /// Slides the panel from wherever it is to its anchor over half a second while the overlay
    /// alpha rises from 0 to 0.5 (progress / 2). The overlay only starts blocking clicks when the
    /// slide ends.
    /// </summary>
    public void ShowProfileSetting()
    {
        TweenFactory.Tween(SettingProfile, SettingProfile.anchoredPosition, Vector2.zero, 0.5f, TweenScaleFunctions.QuadraticEaseOut, (task) =>
        {
            SettingProfile.anchoredPosition = task.CurrentValue;
            Overlay.color = new Color(0, 0, 0, task.CurrentProgress/2);
        },(t)=>
        {
            Overlay.raycastTarget = true;
        }
        );
    }

    /// <summary>
    /// Reverse of ShowProfileSetting: alpha falls from 0.5 to 0 (0.5 - progress / 2), and click
    /// blocking is switched off at the end.
    /// </summary>
    public void HideProfileSetting()
    {
        TweenFactory.Tween(SettingProfile, SettingProfile.anchoredPosition, new Vector2(0, -1000), 0.5f, TweenScaleFunctions.QuadraticEaseOut, (task) =>
        {
            SettingProfile.anchoredPosition = task.CurrentValue;
            Overlay.color = new Color(0, 0, 0, 0.5f - task.CurrentProgress/2);
        },(t)=>
        {
            Overlay.raycastTarget = false;
        }
        );
    }

    /// <summary>
    /// Sends the name, username and bio, and uploads any pending picture; the panel stays
    /// non-interactive until OnProfileUpdated runs.
    /// </summary>
    public void UpdateProfile()
    {
        UserInfo user = new UserInfo();
        user.Bio = ProfileBio.text;
        user.Name = ProfileDisplayName.text;
        user.Username = ProfileUsername.text;
        // Added on each call; OnProfileUpdated removes itself, so each update handles one
        // response.
        Backend.Instance._UserDataModule.OnProfileUpdated += OnProfileUpdated;
        ProfileCanvasGroup.interactable = false;
        Backend.Instance._UserDataModule.SetUsername(user.Username, user.Bio, user.Name);
        if (SelectedImage != null)
        {
            // Encoded as JPEG at quality 100.
            Byte[] bytes = SelectedImage.EncodeToJPG(100);
            // The upload uses the signed-in UserId, or "temp" when nobody is signed in.
            string id = "temp";
            if(Backend.Instance.CurrentUser != null){
                id = Backend.Instance.CurrentUser.UserId;
            }
            Backend.Instance._UserDataModule.SaveProfilePicture(bytes, id);
            // The cached picture and header photo change right away, before the upload result is
            // known.
            Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture = SelectedImage;
            CreatorPhoto.sprite = ProfileUserPicture.sprite;
            SelectedImage = null;
        }
    }

    /// <summary>
    /// In both cases the panel is re-enabled and hidden. On success the header labels take the
    /// edited values; otherwise the message is shown.
    /// </summary>
    private void OnProfileUpdated(bool status, string message)
    {
        Backend.Instance._UserDataModule.OnProfileUpdated -= OnProfileUpdated;
        ProfileCanvasGroup.interactable = true;
        if (status == true)
        {
            HideProfileSetting();
            DisplayName.text = DramerenUtility.CheckRTL(ProfileDisplayName.text);
            Username.text = "@" + DramerenUtility.CheckRTL(ProfileUsername.text);
            Bio.text = DramerenUtility.CheckRTL(ProfileBio.text);
        }
        else
        {
            confirmation.SetButton(true);
            confirmation.ShowPanel(message);
            HideProfileSetting();
        }
    }

    public void SelectImage()
    {
    }

    private IEnumerator LoadImage(string path)
    {
        string loadPath = "file://" + path;
        WWW www = new WWW(loadPath);

        yield return www;

        if (www.texture != null)
        {
            Texture2D texture = www.texture;

            Rect rect = new Rect(0, 0, texture.width, texture.height);
            ProfileUserPicture.sprite = Sprite.Create(texture, rect, new Vector2(0.0f, 0.0f), 1.0f);
            SelectedImage = texture;
        }
    }
    #endregion

    #region Follower/Following
    /// <summary>
    /// Builds rows from the explore module's current FollowerIDs.
    /// </summary>
    public void ShowFollower()
    {
        PopulateFollow(Backend.Instance._ExploreDataModule.FollowerIDs);
        FollowTitle.text = "Follower";
    }

    public void ShowFollowing()
    {
        PopulateFollow(Backend.Instance._ExploreDataModule.FollowingIDs);
        FollowTitle.text = "Following";
    }

    /// <summary>
    /// Old rows are destroyed first so the two lists never mix; each new row fetches its own
    /// profile and follow status through SetID.
    /// </summary>
    private void PopulateFollow(List<string> IDs)
    {
        //Clear Follow Objects
        for (int i = 0; i < FollowObjects.Count; i++)
        {
            Destroy(FollowObjects[i].gameObject);
        }
        FollowObjects.Clear();

        for (int i = 0; i < IDs.Count; i++)
        {
            // Each row is created beside the prefab, under its parent, with the prefab's position
            // and rotation.
            GameObject follow = Instantiate(FollowObjectPrefab, FollowObjectPrefab.transform.position, FollowObjectPrefab.transform.rotation, FollowObjectPrefab.transform.parent);
            follow.SetActive(true);
            FollowerObject o = follow.GetComponent<FollowerObject>();
            o.SetID(IDs[i]);
            FollowObjects.Add(o);
        }
    }
    #endregion
}

/*
 * Drives the signed-in user's own profile menu. Start picks one of two layouts: the logged-in
 * layout loads inventory, daily rewards, missions, follow counts and the profile, and the
 * logged-out layout offers login. Backend and inventory events fill the fields as replies arrive,
 * and OnDestroy detaches the handlers that Awake and Start attached. In the edit window, a picked
 * image is shrunk by LoadImage. EditProfile sends a username check, and OnProfileUpdated then
 * either saves the edits and closes the window or shows the returned message.
 */
using Kakera;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PersonalPageController : MonoBehaviour
{
    [Header("Profile")]
    public Text DisplayName;
    public Text Username;
    public Text Bio;
    public Image ProfilePicture;
    public TextMeshProUGUI CreationCount;
    public TextMeshProUGUI FollowerCount;
    public TextMeshProUGUI FollowingCount;
    public TextMeshProUGUI Diamond;
    public TextMeshProUGUI Coin;
    public GameObject LogoutObjects;
    public GameObject LoginObjects;
    public GameObject shopMenu;
    public GameObject MyPageButton;

    [Header("New Room")]
    public Animator PersonalRoomAnimator;
    public Animator CollabRoomAnimator;

    [Header("Edit Profile")]
    public RectTransform Window;
    public CanvasGroup ProfileCanvasGroup;
    public Image EditProfilePicture;
    public InputField EditName;
    public InputField EditUsername;
    public InputField EditBio;
    public Image Overlay;
    public Unimgpicker ImagePicker;
    private Texture2D SelectedImage;
    public Confirmation confirmation;

    [SerializeField]
    private RoomCreator CollabRoomCreator;
    [SerializeField]
    private FriendPicker CollabFriendPicker;

    private UserInventoryManager inventory;

    /// <summary>
    /// The offline flag is set before any Start runs. The picker subscription turns a chosen file
    /// path into a LoadImage coroutine.
    /// </summary>
    void Awake()
    {
        GameStatic.IsOffline = Backend.Instance.CurrentUser == null;

        ImagePicker.Completed += OnImagePicked;
    }

    private void OnImagePicked(string path)
    {
        StartCoroutine(LoadImage(path));
    }

    void Start()
    {
        if (Backend.Instance.CurrentUser != null)
        {
            SetProfile();
            LogoutObjects.SetActive(true);
            shopMenu.SetActive(true);

            // The three loading flags are cleared before Initialize. The logged-out branch clears
            // them too but does not call Initialize.
            UserInventoryManager.current.dataUser = false;
            UserInventoryManager.current.loadInventoryData = false;
            UserInventoryManager.current.loadItemData = false;

            UserInventoryManager.current.Initialize();
            if (UserInventoryManager.current != null)
            {
                // The instance is kept in a field so OnDestroy detaches from the same object it
                // attached to.
                inventory = UserInventoryManager.current;
                inventory.OnProfileInitialized += SetInventory;
                inventory.OnInventoryUpdated += SetInventory;
            }

            FindObjectOfType<DailyRewardManager>().CheckDailyRewardData();
            DailyMissionManager.Instance.GetMission();

            LoginObjects.SetActive(false);

            // The handlers are attached before the two requests are sent, so a reply that comes
            // back at once is not missed.
            Backend.Instance._ExploreDataModule.OnGetFollowerCount += OnGetFollowerCount;
            Backend.Instance._ExploreDataModule.OnGetFollowingCount += OnGetFollowingCount;
            Backend.Instance._ExploreDataModule.GetFollower(Backend.Instance.CurrentUser.UserId);
            Backend.Instance._ExploreDataModule.GetFollowing(Backend.Instance.CurrentUser.UserId);

            // A fresh profile is fetched only when SetProfile left the display name empty.
            // OnGetUserProfile then calls SetProfile again on success.
            if (string.IsNullOrEmpty(DisplayName.text))
            {
                Backend.Instance.OnEmailEvent += OnGetUserProfile;
                Backend.Instance._UserDataModule.GetUserProfile(Backend.Instance.CurrentUser.UserId);
            }
        }
        else
        {
            LogoutObjects.SetActive(false);
            shopMenu.SetActive(false);
            UserInventoryManager.current.dataUser = false;
            UserInventoryManager.current.loadInventoryData = false;
            UserInventoryManager.current.loadItemData = false;

            LoginObjects.SetActive(true);
            MyPageButton.SetActive(false);
        }

        PersonalRoomAnimator.Play("liftbox");
        CollabRoomAnimator.Play("multiplayer");

        // This handler is attached in both layouts. It detaches itself after its first call, and
        // removing it again in OnDestroy does nothing if it already ran.
        Backend.Instance._UserDataModule.OnGetProfilePictureEvent += OnProfilePictureRetrieved;
    }

    private void OnGetUserProfile(bool success)
    {
        if (success)
        {
            SetProfile();
        }
    }

    private void OnDestroy()
    {
        Backend.Instance._UserDataModule.OnGetProfilePictureEvent -= OnProfilePictureRetrieved;
        Backend.Instance._ExploreDataModule.OnGetFollowerCount -= OnGetFollowerCount;
        Backend.Instance._ExploreDataModule.OnGetFollowingCount -= OnGetFollowingCount;
        Backend.Instance.OnEmailEvent -= OnGetUserProfile;
        if (inventory != null)
        {
            inventory.OnProfileInitialized -= SetInventory;
            inventory.OnInventoryUpdated -= SetInventory;
        }

        ImagePicker.Completed -= OnImagePicked;
    }

    private void SetInventory()
    {
        Diamond.text = inventory.newUser.Diamond.ToString();
        Coin.text = inventory.newUser.Coin.ToString();
    }

    private void SetProfile()
    {
        UserInfo User = Backend.Instance._UserDataModule.CurrentUserInfo;

        DisplayName.text = DramerenUtility.CheckRTL(User.Name);
        EditName.text = DisplayName.text;
        if (!string.IsNullOrEmpty(User.Username))
        {
            Username.text = "@" + DramerenUtility.CheckRTL(User.Username);
            EditUsername.text = Username.text.Substring(1);
        }
        Bio.text = DramerenUtility.CheckRTL(User.Bio);
        EditBio.text = Bio.text;
        ProfilePicture.sprite = DramerenUtility.ConvertTexture2DToSprite(User.ProfilePicture);
        EditProfilePicture.sprite = ProfilePicture.sprite;

        // A linked Facebook ID enables the collab room windows. The friend picker is filled from
        // cached friends, or the friends are requested when that list is null or empty.
        if (!string.IsNullOrEmpty(User.FacebookID))
        {
            CollabRoomCreator.SetWindows(true);
            if (Facebook.Unity.FB.IsLoggedIn || !string.IsNullOrEmpty(Backend.Instance._UserDataModule.CurrentUserInfo.FacebookID))
            {
                if (Backend.Instance._UserDataModule.FacebookFriends != null && Backend.Instance._UserDataModule.FacebookFriends.Count > 0)
                {
                    CollabFriendPicker.PopulateFriends();
                }
                else
                {
                    Backend.Instance._UserDataModule.GetFacebookFriend();
                }
            }
        }
    }

    public void Logout()
    {
        Backend.Instance.SignOut();
        SceneManager.LoadScene("MenuProfile");
    }

    public void Login()
    {
        // Login goes through LoadingScene, with NextScene telling it to continue to LoginScene.
        GameStatic.NextScene = "LoginScene";
        SceneManager.LoadScene("LoadingScene");
    }

    private void OnGetFollowerCount(int count)
    {
        FollowerCount.text = DramerenUtility.ShortenedNumeric(count);
    }

    private void OnGetFollowingCount(int count)
    {
        FollowingCount.text = DramerenUtility.ShortenedNumeric(count);
    }

    void OnProfilePictureRetrieved()
    {
        SetProfile();
        Backend.Instance._UserDataModule.OnGetProfilePictureEvent -= OnProfilePictureRetrieved;
    }

    #region Scene Changer
    public void ChangeMenuScene(string targetScene)
    {
        SceneManager.LoadScene(targetScene);
    }

    public void OpenAddictedScene(string targetScene)
    {
        // Loads targetScene on top of this one and records MenuProfile as the current scene.
        GameStatic.CurrentScene = "MenuProfile";
        SceneManager.LoadScene(targetScene, LoadSceneMode.Additive);
    }

    public void GoToMyPage()
    {
        // Pointing the explore module at the user's own ID makes UserProfilePage show this user.
        // Its back navigation reads PreviousScene to return here.
        Backend.Instance._ExploreDataModule.SelectedUserID = Backend.Instance.CurrentUser.UserId;
        GameStatic.PreviousScene = "MenuProfile";
        ChangeMenuScene("UserProfilePage");
    }
    #endregion

    #region Edit Window
    /// <summary>
    /// Activates the window and overlay, then slides the window to y 0 while the overlay fades to
    /// half opacity, both over 0.5 s. While raycastTarget is on, the overlay catches clicks meant
    /// for what lies beneath.
    /// </summary>
    public void ShowEditProfileWindow()
    {
        Window.gameObject.SetActive(true);
        Overlay.gameObject.SetActive(true);
        Overlay.raycastTarget = true;
        Window.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutQuad);
        Overlay.DOFade(0.5f, 0.5f);
    }

    public void SelectImage()
    {
        ImagePicker.Show("Select image", "unimgpicker", 1024);
    }

    public void HideEditProfileWindow()
    {
        // The window slides to y -1000 and the overlay fades out. Each is deactivated only in its
        // tween's OnComplete, so the animation plays before it disappears.
        Window.DOAnchorPosY(-1000f, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            Window.gameObject.SetActive(false);
        });

        Overlay.DOFade(0f, 0.5f).OnComplete(() =>
        {
            Overlay.raycastTarget = false;
            Overlay.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Usernames shorter than 3 characters, such as 'ab', are rejected with a message and nothing
    /// is sent. Otherwise the form is locked until OnProfileUpdated answers, and that handler is
    /// attached before CheckUsername is called. A picked image is encoded as JPG at quality 100 and
    /// saved under the user's ID, or under 'temp' when there is no user. It is then cleared so it
    /// is not sent again.
    /// </summary>
    public void EditProfile()
    {
        if (EditUsername.text.Length < 3)
        {
            confirmation.SetButton(true);
            confirmation.ShowPanel("Username should be at least 3 characters.");
            return;
        }

        ProfilePicture.sprite = EditProfilePicture.sprite;
        Backend.Instance._UserDataModule.OnProfileUpdated += OnProfileUpdated;
        ProfileCanvasGroup.interactable = false;
        Backend.Instance._UserDataModule.CheckUsername(EditUsername.text);

        if (SelectedImage != null)
        {
            byte[] encodedTexture = SelectedImage.EncodeToJPG(100);
            string userId = "temp";
            if (Backend.Instance.CurrentUser != null)
            {
                userId = Backend.Instance.CurrentUser.UserId;
            }
            Backend.Instance._UserDataModule.SaveProfilePicture(encodedTexture, userId);
            Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture = SelectedImage;
            SelectedImage = null;
        }
    }

    public void CheckUsername(string username)
    {
        // Lowercases the field's own text in place, so 'Alice' becomes 'alice'.
        EditUsername.text = EditUsername.text.ToLower();
    }

    /// <summary>
    /// The handler detaches itself, so each EditProfile receives one reply, and the form is
    /// unlocked in both outcomes. On success the view is updated straight from the edit fields,
    /// without CheckRTL. On failure the backend's message is shown.
    /// </summary>
    void OnProfileUpdated(bool status, string message)
    {
        Backend.Instance._UserDataModule.OnProfileUpdated -= OnProfileUpdated;
        ProfileCanvasGroup.interactable = true;
        if (status)
        {
            Backend.Instance._UserDataModule.UpdateUserProfile(EditUsername.text, EditBio.text, EditName.text);
            HideEditProfileWindow();

            DisplayName.text = EditName.text;
            Username.text = "@" + EditUsername.text;
            Bio.text = EditBio.text;
        }
        else
        {
            confirmation.SetButton(true);
            confirmation.ShowPanel(message);
        }
    }

    IEnumerator LoadImage(string path)
    {
        string url = "file://" + path;
        WWW www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error) && www.texture != null)
        {
            Texture2D texture = www.texture;
            TextureScale.Bilinear(texture, 128, 128);
            SelectedImage = texture;
            EditProfilePicture.sprite = DramerenUtility.ConvertTexture2DToSprite(SelectedImage);
        }

        www.Dispose();
        Resources.UnloadUnusedAssets();
    }
    #endregion
}

/*
 * Runs a paged onboarding screen. Each CanvasGroup in PageGroups is one page, and NextPage,
 * PreviousPage and GoToPage fade the current group out and the target in. After that they run a
 * hook chosen by whether the page's object name contains "Username", "Login", "Friend" or
 * "Creator". Backend events fill the friend and creator lists later, building rows from prefab
 * copies named after user or host IDs, so later callbacks find their row by name. Toggles collect
 * IDs into two lists, and stepping past the last page runs Process, which follows them, saves
 * username and picture, sets the "AppOpened" pref and loads the profile menu.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using TMPro;
using DG.Tweening;
using Facebook.Unity;

public class NewUserSceneController : MonoBehaviour
{
	public CanvasGroup[] PageGroups;
	/// <summary>
	/// Index into PageGroups of the visible page; NextPage can push it to PageGroups.Length, which
	/// runs Process instead of showing a page.
	/// </summary>
	int CurrentPage;
	public Confirmation NotificationWindow;

	[Header("Username Page")]
	public InputField UsernameField;
	public Button UsernameContinueButton;
	public Image ProfilePicture;
	public Kakera.Unimgpicker ImagePicker;
	/// <summary>
	/// Picked picture, kept until Process uploads it and sets this back to null.
	/// </summary>
	Texture2D SelectedImage;

	[Header("Friends Page")]
	public GameObject FriendPrefab;
	/// <summary>
	/// GameObject names of the friend toggles that are switched on; Process follows each one.
	/// </summary>
	List<string> SelectedFriendIDs = new List<string>();

	[Header("Login Window")]
	public LoginFormController LoginController;

	[Header("Creator Page")]
	public GameObject ProjectPrefab;
	List<string> SelectedCreatorIDs = new List<string>();

	[Space]
	bool Skip;
	[Space]
	bool FetchCreator;

	void Start()
	{
		Init();

		// A returning user (the pref set by Process) who is email-signed-in skips onboarding; one
		// who is not starts at page 1; a first launch shows page 0 directly.
		if (PlayerPrefs.HasKey("AppOpened") && Backend.Instance._UserDataModule.IsEmailSignedIn)
		{
			FinishLogin(true);
		}
		else if (PlayerPrefs.HasKey("AppOpened"))
		{
			GoToPage(1);
		}
		else
		{
			PageGroups[0].gameObject.SetActive(true);
			PageGroups[0].DOFade(1, 0.5f);
			PageGroups[0].interactable = true;
			PageGroups[0].blocksRaycasts = true;
		}

		CheckUsername();
	}

	void Init()
	{
		if (Backend.Instance._UserDataModule.FacebookFriends != null)
		{
			PopulateFriends();
		}

		// Each subscription here is removed again in OnDestroy.
		Backend.Instance._UserDataModule.OnGetFacebookFriendProfile += PopulateFriends;
		Backend.Instance._UserDataModule.OnGetFriendProfile += FriendsProfilePicture;
		Backend.Instance.OnEmailEvent += FinishLogin;
		Backend.Instance._ExploreDataModule.OnProjectRetrieved += ProjectRetreived;
		Backend.Instance._ExploreDataModule.OnThumbnailRetrieved += ProjectURLRetrieved;
		Backend.Instance._UserDataModule.OnGetFollowerProfile += ProfileInfoRetrieved;

		// The picker is looked up in the scene, replacing any value assigned in the inspector; its
		// Completed event delivers the chosen file path.
		ImagePicker = FindObjectOfType<Kakera.Unimgpicker>();
		ImagePicker.Completed += OnImagePicked;
	}

	void OnDestroy()
	{
		Backend.Instance._UserDataModule.OnGetFacebookFriendProfile -= PopulateFriends;
		Backend.Instance._UserDataModule.OnGetFriendProfile -= FriendsProfilePicture;
		Backend.Instance.OnEmailEvent -= FinishLogin;
		Backend.Instance._ExploreDataModule.OnProjectRetrieved -= ProjectRetreived;
		Backend.Instance._ExploreDataModule.OnThumbnailRetrieved -= ProjectURLRetrieved;
		Backend.Instance._UserDataModule.OnGetFollowerProfile -= ProfileInfoRetrieved;
		// onGetFacebookFriend is only added in ShowFriendWindow; it is removed here too in case
		// the friend list never arrived.
		Backend.Instance.onGetFacebookFriend -= PopulateFriends;

		ImagePicker.Completed -= OnImagePicked;
	}

	void OnImagePicked(string path)
	{
		StartCoroutine(LoadImage(path));
	}

	/// <summary>
	/// Handles OnEmailEvent as well as Start: a false result is ignored, a returning user loads
	/// Facebook friends when a Facebook ID is linked and goes to the profile menu, and a new user
	/// advances one page.
	/// </summary>
	void FinishLogin(bool signedIn)
	{
		if (!signedIn) return;
		if (PlayerPrefs.HasKey("AppOpened"))
		{
			if (!string.IsNullOrEmpty(Backend.Instance._UserDataModule.CurrentUserInfo.FacebookID))
			{
				Backend.Instance._UserDataModule.GetFacebookFriend();
			}

			ChangeScene("MenuProfile");
		}
		else
		{
			NextPage();
		}
	}

	public void NextPage()
	{
		CurrentPage++;

		// Example with four pages: from page 3, CurrentPage becomes 4, which equals Length, so
		// Process runs and the last page stays visible while the scene changes.
		if (CurrentPage < PageGroups.Length)
		{
			if (CurrentPage - 1 >= 0)
			{
				// Copied into a local because the fade callback runs later, when CurrentPage may
				// have moved again.
				int previousPage = CurrentPage - 1;
				PageGroups[CurrentPage - 1].DOFade(0, 0.5f).OnComplete(() =>
				{
					PageGroups[previousPage].gameObject.SetActive(false);
				});

				PageGroups[CurrentPage - 1].interactable = false;
                PageGroups[CurrentPage - 1].blocksRaycasts = false;
            }

			PageGroups[CurrentPage].gameObject.SetActive(true);
			PageGroups[CurrentPage].DOFade(1, 0.5f);
			PageGroups[CurrentPage].interactable = true;
			PageGroups[CurrentPage].blocksRaycasts = true;

			if (PageGroups[CurrentPage].name.Contains("Username"))
			{
				CheckUsername();
			}
			else if (PageGroups[CurrentPage].name.Contains("Login"))
			{
                // A signed-in user never stays on the login page: NextPage recurses straight past
                // it.
                if (Backend.Instance.CurrentUser != null)
                {
                    NextPage();
                }
                else
                {
                    LoginController.ShowWindow();
                }
			}
			else if (PageGroups[CurrentPage].name.Contains("Friend"))
			{
				Debug.Log(Backend.Instance.CurrentUser.UserId);
                if (Backend.Instance._UserDataModule.FacebookFriends == null)
                {
                    ShowFriendWindow();
                }
			}
			else if (PageGroups[CurrentPage].name.Contains("Creator"))
			{
				if (!FetchCreator)
				{
					Backend.Instance._ExploreDataModule.GetFeaturedProjects(25);
					FetchCreator = true;
				}
			}
		}
		else
		{
			Process();
		}
	}

	public void PreviousPage()
	{
		CurrentPage--;

		if (CurrentPage >= 0)
		{
			if (CurrentPage + 1 < PageGroups.Length)
			{
				int nextPage = CurrentPage + 1;
				PageGroups[CurrentPage + 1].DOFade(0, 0.5f).OnComplete(() =>
				{
					PageGroups[nextPage].gameObject.SetActive(false);
				});

				PageGroups[CurrentPage + 1].interactable = false;
				PageGroups[CurrentPage + 1].blocksRaycasts = false;
			}

			PageGroups[CurrentPage].gameObject.SetActive(true);
			PageGroups[CurrentPage].DOFade(1, 0.5f);
			PageGroups[CurrentPage].interactable = true;
			PageGroups[CurrentPage].blocksRaycasts = true;
		}
		else
		{
			// Stepping back from page 0 clamps to 0 without any fade, then reruns page 0's hook.
			CurrentPage = 0;
		}

		// Only the Username and Login hooks run when stepping back, so friend and creator requests
		// are not repeated.
		if (PageGroups[CurrentPage].name.Contains("Username"))
		{
			CheckUsername();
		}
		else if (PageGroups[CurrentPage].name.Contains("Login"))
		{
			if (Backend.Instance.CurrentUser != null)
			{
				PreviousPage();
			}
			else
			{
				LoginController.ShowWindow();
			}
		}
	}

    void GoToPage(int pageIndex)
    {
		// Out-of-range indexes are ignored and CurrentPage is left unchanged.
		if (pageIndex < 0 || pageIndex >= PageGroups.Length)
		{
			return;
		}

		int oldPage = CurrentPage;
		CurrentPage = pageIndex;

        PageGroups[oldPage].DOFade(0, 0.5f).OnComplete(() =>
        {
			PageGroups[oldPage].gameObject.SetActive(false);
        });

		PageGroups[oldPage].interactable = false;
        PageGroups[oldPage].blocksRaycasts = false;

		PageGroups[pageIndex].gameObject.SetActive(true);
		PageGroups[pageIndex].DOFade(1, 0.5f);
		PageGroups[pageIndex].interactable = true;
        PageGroups[pageIndex].blocksRaycasts = true;

		if (PageGroups[pageIndex].name.Contains("Username"))
		{
			CheckUsername();
		}
		else if (PageGroups[pageIndex].name.Contains("Login"))
		{
			if (Backend.Instance.CurrentUser != null)
			{
				NextPage();
			}
			else
			{
				LoginController.ShowWindow();
			}
		}
		else if (PageGroups[pageIndex].name.Contains("Friend"))
		{
			Debug.Log(Backend.Instance.CurrentUser.UserId);
			if (Backend.Instance._UserDataModule.FacebookFriends == null)
			{
				ShowFriendWindow();
			}
		}
		else if (PageGroups[pageIndex].name.Contains("Creator"))
		{
			if (!FetchCreator)
			{
				Backend.Instance._ExploreDataModule.GetFeaturedProjects(25);
				FetchCreator = true;
			}
		}
    }

	public void SelectImage()
	{
		ImagePicker.Show("Select image", "unimgpicker", 1024);
	}

	IEnumerator LoadImage(string path)
	{
		// The picker returns a local path, so it is read as a file URL with the WWW loader.
		string url = "file://" + path;
		WWW www = new WWW(url);
		yield return www;

		// On a load error or missing texture, the current picture and SelectedImage stay as they
		// were.
		if (string.IsNullOrEmpty(www.error) && www.texture != null)
		{
			SelectedImage = www.texture;
			// The texture goes through TextureScale.Bilinear with 128 by 128 before the sprite is
			// built, and Process later encodes this same texture.
			TextureScale.Bilinear(SelectedImage, 128, 128);
			ProfilePicture.sprite = SelectedImage.ConvertTexture2DToSprite();
		}
	}

	void ShowFriendWindow()
	{
		// Without a Facebook login nothing is shown or requested, so the friend page stays as it
		// is.
		if (FB.IsLoggedIn)
		{
			NotificationWindow.SetButton(false);
			NotificationWindow.ShowPanel("Retrieving friends");
            // Attached just before the request so the reply reaches PopulateFriends, which removes
            // this handler itself.
            Backend.Instance.onGetFacebookFriend += PopulateFriends;
			Backend.Instance._UserDataModule.GetFacebookFriend();
		}
	}

	public void CheckUsername()
	{
		// Needs at least four characters: "abc" keeps the button disabled and "abcd" enables it.
		if (UsernameField.text.Length > 3)
		{
			UsernameContinueButton.interactable = true;
		}
		else
		{
			UsernameContinueButton.interactable = false;
		}

		// Lowercasing happens after the length check and writes back into the field, so the name
		// sent for checking and saving is lower case once this has run.
		UsernameField.text = UsernameField.text.ToLower();
	}

	public void CheckUsernameAvailability()
	{
		Skip = false;

		// Attached before the request so an early reply is not missed; OnUsernameChecked removes
		// it on its first call.
		Backend.Instance._UserDataModule.OnProfileUpdated += OnUsernameChecked;
		Backend.Instance._UserDataModule.CheckUsername(UsernameField.text);
		NotificationWindow.SetButton(false);
		NotificationWindow.ShowPanel("Checking username");
	}

	public void OnUsernameChecked(bool success, string message)
	{
		// Removed first, so later profile updates, such as the one Process triggers, do not run
		// this page logic again.
		Backend.Instance._UserDataModule.OnProfileUpdated -= OnUsernameChecked;
		if (!success)
		{
			NotificationWindow.SetButton(true);
			NotificationWindow.ShowPanel(message);
		}
		else
		{
			NotificationWindow.HidePanel();
			NextPage();
		}
	}

	public void ChangeScene(string sceneName)
	{
		// The target scene is stored in GameStatic.NextScene, and the fixed "LoadingScene" is
		// loaded in its place.
		GameStatic.NextScene = sceneName;
		SceneManager.LoadScene("LoadingScene");
	}

	void PopulateFriends(UserInfo friendInfo)
	{
        // A row may be named after either ID, so both are tried; a friend already listed is
        // skipped.
        Transform Exist = FriendPrefab.transform.parent.Find(friendInfo.FirebaseID);

		if (Exist == null)
		{
			Exist = FriendPrefab.transform.parent.Find(friendInfo.FacebookID);
		}
		
		if (Exist != null)
		{
			return;
		}

		GameObject newFriend = Instantiate(FriendPrefab, FriendPrefab.transform.position, FriendPrefab.transform.rotation, FriendPrefab.transform.parent);
		newFriend.SetActive(true);

		// The row takes FirebaseID when present, otherwise FacebookID; FriendsProfilePicture finds
		// the row by this name, and SelectFriend stores the toggle's name.
		if (string.IsNullOrEmpty(friendInfo.FirebaseID))
		{
			newFriend.name = friendInfo.FacebookID;
		}
		else
		{
			newFriend.name = friendInfo.FirebaseID;
		}
		
		newFriend.transform.Find("displayname").GetComponent<Text>().text = friendInfo.Name;
		if (!string.IsNullOrEmpty(friendInfo.Username))
		{
			newFriend.transform.Find("username").GetComponent<Text>().text = friendInfo.Username;
		}

		// The picture arrives later through OnGetFriendProfile, handled by FriendsProfilePicture.
		Backend.Instance._UserDataModule.GetFriendsProfilePicture(friendInfo);
		NotificationWindow.HidePanel();
	}

	void PopulateFriends()
	{
        Backend.Instance.onGetFacebookFriend -= PopulateFriends;
		Backend.Instance._UserDataModule.GetFriendsProfilePicture();

		List<UserInfo> userInfo = Backend.Instance._UserDataModule.FacebookFriends;
		Debug.Log("count : " + userInfo.Count);

		for (int i = 0; i < userInfo.Count; i++)
		{
			// Same naming rule as the single-friend overload: FirebaseID, or FacebookID when it is
			// empty.
			if (FriendPrefab.transform.parent.Find(string.IsNullOrEmpty(userInfo[i].FirebaseID) ? userInfo[i].FacebookID : userInfo[i].FirebaseID) != null) continue;
			GameObject newFriend = Instantiate(FriendPrefab, FriendPrefab.transform.position, FriendPrefab.transform.rotation, FriendPrefab.transform.parent);
			newFriend.SetActive(true);

			if (string.IsNullOrEmpty(userInfo[i].FirebaseID))
			{
				newFriend.name = userInfo[i].FacebookID;
			}
			else
			{
                newFriend.name = userInfo[i].FirebaseID;
			}
			
			newFriend.transform.Find("displayname").GetComponent<Text>().text = userInfo[i].Name;
			if (!string.IsNullOrEmpty(userInfo[i].Username))
			{
				newFriend.transform.Find("username").GetComponent<Text>().text = "@" + userInfo[i].Username;
			}

			// Pictures already on the friend are used now; the rest are filled in by
			// FriendsProfilePicture after the request above.
			if (userInfo[i].ProfilePicture != null)
			{
				newFriend.transform.Find("mask/sprite").GetComponent<Image>().sprite = userInfo[i].ProfilePicture.ConvertTexture2DToSprite();
			}
		}
		NotificationWindow.HidePanel();
	}

	void FriendsProfilePicture(UserInfo friend)
	{
		Transform friendContainer = FriendPrefab.transform.parent;
		Transform profile;

		// Uses the same ID the row was named with; a friend without a row is ignored.
		if (!string.IsNullOrEmpty(friend.FirebaseID))
		{
			profile = friendContainer.Find(friend.FirebaseID);
		}
		else
		{
			profile = friendContainer.Find(friend.FacebookID);
		}

		if (profile != null)
		{
			if (friend.ProfilePicture != null)
			{
				profile.Find("mask/sprite").GetComponent<Image>().sprite = friend.ProfilePicture.ConvertTexture2DToSprite();
			}

			profile.Find("displayname").GetComponent<Text>().text = friend.Name;
			if (!string.IsNullOrEmpty(friend.Username))
			{
				profile.Find("username").GetComponent<Text>().text = "@" + friend.Username;
			}
		}
	}

	public void SelectFriend(Toggle selectedFriend)
	{
		if (selectedFriend.isOn)
		{
			// The toggle's GameObject name is what gets stored and later followed; Remove drops
			// only the first matching entry.
			SelectedFriendIDs.Add(selectedFriend.name);
		}
		else
		{
			SelectedFriendIDs.Remove(selectedFriend.name);
		}
	}

	public void ContinueFollow()
	{

	}

	void ProjectRetreived(List<ExploreProject> projects)
	{
		// Only the first project per host gets a row: for hosts A, B, A, two rows are built, and
		// the second A project is neither shown nor has its thumbnail requested.
		List<string> checkedHostID = new List<string>();

        for (int i = 0; i < projects.Count; i++)
        {
            if (!checkedHostID.Exists(x => x == projects[i].HostID))
            {
                GameObject newProject = Instantiate(ProjectPrefab, ProjectPrefab.transform.position, ProjectPrefab.transform.rotation, ProjectPrefab.transform.parent);
				newProject.SetActive(true);
                newProject.name = projects[i].HostID;
                // The child is renamed to the project ID so ProjectURLRetrieved can find where the
                // thumbnail goes.
                newProject.transform.Find("creation-mask").name = projects[i].ID;

                Backend.Instance._ExploreDataModule.LoadThumbnail(projects[i].ID, projects[i].Thumbnail);
                Backend.Instance._UserDataModule.GetFollowerProfile(projects[i].HostID);

                checkedHostID.Add(projects[i].HostID);
            }
        }
	}

	void ProjectURLRetrieved(string ID, Sprite sprite)
	{
		Transform projectContainer = ProjectPrefab.transform.parent;

		// Searches each row's direct children for one named by the project ID and stops at the
		// first match.
		for (int i = 0; i < projectContainer.childCount; i++)
		{
			Transform project = projectContainer.GetChild(i).Find(ID);

			if (project != null)
			{
				project.Find("creation").GetComponent<Image>().sprite = sprite;
				return;
			}
		}
	}

	void ProfileInfoRetrieved(UserInfo user)
	{
		// Rows are named by HostID, so a row is found only when the profile's FirebaseID equals
		// that host ID.
		Transform profile = ProjectPrefab.transform.parent.Find(user.FirebaseID);

		if (profile != null)
		{
			profile.Find("displayname").GetComponent<Text>().text = user.Name.CheckRTL();
			if (!string.IsNullOrEmpty(user.Username))
			{
				profile.Find("username").GetComponent<Text>().text = user.Username.CheckRTL();
			}

			if (user.ProfilePicture != null)
			{
				profile.Find("mask/sprite").GetComponent<Image>().sprite = user.ProfilePicture.ConvertTexture2DToSprite();
			}
		}
	}

	public void SelectCreator(Toggle creatorToggle)
	{
		if(creatorToggle.isOn)
        {
            SelectedCreatorIDs.Add(creatorToggle.name);
        }
        else
		{
			SelectedCreatorIDs.Remove(creatorToggle.name);
		}
	}

	void Process()
	{
		for (int i = 0; i < SelectedFriendIDs.Count; i++)
		{
			Backend.Instance._ExploreDataModule.FollowOnly(SelectedFriendIDs[i]);
		}

		for (int i = 0; i < SelectedCreatorIDs.Count; i++)
		{
			Backend.Instance._ExploreDataModule.FollowOnly(SelectedCreatorIDs[i]);
		}

		if (!Skip)
		{
			// Bio and name are passed back from CurrentUserInfo, and the username comes from the
			// field.
			Backend.Instance._UserDataModule.UpdateUserProfile(UsernameField.text, Backend.Instance._UserDataModule.CurrentUserInfo.Bio, Backend.Instance._UserDataModule.CurrentUserInfo.Name);
		}
		
		if (SelectedImage != null)
		{
			// Encoded as JPG at quality 100 and saved under the signed-in user's ID, or under
			// "temp" when there is no current user.
			byte[] BytesImg = SelectedImage.EncodeToJPG(100);
			string UID = "temp";
			if (Backend.Instance.CurrentUser != null)
			{
				UID = Backend.Instance.CurrentUser.UserId;
			}

			Backend.Instance._UserDataModule.SaveProfilePicture(BytesImg, UID);
			// The local profile keeps the texture, and the field is cleared so a second Process
			// call does not upload it again.
			Backend.Instance._UserDataModule.CurrentUserInfo.ProfilePicture = SelectedImage;
			SelectedImage = null;
		}

		Backend.Instance._ExploreDataModule.ExploreProjects = new List<ExploreProject>();
		// Marks onboarding as done; Start checks this key on later launches.
		PlayerPrefs.SetInt("AppOpened", 1);
        ChangeScene("MenuProfile");
	}

	public void SkipUsername()
	{
		Skip = true;
	}
}

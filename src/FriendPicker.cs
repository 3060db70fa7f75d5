/*
 * Builds a list of Facebook friend entries, lets the user put up to five of them into fixed
 * collaborator slots, and filters the list with a search field. Start subscribes to backend friend
 * events and, after a one-second delay, builds entries from cached friends or requests them. Both
 * PopulateFriends overloads create one button per friend and skip any friend whose entry already
 * exists. A click on an entry fills a free slot through SelectFriendResult, and a click on a
 * filled slot frees it through DeselectCollaborator. Which entries are visible is recomputed by
 * OnSearchTextAltered from FriendObjects and SelectedCollaborator, which the other methods share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DigitalRuby.Tween;

public class FriendPicker : MonoBehaviour {

	/// <summary>
	/// Users currently chosen. SelectFriendResult uses its Count to cap selection at five, and
	/// OnSearchTextAltered uses it to keep chosen friends hidden.
	/// </summary>
	public List<UserInfo> SelectedCollaborator;
	public GameObject FriendObject;
	private RectTransform FrdListObjRT;
	public RectTransform FriendListContent;
	public GameObject SelectedFriendObject;
	private RectTransform SelectedFriendObjRT;
	public RectTransform SelectedFriendContent;
	public InputField SearchName;
	private List<UserInfo> FacebookFriends;
	/// <summary>
	/// Every friend entry instantiated so far. Both PopulateFriends overloads append to it, and
	/// OnSearchTextAltered toggles each entry's visibility.
	/// </summary>
	private List<GameObject> FriendObjects;
	private List<GameObject> SelectedFriendObjects;
	private List<GameObject> SearchFriendObjects;
	public GameObject SearchResultView;
	public GameObject SearchFriendObject;
	private RectTransform SearchFriendObjRT;
	public RectTransform SearchFriendContent;
	/// <summary>
	/// Slots assigned in the inspector. A slot counts as free when its Info has a null or empty
	/// FacebookID.
	/// </summary>
	public List<FriendObject> SelectedCollaboratorObject;
    private List<FriendObject> SearchFriends;
	/// <summary>
	/// Its texture is put back into a slot when that slot is freed.
	/// </summary>
	public Sprite DefaultPhoto;

	[Header("test")]
	public int count;
	public bool IsDebug;

	#region Event Handler

	private void Start () {
        // Each subscription here is removed in OnDestroy, so a destroyed picker stops receiving
        // backend events.
        Backend.Instance._UserDataModule.OnGetFriendProfile += PopulateFriends;
        Backend.Instance.onGetFacebookFriend += PopulateFriends;
		SelectedCollaborator = new List<UserInfo>();
		FriendObjects = new List<GameObject>();
		FrdListObjRT = FriendObject.GetComponent<RectTransform>();
		SelectedFriendObjects = new List<GameObject>();
		SelectedFriendObjRT = SelectedFriendObject.GetComponent<RectTransform>();
		SearchFriendObjects = new List<GameObject>();
		SearchFriendObjRT = SearchFriendObject.GetComponent<RectTransform>();

		if(IsDebug)
			PopulateData();
		// The typed string is ignored, because OnSearchTextAltered reads the field itself.
		SearchName.onValueChanged.AddListener((string a) => {
			OnSearchTextAltered();
		return;
		});

        StartCoroutine(LateStart());
	}

	IEnumerator LateStart()
    {
		// Login is checked only after one second. Cached friends are built at once; otherwise the
		// request's completion event later reaches PopulateFriends.
		yield return new WaitForSeconds(1);
        // Either an active Facebook session or a stored FacebookID is enough to load friends.
        if (Facebook.Unity.FB.IsLoggedIn || !string.IsNullOrEmpty(Backend.Instance._UserDataModule.CurrentUserInfo.FacebookID)) {
			if (Backend.Instance._UserDataModule.FacebookFriends != null && Backend.Instance._UserDataModule.FacebookFriends.Count > 0)
			{
				PopulateFriends();
                Debug.Log("hey");
			}else{
				Backend.Instance._UserDataModule.GetFacebookFriend();
				Debug.Log("hot " + Backend.Instance._UserDataModule.CurrentUserInfo.FacebookID);
			}
		}
    }

    private void OnDestroy()
    {
        Backend.Instance._UserDataModule.OnGetFriendProfile -= PopulateFriends;
		Backend.Instance.onGetFacebookFriend -= PopulateFriends;
    }


    // Update is called once per frame
    void Update () {
		
	}

	/// <summary>
	/// Lays entries out left to right, one template width apart. For example, with a width of 100
	/// and a start x of 20, entries sit at 20, 120 and 220.
	/// </summary>
	private void PopulateData()
	{
		if (IsDebug)
		{
			for (int i = 0; i < count; i++)
			{
				GameObject newObj = Object.Instantiate(FriendObject);
				newObj.transform.SetParent(FriendListContent);
				newObj.transform.localScale = FriendObject.transform.localScale;
					newObj.SetActive(true);
				RectTransform RT = newObj.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(FrdListObjRT.anchoredPosition.x + FrdListObjRT.sizeDelta.x * i, FrdListObjRT.anchoredPosition.y);
				FriendListContent.sizeDelta = new Vector2(FrdListObjRT.sizeDelta.x * (count - 1), FriendListContent.sizeDelta.y);

				Button button = newObj.GetComponent<Button>();
				button.onClick.AddListener(() =>
				{
					SelectFriend(newObj, null);
				});
				FriendObjects.Add(newObj);
			}
		}
		else
		{
			FacebookFriends = Backend.Instance._UserDataModule.FacebookFriends;
			for (int i = 0; i < FacebookFriends.Count; i++)
			{
				GameObject newObj = Object.Instantiate(FriendObject);
				newObj.transform.SetParent(FriendListContent);
				newObj.transform.localScale = FriendObject.transform.localScale;
				newObj.SetActive(true);
				RectTransform RT = newObj.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(FrdListObjRT.anchoredPosition.x + FrdListObjRT.sizeDelta.x * i, FrdListObjRT.anchoredPosition.y);
				FriendListContent.sizeDelta = new Vector2(FrdListObjRT.sizeDelta.x * (count - 1), FriendListContent.sizeDelta.y);


				FriendObject FriendObj = newObj.GetComponent<FriendObject>();
				FriendObj.SetName(FacebookFriends[i].Name);
				FriendObj.SetPicture(FacebookFriends[i].ProfilePicture);
				// Copies the loop index so each click handler captures its own index instead of
				// the loop variable's final value.
				int temp = i;
				Button button = newObj.GetComponent<Button>();
				button.onClick.AddListener(() =>
				{
					SelectFriend(newObj, FacebookFriends[temp]);
				});
				FriendObjects.Add(newObj);
			}
			OnSearchTextAltered();
		}
	}

	/// <summary>
	/// Unsubscribes itself first, so each registration made in PopulateFriends fires it only once.
	/// It then pushes each entry's stored ProfilePicture into its image.
	/// </summary>
	void SetProfilePicture()
	{
		Backend.Instance.onGetFacebookUserInfo -= SetProfilePicture;
		FacebookFriends = Backend.Instance._UserDataModule.FacebookFriends;
		if (FacebookFriends == null)
			return;
		for (int i = 0; i < FriendObjects.Count; i++)
        {
			FriendObject FriendObj = FriendObjects[i].GetComponent<FriendObject>();
			if(FriendObj != null)
				FriendObj.SetPicture(FriendObj.Info.ProfilePicture);
		}
	}

	/// <summary>
	/// Hides the list entry, records the user, and creates a chip under SelectedFriendContent whose
	/// click reverses the choice through DeselectFriend.
	/// </summary>
	private void SelectFriend(GameObject friendObject, UserInfo user)
	{
        Debug.Log("select friend");
		friendObject.SetActive(false);
		SelectedCollaborator.Add(user);

		GameObject newObj = Object.Instantiate(SelectedFriendObject);
		newObj.transform.SetParent(SelectedFriendContent);
		newObj.transform.localScale = SelectedFriendObject.transform.localScale;
		newObj.SetActive(true);
		SelectedFriendObjects.Add(newObj);

		FriendObject FriendObj = newObj.GetComponent<FriendObject>();
		FriendObj.SetName(user.Name);
		FriendObj.SetPicture(user.ProfilePicture);
		Button button = newObj.GetComponent<Button>();
		button.onClick.AddListener(() =>
		{
			DeselectFriend(friendObject, newObj, user);
		});
	}

	/// <summary>
	/// Undoes SelectFriend: shows the original entry again, drops the user and destroys the chip.
	/// </summary>
	private void DeselectFriend(GameObject friendObject, GameObject selectedFriendObject, UserInfo user)
	{
		friendObject.SetActive(true);
		SelectedCollaborator.Remove(user);
		SelectedFriendObjects.Remove(selectedFriendObject);
		Destroy(selectedFriendObject);
	}

	/// <summary>
	/// Packs the visible entries without gaps and lines up the chips in list order. For example, if
	/// entry 1 of entries 0 to 3 is hidden, entries 0, 2 and 3 move to positions 0, 1 and 2. It
	/// does nothing when there is no current user.
	/// </summary>
	private void Repopulate()
    {
        if(Backend.Instance.CurrentUser == null)
        {
            return;
        }
		int unusedObj = 0;
		for (int i = 0; i < FriendObjects.Count; i++)
		{
			if (FriendObjects[i].activeInHierarchy)
			{
				RectTransform RT = FriendObjects[i].GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(FrdListObjRT.anchoredPosition.x + FrdListObjRT.sizeDelta.x * unusedObj, FrdListObjRT.anchoredPosition.y);
				unusedObj++;
			}
		}
		for (int i = 0; i < SelectedFriendObjects.Count; i++)
		{
			RectTransform RT = SelectedFriendObjects[i].GetComponent<RectTransform>();
			RT.anchoredPosition = new Vector2(SelectedFriendObjRT.anchoredPosition.x + SelectedFriendObjRT.sizeDelta.x * i, SelectedFriendObjRT.anchoredPosition.y);

		}
        }

	private void OnSearchTextChanged()
	{
        Debug.Log("dddd");
		if (SearchName.textComponent.text == string.Empty)
			return;
		bool searchResult = false;
		int unusedObj = 0;
		for (int i = 0; i < FriendObjects.Count; i++)
        {
			if (FriendObjects[i].activeInHierarchy)
			{
				// Assumes FriendObjects[i] and FacebookFriends[i] describe the same friend.
				UserInfo friendData = FacebookFriends[i];
				if (friendData.Name.IndexOf(SearchName.text, System.StringComparison.OrdinalIgnoreCase) >= 0)
				{
					searchResult = true;
					GameObject newObj;
					if (i < SearchFriendObjects.Count)
					{
						newObj = SearchFriendObjects[i];
					}
					else
					{
						newObj = Object.Instantiate(SearchFriendObject);
						SearchFriendObjects.Add(newObj);
					}
					newObj.transform.SetParent(SearchFriendContent);
					newObj.transform.localScale = SearchFriendObject.transform.localScale;
					newObj.SetActive(true);
					RectTransform RT = newObj.GetComponent<RectTransform>();
					// Each match goes one row height lower. Matches 0, 1 and 2 get y offsets 0, -h
					// and -2h.
					RT.anchoredPosition = new Vector2(SearchFriendObjRT.anchoredPosition.x, SelectedFriendObjRT.anchoredPosition.y + SearchFriendObjRT.sizeDelta.y * -unusedObj);
					SearchFriendContent.sizeDelta = new Vector2(SearchFriendContent.sizeDelta.x, SearchFriendObjRT.sizeDelta.y * (unusedObj - 1));


					FriendObject FriendObj = newObj.GetComponent<FriendObject>();
					FriendObj.SetName(friendData.Name);
					FriendObj.SetPicture(friendData.ProfilePicture);
					Button button = newObj.GetComponent<Button>();
					// A reused row still carries its previous click handler, so all handlers are
					// cleared before the new one is added.
					button.onClick.RemoveAllListeners();
					int temp = i;
					button.onClick.AddListener(() =>
					{
						SelectSearchFriend(FriendObjects[temp], friendData, newObj);
					});
					unusedObj++;
				}
				else
				{
					if (i < SearchFriendObjects.Count)
					{
						SearchFriendObjects[i].SetActive(false);
					}
				}
			}
        }
		if (searchResult)
			ShowSearchResult();
	}

	private void ShowSearchResult()
	{
		SearchResultView.SetActive(true);
	}

	private void HideSearchResult()
	{
		SearchResultView.SetActive(false);
	}
	/// <summary>
	/// Hides the search row, selects the friend, then empties the field and re-filters so the list
	/// shows every unselected friend again.
	/// </summary>
	private void SelectSearchFriend(GameObject friendObject, UserInfo user, GameObject searchFriendObject)
	{
		Button button = searchFriendObject.GetComponent<Button>();
		button.onClick.RemoveListener(() =>
		{
			SelectSearchFriend(friendObject, user, searchFriendObject);
		});
		searchFriendObject.SetActive(false);
		SelectFriend(friendObject, user);
		SearchName.text = string.Empty;
		OnSearchTextAltered();
	}
	/// <summary>
	/// Destroys every chip, then frees every collaborator slot and finally empties the search text.
	/// </summary>
	public void ClearSelection()
	{
		if (SelectedFriendObjects != null)
		{
			SelectedFriendObjects.ForEach(Destroy);
			SelectedFriendObjects.Clear();
		}
		if (SelectedCollaborator != null)
		{
			// frees the collaborator slots and shows the friends again
			foreach (UserInfo info in SelectedCollaborator.ToArray())
				DeselectCollaborator(info);
			SelectedCollaborator.Clear();
		}
		SearchName.text = string.Empty;
	}

	/// <summary>
	/// Returns when the backend has no friend list yet. SetProfilePicture is subscribed before
	/// pictures are requested so that the picture event reaches it.
	/// </summary>
	public void PopulateFriends()
	{
		if (Backend.Instance._UserDataModule.FacebookFriends == null)
			return;
		FacebookFriends = Backend.Instance._UserDataModule.FacebookFriends;
	    Backend.Instance.onGetFacebookUserInfo += SetProfilePicture;
		Backend.Instance._UserDataModule.ResetIndex();
		Backend.Instance._UserDataModule.GetFriendsProfilePicture();
		for (int i = 0; i < FacebookFriends.Count; i++)
		{
			// An entry's object name is its FirebaseID (set below), so a name lookup finds
			// existing entries and repeated calls create no duplicates.
			Transform temp = SearchFriendContent.transform.Find(FacebookFriends[i].FirebaseID);

            // Friends without a FacebookID get no entry.
            if (!string.IsNullOrEmpty(FacebookFriends[i].FacebookID) && temp == null)
            {
					GameObject newObj = Instantiate(SearchFriendObject, SearchFriendObject.transform.position, SearchFriendObject.transform.rotation, SearchFriendContent);

				newObj.SetActive(true);

                FriendObject frObj = newObj.GetComponent<FriendObject>();
                frObj.SetName(FacebookFriends[i].Name);
                newObj.name = FacebookFriends[i].FirebaseID;
                Debug.Log("setpicturesini");
                frObj.Info = FacebookFriends[i];

				Button button = newObj.GetComponent<Button>();
                button.onClick.AddListener(() =>
                {
                    // Reads frObj.Info at click time, so the handler uses whatever Info the entry
                    // holds then.
                    SelectFriendResult(newObj, frObj.Info);
                });
                FriendObjects.Add(newObj);
            }
		}
	}
    /// <summary>
    /// Handles one friend profile. It looks for an existing entry by FirebaseID, then by
    /// FacebookID, and names a new entry the same way, so either ID prevents a duplicate.
    /// </summary>
    void PopulateFriends(UserInfo friendInfo)
	{
		Transform temp = SearchFriendObject.transform.parent.Find(friendInfo.FirebaseID);

        if (temp == null)
            temp = SearchFriendObject.transform.parent.Find(friendInfo.FacebookID);

        if(temp == null)
        {
            GameObject friend = Instantiate(SearchFriendObject, SearchFriendObject.transform.position, SearchFriendObject.transform.rotation, SearchFriendObject.transform.parent);
            friend.SetActive(true);
            if (string.IsNullOrEmpty(friendInfo.FirebaseID))
                friend.name = friendInfo.FacebookID;
            else
                friend.name = friendInfo.FirebaseID;
            FriendObject frObj = friend.GetComponent<FriendObject>();
            frObj.Info = friendInfo;
            frObj.SetName(friendInfo.Name);
            Debug.Log("gajadisetpicture");

            Button button = friend.GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                SelectFriendResult(friend, frObj.Info);
            });
            FriendObjects.Add(friend);
        }
	}

	private void SelectFriendResult(GameObject newObj, UserInfo info)
    {
		// When five collaborators are already chosen, a click does nothing.
		if (SelectedCollaborator.Count < 5)
		{
			newObj.SetActive(false);
			SelectedCollaborator.Add(info);
			
			int selectedIndex = 0;
			// Puts the user into the first slot whose Info has no FacebookID.
			for (int i = 0; i < SelectedCollaboratorObject.Count; i++)
			{
				if (string.IsNullOrEmpty(SelectedCollaboratorObject[i].Info.FacebookID))
				{
					SelectedCollaboratorObject[i].Info = info;
					selectedIndex = i;
					break;
				}
			}

			SelectedCollaboratorObject[selectedIndex].SetPicture(info.ProfilePicture);
			Button button = SelectedCollaboratorObject[selectedIndex].GetComponent<Button>();
			button.onClick.AddListener(() =>
			{
				// The handler captures this user, so clicking the slot frees exactly this
				// selection.
				DeselectCollaborator(info);
			});
		}
	}

	/// <summary>
	/// Finds the slot holding this Info and resets it to the default photo and a fresh, empty
	/// UserInfo, which marks it free again. It also removes its click handlers and drops the user
	/// from the selection.
	/// </summary>
	private void DeselectCollaborator(UserInfo info)
	{
		int selectedIndex = 0;
		for(int i = 0; i < SelectedCollaboratorObject.Count; i++)
        {
			if(SelectedCollaboratorObject[i].Info == info)
            {
				selectedIndex = i;
				break;
			}
        }
		SelectedCollaboratorObject[selectedIndex].SetPicture(DefaultPhoto.texture);
		Button button = SelectedCollaboratorObject[selectedIndex].GetComponent<Button>();
		SelectedCollaboratorObject[selectedIndex].Info = new UserInfo();
		SelectedCollaboratorObject[selectedIndex].transform.SetAsLastSibling();
		button.onClick.RemoveAllListeners();
		SelectedCollaborator.Remove(info);

		// Moves every free slot to the end of the sibling order so filled slots stay first. For
		// example, with slots A, B, C and B freed, the order becomes A, C, B.
		for (int i = 0; i < SelectedCollaboratorObject.Count; i++)
		{
			if (string.IsNullOrEmpty(SelectedCollaboratorObject[i].Info.FacebookID))
            {
				SelectedCollaboratorObject[i].transform.SetAsLastSibling();
            }
		}

		// Re-filters so the freed friend's entry shows again if it matches the search.
		OnSearchTextAltered();
	}

	/// <summary>
	/// Hides every entry, then shows the unselected ones. Empty text shows all of them. Otherwise
	/// the match is a case-insensitive substring, so "an" matches "Daniel". The result view is
	/// shown only when something matched.
	/// </summary>
	private void OnSearchTextAltered()
	{
		for (int i = 0; i < FriendObjects.Count; i++)
		{
			FriendObjects[i].SetActive(false);
		}
		if (SearchName.textComponent.text == string.Empty)
		{
			for (int i = 0; i < FriendObjects.Count; i++)
			{
				UserInfo info = FriendObjects[i].GetComponent<FriendObject>().Info;
				if (!SelectedCollaborator.Contains(info))
				{
					FriendObjects[i].SetActive(true);
				}
			}
			ShowSearchResult();
			return;
		}
		bool searchResult = false;
		for (int i = 0; i < FriendObjects.Count; i++)
		{
			UserInfo info = FriendObjects[i].GetComponent<FriendObject>().Info;
			if (!SelectedCollaborator.Contains(info))
			{
				if (info.Name.IndexOf(SearchName.text, System.StringComparison.OrdinalIgnoreCase) >= 0)
				{
					FriendObjects[i].SetActive(true);
					searchResult = true;
				}
			}
		}

		if (searchResult)
			ShowSearchResult();
    }
    #endregion
}

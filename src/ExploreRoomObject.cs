/*
 * Shows one explore project as a UI card and fills it from backend module events. Start subscribes
 * the handlers, and the Get methods send requests keyed by Data.ID or Data.HostID. Every card
 * shares the same events, so each handler ignores replies for other projects or users. The name,
 * picture, thumbnail and comment-count handlers unsubscribe after their first match, while like
 * handlers stay until OnDestroy. GetProjectDetail starts a chain: the room reply fills HostID and
 * Description, then GetProfilePicture requests the photo and shows the name and description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExploreRoomObject : MonoBehaviour
{
	public bool Published = true;

	public Image Thumbnail;

	public ExploreProject Data;

	public TextMeshProUGUI LikeCount;

	public TextMeshProUGUI CommentCount;

	public Text HostName;

	public Text Description;

	public Image LikeImage;

	public Image CreatorPicture;

	[SerializeField]
	private Color LikeButtonColor;

	[SerializeField]
	private Color InitLikeButtonColor = Color.white;

	public bool ThumbnailLoaded;

	public int TextDisplayLength;

	private bool Liking;

	private void Start()
	{
		if (LikeImage != null)
		{
			// Keeps the image's scene color as the unliked color, replacing the white default.
			InitLikeButtonColor = LikeImage.color;
		}
		Backend.Instance._UserDataModule.OnGetProfilePicture += SetProfilePicture;
		Backend.Instance._UserDataModule.OnGetName += SetName;
		Backend.Instance._ExploreDataModule.OnGetProjectLikeCount += OnGetLikeCount;
		// Removing before adding leaves a single subscription if Publish already added one.
		Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent -= SetLikeButton;
		Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent += SetLikeButton;
		Backend.Instance._ExploreDataModule.OnThumbnailRetrieved += OnThumbnailRetrieved;
		Backend.Instance._RoomDataModule.OnGetRoomDataEvent += OnRoomDetailEvent;
	}

	private void OnDestroy()
	{
		Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent -= SetLikeButton;
		Backend.Instance._ExploreDataModule.OnGetProjectCommentCount -= SetCommentCount;
		Backend.Instance._UserDataModule.OnGetProfilePicture -= SetProfilePicture;
		Backend.Instance._UserDataModule.OnGetName -= SetName;
		Backend.Instance._ExploreDataModule.OnGetProjectLikeCount -= OnGetLikeCount;
		Backend.Instance._ExploreDataModule.OnThumbnailRetrieved -= OnThumbnailRetrieved;
		Backend.Instance._RoomDataModule.OnGetRoomDataEvent -= OnRoomDetailEvent;
	}

	public void GetProfilePicture()
	{
		Backend.Instance._UserDataModule.GetProfilePhoto(Data.HostID);
		GetName();
		SetDescription();
	}

	public void GetProjectDetail()
	{
		Backend.Instance._RoomDataModule.GetRoomDetails(Data.ID);
	}

	private void OnRoomDetailEvent(RoomDB room)
	{
		if (room.ID == Data.ID)
		{
			Data.HostID = room.HostID;
			// An empty or null room description falls back to the room name.
			Data.Description = string.IsNullOrEmpty(room.Description) ? room.Name : room.Description;
		}
		GetProfilePicture();
	}

	public void SetDescription()
	{
		if (Description == null)
		{
			return;
		}
		string text = Data.Description;
		// A TextDisplayLength of zero or less turns truncation off; with 10, a 15-character text
		// becomes its first 10 characters plus "...", 13 in all.
		if (TextDisplayLength > 0 && text.Length > TextDisplayLength)
		{
			text = Data.Description.Substring(0, TextDisplayLength) + "...";
		}
		Description.text = DramerenUtility.CheckRTL(text);
	}

	public void GetName()
	{
		// With no name stored, the name is requested by HostID and SetName fills the label when it
		// arrives.
		if (string.IsNullOrEmpty(Data.Name))
		{
			Backend.Instance._UserDataModule.GetName(Data.HostID);
			return;
		}
		HostName.text = DramerenUtility.CheckRTL(Data.Name);
	}

	public void GetCommentAndLike()
	{
		if (Backend.Instance.CurrentUser != null)
		{
			// The like state is only requested when a user is signed in.
			Backend.Instance._ExploreDataModule.SetLikeButton(Data.ID);
		}
		Backend.Instance._ExploreDataModule.OnGetProjectCommentCount -= SetCommentCount;
		Backend.Instance._ExploreDataModule.OnGetProjectCommentCount += SetCommentCount;
		Backend.Instance._ExploreDataModule.GetLikeCount(Data.ID);
		Backend.Instance._ExploreDataModule.GetCommentCount(Data.ID);
	}

	public void GetThumbnail()
	{
		Backend.Instance._ExploreDataModule.LoadThumbnail(Data.ID, Data.Thumbnail);
	}

	public void LikeProject()
	{
		// Marks the next like-state event for this project as coming from this user's action, so
		// SetLikeButton sends the host a "like" notification only then.
		Liking = true;
		Backend.Instance._ExploreDataModule.LikeProject(Data.ID);
	}

	private void SetName(string userID, string name)
	{
		if (Data == null || Data.HostID != userID)
		{
			return;
		}
		// The name is needed once, so the handler removes itself after its first match.
		Backend.Instance._UserDataModule.OnGetName -= SetName;
		Data.Name = name;
		HostName.text = DramerenUtility.CheckRTL(name);
		// The full name is written first and then replaced by the shortened form when it exceeds
		// TextDisplayLength.
		if (TextDisplayLength > 0 && name.Length > TextDisplayLength)
		{
			HostName.text = DramerenUtility.CheckRTL(name.Substring(0, TextDisplayLength) + "...");
		}
	}

	private void SetLikeButton(string ID, bool active)
	{
		if (Data == null || Data.ID != ID)
		{
			return;
		}
		if (active)
		{
			LikeImage.color = LikeButtonColor;
			if (Liking)
				Backend.Instance._ExploreDataModule.AddNotification(Data.HostID, "like");
		}
		else
		{
			LikeImage.color = InitLikeButtonColor;
		}
		// Cleared after every matching event, liked or not, so later state refreshes send no
		// notification.
		Liking = false;
	}

	private void OnThumbnailRetrieved(string projectID, Sprite sprite)
	{
		if (Data.ID != projectID)
		{
			return;
		}
		// Unsubscribes after the first match; a later reload needs the handler added again.
		Backend.Instance._ExploreDataModule.OnThumbnailRetrieved -= OnThumbnailRetrieved;
		Thumbnail.sprite = sprite;
		ThumbnailLoaded = true;
	}

	private void SetCommentCount(string ID, long count)
	{
		if (Data == null || Data.ID != ID)
		{
			return;
		}
		Backend.Instance._ExploreDataModule.OnGetProjectCommentCount -= SetCommentCount;
		Data.CommentCount = count;
		// Calls the long overload, which only updates the label.
		SetCommentCount(count);
	}

	/// <summary>
	/// Stays subscribed, so every later like count for this project updates Data and the label.
	/// </summary>
	private void OnGetLikeCount(string projectID, long count)
	{
		if (Data == null || Data.ID != projectID)
		{
			return;
		}
		Data.LikeCount = count;
		SetLikeCount(count);
	}

	public void SetLikeCount(long count)
	{
		LikeCount.text = DramerenUtility.ShortenedNumeric(count);
	}

	public void SetCommentCount(long count)
	{
		CommentCount.text = DramerenUtility.ShortenedNumeric(count);
	}

	public void Publish()
	{
		// Adds the like and comment-count handlers back, for example after SetCommentCount removed
		// itself; removing first avoids duplicate calls.
		Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent -= SetLikeButton;
		Backend.Instance._ExploreDataModule.OnGetProjectLikeEvent += SetLikeButton;
		Backend.Instance._ExploreDataModule.OnGetProjectCommentCount -= SetCommentCount;
		Backend.Instance._ExploreDataModule.OnGetProjectCommentCount += SetCommentCount;
	}

	private void SetProfilePicture(string userID, Sprite sprite)
	{
		if (Data == null || Data.HostID != userID)
		{
			return;
		}
		Backend.Instance._UserDataModule.OnGetProfilePicture -= SetProfilePicture;
		// CreatorPicture is optional, though the handler still unsubscribes when it is missing.
		if (CreatorPicture != null)
		{
			CreatorPicture.sprite = sprite;
		}
	}

	public void SetThumbnail(Sprite sprite)
	{
		Thumbnail.sprite = sprite;
	}
}

using Firebase.Database;
using Firebase.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Reads and writes the explore, like, comment, follow and notification nodes of the Realtime
/// Database. Every continuation runs on the synchronization context captured at call time, so these
/// methods must be called from a thread that has one, such as Unity's main thread;
/// TaskScheduler.FromCurrentSynchronizationContext throws otherwise. Lists and events are only
/// touched there.
/// </summary>
public class ExploreDataModule : DataModule
{
	private List<string> RoomIds = new List<string>();

	public ExploreEvent OnProjectRetrieved;

	public ThumbnailRetrieved OnThumbnailRetrieved;

	public GetProjectLikedEvent OnGetProjectLikeEvent;

	public GetProjectCount OnGetProjectLikeCount;

	public GetProjectCount OnGetProjectCommentCount;

	public GetProjectComment OnGetProjectComments;

	public GetFollowStatus OnGetFollowStatus;

	public GetFollowCount OnGetFollowerCount;

	public GetFollowCount OnGetFollowingCount;

	public PublishedStatus OnGetPublishStatus;

	public SearchResult OnGetSearchResult;

	public NotificationEvent OnNotificationAdded;

	public ExploreJsonDataEvent OnExploreProjectsRetrieved;

	public List<ExploreProject> ExploreProjects = new List<ExploreProject>();

	public List<string> FollowerIDs = new List<string>();

	public List<string> FollowingIDs = new List<string>();

	/// <summary>
	/// Maps a published project key to its publishTime string. It is written to the cache file
	/// after each fresh page and replaced wholesale when the cache is read.
	/// </summary>
	public Dictionary<string, object> publishedProjectData = new Dictionary<string, object>();

	public float ExplorePageVerticalScrollValue;

	public ExploreRoomObject SelectedRoomObject;

	public string SelectedUserID;

	/// <summary>
	/// Oldest timestamp of the last fresh page fetched, used as the startingIndex for the next
	/// page.
	/// </summary>
	public string FreshPageIDPagination;

	private DatabaseReference notificationReference;

	public ExploreDataModule()
	{
		Initialize();
	}

	public void RetrieveCacheData()
	{
		UnityEngine.Debug.Log("log " + File.Exists(Backend.Instance.saveDataPath + "cache/file/fresh.txt"));
		if (File.Exists(Backend.Instance.saveDataPath + "cache/file/fresh.txt"))
		{
			string url = Uri.EscapeUriString("file://" + Backend.Instance.saveDataPath + "cache/file/fresh.txt");
			Backend.Instance.StartCoroutine(IERetrieveCache(url));
		}
	}

	private void SaveCacheData()
	{
		if (!Directory.Exists(Backend.Instance.saveDataPath + "cache/file"))
		{
			Directory.CreateDirectory(Backend.Instance.saveDataPath + "cache/file");
		}
		if (!File.Exists(Backend.Instance.saveDataPath + "cache/file/fresh.txt"))
		{
			// The handle from File.Create is released at once so WriteAllText can open the file.
			File.Create(Backend.Instance.saveDataPath + "cache/file/fresh.txt").Dispose();
		}
		string contents = MiniJSON.Json.Serialize(publishedProjectData);
		File.WriteAllText(Backend.Instance.saveDataPath + "cache/file/fresh.txt", contents);
	}

	private IEnumerator IERetrieveCache(string url)
	{
		using (WWW www = new WWW(url))
		{
			UnityEngine.Debug.Log(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				// The parsed cache replaces the in-memory map entirely. On a read error the
				// current map is kept.
				publishedProjectData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(www.text);
			}
			www.Dispose();
		}
	}

	public void GetFeaturedProjects()
	{
		ExploreProjects.Clear();
		Query query = dataReference.Child("explore-featured");
		query.GetValueAsync().ContinueWith(delegate(Task<DataSnapshot> task)
		{
			if (!task.IsFaulted && task.IsCompleted)
			{
				DataSnapshot result = task.Result;
				foreach (DataSnapshot child in result.Children)
				{
					ExploreProject exploreProject = new ExploreProject();
					exploreProject.ID = child.Child("project-id").Value.ToString();
					if (child.HasChild("screenshot-url"))
					{
						exploreProject.Thumbnail = child.Child("screenshot-url").Value.ToString();
					}
					ExploreProjects.Add(exploreProject);
				}
				GetRoomDetail();
			}
		}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void GetFeaturedProjects(int limit)
	{
		ExploreProjects.Clear();
		// LimitToFirst keeps the first limit children in key order. The list is cleared before the
		// query, so it stays empty until the reply arrives.
		Query query = dataReference.Child("explore-featured").LimitToFirst(limit);
		query.GetValueAsync().ContinueWith(delegate(Task<DataSnapshot> task)
		{
			if (!task.IsFaulted && task.IsCompleted)
			{
				DataSnapshot result = task.Result;
				foreach (DataSnapshot child in result.Children)
				{
					ExploreProject exploreProject = new ExploreProject();
					exploreProject.ID = child.Child("project-id").Value.ToString();
					if (child.HasChild("screenshot-url"))
					{
						exploreProject.Thumbnail = child.Child("screenshot-url").Value.ToString();
					}
					ExploreProjects.Add(exploreProject);
				}
				GetRoomDetail();
			}
		}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private void GetRoomDetailNoLikeStatus()
	{
		int pending = ExploreProjects.Count;
		for (int i = 0; i < ExploreProjects.Count; i++)
		{
			int currentIndex = i;
			dataReference.Child("DBrooms").OrderByChild("ID").StartAt(ExploreProjects[currentIndex].ID)
				.EndAt(ExploreProjects[currentIndex].ID)
				.GetValueAsync()
				.ContinueWith(delegate(Task<DataSnapshot> task)
				{
					if (!task.IsFaulted && task.IsCompleted)
					{
						DataSnapshot result = task.Result;
						// The lookup only finds data when the room node's key equals its "ID"
						// field; the query filters on that field, but the child is read by key.
						DataSnapshot dataSnapshot = result.Child(ExploreProjects[currentIndex].ID);
						ExploreProject exploreProject = ExploreProjects[currentIndex];
						if (dataSnapshot.HasChild("ID"))
						{
							exploreProject.ID = dataSnapshot.Child("ID").Value.ToString();
						}
						if (dataSnapshot.HasChild("Name"))
						{
							exploreProject.Title = dataSnapshot.Child("Name").Value.ToString();
						}
						if (dataSnapshot.HasChild("HostID"))
						{
							exploreProject.HostID = dataSnapshot.Child("HostID").Value.ToString();
						}
						if (dataSnapshot.HasChild("thumbnail") && string.IsNullOrEmpty(exploreProject.Thumbnail))
						{
							exploreProject.Thumbnail = dataSnapshot.Child("thumbnail").Value.ToString();
						}
						if (dataSnapshot.HasChild("Description"))
						{
							exploreProject.Description = dataSnapshot.Child("Description").Value.ToString();
						}
					}
					// Callbacks run one at a time on the captured context, so the shared counter
					// needs no lock. Faulted lookups still count down, so the event fires once,
					// after the last reply.
					if (--pending == 0 && OnProjectRetrieved != null)
					{
						OnProjectRetrieved(ExploreProjects);
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}
	}

	private void GetRoomDetail()
	{
		// Counted before any query starts so no early reply can bring the count to zero while
		// requests are still being issued.
		int pending = ExploreProjects.Count;
		for (int i = 0; i < ExploreProjects.Count; i++)
		{
			int currentIndex = i;
			dataReference.Child("DBrooms").OrderByChild("ID").StartAt(ExploreProjects[currentIndex].ID)
				.EndAt(ExploreProjects[currentIndex].ID)
				.GetValueAsync()
				.ContinueWith(delegate(Task<DataSnapshot> task)
				{
					if (!task.IsFaulted && task.IsCompleted)
					{
						DataSnapshot result = task.Result;
						DataSnapshot dataSnapshot = result.Child(ExploreProjects[currentIndex].ID);
						ExploreProject exploreProject = ExploreProjects[currentIndex];
						if (dataSnapshot.HasChild("ID"))
						{
							exploreProject.ID = dataSnapshot.Child("ID").Value.ToString();
						}
						if (dataSnapshot.HasChild("Name"))
						{
							exploreProject.Title = dataSnapshot.Child("Name").Value.ToString();
						}
						if (dataSnapshot.HasChild("HostID"))
						{
							exploreProject.HostID = dataSnapshot.Child("HostID").Value.ToString();
						}
						// A room thumbnail only fills the gap when the featured entry had no
						// screenshot. "PublishedThumbnail" below then overrides both, so these
						// checks must stay in this order.
						if (dataSnapshot.HasChild("thumbnail") && string.IsNullOrEmpty(exploreProject.Thumbnail))
						{
							exploreProject.Thumbnail = dataSnapshot.Child("thumbnail").Value.ToString();
						}
						if (dataSnapshot.HasChild("Description"))
						{
							exploreProject.Description = dataSnapshot.Child("Description").Value.ToString();
						}
						if (dataSnapshot.HasChild("PublishedThumbnail"))
						{
							exploreProject.Thumbnail = dataSnapshot.Child("PublishedThumbnail").Value.ToString();
						}
					}
					if (--pending == 0 && OnProjectRetrieved != null)
					{
						OnProjectRetrieved(ExploreProjects);
						// Like states are requested only after the full list has been handed out,
						// so listeners already hold every project when like events arrive.
						SetLikeButton();
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}
	}

	private void SetLikeButton()
	{
		for (int i = 0; i < ExploreProjects.Count; i++)
		{
			int currentIndex = i;
			dataReference.Child("explore-project-likes").Child(ExploreProjects[currentIndex].ID).Child(Backend.Instance.CurrentUser.UserId)
				.GetValueAsync()
				.ContinueWith(delegate(Task<DataSnapshot> task)
				{
					if (task.IsCompleted)
					{
						bool liked = false;
						// A user has liked a project when an entry exists under their ID; the
						// stored value itself is not read.
						if (!string.IsNullOrEmpty(task.Result.GetRawJsonValue()))
						{
							liked = true;
						}
						if (OnGetProjectLikeEvent != null)
						{
							OnGetProjectLikeEvent.Invoke(ExploreProjects[currentIndex].ID, liked);
						}
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}
	}

	public void SetLikeButton(string projectID)
	{
		dataReference.Child("explore-project-likes").Child(projectID).Child(Backend.Instance.CurrentUser.UserId)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsCompleted)
				{
					bool liked = false;
					if (!string.IsNullOrEmpty(task.Result.GetRawJsonValue()))
					{
						liked = true;
					}
					if (OnGetProjectLikeEvent != null)
					{
						OnGetProjectLikeEvent.Invoke(projectID, liked);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void LoadThumbnail(string projectID, string url)
	{
		Backend.Instance.StartCoroutine(LoadImage(projectID, url));
	}

	private IEnumerator LoadImage(string projectID, string url)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;
			// On a download error no thumbnail event is raised.
			if (!string.IsNullOrEmpty(www.error))
			{
				UnityEngine.Debug.Log("error");
			}
			else
			{
				// A missing texture falls back to the default profile picture.
				Texture2D texture = ((www.texture != null) ? www.texture : Backend.Instance.DefaultPhotoProfile.texture);
				Sprite sprite = DramerenUtility.ConvertTexture2DToSprite(texture);
				if (OnThumbnailRetrieved != null)
				{
					OnThumbnailRetrieved(projectID, sprite);
				}
				// Frees textures no longer referenced after each thumbnail load.
				Resources.UnloadUnusedAssets();
			}
			www.Dispose();
		}
	}

	public void GetLikeCount(string projectID)
	{
		dataReference.Child("explore-project-likes").Child(projectID).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				// A failed read reports a count of 0 so the UI still receives a value.
				if (task.IsFaulted)
				{
					if (OnGetProjectLikeCount != null)
					{
						OnGetProjectLikeCount(projectID, 0L);
					}
				}
				else if (task.IsCompleted && OnGetProjectLikeCount != null)
				{
					OnGetProjectLikeCount(projectID, task.Result.ChildrenCount);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void GetCommentCount(string projectID)
	{
		dataReference.Child("explore-project-comments").Child(projectID).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					if (OnGetProjectCommentCount != null)
					{
						OnGetProjectCommentCount(projectID, 0L);
					}
				}
				else if (task.IsCompleted && OnGetProjectCommentCount != null)
				{
					OnGetProjectCommentCount(projectID, task.Result.ChildrenCount);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void LikeProject(string projectID)
	{
		dataReference.Child("explore-project-likes").Child(projectID).Child(Backend.Instance.CurrentUser.UserId)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (!task.IsFaulted && task.IsCompleted)
				{
					// This works as a toggle: no entry for the current user adds a like and counts
					// the daily mission, while an existing entry removes it. The count is
					// requested again either way.
					if (string.IsNullOrEmpty(task.Result.GetRawJsonValue()))
					{
						DailyMissionManager.Instance.CountingLikeMission(projectID);
						AppendNewLikeProject(projectID);
					}
					else
					{
						UnlikeProject(projectID);
					}
					GetLikeCount(projectID);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private void AppendNewLikeProject(string projectID)
	{
		dataReference.Child("explore-project-likes").Child(projectID).Push();
		dataReference.Child("explore-project-likes").Child(projectID).Child(Backend.Instance.CurrentUser.UserId)
			.SetValueAsync(true)
			.ContinueWith(delegate(Task task)
			{
				if (task.IsCompleted && OnGetProjectLikeEvent != null)
				{
					OnGetProjectLikeEvent.Invoke(projectID, true);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private void UnlikeProject(string projectID)
	{
		dataReference.Child("explore-project-likes").Child(projectID).Child(Backend.Instance.CurrentUser.UserId)
			.RemoveValueAsync()
			.ContinueWith(delegate(Task task)
			{
				if (task.IsCompleted && OnGetProjectLikeEvent != null)
				{
					OnGetProjectLikeEvent.Invoke(projectID, false);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void SetFollowStatus(string userID)
	{
		// With no signed-in user this reports "not followed" without a query.
		if (Backend.Instance.CurrentUser == null)
		{
			if (OnGetFollowStatus != null)
			{
				OnGetFollowStatus(userID, false);
			}
			return;
		}
		dataReference.Child("followers").Child(userID).Child(Backend.Instance.CurrentUser.UserId)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsCompleted)
				{
					bool followed = false;
					if (!string.IsNullOrEmpty(task.Result.GetRawJsonValue()))
					{
						followed = true;
					}
					if (OnGetFollowStatus != null)
					{
						OnGetFollowStatus(userID, followed);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void FollowOnly(string userID)
	{
		dataReference.Child("following").Child(Backend.Instance.CurrentUser.UserId).Child(userID)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				// Only ever adds a follow. FollowOther below also unfollows when the relation
				// already exists.
				if (!task.IsFaulted && task.IsCompleted && string.IsNullOrEmpty(task.Result.GetRawJsonValue()))
				{
					AppendFollowing(userID);
					AddNotification(userID, "follow");
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void FollowOther(string userID)
	{
		dataReference.Child("following").Child(Backend.Instance.CurrentUser.UserId).Child(userID)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (!task.IsFaulted && task.IsCompleted)
				{
					if (string.IsNullOrEmpty(task.Result.GetRawJsonValue()))
					{
						AppendFollowing(userID);
						AddNotification(userID, "follow");
					}
					else
					{
						Unfollow(userID);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private void AppendFollowing(string userID)
	{
		dataReference.Child("following").Child(Backend.Instance.CurrentUser.UserId).Push();
		// The relation is kept in both directions, under "following" for the current user and
		// under "followers" for the target. Only the second write reports the new status.
		dataReference.Child("following").Child(Backend.Instance.CurrentUser.UserId).Child(userID)
			.SetValueAsync(true)
			.ContinueWith(delegate
			{
			});
		dataReference.Child("followers").Child(userID).Push();
		dataReference.Child("followers").Child(userID).Child(Backend.Instance.CurrentUser.UserId)
			.SetValueAsync(true)
			.ContinueWith(delegate(Task task)
			{
				if (task.IsCompleted && OnGetFollowStatus != null)
				{
					OnGetFollowStatus(userID, true);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private void Unfollow(string userID)
	{
		dataReference.Child("following").Child(Backend.Instance.CurrentUser.UserId).Child(userID)
			.RemoveValueAsync()
			.ContinueWith(delegate
			{
			});
		// Both directions are removed. The status event follows the "followers" removal only.
		dataReference.Child("followers").Child(userID).Child(Backend.Instance.CurrentUser.UserId)
			.RemoveValueAsync()
			.ContinueWith(delegate(Task task)
			{
				if (task.IsCompleted && OnGetFollowStatus != null)
				{
					OnGetFollowStatus(userID, false);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void GetFollower(string userID)
	{
		dataReference.Child("followers").Child(userID).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (!task.IsFaulted && task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					FollowerIDs.Clear();
					foreach (DataSnapshot child in result.Children)
					{
						// Child keys are the follower user IDs; the values are not read.
						FollowerIDs.Add(child.Key.ToString());
					}
					if (OnGetFollowerCount != null)
					{
						// ChildrenCount is a long and is narrowed to int for the event.
						OnGetFollowerCount((int)result.ChildrenCount);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void GetFollowing(string userID)
	{
		dataReference.Child("following").Child(userID).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (!task.IsFaulted && task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					FollowingIDs.Clear();
					foreach (DataSnapshot child in result.Children)
					{
						FollowingIDs.Add(child.Key.ToString());
					}
					if (OnGetFollowingCount != null)
					{
						OnGetFollowingCount((int)result.ChildrenCount);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void RetrieveComments(string projectID)
	{
		dataReference.Child("explore-project-comments").Child(projectID).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (!task.IsFaulted && task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					List<ExploreComment> list = new List<ExploreComment>();
					foreach (DataSnapshot dataSnapshot in result.Children)
					{
						ExploreComment item = JsonUtility.FromJson<ExploreComment>(dataSnapshot.GetRawJsonValue());
						list.Add(item);
					}
					Backend.Instance.StartCoroutine(GetName(projectID, list));
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private IEnumerator GetName(string projectID, List<ExploreComment> comments)
	{
		bool finished = false;
		int done = 0;
		// An empty list would start no lookups and never set finished, so it is reported at once.
		if (comments.Count <= 0)
		{
			if (OnGetProjectComments != null)
			{
				OnGetProjectComments(projectID, comments);
			}
			yield break;
		}
		for (int i = 0; i < comments.Count; i++)
		{
			int index = i;
			dataReference.Child("UserProfile").Child(comments[index].UserID).GetValueAsync()
				.ContinueWith(delegate(Task<DataSnapshot> task)
				{
					if (!task.IsFaulted && task.IsCompleted && task.Result != null)
					{
						string text = string.Empty;
						// A username is preferred over the display name; a comment keeps an empty
						// Name when the profile has neither.
						if (task.Result.HasChild("Username"))
						{
							text = task.Result.Child("Username").Value.ToString();
						}
						else if (task.Result.HasChild("Name"))
						{
							text = task.Result.Child("Name").Value.ToString();
						}
						comments[index].Name = text;
					}
					// Both successful and failed lookups count, so the coroutine always ends once
					// every profile request has answered.
					if (++done == comments.Count)
					{
						finished = true;
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}
		// Polls once per frame until every name lookup has returned, then reports all comments
		// together.
		while (!finished)
		{
			yield return null;
		}
		if (OnGetProjectComments != null)
		{
			OnGetProjectComments(projectID, comments);
		}
	}

	public void PostComment(string projectID, string message)
	{
		DailyMissionManager.Instance.CountingCommentMission(projectID);
		ExploreComment exploreComment = new ExploreComment();
		exploreComment.UserID = Backend.Instance.CurrentUser.UserId;
		exploreComment.Message = message;
		exploreComment.CreatedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		exploreComment.LastEditTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		// The generated key is also stored in the comment as its ID, so edits can address the
		// comment later.
		string key = dataReference.Child("explore-project-comments").Child(projectID).Push().Key;
		exploreComment.ID = key;
		string json = JsonUtility.ToJson(exploreComment);
		dataReference.Child("explore-project-comments").Child(projectID).Child(key)
			.SetRawJsonValueAsync(json)
			.ContinueWith(delegate
			{
				GetCommentCount(projectID);
				RetrieveComments(projectID);
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void EditComment(string commentID, string projectID, string message)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Message", message);
		dictionary.Add("LastEditTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		// Only Message and LastEditTime are changed; the author, CreatedTime and ID stay as they
		// were.
		dataReference.Child("explore-project-comments").Child(projectID).Child(commentID)
			.UpdateChildrenAsync(dictionary);
	}

	public void PublishProject(string projectID, string description, bool publish, Texture2D screenshot)
	{
		// Encoded as JPEG at quality 75 before the upload.
		byte[] imageBytes = screenshot.EncodeToJPG(75);
		Backend.Instance._GameDataModule.ShareProjectThumbnail(imageBytes, projectID, publish);
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Published", publish);
		dictionary.Add("Description", description);
		dataReference.Child("DBrooms").Child(projectID).UpdateChildrenAsync(dictionary)
			.ContinueWith(delegate(Task task)
			{
				// A failed update reports false. The thumbnail upload started above is separate
				// and does not affect this result.
				if (task.IsFaulted)
				{
					if (OnGetPublishStatus != null)
					{
						OnGetPublishStatus(projectID, false);
					}
				}
				else if (task.IsCompleted && OnGetPublishStatus != null)
				{
					OnGetPublishStatus(projectID, true);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void InitExplorePage()
	{
		UnityEngine.Debug.Log("cuy");
		dataReference.Child("explore-featured").Child("big-1").Child("like")
			.RunTransaction((MutableData mutableData) =>
			{
				// An empty node is left as it is. A present value must parse as an integer, or
				// int.Parse throws inside the transaction.
				if (mutableData.Value != null)
				{
					UnityEngine.Debug.Log("a");
					int num = int.Parse(mutableData.Value.ToString());
					UnityEngine.Debug.Log(num);
					num++;
					mutableData.Value = num;
				}
				return TransactionResult.Success(mutableData);
			})
			.ContinueWith((Task<DataSnapshot> task) =>
			{
			});
	}

	public void SearchUser(string search)
	{
		dataReference.Child("usernames").OrderByKey().StartAt(search)
			.EndAt(search + "\uf8ff")
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("ga ada");
				}
				else if (task.IsCompleted)
				{
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					foreach (DataSnapshot child in task.Result.Children)
					{
						dictionary.Add(child.Key, child.Value.ToString());
					}
					if (OnGetSearchResult != null)
					{
						OnGetSearchResult(dictionary);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void SearchProjectID(string search)
	{
		ExploreProjects.Clear();
		// Matches room keys that start with the search text; the list is cleared at once and
		// filled only when the query returns.
		dataReference.Child("DBrooms").OrderByKey().StartAt(search)
			.EndAt(search + "\uf8ff")
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("ga ada");
				}
				else if (task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					foreach (DataSnapshot child in result.Children)
					{
						ExploreProject exploreProject = new ExploreProject();
						if (child.HasChild("ID"))
						{
							exploreProject.ID = child.Child("ID").Value.ToString();
						}
						if (child.HasChild("Name"))
						{
							exploreProject.Title = child.Child("Name").Value.ToString();
						}
						if (child.HasChild("HostID"))
						{
							exploreProject.HostID = child.Child("HostID").Value.ToString();
						}
						if (child.HasChild("Description"))
						{
							exploreProject.Description = child.Child("Description").Value.ToString();
						}
						if (child.HasChild("thumbnail"))
						{
							exploreProject.Thumbnail = child.Child("thumbnail").Value.ToString();
						}
						ExploreProjects.Add(exploreProject);
					}
					if (OnProjectRetrieved != null)
					{
						OnProjectRetrieved(ExploreProjects);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void AddNotification(string targetUserID, string message)
	{
		AddNotification(targetUserID, message, string.Empty);
	}

	public void AddNotification(string targetUserID, string message, string projectID)
	{
		// Users are never notified about their own actions.
		if (targetUserID != Backend.Instance.CurrentUser.UserId)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("message", message);
			dictionary.Add("user_id", Backend.Instance.CurrentUser.UserId);
			dictionary.Add("message_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			dictionary.Add("seen", false);
			if (!string.IsNullOrEmpty(projectID))
			{
				dictionary.Add("project_id", projectID);
			}
			// Push only generates a unique, time-ordered key on the client; the data is written
			// under that key by the next call.
			string key = dataReference.Child("Notification").Child(targetUserID).Push().Key;
			dataReference.Child("Notification").Child(targetUserID).Child(key)
				.UpdateChildrenAsync(dictionary);
		}
	}

	public void NotificationListener()
	{
		// The old handler is detached first, so calling this again, for example after a user
		// change, does not deliver each notification twice.
		if (notificationReference != null)
		{
			notificationReference.ChildAdded -= NotifAdded;
		}
		notificationReference = dataReference.Child("Notification").Child(Backend.Instance.CurrentUser.UserId);
		// ChildAdded fires once for every notification already stored, then again for each new
		// one.
		notificationReference.ChildAdded += NotifAdded;
	}

	private void NotifAdded(object sender, ChildChangedEventArgs args)
	{
		if (args.DatabaseError != null)
		{
			UnityEngine.Debug.LogError(args.DatabaseError.Message);
			return;
		}
		UnityEngine.Debug.Log(string.Format("{0}", args.Snapshot.GetRawJsonValue()));
		DataSnapshot snapshot = args.Snapshot;
		Notification notif = new Notification();
		notif.ID = snapshot.Key;
		if (snapshot.HasChild("message"))
		{
			notif.Message = snapshot.Child("message").Value.ToString();
		}
		if (snapshot.HasChild("user_id"))
		{
			notif.UserID = snapshot.Child("user_id").Value.ToString();
		}
		if (snapshot.HasChild("message_time"))
		{
			notif.MessageTime = snapshot.Child("message_time").Value.ToString();
		}
		if (snapshot.HasChild("project_id"))
		{
			notif.ProjectID = snapshot.Child("project_id").Value.ToString();
		}
		if (snapshot.HasChild("seen"))
		{
			notif.Seen = bool.Parse(snapshot.Child("seen").Value.ToString());
		}
		// Stored codes become display text with a leading space, because the sender's name is
		// prepended once the profile is loaded.
		if (notif.Message == "follow")
		{
			notif.Message = " started following you.";
		}
		else if (notif.Message == "comment")
		{
			notif.Message = " commented on your project.";
		}
		else if (notif.Message == "like")
		{
			notif.Message = " liked your project.";
		}
		dataReference.Child("UserProfile").Child(notif.UserID).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("hah");
				}
				else if (task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					string pictureUrl = string.Empty;
					// The stored picture URL wins. Otherwise a Facebook Graph picture URL is built
					// from the FacebookID. An empty URL makes the notification go out with no
					// image.
					if (result.HasChild("ProfilePictureURL"))
					{
						pictureUrl = result.Child("ProfilePictureURL").Value.ToString();
					}
					else if (result.HasChild("FacebookID"))
					{
						pictureUrl = "http://graph.facebook.com/" + result.Child("FacebookID").Value.ToString() + "/picture?type=square";
					}
					else
					{
						pictureUrl = string.Empty;
					}
					// Uses the username only when it is present and non-empty, then the display
					// name, then "Someone".
					string senderName = ((!(result.HasChild("Username") && !string.IsNullOrEmpty(result.Child("Username").Value.ToString()))) ? ((!result.HasChild("Name")) ? "Someone" : result.Child("Name").Value.ToString()) : result.Child("Username").Value.ToString());
					notif.Message = senderName + notif.Message;
					Backend.Instance.StartCoroutine(LoadProfilePicture(pictureUrl, notif));
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	private IEnumerator LoadProfilePicture(string url, Notification notif)
	{
		// With no picture URL the notification is raised at once, with no download.
		if (url == string.Empty)
		{
			if (OnNotificationAdded != null)
			{
				OnNotificationAdded(notif);
			}
		}
		else
		{
			WWW www = new WWW(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				Texture2D texture = ((www.texture != null) ? www.texture : Backend.Instance.DefaultPhotoProfile.texture);
				notif.NotifImage = DramerenUtility.ConvertTexture2DToSprite(texture);
			}
			// Raised even when the download fails, so a notification is never lost for lack of an
			// image.
			if (OnNotificationAdded != null)
			{
				OnNotificationAdded(notif);
			}
			www.Dispose();
		}
	}

	public void ReadNotification(string notifID)
	{
		dataReference.Child("Notification").Child(Backend.Instance.CurrentUser.UserId).Child(notifID)
			.Child("seen")
			.SetValueAsync(true);
	}

	public void GetProjectByUser(string search)
	{
		ExploreProjects.Clear();
		// StartAt and EndAt with the same value keep only rooms whose HostID equals the given ID
		// exactly.
		dataReference.Child("DBrooms").OrderByChild("HostID").StartAt(search)
			.EndAt(search)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("ga ada");
				}
				else if (task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					foreach (DataSnapshot child in result.Children)
					{
						ExploreProject exploreProject = new ExploreProject();
						if (child.HasChild("ID"))
						{
							exploreProject.ID = child.Child("ID").Value.ToString();
						}
						if (child.HasChild("Name"))
						{
							exploreProject.Title = child.Child("Name").Value.ToString();
						}
						if (child.HasChild("HostID"))
						{
							exploreProject.HostID = child.Child("HostID").Value.ToString();
						}
						if (child.HasChild("Description"))
						{
							exploreProject.Description = child.Child("Description").Value.ToString();
						}
						if (child.HasChild("thumbnail"))
						{
							exploreProject.Thumbnail = child.Child("thumbnail").Value.ToString();
						}
						// The published thumbnail overrides the room thumbnail when both are
						// present.
						if (child.HasChild("PublishedThumbnail"))
						{
							exploreProject.Thumbnail = child.Child("PublishedThumbnail").Value.ToString();
						}
						ExploreProjects.Add(exploreProject);
					}
					if (OnProjectRetrieved != null)
					{
						OnProjectRetrieved(ExploreProjects);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void RetrieveFeaturedProjects(string startingIndex)
	{
		JsonThumbnail.ThumbnailDataList json = new JsonThumbnail.ThumbnailDataList();
		json.data = new List<JsonData>();
		// Takes the last 100 featured entries in key order. Entries without a screenshot get an
		// empty URL.
		dataReference.Child("explore-featured").LimitToLast(100).GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("gagal");
				}
				else if (task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					foreach (DataSnapshot child in result.Children)
					{
						// Every featured entry must have "project-id"; its absence is not guarded.
						json.data.Add(new JsonData(child.Child("project-id").Value.ToString(), child.HasChild("screenshot-url") ? child.Child("screenshot-url").Value.ToString() : string.Empty));
					}
					if (OnExploreProjectsRetrieved != null)
					{
						OnExploreProjectsRetrieved(json);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void RetrieveFreshPublished(string startingIndex)
	{
		JsonThumbnail.ThumbnailDataList json = new JsonThumbnail.ThumbnailDataList();
		json.data = new List<JsonData>();
		if (string.IsNullOrEmpty(startingIndex))
		{
			dataReference.Child("published-projects").OrderByChild("publishTime")
				.LimitToLast(100)
				.GetValueAsync()
				.ContinueWith(delegate(Task<DataSnapshot> task)
				{
					if (task.IsFaulted)
					{
						UnityEngine.Debug.Log("gagal");
					}
					else if (task.IsCompleted)
					{
						DataSnapshot result = task.Result;
						// Ordered queries return children in ascending publishTime, so the first
						// child seen is the oldest in this page and becomes the cursor for the
						// next page.
						string oldestTime = string.Empty;
						foreach (DataSnapshot child in result.Children)
						{
							json.data.Add(new JsonData(child.Key.ToString(), child.Child("thumbnailURL").Value.ToString(), child.Child("publishTime").Value.ToString()));
							if (string.IsNullOrEmpty(oldestTime))
							{
								oldestTime = child.Child("publishTime").Value.ToString();
							}
							// Guarded because Dictionary.Add throws on a key that is already
							// present, and later pages or a loaded cache can repeat keys.
							if (!publishedProjectData.ContainsKey(child.Key.ToString()))
							{
								publishedProjectData.Add(child.Key.ToString(), child.Child("publishTime").Value.ToString());
							}
						}
						if (json.data.Count > 0)
						{
							// Example: a page whose publishTimes run t1..t100 stores t1. Passing
							// t1 back as startingIndex asks for the 100 entries ending at t1.
							FreshPageIDPagination = oldestTime;
							// Reversed after the cursor is taken, so listeners receive newest
							// first while the cursor still holds the oldest value.
							json.data.Reverse();
						}
						if (OnExploreProjectsRetrieved != null)
						{
							OnExploreProjectsRetrieved(json);
						}
						SaveCacheData();
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			return;
		}
		dataReference.Child("published-projects").OrderByChild("publishTime")
			.EndAt(startingIndex)
			.LimitToLast(100)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("gagal");
				}
				else if (task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					string oldestTime = string.Empty;
					foreach (DataSnapshot child in result.Children)
					{
						json.data.Add(new JsonData(child.Key.ToString(), child.Child("thumbnailURL").Value.ToString(), child.Child("publishTime").Value.ToString()));
						if (string.IsNullOrEmpty(oldestTime))
						{
							oldestTime = child.Child("publishTime").Value.ToString();
						}
						if (!publishedProjectData.ContainsKey(child.Key.ToString()))
						{
							publishedProjectData.Add(child.Key.ToString(), child.Child("publishTime").Value.ToString());
						}
					}
					if (json.data.Count > 0)
					{
						FreshPageIDPagination = oldestTime;
						json.data.Reverse();
					}
					if (OnExploreProjectsRetrieved != null)
					{
						OnExploreProjectsRetrieved(json);
					}
					SaveCacheData();
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public void RetrieveFreshPublishedTemporary(string startingIndex)
	{
		JsonThumbnail.ThumbnailDataList json = new JsonThumbnail.ThumbnailDataList();
		json.data = new List<JsonData>();
		if (string.IsNullOrEmpty(startingIndex))
		{
			dataReference.Child("DBrooms").OrderByChild("CreatedTime").LimitToLast(1000)
				.GetValueAsync()
				.ContinueWith(delegate(Task<DataSnapshot> task)
				{
					if (task.IsFaulted)
					{
						UnityEngine.Debug.Log("gagal");
					}
					else if (task.IsCompleted)
					{
						DataSnapshot result = task.Result;
						string oldestTime = string.Empty;
						foreach (DataSnapshot child in result.Children)
						{
							// A room is listed only when it has an ID, a non-empty thumbnail, a
							// CreatedTime and Published set to true. The 1000 limit applies before
							// this filter, so a page can hold fewer than 1000 entries or none.
							if (child.HasChild("ID") && child.HasChild("thumbnail") && !string.IsNullOrEmpty(child.Child("thumbnail").Value.ToString()) && child.HasChild("CreatedTime") && child.HasChild("Published") && (bool)child.Child("Published").Value)
							{
								string thumbnailUrl = child.Child("thumbnail").Value.ToString();
								// The published thumbnail takes precedence over the room's own
								// thumbnail.
								if (child.HasChild("PublishedThumbnail"))
								{
									thumbnailUrl = child.Child("PublishedThumbnail").Value.ToString();
								}
								json.data.Add(new JsonData(child.Child("ID").Value.ToString(), thumbnailUrl));
								if (string.IsNullOrEmpty(oldestTime))
								{
									// Taken from the first room that passes the filter, which is
									// the oldest shown, not the oldest fetched.
									oldestTime = child.Child("CreatedTime").Value.ToString();
								}
							}
						}
						if (json.data.Count > 0)
						{
							FreshPageIDPagination = oldestTime;
							json.data.Reverse();
						}
						if (OnExploreProjectsRetrieved != null)
						{
							OnExploreProjectsRetrieved(json);
						}
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			return;
		}
		dataReference.Child("DBrooms").OrderByChild("CreatedTime").EndAt(startingIndex)
			.LimitToLast(1000)
			.GetValueAsync()
			.ContinueWith(delegate(Task<DataSnapshot> task)
			{
				if (task.IsFaulted)
				{
					UnityEngine.Debug.Log("gagal");
				}
				else if (task.IsCompleted)
				{
					DataSnapshot result = task.Result;
					string oldestTime = string.Empty;
					foreach (DataSnapshot child in result.Children)
					{
						if (child.HasChild("ID") && child.HasChild("thumbnail") && !string.IsNullOrEmpty(child.Child("thumbnail").Value.ToString()) && child.HasChild("CreatedTime") && child.HasChild("Published") && (bool)child.Child("Published").Value)
						{
							string thumbnailUrl = child.Child("thumbnail").Value.ToString();
							if (child.HasChild("PublishedThumbnail"))
							{
								thumbnailUrl = child.Child("PublishedThumbnail").Value.ToString();
							}
							json.data.Add(new JsonData(child.Child("ID").Value.ToString(), thumbnailUrl));
							if (string.IsNullOrEmpty(oldestTime))
							{
								oldestTime = child.Child("CreatedTime").Value.ToString();
							}
						}
					}
					if (json.data.Count > 0)
					{
						FreshPageIDPagination = oldestTime;
						json.data.Reverse();
					}
					if (OnExploreProjectsRetrieved != null)
					{
						OnExploreProjectsRetrieved(json);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
	}

	public delegate void ExploreEvent(List<ExploreProject> exploreProject);

	public delegate void ExploreJsonDataEvent(JsonThumbnail.ThumbnailDataList data);

	public delegate void GetFollowCount(int count);

	public delegate void GetFollowStatus(string userID, bool followed);

	public delegate void GetProjectComment(string projectID, List<ExploreComment> comments);

	public delegate void GetProjectCount(string projectID, long count);

	public delegate void GetProjectLikedEvent(string projectID, bool liked);

	public delegate void NotificationEvent(Notification notif);

	public delegate void PublishedStatus(string projectID, bool published);

	public delegate void SearchResult(Dictionary<string, string> users);

	public delegate void ThumbnailRetrieved(string projectID, Sprite sprite);
}

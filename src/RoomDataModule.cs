using Firebase.Database;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

// The rooms (projects) of the users: DBrooms/{ID}.
public class RoomDataModule : DataModule {
    public delegate void RoomEvent();
    public delegate void RoomDataEvent(RoomDB room);
    public delegate void PublishedProjectEvent(List<RoomDB> rooms, Texture2D[] textures);

    public RoomEvent OnRoomDataEvent;
    public RoomEvent OnRoomDetailEvent;
    public RoomEvent OnInvitedRoomDataEvent;
    public RoomDataEvent OnGetRoomDataEvent;
    public PublishedProjectEvent OnGetPublishedProject;

    public List<RoomDB> HostedRooms = new List<RoomDB>();
    public List<RoomDB> InvitedRooms = new List<RoomDB>();

    public RoomDataModule() {
        Initialize();
    }

    /// <summary>
    /// The ID comes from the node key, not from the JSON.
    /// </summary>
    static RoomDB Read(DataSnapshot snapshot) {
        RoomDB room = JsonUtility.FromJson<RoomDB>(snapshot.GetRawJsonValue());
        room.ID = snapshot.Key;
        return room;
    }

    public void FetchRoomHostedByUser(string userID) {
        dataReference.Child("DBrooms").OrderByChild("HostID").EqualTo(userID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            }
            // The list is replaced as a whole. A faulted fetch raises no event and leaves the old
            // list.
            HostedRooms = task.Result.Children.Select(Read).ToList();
            if (OnRoomDataEvent != null) {
                OnRoomDataEvent();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    // The rooms the user collaborates in without hosting them.
    public void FetchRoomByUser(string userID) {
        // The whole DBrooms node is read and filtered here on the client.
        dataReference.Child("DBrooms").GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            }
            InvitedRooms = task.Result.Children.Select(Read).Where(r => r.HostID != userID && r.FriendsID.Contains(userID)).ToList();
            if (OnInvitedRoomDataEvent != null) {
                OnInvitedRoomDataEvent();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void GetRoomDetails(string roomID) {
        dataReference.Child("DBrooms").Child(roomID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted || task.Result.Value == null) {
                return;
            }
            RoomDB fresh = Read(task.Result);
            // A known room is updated in place, so lists holding the same objects see the new
            // values. An unknown room is passed on without being added.
            RoomDB room = HostedRooms.Concat(InvitedRooms).FirstOrDefault(r => r.ID == roomID);
            if (room == null) {
                room = fresh;
            } else {
                room.Name = fresh.Name;
                room.Description = fresh.Description;
                room.thumbnail = fresh.thumbnail;
                room.PublishedThumbnail = fresh.PublishedThumbnail;
                room.Published = fresh.Published;
                room.FriendsID = fresh.FriendsID;
            }
            if (OnRoomDetailEvent != null) {
                OnRoomDetailEvent();
            }
            if (OnGetRoomDataEvent != null) {
                OnGetRoomDataEvent(room);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void InsertPersonalRoom(RoomDB room) {
        InsertRoom(room);
    }

    public void InsertCollabRoom(RoomDB room) {
        InsertRoom(room);
    }

    void InsertRoom(RoomDB room) {
        // Push makes the key on the client, so the ID is set before the JSON is written and is
        // stored with it.
        DatabaseReference roomReference = dataReference.Child("DBrooms").Push();
        room.ID = roomReference.Key;
        roomReference.SetRawJsonValueAsync(JsonUtility.ToJson(room)).ContinueWith(task => {
            // The hosted list is fetched again after the write ends, whether or not it faulted.
            FetchRoomHostedByUser(room.HostID);
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    // The user's published rooms, each with its thumbnail (blank where there is none).
    public void LoadExploreProject(string userID) {
        dataReference.Child("DBrooms").OrderByChild("HostID").EqualTo(userID).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                return;
            }
            List<RoomDB> rooms = task.Result.Children.Select(Read).Where(r => r.Published).ToList();
            Backend.Instance.StartCoroutine(LoadThumbnails(rooms));
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    IEnumerator LoadThumbnails(List<RoomDB> rooms) {
        // Textures pair with rooms by index. A room without a thumbnail, or whose download fails,
        // keeps a blank 2x2 texture.
        Texture2D[] textures = new Texture2D[rooms.Count];
        for (int i = 0; i < rooms.Count; i++) {
            string url = string.IsNullOrEmpty(rooms[i].PublishedThumbnail) ? rooms[i].thumbnail : rooms[i].PublishedThumbnail;
            textures[i] = new Texture2D(2, 2);
            if (!string.IsNullOrEmpty(url)) {
                WWW www = new WWW(url);
                // Downloads run one after another, and the event fires once after all of them.
                yield return www;
                if (string.IsNullOrEmpty(www.error)) {
                    textures[i] = www.texture;
                }
            }
        }
        if (OnGetPublishedProject != null) {
            OnGetPublishedProject(rooms, textures);
        }
    }
}

/*
 * Stores and fetches room build data, thumbnails and publish records through Firebase Realtime
 * Database, Firebase Storage and a local JSON file per room. Loading runs as a coroutine on
 * Backend.Instance: it reads localData/<roomID>.txt, probes the network, fetches
 * build-data/<roomID>, prefers the local copy only when its SaveTime is later, and writes a chosen
 * local copy back through SaveRoomBuildData. Results reach callers only through the delegate
 * fields, several raised from Firebase continuations scheduled on the calling synchronization
 * context. CurrentRoomID is shared state used by the overloads without a room ID and is updated by
 * successful loads of rooms whose ID lacks "_tmp".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Firebase;
using Firebase.Database;
using Firebase.Storage;
using System.Threading.Tasks;

using System.IO;

public class GameDataModule : DataModule
{
    public delegate void GameDataEvent(GameSaveManager data);
    public delegate void GetThumbnailEvent(Texture2D tex, string roomID);
    public delegate void LoadDataStatus(bool success);
    public delegate void SaveGameEvent();

    /// <summary>
    /// Most recently loaded or merged build data; replaced on each online load and handed to
    /// OnLoadBuildData when a copy is found.
    /// </summary>
    private GameSaveManager CurrentGameData = new GameSaveManager();
    /// <summary>
    /// Room used by the overloads that take no roomID; set directly or by a successful load of a
    /// room whose ID lacks "_tmp".
    /// </summary>
    public string CurrentRoomID;
    public RoomDB CurrentRoom;

    /// <summary>
    /// Raised with the chosen build data, or with null when neither Firebase nor the local file had
    /// any.
    /// </summary>
    public GameDataEvent OnLoadBuildData;
    public GetThumbnailEvent OnGetThumbnailEvent;
    /// <summary>
    /// Raised after a build-data write or thumbnail link write finishes, and at once in
    /// SaveThumbnailLink when offline.
    /// </summary>
    public SaveGameEvent OnGameSavedEvent;
    /// <summary>
    /// Raised with false only when the network probe fails for a non-temporary room and no local
    /// file exists.
    /// </summary>
    public LoadDataStatus OnLoadData;

    public GameDataModule()
    {
        Initialize(); 
    }

    public void SetCurrentRoomID(string roomID)
    {
        CurrentRoomID = roomID;
    }

    public void SetCurrentRoom(RoomDB room)
    {
        CurrentRoom = room;
    }
    

    public void BuildAppendData(string nameObjectData, Vector3 positionObjectData, Vector3 rotationObjectData, Vector3 sizeObjectData, string materialNameData)
    {
        BuildAppendData(CurrentRoomID, nameObjectData, positionObjectData, rotationObjectData, sizeObjectData, materialNameData);
    }
    /// <summary>
    /// Each field goes to its own list under build-data/&lt;roomID&gt; through a separate Push, so
    /// one object is spread over five entries that correspond only by their position in push-key
    /// order; the writes are fired without awaiting.
    /// </summary>
    public void BuildAppendData(string roomID, string nameObjectData, Vector3 positionObjectData, Vector3 rotationObjectData, Vector3 sizeObjectData, string materialNameData)
    {
        dataReference.Child("build-data").Child(roomID).Child("materialNameObject").Push().SetValueAsync(materialNameData);
        dataReference.Child("build-data").Child(roomID).Child("nameObject").Push().SetValueAsync(nameObjectData);
        dataReference.Child("build-data").Child(roomID).Child("positionObject").Push().SetValueAsync(ConvertVectorToDictionary(positionObjectData));
        dataReference.Child("build-data").Child(roomID).Child("rotationObject").Push().SetValueAsync(ConvertVectorToDictionary(rotationObjectData));
        dataReference.Child("build-data").Child(roomID).Child("sizeObject").Push().SetValueAsync(ConvertVectorToDictionary(sizeObjectData));
    }

    /// <summary>
    /// Converts a Vector3 into an x/y/z map that SetValueAsync can store; for example (1, 2, 3)
    /// becomes {x:1, y:2, z:3}.
    /// </summary>
    private Dictionary<string, object> ConvertVectorToDictionary(Vector3 vector)
    {
        return new Dictionary<string, object>()
        {
            { "x", vector.x},
            { "y", vector.y},
            { "z", vector.z}
        };
    }

    public void LoadRoomBuildData()
    {
        LoadRoomBuildData(CurrentRoomID);
    }

    public void LoadRoomBuildData(string roomID)
    {  
        // Coroutines need a MonoBehaviour host, so the load runs on Backend.Instance; this call
        // returns at once and results arrive through the events.
        Backend.Instance.StartCoroutine(LoadRoomCoroutine(roomID)); 
    }

    IEnumerator LoadRoomCoroutine(string roomID)
    {
        // Rooms whose ID contains "_tmp" query Firebase even when the network probe fails, and
        // never become CurrentRoomID through this load.
        bool isTmp = false;
        if (roomID.Contains("_tmp"))
        {
            isTmp = true;
        }

        string localPath = ("file://" + DataManager.current.saveDataPath + "localData/" + roomID + ".txt");
        WWW getSaveJsonData = new WWW(Uri.EscapeUriString(localPath));
        yield return getSaveJsonData;
        GameSaveManager localData = new GameSaveManager();

        bool found = false;

        // An empty error means the file was read; its JSON becomes localData and found marks that
        // a local copy exists for the merge below.
        if (string.IsNullOrEmpty(getSaveJsonData.error))
        {
            localData = JsonUtility.FromJson<GameSaveManager>(getSaveJsonData.text);
            if (!roomID.Contains("_tmp"))
            {
                // Only non-temporary rooms become CurrentRoomID, so loading a temporary room
                // leaves the current room unchanged.
                CurrentRoomID = roomID;
            }
            found = true;
        }

        // A plain web request serves as a connectivity probe; only its error string is checked.
        WWW checkConnection = new WWW("google.com");        
        yield return checkConnection;
        
        // Firebase is queried when online or for temporary rooms; otherwise the local copy is used
        // alone, or OnLoadData(false) reports failure.
        if (isTmp || string.IsNullOrEmpty(checkConnection.error))
        {
            // Cleared before the fetch so CurrentGameData does not hold the previous room's data
            // while this one loads.
            CurrentGameData = new GameSaveManager();
            FirebaseDatabase.DefaultInstance
            .GetReference("build-data").Child(roomID).GetValueAsync().ContinueWith(task => {
                // On a failed fetch the local copy, if any, is reported without being written
                // back.
                if (task.IsFaulted || task.IsCanceled)
                {
                    Debug.Log("gagal cuy");
                    if (OnLoadBuildData != null)
                    {
                        OnLoadBuildData(found ? localData : null);
                    }
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;

                    if (snapshot != null && snapshot.Exists)
                    {
                        // The raw JSON maps straight onto GameSaveManager, the same shape
                        // SaveRoomBuildData writes.
                        CurrentGameData = JsonUtility.FromJson<GameSaveManager>(snapshot.GetRawJsonValue());

                        if (!roomID.Contains("_tmp"))
                        {
                            CurrentRoomID = roomID;
                        }

                        if (found)
                        {
                            // A local copy with no SaveTime gets DateTime.MinValue so it parses
                            // and cannot be newer than the remote copy.
                            if (string.IsNullOrEmpty(localData.SaveTime))
                            {
                                localData.SaveTime = DateTime.MinValue.ToString();
                            }

                            // Local wins only when strictly newer: local 10:05 against remote
                            // 10:00 gives Compare > 0, so local replaces CurrentGameData and is
                            // saved to disk and Firebase; equal times keep the remote copy.
                            if (DateTime.Compare(DateTime.Parse(localData.SaveTime), string.IsNullOrEmpty(CurrentGameData.SaveTime) ? DateTime.MinValue : DateTime.Parse(CurrentGameData.SaveTime)) > 0)
                            {
                                CurrentGameData = localData;
                                SaveRoomBuildData(roomID, CurrentGameData);
                            }
                        }

                        if (OnLoadBuildData != null)
                        {
                            OnLoadBuildData(CurrentGameData);
                        }
                    }
                    else
                    {
                        // With no remote data, an existing local copy is uploaded so Firebase
                        // catches up; otherwise the listener gets null.
                        if (found)
                        {
                            CurrentGameData = localData;
                            SaveRoomBuildData(roomID, CurrentGameData);
                            if (OnLoadBuildData != null)
                            {
                                OnLoadBuildData(CurrentGameData);
                            }
                        }
                        else if (OnLoadBuildData != null)
                        {
                            OnLoadBuildData(null);
                        }
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        else if (found)
        {
            // Offline with a local file: the local data is used and passed to SaveRoomBuildData,
            // which rewrites the file and starts a Firebase write.
            CurrentGameData = localData;

            SaveRoomBuildData(CurrentRoomID, localData);

            if (OnLoadBuildData != null)
            {
                OnLoadBuildData(CurrentGameData);
            }
        }
        else
        {
            if (OnLoadData != null)
            {
                OnLoadData(false);
            }
        }
    }

    /// <summary>
    /// Writes the JSON to the local file first, creating localData/ if needed, then replaces the
    /// whole build-data/&lt;roomID&gt; node, including entries appended by BuildAppendData; a file
    /// write exception stops the method before the network write.
    /// </summary>
    public void SaveRoomBuildData(string roomID, GameSaveManager gameData)
    {
        string gameDataJson = JsonUtility.ToJson(gameData);

        if (!Directory.Exists(Backend.Instance.saveDataPath + "localData/"))
        {
            Directory.CreateDirectory(Backend.Instance.saveDataPath + "localData/");
        }

        File.WriteAllText(Backend.Instance.saveDataPath + "localData/" + roomID + ".txt", gameDataJson);

        dataReference.Child("build-data").Child(roomID).SetRawJsonValueAsync(gameDataJson).ContinueWith(task => {

            // IsCompleted is also true for faulted and canceled tasks, so the event fires after
            // any outcome of the write.
            if (task.IsCompleted)
            {
                if (OnGameSavedEvent != null)
                {
                    OnGameSavedEvent();
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void SaveRoomBuildData(GameSaveManager gameData)
    {
        SaveRoomBuildData(CurrentRoomID, gameData);
    }
    

    /// <summary>
    /// Builds GameSaveManager by casting each dictionary entry; a missing key throws
    /// KeyNotFoundException, and a value of another runtime type becomes null through as.
    /// </summary>
    private GameSaveManager Deserialize(Dictionary<string, object> result)
    {
        GameSaveManager data = new GameSaveManager();

        data.materialNameObject = result["materialNameObject"] as List<string>;
        data.nameObject = result["nameObject"] as List<string>;
        data.positionObject = result["positionObject"] as List<Vector3>;
        data.rotationObject = result["rotationObject"] as List<Vector3>;
        data.sizeObject = result["sizeObject"] as List<Vector3>;

        return data;
    }

    /// <summary>
    /// Uploads the bytes to published-thumbnails/&lt;projectID&gt;.jpg and stores the download URL
    /// under DBrooms/&lt;projectID&gt;/PublishedThumbnail; when publish is true it also writes
    /// published-projects/&lt;projectID&gt; with publish time, URL and current user ID.
    /// </summary>
    public void ShareProjectThumbnail(byte[] file, string projectID, bool publish)
    {
        Debug.Log("publish : " + publish + ", file : " + file.LongLength + ", projectID : " + projectID);
        StorageReference title_ref = storageReference.Child("published-thumbnails");
        StorageReference file_ref = title_ref.Child(projectID + ".jpg");
        file_ref.PutBytesAsync(file)
        .ContinueWith((Task<StorageMetadata> task) => {
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log(task.Exception.ToString());
            }
            else
            {
                // Metadata contains file metadata such as size, content-type, and download URL.
                StorageMetadata metadata = task.Result;
                Debug.Log("raw : " + metadata.DownloadUrl);
                SaveThumbnailLink(projectID, "PublishedThumbnail", metadata.DownloadUrl.ToString());
                if (publish)
                {
                    Debug.Log("publish");
                    // MiniJSON turns the map into JSON text for SetRawJsonValueAsync; that write
                    // is not awaited, so "done" is logged before it finishes.
                    string json = MiniJSON.Json.Serialize(new Dictionary<string, object>() { { "publishTime", DateTime.Now }, { "thumbnailURL", metadata.DownloadUrl.ToString() }, { "userID", Backend.Instance.CurrentUser.UserId } });
                    Debug.Log("json : " + json);

                    dataReference.Child("published-projects").Child(projectID).SetRawJsonValueAsync(json);

                    Debug.Log("done");
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Same upload flow as ShareProjectThumbnail, under thumbnails/&lt;name&gt;.jpg, with the URL
    /// saved to DBrooms/&lt;name&gt;/thumbnail, so name serves as the room ID.
    /// </summary>
    public void SaveThumbnail(byte[] file, string name)
    {
        StorageReference title_ref = storageReference.Child("thumbnails");
        StorageReference file_ref = title_ref.Child(name + ".jpg");
        file_ref.PutBytesAsync(file)
        .ContinueWith((Task<StorageMetadata> task) => {
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log(task.Exception.ToString());
            }
            else
            {
                // Metadata contains file metadata such as size, content-type, and download URL.
                StorageMetadata metadata = task.Result;
                SaveThumbnailLink(name, "thumbnail", metadata.DownloadUrl.ToString());
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// In offline mode the link write is skipped but OnGameSavedEvent still fires, giving listeners
    /// the same completion signal as online.
    /// </summary>
    void SaveThumbnailLink(string roomID, string child, string url)
    {
        if (GameStatic.IsOffline)
        {
            if (OnGameSavedEvent != null)
            {
                OnGameSavedEvent();
            }

            return;
        }

        var buildreference = dataReference.Child("DBrooms").Child(roomID).Child(child);
        buildreference.SetValueAsync(url).ContinueWith(task =>
        {
            // Only faults are logged; a canceled task reaches the IsCompleted branch and still
            // raises OnGameSavedEvent.
            if (task.IsFaulted)
            {
                Debug.Log("gagal cuy");
            }
            else if (task.IsCompleted)
            {
                if (OnGameSavedEvent != null)
                {
                    OnGameSavedEvent();
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void LoadThumbnail(string roomID, string url)
    {
        Backend.Instance.StartCoroutine(LoadImage(roomID, url));
    }

    /// <summary>
    /// Downloads url and passes the texture, or null on error, to OnGetThumbnailEvent tagged with
    /// roomID so listeners can match replies to requests.
    /// </summary>
    IEnumerator LoadImage(string roomID, string url)
    {
        //Create a Web Client
        WWW www = new WWW(url);

        //Wait for download to complete

        yield return www;
        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log("error while fetching project thumbnail : " + www.error);
            if (OnGetThumbnailEvent != null)
            {
                OnGetThumbnailEvent(null, roomID);
            }
        }
        else
        {
            if (OnGetThumbnailEvent != null)
            {
                OnGetThumbnailEvent(www.texture, roomID);
            }
        }
        // Dispose releases the request; UnloadUnusedAssets then frees assets no longer referenced,
        // so a listener that wants the texture must keep a reference to it.
        www.Dispose();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Fetches the version/&lt;platform&gt; node and compares it numerically with
    /// Application.version, both parsed with float.Parse.
    /// </summary>
    public void CheckVersion(string platform)
    {
        dataReference.Child("version").Child(platform)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsCanceled || task.IsFaulted)
                {
                    Debug.Log("gagal");
                }
                else if (float.Parse(Application.version) < float.Parse(task.Result.ToString()))
                {
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());


    }
}

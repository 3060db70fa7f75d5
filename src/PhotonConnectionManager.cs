/*
 * Manages this client's Photon connection and room membership across scenes, keeping a single
 * instance that survives scene loads and destroys later copies. ApplyUserIdAndConnect sets the
 * player's Photon UserId and nickname from the backend, or from fixed test values in debug mode,
 * and then connects. OnConnectedToMaster then joins or creates the backend's current room, and
 * OnJoinedRoom records the room name and sends the game to the Main scene through LoadingScene.
 * ConnectPhoton restarts a live connection by disconnecting first and reconnecting from
 * OnDisconnectedFromPhoton, guided by the reconnectOnDisconnect flag. Every room it joins or
 * creates allows five players, keeps a 20-second rejoin window and publishes user IDs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon;
using UnityEngine.Events;

/// <summary>
/// Photon connection manager.
/// </summary>
public class PhotonConnectionManager : Photon.PunBehaviour
{
    /// <summary>
    /// Filled from the backend in Start and the Apply methods, then replaced with Photon's own
    /// value once the client reaches the master server.
    /// </summary>
    public string UserId;

    #region Public Variables
    public string previousRoom;
    #endregion

    #region Private Variables


    #endregion
    #region Private Constants

    private const string MainSceneName = "DemoRPS-Scene";


    private const string NickNamePlayerPrefsKey = "NickName";

    #endregion
    /// <summary>
    /// SetReference sets this field and roomSceneController together; only roomSceneController is
    /// refreshed after the MenuProfile scene loads.
    /// </summary>
    public BuildMenu roomController;

    private BuildMenu roomSceneController;
    /// <summary>
    /// PlayerPrefs key under which OnJoinedRoom saves the last room name.
    /// </summary>
    string previousRoomPlayerPrefKey = "PUN:Demo:RPS:PreviousRoom";
    PhotonUIManager photonUIManager;
    public string nickName = "DemoNick";

    public bool isDebugMultiplayer;
    /// <summary>
    /// Set only by ConnectPhoton just before it disconnects, so OnDisconnectedFromPhoton reconnects
    /// only after a restart that was asked for, not after any other disconnect.
    /// </summary>
    bool reconnectOnDisconnect;

    void OnEnable()
    {
        // Unity runs Awake before OnEnable, so a duplicate has already subscribed to sceneLoaded
        // by now. Removing that handler before destroying the copy stops it from receiving scene
        // events.
        if (FindObjectsOfType(GetType()).Length > 1)
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            Destroy(gameObject);
        }
    }

    public void SetReference(BuildMenu buildMenu)
    {
        roomController = buildMenu;
        roomSceneController = buildMenu;
    }

    public void Awake()
    {
        SceneManager.sceneLoaded += SceneLoaded;

    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {

        if (scene.name == "MenuProfile")
        {
            StartCoroutine(findBuildScene());
        }
    }

    /// <summary>
    /// Waits one frame before searching, giving the new scene's objects time to appear. If no
    /// BuildMenu is found, the previous reference is kept.
    /// </summary>
    private System.Collections.IEnumerator findBuildScene()
    {
        yield return 0;
        if (FindObjectOfType<BuildMenu>() != null)
        {
            roomSceneController = FindObjectOfType<BuildMenu>();

        }

    }


    public void Start()
    {
        // Keeps this object, and with it the connection callbacks, alive across the scene changes
        // that joining a room triggers.
        DontDestroyOnLoad(transform.gameObject);

        if(Backend.Instance.CurrentUser!=null)
        {
            nickName = Backend.Instance.CurrentUser.DisplayName;
            UserId = Backend.Instance.CurrentUser.UserId;
        }
        // Without a signed-in user, the nickname saved here is the Inspector default.
        PlayerPrefs.SetString(NickNamePlayerPrefsKey, nickName);

        // Debug mode skips the menus and goes straight to the multiplayer Main scene through
        // LoadingScene.
        if (isDebugMultiplayer)
        {
            GameStatic.IsOffline = false;
            GameStatic.IsSinglePlayer = false;
            ApplyUserId();
            GameStatic.LoadingType = "multiplayer";
            GameStatic.NextScene = "Main";
            SceneManager.LoadScene("LoadingScene");
        }
    }

    public void ApplyUserIdAndConnect()
    {
        Debug.Log("Apply UserID and Connect");
        if (isDebugMultiplayer)
        {
            nickName = "TesterPrime";
            UserId = "debugplayer01";
            Backend.Instance._UserDataModule.CurrentUserInfo.FirebaseID = "DEBUG_FIREBASE_USER_ID";
            Backend.Instance._GameDataModule.CurrentRoomID = "-L3XOmSTXu3z32GZvxvG";
        }
        else
        {
            nickName = Backend.Instance._UserDataModule.CurrentUserInfo.Name;
            UserId = Backend.Instance.CurrentUser.UserId;
        }

        // AuthValues must hold the UserId before connecting, so that Photon uses it as this
        // player's ID instead of assigning one.
        if (PhotonNetwork.AuthValues == null)
        {
            PhotonNetwork.AuthValues = new AuthenticationValues();
        }

        PhotonNetwork.AuthValues.UserId = UserId;
        Debug.Log("Nickname: " + nickName + " userID: " + UserId, this);

        PhotonNetwork.playerName = nickName;


        // The string is the game version; clients only meet others who connected with the same
        // version.
        PhotonNetwork.ConnectUsingSettings("0.5");



        PhotonHandler.StopFallbackSendAckThread();
    }

    /// <summary>
    /// Sets the same identity as ApplyUserIdAndConnect but doesn't connect. It moves to Main
    /// through LoadingScene unless Main is already the active scene.
    /// </summary>
    public void ApplyUserId()
    {
        Debug.Log("Apply User ID");
        if (isDebugMultiplayer)
        {
            nickName = "Tester";
            UserId = "debugplayer01";
            Backend.Instance._UserDataModule.CurrentUserInfo.FirebaseID = "DEBUG_FIREBASE_USER_ID";
            Backend.Instance._GameDataModule.CurrentRoomID = "-L3XOmSTXu3z32GZvxvG";
        }
        else
        {
            nickName = Backend.Instance._UserDataModule.CurrentUserInfo.Name;
            UserId = Backend.Instance.CurrentUser.UserId;
        }

        if (PhotonNetwork.AuthValues == null)
        {
            PhotonNetwork.AuthValues = new AuthenticationValues();
        }

        PhotonNetwork.AuthValues.UserId = UserId;
        Debug.Log("Nickname: " + nickName + " userID: " + UserId, this);

        PhotonNetwork.playerName = nickName;

        if (SceneManager.GetActiveScene().name != "Main")
        {
            GameStatic.NextScene = "Main";

            SceneManager.LoadScene("LoadingScene");
        }
    }

    public void ConnectPhoton()
    {
        Debug.Log("connect photon");
        // Leaves any room first. If still connected, the new connection is deferred until the
        // disconnect completes.
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }

        if (PhotonNetwork.connected)
        {
            // the connect waits until the disconnect is done (OnDisconnectedFromPhoton)
            reconnectOnDisconnect = true;
            PhotonNetwork.Disconnect();
            return;
        }


        PhotonNetwork.ConnectUsingSettings("0.5");
            PhotonHandler.StopFallbackSendAckThread();
        
    }
    public override void OnDisconnectedFromPhoton()
    {
        if (reconnectOnDisconnect)
        {
            // The flag is cleared before reconnecting, so a later disconnect doesn't trigger
            // another reconnect unless ConnectPhoton asks again.
            reconnectOnDisconnect = false;
            ConnectPhoton();
        }
    }
    public override void OnConnectedToPhoton()
    {
        Debug.Log("connected to photon on start");
    }
    //call when connected to server
    public override void OnConnectedToMaster()
    {
        UserId = PhotonNetwork.player.UserId;
        // Keeps a leaving player's networked objects in the room instead of letting Photon remove
        // them.
        PhotonNetwork.autoCleanUpPlayerObjects = false;

        // Debug mode joins a fixed room name, and otherwise the backend's current room is used.
        // JoinOrCreateRoom creates the room if nobody has opened it yet.
        if (isDebugMultiplayer)
        {
            PhotonNetwork.JoinOrCreateRoom("-L3XOmSTXu3z32GZvxvG", new RoomOptions() { MaxPlayers = 5, PlayerTtl = 20000, PublishUserId = true }, null);
        }
        else
        {
            PhotonNetwork.JoinOrCreateRoom(Backend.Instance._GameDataModule.CurrentRoomID, new RoomOptions() { MaxPlayers = 5, PlayerTtl = 20000, PublishUserId = true }, null);
            Debug.Log("joining room" + Backend.Instance._GameDataModule.CurrentRoomID + "user id" + UserId);
        }

        // Cleared on every connection to the master server.
        CommonInfo.isAlreadyLoadFromMaster = false;

    }

    public void JoinRoom(string roomID)
    {
        PhotonNetwork.JoinOrCreateRoom(roomID, new RoomOptions() { MaxPlayers = 5, PlayerTtl = 20000, PublishUserId = true }, null);
    }

    public void LeaveRoom()
    {
        PhotonNetwork.LeaveRoom();
    }

    public void CreateRoom(string roomName)
    {
        // Unlike JoinRoom, this fails if a room with that name already exists.
        PhotonNetwork.CreateRoom(roomName, new RoomOptions() { MaxPlayers = 5, PlayerTtl = 20000, PublishUserId = true }, null);
    }

    public void GetRoomList()
    {
    }

    // Called when join room
    public override void OnJoinedRoom()
    {
        previousRoom = PhotonNetwork.room.Name;
        // Saved so the last room name survives a restart of the app.
        PlayerPrefs.SetString(previousRoomPlayerPrefKey, previousRoom);
        
        foreach (var player in PhotonNetwork.playerList)
        {
            Debug.Log(player.NickName);
        }

        // Loads only when Main isn't already active, so a rejoin from inside Main doesn't reload
        // the scene.
        if (SceneManager.GetActiveScene().name != "Main")
        {
            GameStatic.IsOffline = false;
            GameStatic.IsSinglePlayer = false;
            GameStatic.LoadingType = "multiplayer";
            GameStatic.NextScene = "Main";
            SceneManager.LoadScene("LoadingScene");
        }
    }

}

/*
 * Drives the room list screen. It asks the backend for the user's hosted and invited rooms, or
 * reads offline rooms from PlayerPrefs when nobody is signed in, and lays each room out as a tile
 * in a grid under Content, with the add button in the next free slot. Backend events feed the
 * list: the hosted-room event builds the hosted tiles, the detail and data events fill in their
 * IDs, titles and thumbnails, and the invited event adds the other tiles after them. Tiles call
 * back here to open, rename or delete their room, which updates the backend or local storage and
 * then the tile.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Firebase.Database;
using DigitalRuby.Tween;

public class BuildMenu : MonoBehaviour {
    public CanvasGroup Creator;
    public Image Overlay;
    /// <summary>
    /// Set by OnGetRoomEvent and null until it runs, as when offline, where only local rooms exist.
    /// </summary>
    List<RoomDB> Rooms;

    /// <summary>
    /// X positions of the grid columns; its length sets how many tiles fit in a row.
    /// </summary>
    public float[] ColumnPos;
    /// <summary>
    /// Offset.x shifts every column; Offset.y is added once per row, so each row sits the template
    /// tile's height minus Offset.y below the row above it.
    /// </summary>
    public Vector2 Offset;

    /// <summary>
    /// Heights of the creator panel with and without a linked Facebook account; ConnectedToFacebook
    /// picks one.
    /// </summary>
    public float ConnectedHeight;
    public float DisconnectedHeight;

    [Header("Objects")]
    public GameObject RoomObj;
    /// <summary>
    /// The template tile's position is slot row 0 and its height is the row step for every laid-out
    /// tile and the add button.
    /// </summary>
    RectTransform RoomRT;
    public RectTransform Content;
    public Button AddButton;
    public GameObject Collaborator;
    public GameObject ConnectFacebook;

    List<RoomObject> RoomObjects;

    [Header("Debug")]
    public bool IsDebug;
    /// <summary>
    /// Number of placeholder tiles OnGetRoomEvent builds when IsDebug is on.
    /// </summary>
    public int RoomCount;

    public string currentRoomID;

    PhotonConnectionManager photonConnectionManager;
    public ShowStatusWhenConnecting showStatus;

    /// <summary>
    /// Downloaded thumbnails keyed by room ID, filled by LoadThumbnail.
    /// </summary>
    public Dictionary<string, Texture2D> roomTextures = new Dictionary<string, Texture2D>();
    public GameObject RenameWindow;
    public InputField RenameField;
    /// <summary>
    /// Room picked by SelectRoomToEdit and read back by RenameRoom.
    /// </summary>
    string editRoomID;

    // The tiles of invited and local rooms (RoomObjects holds the hosted ones, in the order of Rooms).
    List<RoomObject> OtherRoomObjects = new List<RoomObject>();
    /// <summary>
    /// Offline rooms, written to PlayerPrefs by SaveLocalRooms.
    /// </summary>
    List<RoomDB> LocalRooms = new List<RoomDB>();

    // Use this for initialization
    void Start () {
        photonConnectionManager = FindObjectOfType<PhotonConnectionManager>();
        showStatus = FindObjectOfType<ShowStatusWhenConnecting>();

        // Each of these four handlers is removed again in OnDestroy.
        Backend.Instance._RoomDataModule.OnRoomDataEvent += OnGetRoomEvent;
        Backend.Instance._RoomDataModule.OnRoomDetailEvent += OnGetRoomDetails;
        Backend.Instance._RoomDataModule.OnInvitedRoomDataEvent += OnGetInvitedRoomEvent;
        Backend.Instance._RoomDataModule.OnGetRoomDataEvent += OnGetRoomData;

        RoomRT = RoomObj.GetComponent<RectTransform>();
        // Must exist before GetRooms: with no user, LoadLocalRooms adds tiles at once, and
        // PlaceOtherTiles reads RoomObjects.Count and RoomRT.
        RoomObjects = new List<RoomObject>();

        GetRooms();

        // Debug mode builds placeholder tiles without waiting for the backend event.
        if (IsDebug) {
            OnGetRoomEvent();
        }

        ConnectedToFacebook(Backend.Instance._UserDataModule.IsConnectedToFacebook);
    }

    /// <summary>
    /// Shows either the Facebook prompt or the collaborator controls, never both, and resizes the
    /// creator panel to match.
    /// </summary>
    void ConnectedToFacebook(bool isConnected) {
        ConnectFacebook.SetActive(!isConnected);
        Collaborator.SetActive(isConnected);

        float height = 0f;
        if (isConnected) {
            height = ConnectedHeight;
        }
        else {
            height = DisconnectedHeight;
        }
        RectTransform rect = Creator.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
    }

    // Update is called once per frame
    void Update () {
    }

    #region RoomCreator
    /// <summary>
    /// Fades the creator in over half a second while the overlay darkens to half the creator's
    /// alpha; the creator takes input only once the fade has finished.
    /// </summary>
    public void ShowRoomCreator() {
        TweenFactory.Tween(Creator.alpha, 0, 1, 0.5f, TweenScaleFunctions.QuadraticEaseIn, (t) => {
            Creator.alpha = t.CurrentValue;
            Overlay.color = new Color(Overlay.color.r, Overlay.color.g, Overlay.color.b, t.CurrentValue / 2);

        }, (t) => {
            Creator.blocksRaycasts = true;
            Creator.interactable = true;
            Overlay.raycastTarget = true;
        });
    }

    /// <summary>
    /// The creator keeps blocking raycasts until the fade-out has finished.
    /// </summary>
    public void HideRoomCreator() {
        TweenFactory.Tween(Creator.alpha, 1, 0, 0.5f, TweenScaleFunctions.QuadraticEaseIn, (t) => {
            Creator.alpha = t.CurrentValue;
            Overlay.color = new Color(Overlay.color.r, Overlay.color.g, Overlay.color.b, t.CurrentValue-0.5f);

        }, (t) => {
            Creator.blocksRaycasts = false;
            Creator.interactable = false;
            Overlay.raycastTarget = false;
        });
    }
    #endregion

    /// <summary>
    /// With no signed-in user only offline rooms are shown and the backend is not queried;
    /// otherwise both fetches go out and their results come back through the events subscribed in
    /// Start.
    /// </summary>
    public void GetRooms() {
        if (Backend.Instance.CurrentUser == null) {
            LoadLocalRooms();
            return;
        }
        Backend.Instance._RoomDataModule.FetchRoomHostedByUser(Backend.Instance.CurrentUser.UserId);
        Backend.Instance._RoomDataModule.FetchRoomByUser(Backend.Instance.CurrentUser.UserId);
    }

    void OnGetInvitedRoomEvent() {
        // AddTile reuses a tile that already has the room's ID, so a repeated event refreshes
        // tiles instead of duplicating them.
        foreach (RoomDB room in Backend.Instance._RoomDataModule.InvitedRooms) {
            AddTile(room);
        }
    }

    /// <summary>
    /// Lays hosted rooms out row by row, one per column slot, then puts the add button in the slot
    /// after the last room. The outer loop runs Rooms.Count / 3 + 1 times, enough rows for three
    /// columns: with 5 rooms, row 0 takes three and row 1 takes two, leaving a=1, b=1.
    /// </summary>
    void OnGetRoomEvent() {
        int objCount = 0;
        int a = 0;
        int b = 0;

        if (IsDebug) {
            Rooms = new List<RoomDB>();
            for (int i = 0; i <= RoomCount / 3; i++) {
                for (int j = 0; j < ColumnPos.Length; j++) {
                    if (objCount < RoomCount) {
                        GameObject room = Instantiate(RoomObj);
                        objCount++;

                        room.transform.SetParent(Content);
                        room.transform.localScale = RoomObj.transform.localScale;
                        room.SetActive(true);

                        RectTransform roomRT = room.GetComponent<RectTransform>();
                        float upOffset = 0f;
                        if (i > 0) {
                            upOffset = Offset.y;
                        }

                        roomRT.anchoredPosition = new Vector2(ColumnPos[j] + Offset.x, RoomRT.anchoredPosition.y + RoomRT.sizeDelta.y * -i + upOffset * i);

                        a = i;
                        b = j;

                        RoomObject roomObject = room.GetComponent<RoomObject>();

                        RoomObjects.Add(roomObject);
                    }
                }
            }
        }
        else {
            Rooms = Backend.Instance._RoomDataModule.HostedRooms;

            for (int i = 0; i <= Rooms.Count / 3; i++) {
                for (int j = 0; j < ColumnPos.Length; j++) {
                    if (objCount < Rooms.Count) {
                        // A room whose tile already carries its ID gets no new tile, but its slot
                        // is still counted, so later rooms keep their places.
                        bool isRoomObjectExist = RoomObjects.Any(_room => _room.RoomID == Rooms[objCount].ID);
                        objCount++;

                        if (!isRoomObjectExist) {
                            // The new tile has no ID yet; OnGetRoomDetails sets it by list
                            // position.
                            GameObject room = Instantiate(RoomObj);

                            room.transform.SetParent(Content);
                            room.transform.localScale = RoomObj.transform.localScale;
                            room.SetActive(true);

                            RectTransform roomRT = room.GetComponent<RectTransform>();
                            float upOffset = 0f;
                            if (i > 0) {
                                upOffset = Offset.y;
                            }

                            // Row i sits i times (tile height minus Offset.y) below the template
                            // tile.
                            roomRT.anchoredPosition = new Vector2(ColumnPos[j] + Offset.x, RoomRT.anchoredPosition.y + RoomRT.sizeDelta.y * -i + upOffset * i);

                            RoomObject roomObject = room.GetComponent<RoomObject>();
                            RoomObjects.Add(roomObject);
                        }

                        a = i;
                        b = j;
                    }
                }
            }
        }
        
        float upOffset2 = 0f;
        if (a > 0) {
            upOffset2 = Offset.y;
        }

        // Moves from the last filled slot to the next one, wrapping to a new row: with 3 rooms in
        // 3 columns, (a=0, b=2) becomes (a=1, b=0).
        b++;
        if (b >= ColumnPos.Length) {
            b = 0;
            a++;
        }

        // With no rooms, the add button takes the first slot.
        if (objCount == 0) {
            b = 0;
            a = 0;
        }

        // Content height covers a + 2 rows, each a tile height plus Offset.y.
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, (RoomRT.sizeDelta.y + Offset.y) * (a + 2));        
        AddButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(ColumnPos[b] + Offset.x, RoomRT.anchoredPosition.y + RoomRT.sizeDelta.y * -a + upOffset2 * a);

        // Details for every hosted room are requested; the replies come back through the module's
        // events subscribed in Start.
        for (int i = 0; i < Rooms.Count; i++) {
            Backend.Instance._RoomDataModule.GetRoomDetails(Rooms[i].ID);
        }
        // Invited or local tiles already on screen must move behind the new hosted tiles, and this
        // also moves the add button after them.
        if (OtherRoomObjects.Count > 0) {
            PlaceOtherTiles();
        }
    }

    // The invited and local tiles take the places after the hosted ones, the add button the place after them.
    void PlaceOtherTiles() {
        // Slots are numbered row by row after the hosted tiles: with 4 hosted tiles, 3 columns and
        // one invited tile, that tile goes to slot 4 (row 1, column 1) and the add button to slot
        // 5 (row 1, column 2).
        int place = RoomObjects.Count;
        foreach (RectTransform rt in OtherRoomObjects.Select(r => r.GetComponent<RectTransform>()).Concat(new[] { AddButton.GetComponent<RectTransform>() })) {
            int row = place / ColumnPos.Length;
            rt.anchoredPosition = new Vector2(ColumnPos[place % ColumnPos.Length] + Offset.x, RoomRT.anchoredPosition.y + RoomRT.sizeDelta.y * -row + Offset.y * row);
            // Recomputed at each step, so the last item, the add button, sets the final height.
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, (RoomRT.sizeDelta.y + Offset.y) * (row + 2));
            place++;
        }
    }

    /// <summary>
    /// Pairs tiles and rooms by index, so RoomObjects needs at least as many entries as Rooms, in
    /// the same order.
    /// </summary>
    void OnGetRoomDetails() {
        for (int i = 0; i < Rooms.Count; i++) {
            RoomObjects[i].SetID(Rooms[i].ID);
            RoomObjects[i].SetTitle(Rooms[i].Name);
        }
    }

    public void Logout() {
        Backend.Instance.SignOut();
        SceneManager.LoadSceneAsync("SignIn");
    }

    /// <summary>
    /// The status display is enabled before the Photon connection starts.
    /// </summary>
    public void ChangeCurrentRoom(string currentRoom) {
        currentRoomID = currentRoom;
        showStatus.enabled = true;

        photonConnectionManager.ApplyUserIdAndConnect();
    }

    /// <summary>
    /// Stops the backend module from calling into this menu once it is destroyed.
    /// </summary>
    void OnDestroy() {
        Backend.Instance._RoomDataModule.OnRoomDataEvent -= OnGetRoomEvent;
        Backend.Instance._RoomDataModule.OnRoomDetailEvent -= OnGetRoomDetails;
        Backend.Instance._RoomDataModule.OnInvitedRoomDataEvent -= OnGetInvitedRoomEvent;
        Backend.Instance._RoomDataModule.OnGetRoomDataEvent -= OnGetRoomData;
    }

    void OnGetRoomData(RoomDB room) {
        // Only hosted tiles are refreshed here; a room with no matching tile is ignored.
        RoomObject tile = RoomObjects.FirstOrDefault(r => r.RoomID == room.ID);
        if (tile != null) {
            SetTile(tile, room);
        }
    }

    /// <summary>
    /// Returns the existing tile for the room ID, refreshed with the new data; if there is none, it
    /// makes a tile and re-places every other tile and the add button.
    /// </summary>
    RoomObject AddTile(RoomDB room) {
        RoomObject tile = OtherRoomObjects.FirstOrDefault(r => r.RoomID == room.ID);
        if (tile == null) {
            GameObject obj = Instantiate(RoomObj, Content);
            obj.SetActive(true);
            tile = obj.GetComponent<RoomObject>();
            OtherRoomObjects.Add(tile);
            PlaceOtherTiles();
        }
        SetTile(tile, room);
        return tile;
    }

    // Title, created time, type and thumbnail of a room on its tile (named after the room, as friend tiles are).
    void SetTile(RoomObject tile, RoomDB room) {
        tile.name = room.ID;
        tile.SetID(room.ID);
        tile.SetTitle(room.Name);
        // CalculateTime parses a fixed format, so an empty value is skipped and the tile keeps its
        // previous text.
        if (!string.IsNullOrEmpty(room.CreatedTime)) {
            tile.SetCreatedTime(room.CreatedTime);
        }
        tile.SetType(room.Mode == RoomDB.PlayMode.Personal);
        if (!string.IsNullOrEmpty(room.thumbnail)) {
            StartCoroutine(LoadThumbnail(tile, room));
        }
    }

    /// <summary>
    /// A failed download leaves the tile unchanged. The null check also catches a tile destroyed
    /// during the wait, because Unity reports destroyed objects as null.
    /// </summary>
    IEnumerator LoadThumbnail(RoomObject tile, RoomDB room) {
        WWW www = new WWW(room.thumbnail);
        yield return www;
        if (string.IsNullOrEmpty(www.error) && tile != null) {
            roomTextures[room.ID] = www.texture;
            tile.SetImage(www.texture);
        }
    }

    RoomDB FindRoom(string roomID) {
        // Searches hosted, then invited, then local rooms, and returns null when no room has the
        // ID.
        return (Rooms ?? new List<RoomDB>()).Concat(Backend.Instance._RoomDataModule.InvitedRooms).Concat(LocalRooms).FirstOrDefault(r => r.ID == roomID);
    }

    RoomObject FindTile(string roomID) {
        return RoomObjects.Concat(OtherRoomObjects).FirstOrDefault(r => r.RoomID == roomID);
    }

    public List<RoomDB> GetSelfRooms() {
        return Backend.Instance._RoomDataModule.HostedRooms;
    }

    // Opens a room: a personal one in the editor through LoadingScene, a collab one through Photon.
    public void SetCurrentRoom(string roomID) {
        // A null from FindRoom is passed on as it is. GameStatic.IsSinglePlayer comes from
        // RoomObject.SetMode, which has to run before this call for the tile's type to apply.
        Backend.Instance._GameDataModule.SetCurrentRoom(FindRoom(roomID));
        if (!GameStatic.IsSinglePlayer) {
            ChangeCurrentRoom(roomID);
            return;
        }
        currentRoomID = roomID;
        GameStatic.LoadingType = "single";
        GameStatic.NextScene = "Main";
        SceneManager.LoadScene("LoadingScene");
    }

    // Offline rooms live on the device (PlayerPrefs "LocalRooms", one JSON record a line).
    void LoadLocalRooms() {
        // Blank lines are skipped, including the single empty entry of an unset key. Records are
        // appended to LocalRooms without clearing it first.
        foreach (string json in PlayerPrefs.GetString("LocalRooms").Split('\n')) {
            if (json.Length > 0) {
                LocalRooms.Add(JsonUtility.FromJson<RoomDB>(json));
                AddTile(LocalRooms.Last());
            }
        }
    }

    void SaveLocalRooms() {
        // Rewrites the whole key; JsonUtility.ToJson gives single-line JSON by default, so
        // newlines can separate the records.
        PlayerPrefs.SetString("LocalRooms", string.Join("\n", LocalRooms.Select(r => JsonUtility.ToJson(r)).ToArray()));
    }

    public void CreateLocalRoom(RoomDB room) {
        // Any incoming ID is replaced by one built from the current tick count.
        room.ID = "local-" + System.DateTime.Now.Ticks;
        LocalRooms.Add(room);
        SaveLocalRooms();
        AddTile(room);
    }

    public void StartDeleteMode() {
        foreach (RoomObject tile in RoomObjects.Concat(OtherRoomObjects)) {
            tile.ShowEditPanel();
        }
    }

    // The host deletes the room; a collaborator leaves it.
    public void DeleteRoom(string roomID) {
        // A local room is removed from storage only. A found room hosted by someone else loses
        // only this user from its FriendsID. Any other case, including an ID that matches no room,
        // removes the whole DBrooms record.
        RoomDB room = FindRoom(roomID);
        DatabaseReference reference = Backend.Instance._RoomDataModule.dataReference.Child("DBrooms").Child(roomID);
        if (LocalRooms.Remove(room)) {
            SaveLocalRooms();
        } else if (room != null && room.HostID != Backend.Instance.CurrentUser.UserId) {
            room.FriendsID.Remove(Backend.Instance.CurrentUser.UserId);
            reference.Child("FriendsID").SetRawJsonValueAsync(MiniJSON.Json.Serialize(room.FriendsID));
            Backend.Instance._RoomDataModule.InvitedRooms.Remove(room);
        } else {
            reference.RemoveValueAsync();
            if (Rooms != null) {
                Rooms.Remove(room);
            }
        }
        RoomObject tile = FindTile(roomID);
        if (tile != null) {
            // Removing the tile here as well as the room from Rooms keeps the index pairing that
            // OnGetRoomDetails relies on.
            RoomObjects.Remove(tile);
            OtherRoomObjects.Remove(tile);
            Destroy(tile.gameObject);
        }
    }

    public void SelectRoomToEdit(string roomID) {
        editRoomID = roomID;
        // The ID has to match a known room, since its Name is read straight from the FindRoom
        // result.
        RenameField.text = FindRoom(roomID).Name;
        RenameWindow.SetActive(true);
    }

    public void RenameRoom() {
        RoomDB room = FindRoom(editRoomID);
        // A missing room or an empty name leaves everything unchanged.
        if (room == null || RenameField.text.Length == 0) {
            return;
        }
        room.Name = RenameField.text;
        // A local room is saved to PlayerPrefs; any other room has only its Name child updated in
        // the database.
        if (LocalRooms.Contains(room)) {
            SaveLocalRooms();
        } else {
            Backend.Instance._RoomDataModule.dataReference.Child("DBrooms").Child(room.ID).Child("Name").SetValueAsync(room.Name);
        }
        FindTile(room.ID).SetTitle(room.Name);
        FindTile(room.ID).HideEditPanel();
        RenameWindow.SetActive(false);
    }
}

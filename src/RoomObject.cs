/*
 * Controls one room tile: it shows the room's title, age, thumbnail and collab tag, opens the room
 * when tapped, and turns a press held for over a second into edit mode for every tile. Opening,
 * deleting after confirmation and renaming are passed to the scene's BuildMenu, which is found
 * once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Globalization;

public class RoomObject : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    // Room
    public string RoomID;

    // RoomTitle
    public Text RoomTitle;

    // View
    public Image RoomImage;

    // Status Message
    public Text MessageTime;
    string createdTime;

    // Mode
    bool Drag = false;
    bool Click = false;
    /// <summary>
    /// Seconds the pointer has been held down; reset when it is released.
    /// </summary>
    float DragTime = 0;

    // Delete Button
    public RectTransform DeleteButton;

    // Button
    Button RoomButton;
    private bool IsPersonalRoom = true;

    public RectTransform EditMode;

    public Vector2 ImageAnchoredPos;
    public Vector2 ImageSize;

    public GameObject CollabTag;

    BuildMenu roomSceneController;

    private void Awake() {
        RoomButton = GetComponent<Button>();
        roomSceneController = FindObjectOfType<BuildMenu>();
        EditMode.gameObject.SetActive(false);
    }

    /// <summary>
    /// After more than a second of holding, edit mode starts on all tiles and this tile's button is
    /// disabled, so the release does not open the room.
    /// </summary>
    private void Update() {

        if (Click) {
            DragTime += Time.deltaTime;

            if (DragTime > 1f) {
                Drag = true;
                DragTime = 0;
                Click = false;
                roomSceneController.StartDeleteMode();
                RoomButton.enabled = false;
            }
        }
    }

    // Use this for initialization
    void Start() {

        if (RoomTitle == null) {
            RoomTitle = GetComponentInChildren<Text>();
        }

        if (RoomImage == null) {
            // GetComponentInChildren checks the tile's own object first, so an Image on the tile
            // itself is found before one on a child.
            RoomImage = GetComponentInChildren<Image>();
        }
    }

    public void SetID(string id) {
        RoomID = id;
    }

    public void SetTitle(string title) {
        RoomTitle.text = title;
    }

    public void SetCreatedTime(string time) {
        createdTime = time;
        CalculateTime();
    }

    public void SetImage(Texture2D texture) {
        Rect rect = new Rect(0, 0, texture.width, texture.height);

        // Pivot at the bottom-left corner, one pixel per unit, covering the whole texture.
        Sprite sprite = Sprite.Create(texture, rect, new Vector2(0, 0), 1);
        RoomImage.sprite = sprite;
    }

    public void SetCurrentRoom() {
        roomSceneController.SetCurrentRoom(RoomID);
        Backend.Instance._GameDataModule.SetCurrentRoomID(RoomID);
    }

    public void SetMode() {
        // Copies the tile's type into the global flag that BuildMenu.SetCurrentRoom reads.
        GameStatic.IsSinglePlayer = IsPersonalRoom;
    }

    public void SetType(bool isPersonalRoom) {
        IsPersonalRoom = isPersonalRoom;
        CollabTag.SetActive(!isPersonalRoom);
    }

    public void OnPointerDown(PointerEventData eventData) {
        Click = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        Drag = false;
        DragTime = 0;
        Click = false;
    }

    public void ShowEditPanel() {
        EditMode.gameObject.SetActive( true);
        RoomButton.enabled = false;

        EditMode.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuad);
    }

    public void HideEditPanel() {
        // Shrinks over 0.25 s and only then deactivates; the button is re-enabled at once.
        EditMode.DOScale(Vector3.zero, 0.25f).SetEase(Ease.OutQuad).OnComplete(() => {
            EditMode.gameObject.SetActive(false);
        });

        RoomButton.enabled = true;
    }

    public void Delete() {
        // Confirmation's event is static, so DeleteFcn removes itself after any answer; otherwise
        // a later confirmation would also delete this room.
        Confirmation.OnConfirmEvent += DeleteFcn;
        FindObjectOfType<Confirmation>().ShowPanel("Delete this room?");
    }

    void DeleteFcn(bool confirm) {
        if (confirm) {
            roomSceneController.DeleteRoom(RoomID);
        }

        Confirmation.OnConfirmEvent -= DeleteFcn;
    }

    public void Rename() {
        roomSceneController.SelectRoomToEdit(RoomID);
    }

    void CalculateTime() {
        // Throws FormatException unless the text is exactly yyyy-MM-dd HH:mm:ss; the parsed time
        // is compared with local DateTime.Now, once, when it is set.
        DateTime currentTime = DateTime.ParseExact(createdTime, "yyyy-MM-dd HH:mm:ss",
                                       CultureInfo.InvariantCulture);
        DateTime now = DateTime.Now;
        TimeSpan difference = now - currentTime;

        int timeNumber = 0;

        // Only the largest nonzero unit is shown: 26 hours gives "1 day ago" and 3 days gives "3
        // days ago". A future time falls through to "0 second ago", since the plural needs a count
        // above one.
        if (difference.Days > 0) {
            timeNumber = difference.Days;
            MessageTime.text = timeNumber + " day";
        }
        else if (difference.Hours > 0) {
            timeNumber = difference.Hours;
            MessageTime.text = timeNumber + " hour";
        }
        else if (difference.Minutes > 0) {
            timeNumber = difference.Minutes;
            MessageTime.text = timeNumber + " minute";
        }
        else {
            timeNumber = Math.Max(difference.Seconds, 0);
            MessageTime.text = timeNumber + " second";
        }

        if (timeNumber > 1) {
            MessageTime.text += "s";
        }

        MessageTime.text += " ago";
    }
}

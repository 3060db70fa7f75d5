using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.Tween;

public class RoomSceneController : MonoBehaviour {
    public CanvasGroup Creator;
    public Image Overlay;
    List<RoomDB> Rooms;

    public float[] ColumnPos;
    public Vector2 Offset;

    public float ConnectedHeight;
    public float DisconnectedHeight;

    [Header("Objects")]
    public GameObject RoomObj;
    RectTransform RoomRT;
    public RectTransform Content;
    public Button AddButton;
    public GameObject Collaborator;
    public GameObject ConnectFacebook;

    List<RoomObject> RoomObjects;

    [Header("Debug")]
    public bool IsDebug;
    public int RoomCount;

    public string currentRoomID;

    PhotonConnectionManager photonConnectionManager;
    public ShowStatusWhenConnecting showStatus;

    // Use this for initialization
    void Start () {
        photonConnectionManager = FindObjectOfType<PhotonConnectionManager>();
        showStatus = FindObjectOfType<ShowStatusWhenConnecting>();

        Backend.Instance._RoomDataModule.OnRoomDataEvent += OnGetRoomEvent;
        Backend.Instance._RoomDataModule.OnRoomDetailEvent += OnGetRoomDetails;
        Backend.Instance._RoomDataModule.OnInvitedRoomDataEvent += OnGetInvitedRoomEvent;

        RoomRT = RoomObj.GetComponent<RectTransform>();
        RoomObjects = new List<RoomObject>();

        GetRooms();

        if (IsDebug) {
            OnGetRoomEvent();
        }

        ConnectedToFacebook(Backend.Instance._UserDataModule.IsConnectedToFacebook);
    }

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

    public void GetRooms() {
        Backend.Instance._RoomDataModule.FetchRoomHostedByUser(Backend.Instance.CurrentUser.UserId);
        Backend.Instance._RoomDataModule.FetchRoomByUser(Backend.Instance.CurrentUser.UserId);
    }

    void OnGetInvitedRoomEvent() {

    }

    void OnGetRoomEvent() {
        int objCount = 0;
        int a = 0;
        int b = 0;

        if (IsDebug) {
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
                        bool isRoomObjectExist = RoomObjects.Any(_room => _room.RoomID == Rooms[objCount].ID);
                        objCount++;

                        if (!isRoomObjectExist) {
                            GameObject room = Instantiate(RoomObj);

                            room.transform.SetParent(Content);
                            room.transform.localScale = RoomObj.transform.localScale;
                            room.SetActive(true);

                            RectTransform roomRT = room.GetComponent<RectTransform>();
                            float upOffset = 0f;
                            if (i > 0) {
                                upOffset = Offset.y;
                            }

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

        b++;
        if (b >= ColumnPos.Length) {
            b = 0;
            a++;
        }

        if (Rooms.Count == 0) {
            b = 0;
            a = 0;
        }

        Content.sizeDelta = new Vector2(Content.sizeDelta.x, (RoomRT.sizeDelta.y + Offset.y) * (a + 2));        
        AddButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(ColumnPos[b] + Offset.x, RoomRT.anchoredPosition.y + RoomRT.sizeDelta.y * -a + upOffset2 * a);

        for (int i = 0; i < Rooms.Count; i++) {
            Backend.Instance._RoomDataModule.GetRoomDetails(Rooms[i].ID);
        }
    }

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

    public void ChangeCurrentRoom(string currentRoom) {
        currentRoomID = currentRoom;
        showStatus.enabled = true;

        photonConnectionManager.ApplyUserIdAndConnect();
    }
}

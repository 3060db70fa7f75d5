/*
 * Builds a room record from the typed room name, the collaborators picked in FriendPicker and the
 * current user id. When GameStatic.IsOffline is set, the record goes to BuildMenu as a local room.
 * Otherwise it goes to the backend room module, using the personal or collab insert chosen by
 * Mode. Start fills the display name, CreateRoom clears the inputs after handing the room off, and
 * SetWindows swaps the connected and disconnected object groups.
 */
using Firebase;
using Firebase.Database;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class RoomCreator : MonoBehaviour
{
    public FriendPicker FriendPicker;

    public Text RoomName;

    public Text DisplayName;

    public Transform ConnectButton;

    public Transform Collaborators;

    public float ConnectedWindowSize;

    public float DisconnectedWindowSize;

    public GameObject ConnectedObjects;

    public GameObject DisconnectedObjects;

    public RoomDB.PlayMode Mode;

    BuildMenu buildMenu;

    void Start()
    {
        // CreateRoom reads this only on the offline path.
        buildMenu = FindObjectOfType<BuildMenu>();
        Initialize();
        StartCoroutine(LateStart());
    }

    IEnumerator LateStart()
    {
        yield return new WaitForSeconds(1f);
    }

    void OnDestroy()
    {
    }

    void Initialize()
    {
        if (DisplayName != null)
        {
            DisplayName.text = Backend.Instance._UserDataModule.CurrentUserInfo.Name;
        }
    }

    public void CreateRoom()
    {
        // An empty name skips creation entirely and leaves the inputs and picker selection as they
        // are.
        if (RoomName.text.Length > 0)
        {

            List<string> friendsId = new List<string>();

            if (FriendPicker != null)
            {
                if ((FriendPicker.SelectedCollaborator != null))
                {
                    for (int i = 0; i < FriendPicker.SelectedCollaborator.Count; i++)
                    {
                        // A null entry still adds an empty string, so friendsId keeps the same
                        // count and order as SelectedCollaborator.
                        string uuid = string.Empty;

                        if (FriendPicker.SelectedCollaborator[i] != null)
                        {
                            uuid = FriendPicker.SelectedCollaborator[i].FirebaseID;
                        }

                        friendsId.Add(uuid);
                    }
                }
            }

            // This owner id is used when no backend user is signed in.
            string UUID = "xyz";
            if (Backend.Instance.CurrentUser != null)
                UUID = Backend.Instance.CurrentUser.UserId;

            RoomDB NewRoom = new RoomDB(RoomName.text, UUID, friendsId, Mode);
            if (GameStatic.IsOffline)
            {
                buildMenu.CreateLocalRoom(NewRoom);
            }
            else
            {
                if (Mode == RoomDB.PlayMode.Personal)
                {
                    Backend.Instance._RoomDataModule.InsertPersonalRoom(NewRoom);
                }
                else
                {
                    Backend.Instance._RoomDataModule.InsertCollabRoom(NewRoom);
                }
            }

            // Runs after every creation path, local or backend, so both the name field and the
            // picker selection are reset.
            ClearInput();
        }
        else
        {
            Debug.Log("isi room name");
        }
    }

    public void ClearInput()
    {
        RoomName.text = string.Empty;

        if (FriendPicker != null)
        {
            FriendPicker.ClearSelection();
        }
    }

    /// <summary>
    /// Both groups are optional; true shows ConnectedObjects and hides DisconnectedObjects, false
    /// does the reverse.
    /// </summary>
    public void SetWindows(bool loggedIn)
    {
        if (ConnectedObjects != null)
        {
            ConnectedObjects.SetActive(loggedIn);
        }

        if (DisconnectedObjects != null)
        {
            DisconnectedObjects.SetActive(!loggedIn);
        }
    }
}

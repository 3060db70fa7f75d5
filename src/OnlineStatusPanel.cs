/*
 * Shows a small panel that lists the other players in the current Photon room, with their profile
 * pictures, for three seconds, and offers a button that reconnects or disconnects. ShowStatusPanel
 * fills one name slot for each remote player and asks the backend for that player's profile. The
 * backend answers later through the OnGetFollowerProfile event, and GetPicture handles it by
 * matching the profile to a player index. While the panel is visible, Update refreshes the
 * connection state, the local nickname and the button label every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OnlineStatusPanel : MonoBehaviour
{
    public GameObject onlineStatusPanel;
    public Text buttonText;
    public Image myPhoto;
    public Text myNickName;
    public Text connectStatus;
    /// <summary>
    /// Name slots are indexed the same way as PhotonNetwork.playerList, and each slot's object or
    /// one of its children holds the Image that GetPicture fills. There must be at least as many
    /// entries as there are players in the room.
    /// </summary>
    public Text[] FriendsName;

	public favoriteSlotManager faveSlotManager;
	public PhotonConnectionManager photonConnectionManager;

	private void Awake()
	{
		// Both references are looked up at startup and overwrite anything assigned in the
		// Inspector; Reconnect relies on them.
		faveSlotManager = FindObjectOfType<favoriteSlotManager>();
		photonConnectionManager = FindObjectOfType<PhotonConnectionManager>();
	}

	private void Start()
    {
        onlineStatusPanel.SetActive(false);

        // Subscribed here and removed in OnDestroy, so the backend event stops calling into this
        // panel once it is destroyed.
        Backend.Instance._UserDataModule.OnGetFollowerProfile += GetPicture;
    }

    private void OnDestroy()
    {
        Backend.Instance._UserDataModule.OnGetFollowerProfile -= GetPicture;
    }

    public void ShowStatusPanel()
    {
        onlineStatusPanel.SetActive(false);

        PhotonPlayer[] playerList = PhotonNetwork.playerList;
        int itteration = 0;
        // Clears every slot first, so names from an earlier call don't linger for players who have
        // since left.
        foreach(Text friendName in FriendsName)
        {
            friendName.gameObject.SetActive(false);
            friendName.text = string.Empty;
        }
            // The slot index advances for every player, the local one included, so slot i matches
            // playerList[i] and the local player's slot stays hidden. Example: with players
            // [remote A, local, remote B], slots 0 and 2 show A and B, and slot 1 stays blank.
            for (int i = 0; i < playerList.Length ; i++)
        {
            if (!playerList[i].isLocal)
            {
               FriendsName[itteration].gameObject.SetActive(true);
               FriendsName[itteration].text = playerList[i].NickName;
                Debug.Log("user ID" + playerList[i].UserId+ "nick name"+ playerList[i].NickName);


                // The request is asynchronous; the picture arrives later through GetPicture.
                Backend.Instance._UserDataModule.GetFollowerProfile(playerList[i].UserId);
                    
            }
               
                itteration++;
        }
        StartCoroutine("ShowAndHidePanel");
    }

    /// <summary>
    /// Finds the player whose Photon UserId equals the profile's FirebaseID and sets the sprite in
    /// the slot with the same index. This relies on the index-for-index layout from ShowStatusPanel
    /// and on playerList keeping its order between request and reply. It stops at the first match,
    /// and a profile that matches no player changes nothing.
    /// </summary>
    public void GetPicture(UserInfo userInfo)
    {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            Debug.Log("found the picture of " + PhotonNetwork.playerList[i].UserId + "user info"+userInfo.FirebaseID);
            if (PhotonNetwork.playerList[i].UserId == userInfo.FirebaseID)
            {
              FriendsName[i].GetComponentInChildren<Image>().sprite = DramerenUtility.ConvertTexture2DToSprite(userInfo.ProfilePicture);
              return;
            }
        }
    }

    public void ConnectButton()
    {
        Debug.Log("reconnect from here");
        StartCoroutine(Reconnect());
        Debug.Log("reconnect from here2");

	}



	/// <summary>
	/// Acts on the current connection state. If connected but outside a room, it rejoins the
	/// backend's current room; if disconnected, it reconnects and rejoins; if connected inside a
	/// room, it disconnects. In the first two cases it first waits, one frame at a time, until the
	/// favorite slot manager has finished loading.
	/// </summary>
	private IEnumerator Reconnect()
	{

		if (!PhotonNetwork.inRoom && PhotonNetwork.connected)
		{
            while (faveSlotManager.loadingFavoriteSlot)
            {
                yield return null;
            }

            Debug.Log("reconnect from here3");




			// PlayerTtl is in milliseconds, so a player who drops keeps their place for 20
			// seconds. PublishUserId lets clients see each other's UserId, which the matching in
			// GetPicture depends on.
			RoomOptions roomOption = new RoomOptions() { MaxPlayers = 5, PlayerTtl = 20000, PublishUserId = true };

            // ReJoinRoom only reports whether the request could be sent. If it can't, a
            // join-or-create of the same room is tried, and if that can't be sent either, the
            // connection manager sets up the identity again and connects afresh.
            if (!PhotonNetwork.ReJoinRoom(Backend.Instance._GameDataModule.CurrentRoomID))
            {
               
                if (!PhotonNetwork.JoinOrCreateRoom(Backend.Instance._GameDataModule.CurrentRoomID, roomOption, null))
                {
                    Debug.Log("reconnect and rejoin is false");

                    photonConnectionManager.ApplyUserIdAndConnect();
                }
            }
		}
        else if(!PhotonNetwork.connected)
        {
            while (faveSlotManager.loadingFavoriteSlot)
            {
                yield return null;
            }
            Debug.Log("reconnect from here3");


            // ReconnectAndRejoin targets the last room, and the fallbacks below are the same as in
            // the branch above.
            if (!PhotonNetwork.ReconnectAndRejoin())
            {

                RoomOptions roomOption = new RoomOptions() { MaxPlayers = 5, PlayerTtl = 20000, PublishUserId = true };

                if (!PhotonNetwork.JoinOrCreateRoom(Backend.Instance._GameDataModule.CurrentRoomID, roomOption, null))
                {
                    Debug.Log("reconnect and rejoin is false");

                    photonConnectionManager.ApplyUserIdAndConnect();
                }
            }
        }
        else
        {
            Debug.Log("diskonek from button");
            PhotonNetwork.Disconnect();
        }

        yield return null;
	}

    /// <summary>
    /// Started by name, so StopCoroutine with the same string could stop it. Calling
    /// ShowStatusPanel again while it runs starts a second timer, and whichever timer finishes
    /// first hides the panel.
    /// </summary>
    private IEnumerator ShowAndHidePanel()
    {
        onlineStatusPanel.SetActive(true);
        yield return new WaitForSeconds(3f);
        onlineStatusPanel.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Refreshes only while the panel is visible; the label follows nothing but the connected
        // flag.
        if (onlineStatusPanel.GetActive())
        {
            connectStatus.text = PhotonNetwork.connectionStateDetailed.ToString();
            myNickName.text = PhotonNetwork.player.NickName;

            if (!PhotonNetwork.connected)
            {
                buttonText.text = "Connect";
            }
            else
            {
                buttonText.text = "Disconnect";
            }
        }
    }
}

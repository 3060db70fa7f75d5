// Stand-in for Photon PUN classic (the game server): connect, join or create a room by name, leave, disconnect,
// rejoin; one local player, and in each room joined the other players that the setting PHOTON_PLAYERS names
// (`userId=NickName,...`), present but not played here. The callbacks reach every PunBehaviour a frame later
// (a disconnect too is done then: OnDisconnectedFromPhoton); an RPC runs its [PunRPC] method at once when the
// local player is among its targets.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnDisconnectedFromPhoton() { }
    }
}

public class PunRPC : Attribute { }
public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, Joining, Joined, Disconnected, Disconnecting }
public enum ViewSynchronization { Off, Unreliable }
public enum PhotonTargets { Others, AllBuffered }
public class AuthenticationValues { public string UserId { get; set; } }
public class TypedLobby { }
public class RoomOptions { public byte MaxPlayers { get; set; } public int PlayerTtl { get; set; } public bool PublishUserId { get; set; } }
public class RoomInfo { public string Name { get; protected set; } }
public class Room : RoomInfo { internal Room(string name) { Name = name; } }
public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName { get; set; }
    public string UserId { get; set; }
    public bool isLocal { get { return this == PhotonNetwork.player; } }
}
public class PhotonHandler : MonoBehaviour { public static void StopFallbackSendAckThread() { } }
public class ShowStatusWhenConnecting : MonoBehaviour { }

public static class PhotonNetwork
{
    static readonly PhotonPlayer local = new PhotonPlayer { ID = -1 };
    static PhotonPlayer[] others = new PhotonPlayer[0];
    static string lastRoom;
    static int session;
    static PhotonNetwork() { Engine.ResetActions.Add(() => { Disconnect(); session++; lastRoom = null; AuthValues = null; playerName = null; connectionStateDetailed = ClientState.PeerCreated; }); }

    public static AuthenticationValues AuthValues { get; set; }
    public static string playerName { get; set; }
    public static bool autoCleanUpPlayerObjects { get; set; }
    /// <summary>
    /// Only stored: callbacks still arrive while it is false, whereas PUN holds incoming messages
    /// until it is set back to true.
    /// </summary>
    public static bool isMessageQueueRunning { get; set; } = true;
    public static ClientState connectionStateDetailed { get; private set; }
    public static bool connected { get { return connectionStateDetailed >= ClientState.ConnectedToMaster && connectionStateDetailed <= ClientState.Joined; } }
    public static Room room { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer player
    {
        get { local.NickName = playerName; local.UserId = AuthValues != null ? AuthValues.UserId : null; return local; }
    }
    public static PhotonPlayer[] playerList { get { return inRoom ? others.Concat(new[] { player }).ToArray() : new PhotonPlayer[0]; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connectionStateDetailed != ClientState.PeerCreated && connectionStateDetailed != ClientState.Disconnected) return false;
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        Later(() => { connectionStateDetailed = ClientState.ConnectedToMaster; Send(b => b.OnConnectedToPhoton()); Send(b => b.OnConnectedToMaster()); });
        return true;
    }
    public static void Disconnect()
    {
        session++;
        bool wasConnected = connectionStateDetailed != ClientState.PeerCreated && connectionStateDetailed != ClientState.Disconnected;
        connectionStateDetailed = wasConnected ? ClientState.Disconnecting : ClientState.Disconnected;
        room = null;
        local.ID = -1;
        if (wasConnected) Later(() => { connectionStateDetailed = ClientState.Disconnected; Send(b => b.OnDisconnectedFromPhoton()); });
    }
    /// <summary>
    /// Room options are ignored here, so MaxPlayers and PlayerTtl limit nothing, unlike PUN.
    /// </summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return Join(roomName); }
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return Join(roomName); }
    public static bool ReJoinRoom(string roomName) { return Join(roomName); }
    // Back to the room last joined, straight from a lost or ended connection.
    public static bool ReconnectAndRejoin()
    {
        if (connectionStateDetailed != ClientState.Disconnected || lastRoom == null) return false;
        connectionStateDetailed = ClientState.Joining;
        Later(() => Enter(lastRoom));
        return true;
    }
    /// <summary>
    /// The room is left at once with no callback; PUN leaves through the server, then calls
    /// OnLeftRoom.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom) return false;
        room = null;
        local.ID = -1;
        connectionStateDetailed = ClientState.ConnectedToMaster;
        return true;
    }

    static bool Join(string name)
    {
        if (connectionStateDetailed != ClientState.ConnectedToMaster || string.IsNullOrEmpty(name)) return false;
        connectionStateDetailed = ClientState.Joining;
        Later(() => Enter(name));
        return true;
    }
    static void Enter(string name)
    {
        string setting = Environment.GetEnvironmentVariable("PHOTON_PLAYERS");
        others = (setting ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select((p, i) =>
            new PhotonPlayer { ID = i + 1, UserId = p.Split('=')[0].Trim(), NickName = p.Contains("=") ? p.Substring(p.IndexOf('=') + 1).Trim() : "" }).ToArray();
        local.ID = others.Length + 1;
        room = new Room(name);
        lastRoom = name;
        connectionStateDetailed = ClientState.Joined;
        Send(b => b.OnJoinedRoom());
    }
    static void Later(Action a)
    {
        int at = session;
        Task.Factory.StartNew(() => Engine.RunOnMain(() => { if (at == session) a(); }), CancellationToken.None, TaskCreationOptions.None, Engine.Scheduler);
    }
    static void Send(Action<Photon.PunBehaviour> call) { foreach (var b in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>()) call(b); }
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID { get; set; }
    public int ownerId { get; set; }
    public ViewSynchronization synchronization;
    public bool isMine { get { return ownerId == 0 || ownerId == PhotonNetwork.player.ID; } }
    /// <summary>
    /// Granted at once here; in PUN the owner must allow it through the view's ownership option.
    /// </summary>
    public void RequestOwnership() { if (PhotonNetwork.inRoom) ownerId = PhotonNetwork.player.ID; }
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom) { Debug.LogWarning("RPC " + methodName + " not sent: not in a room"); return; }
        if (target == PhotonTargets.Others) return;
        foreach (var c in GetComponents<UnityEngine.MonoBehaviour>())
        {
            var m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC), true) && x.GetParameters().Length == parameters.Length);
            if (m != null) { m.Invoke(c, parameters); return; }
        }
        Debug.LogError("PhotonView " + viewID + " has no [PunRPC] method " + methodName);
    }
}

public static class Extensions
{
    public static PhotonView[] GetPhotonViewsInChildren(this GameObject go) { return go.GetComponentsInChildren<PhotonView>(true); }
    public static bool GetActive(this GameObject target) { return target.activeInHierarchy; }
}

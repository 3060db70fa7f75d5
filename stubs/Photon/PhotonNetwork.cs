// Stand-in for Photon PUN classic (the game server): connect, join or create a room by name, one local player;
// the callbacks reach every PunBehaviour on a later frame.
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
    }
}

public class AuthenticationValues { public string UserId { get; set; } }
public class TypedLobby { }
public class RoomOptions { public byte MaxPlayers { get; set; } public int PlayerTtl { get; set; } public bool PublishUserId { get; set; } }
public class RoomInfo { public string Name { get; protected set; } }
public class Room : RoomInfo { internal Room(string name) { Name = name; } }
public class PhotonPlayer { public int ID { get; internal set; } public string NickName { get; set; } public string UserId { get; set; } }
public class PhotonHandler : MonoBehaviour { public static void StopFallbackSendAckThread() { } }
public class ShowStatusWhenConnecting : MonoBehaviour { }

public static class PhotonNetwork
{
    static PhotonNetwork() { Engine.ResetActions.Add(() => { connected = false; room = null; AuthValues = null; }); }

    public static AuthenticationValues AuthValues { get; set; }
    public static string playerName { get; set; }
    public static bool autoCleanUpPlayerObjects { get; set; }
    public static bool isMessageQueueRunning { get; set; } = true;
    public static bool connected { get; private set; }
    public static Room room { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer player { get { return new PhotonPlayer { ID = 1, NickName = playerName, UserId = AuthValues != null ? AuthValues.UserId : null }; } }
    public static PhotonPlayer[] playerList { get { return inRoom ? new[] { player } : new PhotonPlayer[0]; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        Later(() => { connected = true; Send(b => b.OnConnectedToPhoton()); Send(b => b.OnConnectedToMaster()); });
        return true;
    }
    public static void Disconnect() { connected = false; room = null; }
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return Join(roomName); }
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return Join(roomName); }
    public static bool LeaveRoom(bool becomeInactive = true) { bool was = inRoom; room = null; return was; }

    static bool Join(string name)
    {
        if (!connected || inRoom) return false;
        Later(() => { room = new Room(name); Send(b => b.OnJoinedRoom()); });
        return true;
    }
    static void Later(System.Action a) { Task.Factory.StartNew(() => Engine.RunOnMain(a), CancellationToken.None, TaskCreationOptions.None, Engine.Scheduler); }
    static void Send(System.Action<Photon.PunBehaviour> call) { foreach (var b in Object.FindObjectsOfType<Photon.PunBehaviour>()) call(b); }
}

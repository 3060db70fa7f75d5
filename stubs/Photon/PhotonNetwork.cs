// Stand-in for Photon PUN classic's network front: one local player, not connected (single player).
public class AuthenticationValues
{
    public string UserId { get; set; }
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
}

public static class PhotonNetwork
{
    static readonly PhotonPlayer local = new PhotonPlayer { ID = 1 };
    public static PhotonPlayer player { get { return local; } }
    public static bool connected { get; private set; }
    public static bool isMessageQueueRunning { get; set; } = true;
    public static AuthenticationValues AuthValues { get; set; }
    public static void Disconnect() { connected = false; }
}

// Stand-in for Photon PUN classic: the view, its owner and synchronisation, and the behaviour base that has one.
// Only what the editor's files name (single player); the working room stand-in extends these files.
using UnityEngine;

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID { get; set; }
    public int ownerId { get; set; }
    public ViewSynchronization synchronization;
    public bool isMine { get { return ownerId == 0 || ownerId == PhotonNetwork.player.ID; } }
    public void RequestOwnership() { ownerId = PhotonNetwork.player.ID; }
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        foreach (var c in GetComponents<UnityEngine.MonoBehaviour>())
        {
            var m = c.GetType().GetMethod(methodName);
            if (m != null) { m.Invoke(c, parameters); return; }
        }
    }
}

public static class Extensions
{
    public static PhotonView[] GetPhotonViewsInChildren(this GameObject go) { return go.GetComponentsInChildren<PhotonView>(true); }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

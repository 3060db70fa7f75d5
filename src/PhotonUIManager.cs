using UnityEngine;

// The collab room's connection UI (only its type is named by PhotonConnectionManager).
public class PhotonUIManager : MonoBehaviour {
}

using UnityEngine;

// The VR player's viewer, switched on in VR mode.
public class VRViewer : MonoBehaviour
{
}

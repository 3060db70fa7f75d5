// Stand-in for the Unity ARKit plugin's UnityARHitTestExample: there is no AR session here, so it finds no
// planes to hit and moves nothing.
namespace UnityEngine.XR.iOS
{
    public class UnityARHitTestExample : MonoBehaviour { }
}

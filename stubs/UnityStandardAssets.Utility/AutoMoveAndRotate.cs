// Stand-in for Unity's Standard Assets AutoMoveAndRotate: src only finds it and disables it; it moves nothing.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class AutoMoveAndRotate : MonoBehaviour { }
}

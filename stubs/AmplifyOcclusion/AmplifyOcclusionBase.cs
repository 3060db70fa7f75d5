// Stand-in for Amplify Occlusion's base component: an image effect; nothing is drawn here.
using UnityEngine;

public class AmplifyOcclusionBase : MonoBehaviour { }

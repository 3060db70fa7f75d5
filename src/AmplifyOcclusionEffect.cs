/*
 * Adds an empty image-effect component that also runs in edit mode; everything it does comes from
 * its base class.
 */
using UnityEngine;

[AddComponentMenu( "Image Effects/Amplify Occlusion" )]
[ExecuteInEditMode]
public class AmplifyOcclusionEffect : AmplifyOcclusionBase
{
}

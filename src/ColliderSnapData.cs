/*
 * Holds snap positions, rotations, side options and item size as inspector data; it has no
 * behaviour.
 */
using UnityEngine;

public class ColliderSnapData : MonoBehaviour
{
    public Vector3[] snapDataPosition;
    public Vector3[] snapDataRotation;
    public bool oneSideSnap;
    public float sideLength;
    public Vector3 snapSideRotation;
    public bool createOnSide;

    public Vector3 itemSize = Vector3.one;



}

/*
 * Inherits the hit-test example's behaviour unchanged and adds no members.
 */
using UnityEngine;
using UnityEngine.XR.iOS;

public class ClaimItemARHit : UnityARHitTestExample {

}

using UnityEngine;
using DG.Tweening;

/// <summary>
/// Child is hidden at start and shown only while a "Player"-tagged collider is inside the trigger.
/// </summary>
public class POIObject : MonoBehaviour {
public GameObject Child;
    // Use this for initialization
    void Start () {
        Child.SetActive(false);
    }

    // Update is called once per frame
    void Update () {
    }

    void OnTriggerEnter (Collider coll) {
        if (coll.tag == "Player") {
            Child.SetActive (true);
        }
    }

    void OnTriggerExit (Collider coll) {
        if (coll.tag == "Player") {
            Child.SetActive (false);
        }
    }
}

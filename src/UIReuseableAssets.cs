/*
 * Stores the most recently started instance in a static field and finds the scene object named
 * selectedIndicator for shared use.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using DigitalRuby.Tween;

public class UIReuseableAssets : MonoBehaviour {
    public GameObject selectedIndicator;
    public static UIReuseableAssets current;

	// Use this for initialization
	void Start () {
        current = this;
        selectedIndicator = GameObject.Find("selectedIndicator");
    }

    
}

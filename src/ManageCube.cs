using UnityEngine;
using UnityEngine.EventSystems;

public class ManageCube : MonoBehaviour {
	

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

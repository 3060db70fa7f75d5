using UnityEngine;

public class Compass : MonoBehaviour
{
    private RectTransform RT;

	// Use this for initialization
	void Start ()
    {
        this.RT = this.GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        Quaternion rotation = Camera.main.transform.localRotation;
        rotation.x = 0;
        // Moves the camera's yaw component onto z, so the compass turns in the UI plane; pitch and
        // roll are dropped.
        rotation.z = rotation.y;
        rotation.y = 0;

        this.RT.localRotation = rotation;
	}
}

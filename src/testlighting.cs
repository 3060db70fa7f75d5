using UnityEngine;

public class testlighting : MonoBehaviour
{
    public Color colorsize;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // The value is written every frame, so it overrides any other change to the ambient sky
        // colour.
        RenderSettings.ambientSkyColor = colorsize;
    }
}

/*
 * Logs each left mouse release, with touches simulated as clicks.
 */
using UnityEngine;

public class testClick : MonoBehaviour
{
    void Start()
    {
		Input.simulateMouseWithTouches=true;
    }

    void Update()
    {
		if(Input.GetMouseButtonUp(0))
		{
			print("click");
		}
    }
}

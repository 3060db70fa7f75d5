/*
 * Switches the scene between an AR view anchored to a marker and a free-standing 3D view by
 * turning object groups on or off and reparenting one shared root transform.
 */
using UnityEngine;

public class ARVRManager : MonoBehaviour
{
    public GameObject[] arObject;
    public GameObject[] object3d;
    public GameObject[] vrobject;
	public Transform worldDrameren, markerParent;
	/// <summary>
	/// Puts the shared root under the marker with zero offset and rotation and a local scale of 20.
	/// </summary>
	public void SwitchARMode()
    {
        activeGameObject(arObject, true);
		activeGameObject(object3d, false);

		worldDrameren.SetParent(markerParent);
		worldDrameren.localPosition = Vector3.zero;
		worldDrameren.localEulerAngles = Vector3.zero;
		worldDrameren.localScale = new Vector3(20, 20, 20);
	}
    public void Switch3DMode()
    {
        activeGameObject(object3d, true);
        activeGameObject(arObject, false);

		// With no parent, the local values set below act as world position, rotation and scale.
		worldDrameren.SetParent(null);
		worldDrameren.localPosition = Vector3.zero;
		worldDrameren.localEulerAngles = Vector3.zero;
		worldDrameren.localScale = new Vector3(1,1,1);
	}
    /// <summary>
    /// Sets the active state of each element in turn; a null array or element throws.
    /// </summary>
    private void activeGameObject(GameObject[] gm,bool stat)
    {
        for (int a = 0; a < gm.Length; a++)
        {
            gm[a].SetActive(stat);
        }
    }
}

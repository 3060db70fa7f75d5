using UnityEngine;
using UnityEngine.UI;

// The switch buttons of mechanical parts in play mode.
public class SwitchManager : MonoBehaviour
{
    public Dropdown MechanicalSelection;
    public GameObject Prefab;
    public Transform SwitchUIContainer;

    public void RemoveAll()
    {
        foreach (Transform button in SwitchUIContainer)
        {
            Destroy(button.gameObject);
        }
    }
}

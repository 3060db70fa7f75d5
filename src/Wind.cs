using UnityEngine;
using UnityEngine.UI;

// The wind of play mode.
public class Wind : MonoBehaviour
{
    public Dropdown windDirDropdown;
}

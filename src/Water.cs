using UnityEngine;
using UnityEngine.UI;

// The water of play mode.
public class Water : MonoBehaviour
{
    public Slider waterSlider;
}

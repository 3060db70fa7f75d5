using UnityEngine;
using UnityEngine.UI;

// The earthquake of play mode.
public class Earthshaker : MonoBehaviour
{
    public Slider quakeSlider;
}

using UnityEngine;
using UnityEngine.UI;

// The earthquake of play mode, on earthHolder: while PhysicsManager's earth toggle has it enabled it shakes its object
// around where it stood, as far as quakeSlider says, and puts it back when disabled.
public class Earthshaker : MonoBehaviour
{
    public Slider quakeSlider;

    private Vector3 rest;

    void OnEnable()
    {
        rest = transform.localPosition;
    }

    void OnDisable()
    {
        transform.localPosition = rest;
    }

    void Update()
    {
        transform.localPosition = rest + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * quakeSlider.value;
    }
}

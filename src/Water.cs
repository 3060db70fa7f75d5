using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The water of play mode, on waterHolder (shown while PhysicsManager's water toggle is on): a trigger volume from the
// ground up to the level waterSlider sets. Bodies whose centre is under the surface float up, slowed by the water.
public class Water : MonoBehaviour
{
    public Slider waterSlider;

    private const float Buoyancy = 1.5f;
    private readonly List<Collider> inside = new List<Collider>();

    void OnTriggerEnter(Collider other)
    {
        inside.Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        inside.Remove(other);
    }

    void OnDisable()
    {
        inside.Clear();
    }

    void Update()
    {
        transform.localScale = new Vector3(transform.localScale.x, waterSlider.value, transform.localScale.z);
        transform.localPosition = new Vector3(transform.localPosition.x, waterSlider.value / 2, transform.localPosition.z);
    }

    void FixedUpdate()
    {
        foreach (Collider col in inside)
        {
            Rigidbody rb = col != null ? col.GetComponent<Rigidbody>() : null;
            if (rb != null && rb.transform.position.y < waterSlider.value)
            {
                rb.AddForce(-Physics.gravity * Buoyancy - rb.velocity);
            }
        }
    }
}

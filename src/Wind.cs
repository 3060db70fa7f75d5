using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The wind of play mode, on the physics manager: while PhysicsManager's wind toggle has it on, with the sphere trigger
// it blows in, it pushes the bodies inside the sphere towards the direction chosen in windDirDropdown (North, East,
// South, West), as hard as the wind slider says.
public class Wind : MonoBehaviour
{
    public Dropdown windDirDropdown;

    private const float Strength = 10f;
    private static readonly Vector3[] directions = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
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

    void FixedUpdate()
    {
        Vector3 force = directions[windDirDropdown.value] * Strength * GetComponent<PhysicsManager>().windSlider.value;
        foreach (Collider col in inside)
        {
            Rigidbody rb = col != null ? col.GetComponent<Rigidbody>() : null;
            if (rb != null)
            {
                rb.AddForce(force);
            }
        }
    }
}

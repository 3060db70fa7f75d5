/*
 * Destroys any object tagged "spawnObject" that collides with this part and ignores every other
 * collision.
 */
using UnityEngine;

public class DestroyerMechanical : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("spawnObject"))
            Destroy(collision.gameObject); 
    }
}

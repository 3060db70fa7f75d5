using UnityEngine;

public class ObjectSpawnDestroyer : MonoBehaviour
{
    public float lifeTime;

    // Start is called before the first frame update
    void Start()
    {
        // lifeTime is read once here, so it must be set before Start runs.
        Invoke("DestroyThis", lifeTime);
    }

    void DestroyThis()
    {
        Destroy(gameObject);
    }
}

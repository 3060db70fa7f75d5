using UnityEngine;

public class BoundingBox : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Leaving another trigger named BoundingBox multiplies this object's world position by five,
    /// pushing it away from the world origin.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.name =="BoundingBox")
        {
            gameObject.transform.position = gameObject.transform.position*5;
        }
    }
}

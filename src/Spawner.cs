/*
 * While running, clones objectSpawn at this position every `time` seconds as a child of this
 * object. Each clone gets an ObjectSpawnDestroyer with objectSpawnLifeTime and a Rigidbody, and is
 * launched once with a force scaled by power. StopFunction destroys the spawned children.
 */
using UnityEngine;

public class Spawner : BaseMechanical
{
    public enum SpawnerType
    {
        Spawner,
        Destroyer
    }

    public GameObject objectSpawn;
    public float time;
    private float counter;
    public float objectSpawnLifeTime;
    public int power;


    // Start is called before the first frame update
    void Start()
    {
        // This Start replaces BaseMechanical's Start, so it calls Initialize itself to keep the
        // subscription to the physics-inactive event.
        counter = 0;
        Initialize();
    }

    void FixedUpdate()
    {
        if(IsFunctioning)
        {
            // Accumulates deltaTime inside FixedUpdate. Example: with time 2 and a 0.02 fixed
            // step, a clone appears roughly every 100 steps.
            if (counter < time)
                counter += 1 * Time.deltaTime;
            else
            {
                GameObject clonedObject = Instantiate(objectSpawn, transform.position, Quaternion.identity);
                clonedObject.SetActive(false);
                clonedObject.AddComponent<ObjectSpawnDestroyer>();
                // lifeTime is assigned before the clone is reactivated, so the destroyer's Start
                // schedules removal with this value.
                clonedObject.GetComponent<ObjectSpawnDestroyer>().lifeTime = objectSpawnLifeTime;
                clonedObject.transform.SetParent(this.transform);
                clonedObject.SetActive(true);
                clonedObject.AddComponent<Rigidbody>();
                // The direction is (0.2, 1, a random 0..0.5), scaled by power and applied once.
                // For example, power 100 gives up to (20, 100, 50).
                clonedObject.GetComponent<Rigidbody>().AddForce((new Vector3(0.2f, 1, Random.Range(0f, 0.5f))) * power);
                counter = 0;
            }
        }
    }

    public override void StopFunction()
    {
        base.StopFunction();
        print("stop");
        RemoveSpawn();
    }

    void RemoveSpawn()
    {
        // Starts at index 1, so the first child is kept. Destroy is deferred, so the indices stay
        // stable during the loop.
        for (int a = 1; a < transform.childCount; a++)
        {
            Destroy(transform.GetChild(a).gameObject);
        }
    }
}

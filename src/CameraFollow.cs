/*
 * Moves the camera toward the newest child of the CreationManager's creation holder, and keeps it
 * turned toward that child every frame. Whenever the child count changes, the camera tweens to
 * that child's position plus offset. ChildCount refreshes the cached count that both Update and
 * OnEnable read. currentIndex remembers the count that was last tweened to, so a tween starts only
 * once per change.
 */
using UnityEngine;
using DigitalRuby.Tween;
using DigitalRuby.Tween.Examples;


public class CameraFollow : MonoBehaviour
{
    public Vector3 offset;
    private Transform target;
    CreationManager creationManager;
    public float smoothSpeed ;

    private int childNumber;
    /// <summary>
    /// Needs a CreationManager in the scene when this runs; the last child of its creationHolder is
    /// the one followed.
    /// </summary>
    void Awake()
    {
        creationManager = FindObjectOfType<CreationManager>();
        target = creationManager.creationHolder.transform;
    }

    void ChildCount()
    {
        childNumber = target.childCount;
    }

    private Vector3 newPosition;
    private Vector3 distance; 
    private int currentIndex;
    // Update is called once per frame
    void Update()
    {

        ChildCount();
        if (childNumber != 0)
        {
            Vector3 childPos = target.GetChild(childNumber - 1).position;

            newPosition = new Vector3(childPos.x, childPos.y, childPos.z);
            // For example, going from 3 to 4 children starts one 0.3 s tween to child 3 plus
            // offset. A drop in the count also differs, so it tweens to the new last child.
            if (currentIndex != childNumber)
            {
                currentIndex = childNumber;
                TweenFactory.Tween
                    (
                     transform.position,
                     transform.position,
                     newPosition + offset,
                     0.3f,
                     TweenScaleFunctions.QuadraticEaseOut,
                     (t) =>
                     {
                         // progress
                         transform.position = t.CurrentValue;
                     }
                 );
            }

            transform.LookAt(Vector3.Lerp(transform.position, newPosition, smoothSpeed * Time.deltaTime));

        }

    }

    private void OnEnable()
    {
        ChildCount();
        // Syncing currentIndex here stops Update from tweening on the first frame after enabling.
        // The camera only snaps its view to the newest child.
        currentIndex = childNumber;

        if (childNumber != 0)
        {
            Vector3 childPos = target.GetChild(childNumber - 1).position;

            newPosition = new Vector3(childPos.x, childPos.y, childPos.z);

            gameObject.GetComponent<Camera>().transform.LookAt(newPosition);
        }
    }
}

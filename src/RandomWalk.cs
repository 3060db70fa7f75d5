using UnityEngine;
using UnityEngine.AI;

// The wandering of a placed animal in play mode (enabled on Play with its agent, the walking animation on): it walks
// to a random point near where it stood, then picks another.
public class RandomWalk : MonoBehaviour
{
    public Animator anim;
    public NavMeshAgent m_agent;

    private const float Speed = 1f, Range = 3f;
    private Vector3 home, target;

    void OnEnable()
    {
        home = target = transform.localPosition;
    }

    void Update()
    {
        if (transform.localPosition == target)
        {
            target = home + new Vector3(Random.Range(-Range, Range), 0, Random.Range(-Range, Range));
        }
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, Speed * Time.deltaTime);
    }
}

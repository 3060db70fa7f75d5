using UnityEngine;

// The wandering of a placed animal in play mode.
public class RandomWalk : MonoBehaviour
{
    public Animator anim;
    public Behaviour m_agent;
}

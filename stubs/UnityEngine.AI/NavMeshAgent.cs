// Stand-in for Unity's NavMeshAgent: a component that is only switched on and off (RandomWalk walks by itself).
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour { }
}

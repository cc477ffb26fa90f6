// Stand-in for the Unity engine (UnityEngine.AI.NavMeshAgent, NavMeshObstacle, OffMeshLink): plain, holds what is set, moves nothing.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public int agentTypeID { get; set; }
        public float baseOffset { get; set; }
    }

    public class NavMeshObstacle : Behaviour { }

    public class OffMeshLink : Behaviour
    {
        public bool autoUpdatePositions { get; set; }
    }
}

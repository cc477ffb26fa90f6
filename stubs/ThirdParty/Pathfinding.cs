// Stand-in for the A* Pathfinding Project package (namespace Pathfinding): the files only import it; plain.
namespace Pathfinding
{
    public class Seeker : UnityEngine.MonoBehaviour { }
}

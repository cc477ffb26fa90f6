using System.Collections.Generic;

// A* over the land navigation nodes: walkable nodes only, cost = distance + static and dynamic penalties
public static class LandMovementSystemPathfinding
{
    private static Heap<LandMovementSystemNode> open;
    private static int openSize;

    // Returns the nodes from start to end, or an empty list when end cannot be reached
    public static List<LandMovementSystemNode> FindPath(LandMovementSystemNode[] nodes, LandMovementSystemNode start, LandMovementSystemNode end, bool terrainOnly = false)
    {
        if (open == null || openSize < nodes.Length + 1)
        {
            openSize = nodes.Length + 1;
            open = new Heap<LandMovementSystemNode>(openSize);
        }

        var closedSet = new HashSet<LandMovementSystemNode>();
        start.g = 0;
        start.h = LandMovementSystemNode.Distance(start, end);
        start.parent = start;
        open.Add(start);

        List<LandMovementSystemNode> path = null;
        while (open.Count > 0)
        {
            LandMovementSystemNode s = open.RemoveFirst();
            if (s == end)
            {
                path = RetracePath(s, start);
                break;
            }
            closedSet.Add(s);

            for (int i = 0; i < s.neighbours.Length; i++)
            {
                LandMovementSystemNode neighbour = nodes[s.neighbours[i]];
                if (!neighbour.Walkable || (terrainOnly && !neighbour.isTerrain) || closedSet.Contains(neighbour)) continue;

                int g = s.g + LandMovementSystemNode.Distance(s, neighbour) + neighbour.staticPenalty + neighbour.dynamicPenalty;
                bool inOpen = open.Contains(neighbour);
                if (inOpen && g >= neighbour.g) continue;

                neighbour.g = g;
                neighbour.h = LandMovementSystemNode.Distance(neighbour, end);
                neighbour.parent = s;
                if (inOpen) open.RemoveAt(neighbour.HeapIndex);
                open.Add(neighbour);
            }
        }

        // Empty the shared open set for the next search
        while (open.Count > 0) open.RemoveAt(open.Count - 1);

        return path ?? new List<LandMovementSystemNode>();
    }

    // Follows the parents from end back to start; the path runs from start to end, both included
    public static List<LandMovementSystemNode> RetracePath(LandMovementSystemNode end, LandMovementSystemNode start)
    {
        var path = new List<LandMovementSystemNode>();
        LandMovementSystemNode node = end;
        while (node != start)
        {
            path.Add(node);
            node = node.parent;
        }
        path.Add(start);
        path.Reverse();
        return path;
    }
}

public static class ThetaStar {
    // Calculates the path from start to end using the ThetaStar algorithm
    public static System.Collections.Generic.List<LandMovementSystemNode> CalculatePath(LandMovementSystemNode[] nodes,
        LandMovementSystemNode start, LandMovementSystemNode end)
    {
        start.g = 0;
        // The start is its own parent so that UpdateVertex can read s.parent.g and
        // Distance(s.parent, ...) on the first expansion; a null parent there would throw.
        start.parent = start; // Set the parent of the start to itself
        // A node is removed before it is re-added, so it sits in the heap at most once, and
        // nodes.Length entries always suffice.
        var open = new Heap<LandMovementSystemNode>(nodes.Length + 1);
        open.Add(start); // Add the start node to the list to be checked
        var closedSet = new System.Collections.Generic.HashSet<LandMovementSystemNode>(); // Create a list of closed set nodes to prevent checking twice a node
        while (open.Count > 0) {
            // Get the node with the least f cost
            LandMovementSystemNode s = open.RemoveFirst();

            // If the end was found
            if (s == end) return LandMovementSystemPathfinding.RetracePath(s, start);

            // Add the node to the closed set so it doesn't look at it again
            closedSet.Add(s);

            // Go through all the neighbours
            for (int i = 0; i < s.neighbours.Length; i++) {
                // neighbours holds indices into nodes, not node references.
                LandMovementSystemNode neighbour = nodes[s.neighbours[i]];
                // If the neighbour is already in the closed set skip it
                if (closedSet.Contains(neighbour)) continue;

                // A node not yet in the open heap may carry g and parent from an earlier search;
                // resetting g to int.MaxValue lets any real cost win the comparison in
                // UpdateVertex.
                if (!open.Contains(neighbour)) {
                    // If the open set does not contain the node set their g to infinity and their parent to null
                    neighbour.g = int.MaxValue;
                    neighbour.parent = null;
                }

                // Update the neighbours parents and f costs
                UpdateVertex(nodes, s, neighbour, end, open);
            }

        }

        // The open heap ran empty without reaching end, so no path exists and an empty list is
        // returned.
        return new System.Collections.Generic.List<LandMovementSystemNode>();

    }

    // Updates the vertex of the neighbour
    private static void UpdateVertex(LandMovementSystemNode[] nodes, LandMovementSystemNode s, LandMovementSystemNode neighbour,
        LandMovementSystemNode end, Heap<LandMovementSystemNode> open) {

        // If the neighbour can be accessed directly from s's parent
        if (LineOfSight(nodes, s.parent, neighbour)) {
            // If the new parent would lead to a shorter path
            if (s.parent.g + LandMovementSystemNode.Distance(s.parent, neighbour) < neighbour.g) {
                // Update the g cost, parent and f cost of the neighbour
                neighbour.g = s.parent.g + LandMovementSystemNode.Distance(s.parent, neighbour);
                neighbour.parent = s.parent;

                // The heap orders by cost, so a node whose g changed is taken out and re-added
                // rather than left at a stale position.
                if (open.Contains(neighbour)) open.RemoveAt(neighbour.HeapIndex);

                // h is the straight distance to the end, set each time the node enters the heap.
                neighbour.h = LandMovementSystemNode.Distance(neighbour, end);
                open.Add(neighbour);
            }
        } else if (s.g + LandMovementSystemNode.Distance(s, neighbour) < neighbour.g) {
            // Update the g cost, parent and f cost of the neighbour
            neighbour.g = s.g + LandMovementSystemNode.Distance(s, neighbour);
            neighbour.parent = s;
            if (open.Contains(neighbour)) open.RemoveAt(neighbour.HeapIndex);

            neighbour.h = LandMovementSystemNode.Distance(neighbour, end);
            open.Add(neighbour);
        }

    }

    // Checks if there is a line of sight between node A and B
    public static bool LineOfSight(LandMovementSystemNode[] nodes, LandMovementSystemNode a, LandMovementSystemNode b) {
        return false;
    }
}

/*
 * Runs a grid A* search over a Node array supplied by the caller. GetPath2D keeps an open list,
 * scanned linearly for the best node, and a closed set. It expands the eight surrounding cells and
 * scores moves at 10 per straight step and 14 per diagonal. Costs and parent links are written
 * into the grid's own Node objects, so they carry over between searches. The result lists grid
 * coordinates from the step after start up to end, or is empty when the open list runs out.
 */
using UnityEngine;
using System.Collections.Generic;

public class AStar
{
    public class Node
    {
        public int x, z, weight;
        public int g;
        public int h;

        /// <summary>
        /// Weight only affects the ranking; g accumulates just the step distances.
        /// </summary>
        public int f { get { return g + h + weight; } }
        public Node parent;

        public Node(int x, int z, int weight)
        {
            this.x = x;
            this.z = z;
            this.weight = weight;
        }

        public Node()
        {

        }

        public override string ToString()
        {
            return "Node(" + x + "," + z + ")";
        }
    }

    /// <summary>
    /// Indexed [x, z]; GetNeighbourNodes returns these same objects, so all search state lives on
    /// them.
    /// </summary>
    public Node[,] nodes;

    public AStar(Node[,] nodes)
    {
        this.nodes = nodes;
    }

    public Vector2[] GetPath2D(Node start, Node end)
    {
        List<Node> openSet = new List<Node>();
        HashSet<Node> closedSet = new HashSet<Node>();
        openSet.Add(start);

        int k = 0;

        while (openSet.Count > 0)
        {
            Node currentNode = openSet[0];

            for (int i = 1; i < openSet.Count; i++)
            {
                if (openSet[i].f < currentNode.f || openSet[i].f == currentNode.f)
                {
                    if (openSet[i].h < currentNode.h)
                    {
                        currentNode = openSet[i];
                    }
                }
            }

            openSet.Remove(currentNode);
            closedSet.Add(currentNode);

            // Stops as soon as a node with end's coordinates leaves the open list.
            if (currentNode.x == end.x && currentNode.z == end.z)
            {
                return RetracePath(start, end);
            }

            List<Node> neighbourNodes = GetNeighbourNodes(currentNode);

            for (int i = 0; i < neighbourNodes.Count; i++)
            {
                if (!closedSet.Contains(neighbourNodes[i]))
                {
                    int moveCost = currentNode.g + DistanceBetweenNodes(currentNode, neighbourNodes[i]);

                    // A neighbour is updated when this route is cheaper or when it is not yet
                    // open; its h is recomputed against end each time.
                    if (moveCost < neighbourNodes[i].g || !openSet.Contains(neighbourNodes[i]))
                    {
                        neighbourNodes[i].g = moveCost;
                        neighbourNodes[i].h = DistanceBetweenNodes(neighbourNodes[i], end);
                        neighbourNodes[i].parent = currentNode;

                        if (!openSet.Contains(neighbourNodes[i]))
                        {
                            openSet.Add(neighbourNodes[i]);
                        }
                    }
                }
            }

            k++;
        }

        return new Vector2[0];

    }

    private Vector2[] RetracePath(Node start, Node end)
    {
        List<Vector2> path = new List<Vector2>();
        Node currentNode = end;

        // Walks parent links back until it reaches start's coordinates; start itself is left out,
        // so a path from a cell to itself is empty.
        while (currentNode.x != start.x || currentNode.z != start.z)
        {
            path.Add(new Vector2(currentNode.x, currentNode.z));
            currentNode = currentNode.parent;
        }

        path.Reverse();

        return path.ToArray();
    }

    private int DistanceBetweenNodes(Node a, Node b)
    {
        int distX = Mathp.Abs(a.x - b.x);
        int distZ = Mathp.Abs(a.z - b.z);
        int ret;

        // The shorter axis counts as diagonal steps and the rest as straight ones: distX 3 and
        // distZ 1 give 14*1 + 10*2 = 34.
        if (distX > distZ)
        {
            ret = 14 * distZ + 10 * (distX - distZ);
        }
        else
        {
            ret = 14 * distX + 10 * (distZ - distX);
        }

        return ret;
    }

    /// <summary>
    /// Returns up to eight in-bounds cells around node, fewer at the grid edges; no cell is
    /// filtered out by its weight.
    /// </summary>
    private List<Node> GetNeighbourNodes(Node node)
    {
        List<Node> neighbours = new List<Node>();

        for (int x = -1; x < 2; x++)
        {
            for (int z = -1; z < 2; z++)
            {
                if (x == 0 && z == 0)
                    continue;

                if (!IsValidIndex(node.x + x, node.z + z))
                    continue;

                neighbours.Add(nodes[node.x + x, node.z + z]);
            }
        }

        return neighbours;
    }

    /// <summary>
    /// y is checked against the second dimension, the z index.
    /// </summary>
    private bool IsValidIndex(int x, int y)
    {
        if (x < 0 || y < 0)
            return false;

        if (x >= nodes.GetLength(0) || y >= nodes.GetLength(1))
            return false;

        return true;
    }
}

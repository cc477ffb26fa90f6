/*
 * Keeps one navigation data set per layer, indexed by the layer's enum value, and serves path
 * requests from a queue that Update drains under a per-frame time budget. A request either checks
 * whether a building node connects to terrain, or finds the agent's start and end nodes and hands
 * the path from LandMovementSystemPathfinding to the agent. Node lookups search the cell grid
 * around a position, widening the search before falling back to every node. Blocking changes alter
 * node walkability, and CreateAreas renumbers the connected areas and then has every agent refresh
 * its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

// Holds the navigation data of each layer, finds nodes for positions and works off the path requests, a few milliseconds a frame
public class LandMovementSystemManager : MonoBehaviour
{
    private static LandMovementSystemManager instance;
    public static LandMovementSystemManager Instance => instance;

    private const double maxMillisecondsPerFrame = 5;

    /// <summary>
    /// Two slots, for Unit (0) and Vehicle (1); a layer reads null until AddData stores it.
    /// </summary>
    private LandMovementSystemData[] layers = new LandMovementSystemData[2];
    private Queue<LandMovementPathRequest> requests = new Queue<LandMovementPathRequest>();
    private int agentCount;
    private double lastRequestTime;

    public int PathQueueAmount => requests.Count;
    // Milliseconds the last path request took
    public double LastRequestTime => lastRequestTime;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void AddData(LandMovementSystemLayer layer, LandMovementSystemData data)
    {
        layers[(int)layer] = data;
    }

    public LandMovementSystemData GetData(LandMovementSystemLayer layer)
    {
        return layers[(int)layer];
    }

    public int RegisterAgent(LandMovementAgent agent)
    {
        // Hands out consecutive ids starting at 0, one per call.
        return agentCount++;
    }

    public void AddPathRequest(LandMovementPathRequest request)
    {
        requests.Enqueue(request);
    }

    private void Update()
    {
        Stopwatch frame = Stopwatch.StartNew();
        // The budget is checked before each request, so a frame with a non-empty queue always
        // starts one, and the last request may run past 5 ms; the rest wait for later frames.
        while (requests.Count > 0 && frame.Elapsed.TotalMilliseconds < maxMillisecondsPerFrame)
        {
            Stopwatch sw = Stopwatch.StartNew();
            ProcessRequest(requests.Dequeue());
            lastRequestTime = sw.Elapsed.TotalMilliseconds;
        }
    }

    private void ProcessRequest(LandMovementPathRequest request)
    {
        // Terrain searches always use the Unit layer, and their result reaches the building only
        // if one was given.
        if (request.isTerrainNodeSearch)
        {
            if (request.targetBuilding != null)
                request.targetBuilding.SetHasPathToTerrain(HasPathToTerrain(GetData(LandMovementSystemLayer.Unit), request.startNode));
            return;
        }

        LandMovementAgent agent = request.agent;
        if (agent == null || GetData(agent.agentLayer) == null)
            return;

        // Prefers the node the agent stands on, else the nearest walkable node to startPos; if
        // either end has no node, the agent's path is left as it was.
        LandMovementSystemNode start = agent.CurrentNode ?? GetNearestNode(agent.agentLayer, request.startPos);
        LandMovementSystemNode end = GetNearestNode(agent.agentLayer, request.endPos);
        if (start == null || end == null)
            return;

        agent.UpdatePath(LandMovementSystemPathfinding.FindPath(GetData(agent.agentLayer).nodes, start, end, agent.terrainOnly));
    }

    // Whether a walkable way leads from the node (on a building) to a terrain node
    private static bool HasPathToTerrain(LandMovementSystemData data, LandMovementSystemNode start)
    {
        // Breadth-first search over walkable neighbours. The start is searched from even if it is
        // not walkable; it returns true as soon as a dequeued node is terrain, and false once
        // every reachable node is visited.
        var visited = new HashSet<LandMovementSystemNode> { start };
        var open = new Queue<LandMovementSystemNode>();
        open.Enqueue(start);
        while (open.Count > 0)
        {
            LandMovementSystemNode node = open.Dequeue();
            if (node.isTerrain)
                return true;

            for (int i = 0; i < node.neighbours.Length; i++)
            {
                LandMovementSystemNode neighbour = data.nodes[node.neighbours[i]];
                if (neighbour.walkable && visited.Add(neighbour))
                    open.Enqueue(neighbour);
            }
        }
        return false;
    }

    // The node of the cell the position lies in
    public LandMovementSystemNode GetNodeFromPosition(LandMovementSystemLayer layer, Vector3 position)
    {
        return GetData(layer)?.GetNodeFromWorldPos(position);
    }

    // The nearest node in the cells around the position, walkable or not
    public LandMovementSystemNode GetNodeSafe(LandMovementSystemLayer layer, Vector3 position)
    {
        return Nearest(GetData(layer), position, 1, false);
    }

    // The nearest walkable node: searched in growing boxes of cells, else among all nodes
    public LandMovementSystemNode GetNearestNode(LandMovementSystemLayer layer, Vector3 position)
    {
        LandMovementSystemData data = GetData(layer);
        if (data == null)
            return null;

        LandMovementSystemNode node = null;
        // Tries boxes of range 1, 2, 4 and 8 (3, 5, 9 and 17 cells a side) and stops at the first
        // that holds a walkable node; only after all four fail does it scan every node.
        for (int range = 1; range <= 8 && node == null; range *= 2)
            node = Nearest(data, position, range, true);

        if (node != null)
            return node;

        float bestDistance = float.MaxValue;
        for (int i = 0; i < data.nodes.Length; i++)
            Pick(data.nodes[i], position, true, ref node, ref bestDistance);
        return node;
    }

    private static LandMovementSystemNode Nearest(LandMovementSystemData data, Vector3 position, int range, bool walkableOnly)
    {
        if (data == null || data.worldNodeReferences == null)
            return null;

        // Rounds to whole metres and subtracts the grid offsets to get array indices; for example
        // x = 12.6 with an X offset of 10 gives cell 3.
        int cx = Mathp.RoundToInt(position.x) - data.worldNodeReferenceXOffset;
        int cy = Mathp.RoundToInt(position.y) - data.worldNodeReferenceYOffset;
        int cz = Mathp.RoundToInt(position.z) - data.worldNodeReferenceZOffset;

        LandMovementSystemNode best = null;
        float bestDistance = float.MaxValue;
        // The bounds are clamped to the array, so a position outside the grid searches only the
        // edge cells within range, or none.
        for (int x = Mathf.Max(cx - range, 0); x <= Mathf.Min(cx + range, data.worldNodeReferencesL1 - 1); x++)
        {
            for (int y = Mathf.Max(cy - range, 0); y <= Mathf.Min(cy + range, data.worldNodeReferencesL2 - 1); y++)
            {
                for (int z = Mathf.Max(cz - range, 0); z <= Mathf.Min(cz + range, data.worldNodeReferencesL3 - 1); z++)
                {
                    FastList<LandMovementSystemNode> nodes = data.worldNodeReferences[x, y, z].nodes;
                    for (int i = 0; nodes != null && i < nodes.Count; i++)
                        Pick(nodes[i], position, walkableOnly, ref best, ref bestDistance);
                }
            }
        }
        return best;
    }

    private static void Pick(LandMovementSystemNode node, Vector3 position, bool walkableOnly, ref LandMovementSystemNode best, ref float bestDistance)
    {
        // Squared distances keep the same order as distances; the strict less-than keeps the first
        // node found on a tie.
        float distance = (node.worldPos - position).sqrMagnitude;
        if (distance < bestDistance && (!walkableOnly || node.Walkable))
        {
            best = node;
            bestDistance = distance;
        }
    }

    // A destroyed object no longer blocks the node; free it once nothing else does
    public void OnBlockingObjectGotDestroyed(LandMovementSystemLayer layer, int index)
    {
        LandMovementSystemNode node = GetData(layer)?.nodes[index];
        // The count is decremented on every call; the node becomes walkable only when no blocking
        // objects remain and it was marked as blocked by objects.
        if (node != null && --node.blockedObjectsAmount <= 0 && node.isBlockedByObjects)
            node.walkable = true;
    }

    // The surface that carried the node is gone
    public void ForceBlockNode(LandMovementSystemLayer layer, int index)
    {
        LandMovementSystemData data = GetData(layer);
        if (data != null)
            data.nodes[index].walkable = false;
    }

    // Numbers the groups of walkable nodes that are connected to one another; -1 for the others
    public void CreateAreas(LandMovementSystemLayer layer)
    {
        LandMovementSystemData data = GetData(layer);
        if (data == null)
            return;

        LandMovementSystemNode[] nodes = data.nodes;
        for (int i = 0; i < nodes.Length; i++)
            nodes[i].nodeArea = -1;

        data.areas.Clear();
        var stack = new Stack<LandMovementSystemNode>();
        // Each walkable node not yet numbered starts a new area, numbered by the current count of
        // areas and stored with that seed node; a depth-first fill gives the same number to every
        // walkable node it reaches.
        for (int i = 0; i < nodes.Length; i++)
        {
            if (!nodes[i].walkable || nodes[i].nodeArea != -1)
                continue;

            int area = data.areas.Count;
            data.areas.Add((area, nodes[i]));
            nodes[i].nodeArea = area;
            stack.Push(nodes[i]);
            while (stack.Count > 0)
            {
                LandMovementSystemNode node = stack.Pop();
                for (int j = 0; j < node.neighbours.Length; j++)
                {
                    LandMovementSystemNode neighbour = nodes[node.neighbours[j]];
                    if (neighbour.walkable && neighbour.nodeArea == -1)
                    {
                        neighbour.nodeArea = area;
                        stack.Push(neighbour);
                    }
                }
            }
        }

        for (int i = 0; i < LandMovementAgent.Instances.Count; i++)
            LandMovementAgent.Instances[i].UpdateCurrentNodeArea();
    }
}

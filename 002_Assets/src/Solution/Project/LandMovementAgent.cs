/*
 * Moves a unit along a grid path one waypoint at a time and keeps the grid's node flags and
 * penalties in step with where it stands. SetDestination throttles requests and queues them with
 * the system manager. The manager later hands back a node list through UpdatePath, which
 * simplifies it, refills the skipped node indices and puts a penalty on the path. Update then
 * interpolates between consecutive waypoints at speed units per second. Once the agent passes the
 * midpoint of a segment, Update moves its blocked flag and neighbour penalty to the new node.
 * Start must have given the agent a node before it moves, and OnDestroy takes back the flag and
 * penalties the agent still holds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LandMovementAgent : MonoBehaviour
{
    // Movement additional settings
    public LandMovementSystemLayer agentLayer;
    /// <summary>
    /// World units per second added to traverseProgress; progress uses the same units as segment
    /// length.
    /// </summary>
    public float speed = 5f;
    /// <summary>
    /// Degrees per second handed to RotateTowards while turning toward the segment heading.
    /// </summary>
    public float rotationSpeed = 120f;
    /// <summary>
    /// Picks the node lookup in Start: safe mode is checked first and wins over fast mode, and with
    /// neither set the nearest node is used.
    /// </summary>
    [HideInInspector] public bool fastNodeDetectionMode;
    [HideInInspector] public bool safeNodeDetectionMode;
    public bool terrainOnly;

    // Pathfinding additional settings
    private const bool usePathPenalty = true;
    /// <summary>
    /// Added to the dynamicPenalty of the node behind every waypoint and later subtracted by the
    /// same amount, so the add and remove calls must see the same path.
    /// </summary>
    private const int pathPenaltyAmount = 5;
    /// <summary>
    /// Makes AddPathPenalty apply at most once and RemovePathPenalty subtract only what was
    /// applied.
    /// </summary>
    private bool addedPenaltyToPath;

    // Request management
    private float lastRequestTime;
    private float lastRejectTime;

    // Agent state
    [Readonly] public string lastError = "";
    private bool isStopped;
    private bool isMoving;

    // Path tracking
    private int nodeArea = -1;
    private LandMovementSystemNode currentNode;
    /// <summary>
    /// Starts as an empty path so Update and SetDestination can read Count before any path arrives.
    /// </summary>
    [SerializeField, Readonly] private LandMovementPath currentPath = new LandMovementPath(new List<LandMovementSystemNode>());
    /// <summary>
    /// Starts as a request whose endPos is zero, and the debug line in Update skips such a request.
    /// </summary>
    private LandMovementPathRequest lastRequest = new LandMovementPathRequest();
    /// <summary>
    /// Waypoint being walked toward. UpdatePath sets it to -1 so that the first increment in Update
    /// lands on waypoint 0.
    /// </summary>
    private int currentPathIndex;

    // Movement state
    private Transform thisTransform;
    /// <summary>
    /// Distance covered on the current segment. It is clamped to traverseDirectionLength, and
    /// reaching that length selects the next waypoint.
    /// </summary>
    private float traverseProgress = 1f;
    private int agentId;
    public bool debug;

    private Vector3 traverseStartPoint;
    private Vector3 traverseEndPoint;
    private Vector3 traverseDirection;
    private float traverseDirectionLength;
    private Quaternion traverseRotation;
    private bool doRotate;

    /// <summary>
    /// Nodes that currently carry this agent's dynamicPenaltyAmount; keeping them listed lets
    /// exactly those nodes be found again to subtract it.
    /// </summary>
    private FastList<LandMovementSystemNode> penaltyNodes = new FastList<LandMovementSystemNode>(50);
    /// <summary>
    /// Occupancy penalty: added to the start node in Start and to every neighbour of each node the
    /// agent later steps onto.
    /// </summary>
    private const int dynamicPenaltyAmount = 11;

    public static bool drawPath = false;
    private Vector3 currentPos;

    // Node change tracking
    public bool currentNodeChanged;

    // Navigation
    private LandMovementSystemData movementData;

    // Public Properties
    public bool IsStopped
    {
        get => isStopped;
        set => isStopped = value;
    }

    public bool HasPath
    {
        get
        {
            if (currentPath == null || currentPath.Count == 0)
                return false;
            else
                return true;
        }
    }

    public float RemainingDistance
    {
        get
        {
            if (currentPath == null || currentPath.Count == 0)
            {
                return 0;
            }

            // Remaining waypoints minus the fraction of the current segment already walked, with
            // the length floored at 1 so zero-length segments don't divide by zero; e.g. 10
            // waypoints, index 4, progress 1.5 of 3 gives 10 - 4 - 0.5 = 5.5.
            return currentPath.Count - currentPathIndex - (traverseProgress / Mathp.Max(traverseDirectionLength, 1));
        }
    }

    public bool FinishedPath
    {
        get
        {
            if (!HasPath)
                return true;

            return currentPathIndex >= currentPath.Count;
        }
    }

    /// <summary>
    /// Copies every waypoint position, including filled-in points, into a new list.
    /// </summary>
    public List<Vector3> PathCorners => HasPath ? Enumerable.Range(0, currentPath.Count).Select(i => currentPath[i]).ToList() : new List<Vector3>();

    public List<Vector3> RemainingPathCorners
    {
        get
        {
            if (currentPath == null || currentPath.Count == 0)
            {
                return new List<Vector3>();
            }

            List<Vector3> remainingPath = new List<Vector3>();
            // The index is clamped at 0 because it stays at -1 from UpdatePath until the next
            // Update.
            for (int i = Mathp.Max(0, currentPathIndex); i < currentPath.Count; i++)
            {
                remainingPath.Add(currentPath[i]);
            }
            return remainingPath;
        }
    }

    public bool IsMoving => isMoving;
    public int NodeArea => nodeArea;

    public LandMovementSystemNode CurrentNode
    {
        get => currentNode;
        set
        {
            currentNode = value;
            // Assigning null leaves the previous area in place; UpdateCurrentNodeArea is what
            // resets it to -1.
            if (currentNode != null)
                nodeArea = currentNode.nodeArea;
        }
    }

    public int CurrentPathIndex => currentPathIndex;
    public int AgentId => agentId;
    public Vector3 CurrentPos => currentPos;

    private static List<LandMovementAgent> instances = new List<LandMovementAgent>();

    public static List<LandMovementAgent> Instances => instances;

    private void Awake()
    {
        instances.Add(this);

        // The manager must already exist in Awake; it hands out the agent's id.
        agentId = LandMovementSystemManager.Instance.RegisterAgent(this);
        thisTransform = transform;
    }

    [SerializeField, Readonly] private int requestedPaths;
    /// <summary>
    /// Seconds since the last accepted request. Above wildcardThreshold, SetDestination requests
    /// again even for the same target.
    /// </summary>
    private float wildcardPath;
    private const float wildcardThreshold = 2f;
    /// <summary>
    /// Minimum seconds between accepted path requests.
    /// </summary>
    private const float pathRequestThreshold = 0.333f;
    /// <summary>
    /// Start is public, so this flag stops a repeated call from claiming the node and adding its
    /// penalty a second time.
    /// </summary>
    private bool init;

    public void Start()
    {
        if (init)
            return;
        init = true;

        if (LandMovementSystemManager.Instance != null)
        {
            movementData = LandMovementSystemManager.Instance.GetData(agentLayer);

            LandMovementSystemNode node;

            if (safeNodeDetectionMode)
                node = LandMovementSystemManager.Instance.GetNodeSafe(agentLayer, transform.position);
            else if (fastNodeDetectionMode)
                node = LandMovementSystemManager.Instance.GetNodeFromPosition(agentLayer, transform.position);
            else
                node = LandMovementSystemManager.Instance.GetNearestNode(agentLayer, transform.position);

            if (node != null)
            {
                CurrentNode = node;
                // The agent claims its node at once with the blocked flag and the penalty. The
                // node goes into penaltyNodes so that the first node switch or OnDestroy subtracts
                // the penalty again.
                CurrentNode.blockedByUnit = true;
                CurrentNode.dynamicPenalty += dynamicPenaltyAmount;
                penaltyNodes.Add(CurrentNode);

                // Snaps onto the node so that interpolation begins from a grid position.
                transform.position = node.worldPos; // Start from the node
                CurrentNodeChanged();
            }
            else
            {
                Debug.LogError("LandMovementAgent has to be placed on a movement grid");
                // Disabling stops Update, so an agent that has no node never moves.
                enabled = false;
                return;
            }
        }
    }

    private void Update()
    {
        if (debug || drawPath)
        {
            // Exceptions from the drawing are swallowed so that the movement code below still runs
            // this frame.
            try
            {
                if (currentPath != null && currentPath.Count > 0)
                {
                    LR.DrawLine(Color.black, 0.02f, currentPath.Waypoints.Select(n => n.worldPos + Vector3.up * .1f).ToArray());
                }

                if (debug && lastRequest != null && lastRequest.endPos != Vector3.zero)
                {
                    LR.DrawLine(Color.red, 0.02f, transform.position + Vector3.up * 3, lastRequest.endPos);
                }
            }
            catch { }
        }

        wildcardPath += Time.deltaTime;

        // Stays false on any frame that returns early or has no segment to walk.
        isMoving = false;
        currentPos = thisTransform.position;
        // An empty or finished path fails this check, so the agent stays still.
        if (!isStopped && currentPathIndex < currentPath.Count)
        {
            // Holds position while the targeted node is not traversable, unless that node is the
            // one the agent already occupies. The path is kept, so walking resumes once the check
            // passes. The check is skipped while the index is -1.
            if (currentPathIndex >= 0 && !currentPath.NodeFromWPIndex(currentPathIndex).Traversable && currentPath.NodeFromWPIndex(currentPathIndex) != CurrentNode)
            {
                if (debug)
                    lastError = "Path blocked";
                return; // Abort move
            }

            // Runs when a segment is complete, and also in the state UpdatePath sets (progress 1,
            // length 0), which starts the first segment.
            if (traverseProgress >= traverseDirectionLength)
            {
                currentPathIndex++;
                if (currentPathIndex >= currentPath.Count)
                    return;

                traverseProgress = 0;

                // The segment starts from the actual position rather than the previous waypoint,
                // so an offset from Warp or Move is folded in.
                traverseStartPoint = currentPos;
                traverseEndPoint = currentPath[currentPathIndex];

                traverseDirection = traverseEndPoint - traverseStartPoint;
                traverseDirectionLength = traverseDirection.magnitude;

                // Dividing by the length already computed avoids a second magnitude call. A
                // zero-length segment is passed to Normalize, which leaves a zero vector.
                if (traverseDirectionLength > 0)
                {
                    traverseDirection.x /= traverseDirectionLength;
                    traverseDirection.y /= traverseDirectionLength;
                    traverseDirection.z /= traverseDirectionLength;
                }
                else
                {
                    traverseDirection.Normalize();
                }

                int nextIndex = currentPathIndex;
                var direction = currentPath[nextIndex] - traverseStartPoint;
                // The heading ignores height, so the agent does not tilt on slopes. A purely
                // vertical step keeps the current rotation.
                direction.y = 0;
                doRotate = true;

                if (direction.x == 0 && direction.z == 0)
                    doRotate = false;

                if (!Mathp.CompareVector3(direction, Mathp.zeroVector))
                    traverseRotation = Quaternion.LookRotation(direction);
                else
                    traverseRotation = transform.rotation;
            }

            // e.g. speed 5 at 0.02 s per frame adds 0.1; the clamp stops the agent overshooting
            // the waypoint.
            traverseProgress += Time.deltaTime * speed;
            if (traverseProgress > traverseDirectionLength)
                traverseProgress = traverseDirectionLength;

            isMoving = true;

            // Set nodeindex of npc
            if (traverseProgress >= traverseDirectionLength * .5f && CurrentNode != currentPath.NodeFromWPIndex(currentPathIndex))
            {
                // Reset penalty nodes
                for (int i = 0; i < penaltyNodes.Count; i++)
                {
                    penaltyNodes[i].dynamicPenalty -= dynamicPenaltyAmount;
                }
                CurrentNode.blockedByUnit = false;

                CurrentNode = currentPath.NodeFromWPIndex(currentPathIndex);

                CurrentNode.blockedByUnit = true;

                penaltyNodes.Clear();
                for (int i = 0; i < CurrentNode.neighbours.Length; i++)
                {
                    // Neighbours are indices into movementData.nodes, so Start must have set
                    // movementData before the first switch.
                    movementData.nodes[CurrentNode.neighbours[i]].dynamicPenalty += dynamicPenaltyAmount;
                    penaltyNodes.Add(movementData.nodes[CurrentNode.neighbours[i]]);
                }

                CurrentNodeChanged();
            }

            // The position is rebuilt from the segment start each frame, so rounding error doesn't
            // build up from frame to frame.
            thisTransform.position = traverseStartPoint + traverseDirection * traverseProgress;

            if (doRotate)
            {
                this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, traverseRotation, Time.deltaTime * this.rotationSpeed);
            }
        }
    }

    public void SetDestination(Vector3 targetPos, bool forceUpdate = false)
    {
        // forceUpdate does not bypass this time check. A call within pathRequestThreshold seconds
        // of the last accepted request is dropped.
        if (Time.time - lastRequestTime > pathRequestThreshold)
        {
            // A request also needs a reason to be sent: a new target, forceUpdate, no current
            // path, or the wildcard timer has run out.
            if (lastRequest.endPos != targetPos || forceUpdate || currentPath.Count == 0 || wildcardPath > wildcardThreshold)
            {
                wildcardPath = 0;

                lastRequestTime = Time.time;
                // The current position becomes the start, and the result arrives later through
                // UpdatePath.
                lastRequest = new LandMovementPathRequest(this, transform.position, targetPos);
                LandMovementSystemManager.Instance.AddPathRequest(lastRequest);
                requestedPaths++;
                return;
            }
        }

        lastRejectTime = Time.time;
    }

    public void UpdatePath(List<LandMovementSystemNode> path)
    {
        // Must run before currentPath is replaced, because it walks the old path's waypoints.
        RemovePathPenalty();

        // The simplification keeps only some nodes as waypoints; FillPath then inserts waypoints
        // wherever consecutive waypoints skip node indices.
        LandMovementPath simplified = SmoothPath(ref path);
        simplified.FillPath();
        currentPath = simplified;

        if (CurrentNode != null)
            CurrentNode.blockedByUnit = true;
        
        traverseProgress = 1; // Force next node selection in update loop
        // A length of 0 makes the next Update's completion check pass, and an index of -1
        // increments to 0, so walking restarts at the first waypoint.
        traverseDirectionLength = 0;
        currentPathIndex = -1;
      
        AddPathPenalty();
    }

    private void TrimPath(ref List<LandMovementSystemNode> path, Vector3 currentPos)
    {
        int length = path.Count;

        if (length <= 1)
            return;

        float firstSqrDist = Mathp.SqrDistance(currentPos, path[0].worldPos);
        float secondSqrDist = Mathp.SqrDistance(currentPos, path[1].worldPos);

        float[] lowestSqrDistances = firstSqrDist < secondSqrDist ? new float[] { firstSqrDist, secondSqrDist } : new float[] { secondSqrDist, firstSqrDist };
        int[] indizes = firstSqrDist < secondSqrDist ? new int[] { 0, 1 } : new int[] { 1, 0 };

        for (int i = 2; i < maxTrimLength && i < length; i++)
        {
            if (lowestSqrDistances[1] < trimCancelDistance)
                break;

            float sqrDist = Mathp.SqrDistance(currentPos, path[i].worldPos);

            if (sqrDist < lowestSqrDistances[1])
            {
                if (sqrDist < lowestSqrDistances[0])
                {
                    lowestSqrDistances[1] = lowestSqrDistances[0];
                    indizes[1] = indizes[0];
                    lowestSqrDistances[0] = sqrDist;
                    indizes[0] = i;
                }
                else
                {
                    lowestSqrDistances[1] = sqrDist;
                    indizes[1] = i;
                }
            }
        }

        for (int i = Mathf.Max(indizes[0], indizes[1]) - 1; i >= 0; i--)
        {
            path.RemoveAt(i);
        }
    }

    private const int maxTrimLength = 20;
    private const float trimCancelDistance = 9f;

    private LandMovementPath SmoothPath(ref List<LandMovementSystemNode> path)
    {
        // 0.65 is the distance tolerance used when the Ramer-Douglas-Peucker pass drops nodes.
        return PathSimplification.RamerDouglasPeucker(path, 0.65f);
    }

    public void Move(Vector3 delta)
    {
        transform.position += delta;
    }

    private void CurrentNodeChanged()
    {
        // Only raises the public flag; nothing in this class resets it.
        currentNodeChanged = true;
    }

    public void ClearPath()
    {
        RemovePathPenalty();
        // The penalty goes first because it walks the waypoints that Clear discards.
        currentPath.Clear();
    }

    private void AddPathPenalty()
    {
        if (!addedPenaltyToPath)
        {
            addedPenaltyToPath = true;
            for (int i = 0; i < currentPath.Count; i++)
            {
                currentPath.NodeFromWPIndex(i).dynamicPenalty += pathPenaltyAmount;
            }
        }
    }

    public void RemovePathPenalty()
    {
        if (addedPenaltyToPath)
        {
            addedPenaltyToPath = false;
            for (int i = 0; i < currentPath.Count; i++)
            {
                currentPath.NodeFromWPIndex(i).dynamicPenalty -= pathPenaltyAmount;
            }
        }
    }

    public void Warp(Vector3 position)
    {
        // The node is looked up with GetNodeFromPosition whatever the detection flags are.
        // Neighbour penalties in penaltyNodes remain until the next node switch or OnDestroy.
        thisTransform.position = position;
        if (CurrentNode != null)
            CurrentNode.blockedByUnit = false;
        CurrentNode = LandMovementSystemManager.Instance.GetNodeFromPosition(agentLayer, position);
        if (CurrentNode != null)
            CurrentNode.blockedByUnit = true;
        ClearPath();
    }

    public void UpdateCurrentNodeArea()
    {
        if (currentNode != null)
            nodeArea = currentNode.nodeArea;
        else
            nodeArea = -1;
    }

    private void OnDestroy()
    {
        instances.Remove(this);

        if (CurrentNode != null)
            CurrentNode.blockedByUnit = false;

        // Subtracts the occupancy penalty from the same nodes that received it.
        for (int i = 0; i < penaltyNodes.Count; i++)
        {
            penaltyNodes[i].dynamicPenalty -= dynamicPenaltyAmount;
        }

        if (HasPath)
        {
            RemovePathPenalty();
        }
    }
}

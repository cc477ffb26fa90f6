/*
 * Marks the grid nodes covered by a moving box as blocked on each listed movement layer, and marks
 * them again once the object has moved more than one unit. Awake builds the box's corners and edge
 * vectors in local space. Update waits for a prepared custom battle, runs Init once to make one
 * node list per layer, and then calls UpdateNodes. UpdateNodes first undoes the last marks from
 * those lists and then samples the shape to rebuild them, so blockedDynamicObstacleAmount counts
 * overlapping marks rather than acting as a flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class LandMovementDynamicObstacle : MonoBehaviour
{
    public enum LandMovementObstacleShape
    {
        Cuboid,
        Cylinder
    }

    /// <summary>
    /// Each layer gets its own node list, and the penalty is applied only on the Unit layer.
    /// </summary>
    public LandMovementSystemLayer[] blockedLayers = new LandMovementSystemLayer[] { LandMovementSystemLayer.Unit, LandMovementSystemLayer.Vehicle };
    [Space]
    public LandMovementObstacleShape shape;
    public bool applyPenalty;
    /// <summary>
    /// While applyPenalty is set, this is added to every covered Unit-layer node and subtracted
    /// again on the next re-mark.
    /// </summary>
    public int penaltyAmount;
    [Header("Cuboid")]
    public Bounds bounds;
    [Header("Cylinder")]
    public Vector3 center;
    public float height;
    public float radius;

    private Transform thisTransform;
    /// <summary>
    /// Position at the last re-mark; it starts at zero.
    /// </summary>
    private Vector3 lastFramePos;
    private bool init;

    /// <summary>
    /// One (layer, marked nodes) pair per blocked layer. The recorded nodes are how the previous
    /// marks are undone.
    /// </summary>
    private List<(LandMovementSystemLayer, FastList<LandMovementSystemNode>)> currentBlockedNodes = new List<(LandMovementSystemLayer, FastList<LandMovementSystemNode>)>();

    private SerializableVector3 p1;
    private SerializableVector3 p2;
    private SerializableVector3 p3;
    private SerializableVector3 p4;
    private SerializableVector3 p5;
    private SerializableVector3 p6;
    private SerializableVector3 p7;
    private SerializableVector3 p8;
    private SerializableVector3 xDir;
    private SerializableVector3 yDir;
    private SerializableVector3 zDir;

    private void Awake()
    {
        thisTransform = gameObject.transform;

        p1 = bounds.min;                //(-1, -1, -1)
        p2 = bounds.center - new SerializableVector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z);
        p3 = bounds.center - new SerializableVector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z);
        p4 = bounds.center - new SerializableVector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z);
        p5 = bounds.center - new SerializableVector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z);
        p6 = bounds.center - new SerializableVector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z);
        p7 = bounds.center - new SerializableVector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
        p8 = bounds.max;          // (1, 1, 1)

        // Each corner differs from p1 along one axis only: p2 in x, p5 in y and p3 in z. So a
        // 4x2x6 box gives xDir (4,0,0), yDir (0,2,0) and zDir (0,0,6).
        xDir = p2 - p1;
        yDir = p5 - p1;
        zDir = p3 - p1;
    }

    private void Init()
    {
        if (init)
            return;

        init = true;

        for (int l = 0; l < blockedLayers.Length; l++)
        {
            var data = LandMovementSystemManager.Instance.GetData(blockedLayers[l]);
            int blockedNodeCount = 0;

            if (shape is LandMovementObstacleShape.Cuboid)
            {
                // Initial list size is the box volume over the node spacing, rounded up and
                // tripled; e.g. a 2x2x2 box on a 1-unit grid gives 24. Cylinders start at 0.
                blockedNodeCount = Mathp.CeilToInt(bounds.size.x * bounds.size.y * bounds.size.z / data.nodeDistance) * 3;
            }

            // Init dynamic obstacles
            currentBlockedNodes.Add((blockedLayers[l], new FastList<LandMovementSystemNode>(blockedNodeCount)));
        }
    }

    private void Update()
    {
        if (!GameManager.IsCustomBattleRuntime)
            return;

        if (!CustomBattleRuntime.BattlePrepared)
            return;

        if (!init)
        {
            // Init runs on the first eligible frame, and marking starts on a later frame.
            Init();
            return;
        }

        var pos = thisTransform.position;
        // The squared distance must exceed 1, i.e. a move of more than one unit since the last
        // re-mark; rotation alone does not trigger a re-mark.
        if ((pos - lastFramePos).sqrMagnitude > 1)
        {
            lastFramePos = pos;
            UpdateNodes();
        }
    }

    private void UpdateNodes()
    {
        for (int l = 0; l < currentBlockedNodes.Count; l++)
        {
            var blockedNodeList = currentBlockedNodes[l].Item2;

            for (int i = 0; i < blockedNodeList.Count; i++)
            {
                // Every recorded mark loses one count, and the Unit layer also loses the penalty,
                // before new marks are made, so cells shared by the old and new position come out
                // right.
                blockedNodeList[i].blockedDynamicObstacleAmount--;

                if (applyPenalty && currentBlockedNodes[l].Item1 == LandMovementSystemLayer.Unit)
                {
                    blockedNodeList[i].dynamicPenalty -= penaltyAmount;
                }
            }
            blockedNodeList.Clear();
        }

        for (int l = 0; l < currentBlockedNodes.Count; l++)
        {
            var data = LandMovementSystemManager.Instance.GetData(currentBlockedNodes[l].Item1);

            if (shape is LandMovementObstacleShape.Cuboid)
            {
                BlockNodesCuboid(ref data, currentBlockedNodes[l].Item2, applyPenalty && currentBlockedNodes[l].Item1 == LandMovementSystemLayer.Unit);
            }
            else if (shape is LandMovementObstacleShape.Cylinder)
            {
                BlockNodesCylinder(ref data, currentBlockedNodes[l].Item2);
            }
        }
    }

    private void BlockNodesCuboid(ref LandMovementSystemData data, FastList<LandMovementSystemNode> nodeList, bool addPenalty)
    {
        // Rotation and translation only, so the box does not grow with the object's scale.
        var matrix = Matrix4x4.TRS(thisTransform.position, thisTransform.rotation, Vector3.one);

        SerializableVector3 min = matrix.MultiplyPoint3x4(bounds.min);
        SerializableVector3 widthDir = matrix.MultiplyVector(xDir);
        SerializableVector3 lengthDir = matrix.MultiplyVector(yDir);
        SerializableVector3 heightDir = matrix.MultiplyVector(zDir);

        // Samples are 0.77 node spacings apart, closer than the nodes themselves; e.g. spacing 1
        // and a 4-unit edge give floor(4 / 0.77) = 5 samples.
        float halfDist = data.nodeDistance * 0.77f;
        int count1 = Mathp.FloorToInt(widthDir.magnitude / halfDist);
        int count2 = Mathp.FloorToInt(lengthDir.magnitude / halfDist);
        int count3 = Mathp.FloorToInt(heightDir.magnitude / halfDist);

        widthDir.Normalize();
        lengthDir.Normalize();
        heightDir.Normalize();

        // After normalizing, each direction is exactly one sample step long.
        widthDir.Scale(new SerializableVector3(halfDist, halfDist, halfDist));
        lengthDir.Scale(new SerializableVector3(halfDist, halfDist, halfDist));
        heightDir.Scale(new SerializableVector3(halfDist, halfDist, halfDist));

        // The half-spacing offset is applied along world axes, not along the rotated box axes.
        min += new SerializableVector3(data.nodeDistance * .5f, data.nodeDistance * .5f, data.nodeDistance * .5f);

        for (int i = 0; i < count1; i++)
        {
            for (int j = 0; j < count2; j++)
            {
                for (int k = 0; k < count3; k++)
                {
                    SerializableVector3 tempPos = min + widthDir * i + lengthDir * j + heightDir * k;

                    // One position can return several nodes, and one node can be hit by several
                    // samples. Each hit adds a count and a record, and the undo pass subtracts
                    // once per record, so the totals balance.
                    var nodes = data.GetNodesFromWorldPosFast(tempPos);
                    if (nodes != null)
                    {
                        for (int n = 0; n < nodes.Count; n++)
                        {
                            nodes[n].blockedDynamicObstacleAmount++;
                            nodeList.Add(nodes[n]);
                            if (addPenalty)
                            {
                                nodes[n].dynamicPenalty += penaltyAmount;
                            }
                        }
                    }
                }
            }
        }
    }

    private static bool Vector3AlmostEqual(Vector3 a, Vector3 b)
    {
        // Equal when no axis differs by more than 0.02; e.g. x of 1 and 1.015 match, while 1 and
        // 1.03 don't.
        const float acceptedDifference = 0.02f;

        if (Mathp.Abs(a.x - b.x) > acceptedDifference)
            return false;

        if (Mathp.Abs(a.y - b.y) > acceptedDifference)
            return false;

        if (Mathp.Abs(a.z - b.z) > acceptedDifference)
            return false;

        return true;
    }
}

/*
 * Builds a graph of walkable nodes for ground units over a square terrain, run step by step as an
 * iterator that reports progress and hands over the finished LandMovementSystemData only in its
 * last yielded tuple. GenerateNavigationData samples the heightmap on a regular grid and probes
 * each grid point with a physics capsule, links grid nodes to up to eight neighbours under a slope
 * limit, and for the Default layer appends the nodes of registered surface objects, stitching
 * their edge nodes to nearby nodes found through a coarse 3D bucket grid. Nodes share one flat
 * index: grid nodes use z * amount + x (the order FlattenArray writes), surface nodes follow from
 * amount * amount onward, and blocked-node lists, neighbour arrays and cover dependencies all use
 * that index. LandMovementObstacle instances are switched into and out of their calculation state
 * around the physics passes, so stopping the iterator early skips the CalculationEnded calls.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

/// <summary>
/// Holds no fields, so all working state lives in locals of one call or in the shared
/// LandMovementObstacle and LandMovementSurfaceObject instance lists.
/// </summary>
public static class LandMovementSystemGenerator
{
    /// <summary>
    /// Yields (progress, null) at 0.1, 0.2, 0.3 and 0.4, then extra values between 0.4 and 0.8 and
    /// between 0.8 and 0.9 while long loops run, and finally (1f, data). Callers must iterate until
    /// progress reaches 1 and read data from that last tuple. coverPoints is filled in place when
    /// given.
    /// </summary>
    public static IEnumerator<(float progress, LandMovementSystemData data)> GenerateNavigationData(LandMovementSystemLayer layer, float nodeDistance, TerrainHeightmap heightmap, float terrainSize, float unitRadius = 0.5f, float unitHeight = 3.5f, float maxSlope = 55f, List<CoverPointData> coverPoints = null, float stepHeight = 0.1f)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        Stopwatch sw2 = new Stopwatch();

        // A null list turns the whole cover point pass off; a non-null list is appended to, not
        // cleared.
        bool genCoverPoints = coverPoints != null;

        int layerMask = LayerMask.GetMask("EnvironmentObjects");
        // Capsule probes test both environment objects and movement obstacles; obstacleLayer below
        // separates the two kinds of hit.
        int overlapSphereMask = LayerMask.GetMask("EnvironmentObjects", "LandMovementObstacle");
        int obstacleLayer = LayerMask.NameToLayer("LandMovementObstacle");

        // Nodes per axis, e.g. terrainSize 500 and nodeDistance 2 give 250, placed at 0, 2, ...,
        // 498.
        int amount = Mathf.CeilToInt(terrainSize / nodeDistance);
        // Nodes closer than unitRadius to any terrain border are marked unwalkable in the grid
        // pass.
        float terrainSizeMinusUnitRadius = terrainSize - unitRadius;

        // Without a RandomEnvironmentGenerator instance the low-node penalty uses the non-lava
        // value.
        bool waterIsLava = RandomEnvironmentGenerator.Instance != null ? RandomEnvironmentGenerator.Instance.CurrentIsLava : false;
        // Angle is 90 - maxSlope, so the default 55 gives 35 degrees, and yDiffDiag is the height
        // difference allowed over one nodeDistance: with nodeDistance 1 that is tan(35°) ≈ 0.700,
        // and maxSlopeLength0 = sqrt(1 + 0.490) ≈ 1.221.
        float slopeRadians = (90 - maxSlope) * Mathf.Deg2Rad;
        float yDiffDiag = nodeDistance * Mathf.Tan(slopeRadians);
        float maxSlopeLength0 = Mathf.Sqrt(nodeDistance * nodeDistance + yDiffDiag * yDiffDiag);
        // Same limit for diagonal neighbours: diag ≈ 1.414, yDiffDiag2 ≈ 0.990 and maxSlopeLength1
        // ≈ 1.727, i.e. maxSlopeLength0 times sqrt(2), so both cases allow the same rise per
        // horizontal distance.
        float diag = Mathf.Sqrt(nodeDistance * nodeDistance + nodeDistance * nodeDistance);
        float yDiffDiag2 = diag * Mathf.Tan(slopeRadians);
        float maxSlopeLength1 = Mathf.Sqrt(diag * diag + yDiffDiag2 * yDiffDiag2);

        LandMovementSystemData data = new LandMovementSystemData();

        // Indexed nodes[x][z]; FlattenArray later maps [x][z] to flat index z * amount + x.
        LandMovementSystemNode[][] nodes = new LandMovementSystemNode[amount][];

        List<LandMovementObstacle> obstacles = LandMovementObstacle.Instances;
        // Every obstacle, static or not, enters calculation state here; non-static ones leave and
        // re-enter around each physics pass, static ones stay until after the cover point pass.
        for (int i = 0; i < obstacles.Count; i++)
        {
            obstacles[i].EnableForCalculation();
        }

        // Shared hit buffer for all capsule probes; Physics.OverlapCapsuleNonAlloc fills at most
        // its 100 slots, so any further hits at a point are not seen.
        Collider[] tempColliders = new Collider[100];

        // The capsule's sphere centres sit at unitRadius and unitHeight - unitRadius above the
        // node, so with the defaults it spans from the ground up to 3.5 units.
        Vector3 unitHeightVector = Vector3.up * (unitHeight - unitRadius);
        Vector3 unitRadiusHeightVector = Vector3.up * (unitRadius);

        // Reused across probes; it only holds the last obstacle component read.
        LandMovementObstacle npo = null;

        // World bounds of all nodes, grid and surface, used at the end to size the lookup grid.
        float minX = float.MaxValue;
        float maxX = float.MinValue;

        float minY = float.MaxValue;
        float maxY = float.MinValue;

        float minZ = float.MaxValue;
        float maxZ = float.MinValue;

        int bucketHeightRange = 200;
        int bucketSize = 10;

        // With these values there are 20 vertical bands of 10 units and ceil(terrainSize / 10)
        // buckets per horizontal axis.
        int yBucketAmount = bucketHeightRange / bucketSize;
        int bucketAmount = Mathf.CeilToInt(terrainSize / bucketSize);

        // Each bucket lists flat node indices; the edge-stitching pass scans a few buckets instead
        // of every node.
        FastList<int>[,,] nodeBuckets = new FastList<int>[bucketAmount, yBucketAmount, bucketAmount];
        for (int i = 0; i < bucketAmount; i++)
        {
            for (int j0 = 0; j0 < yBucketAmount; j0++)
            {
                for (int k = 0; k < bucketAmount; k++)
                {
                    // Initial capacity is 10 * 10 * 20 = 2000 entries per bucket.
                    nodeBuckets[i, j0, k] = new FastList<int>(bucketSize * bucketSize * yBucketAmount, false);
                }
            }
        }

        yield return (0.1f, null);

        sw2.Start();
        for (int x = 0; x < amount; x++)
        {
            nodes[x] = new LandMovementSystemNode[amount];

            for (int z = 0; z < amount; z++)
            {
                float _x = x * nodeDistance;
                float _z = z * nodeDistance;

                // Grid nodes take their height straight from the heightmap at the sample position.
                float y = heightmap.GetExactHeight(_x, _z);

                Vector3 worldPos = new Vector3(_x, y, _z);

                // Bounds are tracked before any walkability test, so unwalkable nodes still widen
                // the lookup grid.
                if (_x < minX)
                {
                    minX = _x;
                }
                if (_x > maxX)
                {
                    maxX = _x;
                }
                if (y < minY)
                {
                    minY = y;
                }
                if (y > maxY)
                {
                    maxY = y;
                }
                if (_z < minZ)
                {
                    minZ = _z;
                }
                if (_z > maxZ)
                {
                    maxZ = _z;
                }

                bool walkable = true;

                int obstacleOverlapCount = 0;
                int staticObstacleOverlapCount = 0;

                float objectHeight = 0f;

                int overlapCount = 0;

                // Points at or below -2.5 are unwalkable outright and skip the capsule probe, so
                // they record no obstacles and count no static blocks.
                if (y > -2.5f)
                {
                    // Any hit at all makes the node unwalkable; the loop below only sorts the hits
                    // into kinds.
                    if ((overlapCount = Physics.OverlapCapsuleNonAlloc(worldPos + unitRadiusHeightVector, worldPos + unitHeightVector, unitRadius, tempColliders, overlapSphereMask)) > 0)
                    {
                        walkable = false;
                        for (int i = 0; i < overlapCount; i++)
                        {
                            // Hits on the obstacle layer without a LandMovementObstacle component
                            // fall into neither count.
                            if (tempColliders[i].gameObject.layer == obstacleLayer)
                            {
                                npo = tempColliders[i].GetComponent<LandMovementObstacle>();
                                if (npo != null)
                                {
                                    if (!npo.isStatic)
                                    {
                                        // Non-static obstacles remember which grid nodes they
                                        // cover, as flat indices; the cover pass later looks these
                                        // up.
                                        npo.blockedNodesIndices.Add(z * amount + x);
                                    }
                                    else
                                    {
                                        // Static obstacles count toward both totals, which later
                                        // stops the node from getting neighbours.
                                        staticObstacleOverlapCount++;
                                    }

                                    obstacleOverlapCount++;

                                    // A customHeight of 0 means "use the collider's bounds
                                    // height"; with several obstacle hits the last one read wins.
                                    if (npo.customHeight == 0f)
                                    {
                                        objectHeight = tempColliders[i].bounds.size.y;
                                    }
                                    else
                                    {
                                        objectHeight = npo.customHeight;
                                    }
                                }
                            }
                            else
                            {
                                // Environment colliders are counted as static blocks too.
                                staticObstacleOverlapCount++;
                            }
                        }
                    }
                }
                else
                {
                    walkable = false;
                }

                if (_x < unitRadius || _z < unitRadius || _x > terrainSizeMinusUnitRadius || _z > terrainSizeMinusUnitRadius)
                {
                    walkable = false;
                }

                int penalty = 0;
                // Nodes below -0.2 get a static penalty: 165 when the environment reports lava,
                // otherwise 16; higher points get 0.
                if (y < -0.2f)
                {
                    if (waterIsLava)
                    {
                        penalty = 165;
                    }
                    else
                    {
                        penalty = 16;
                    }
                }

                // isBlockedByObjects is true only when every counted hit was a non-static
                // obstacle, e.g. one movable obstacle and nothing else gives true, while adding
                // any environment collider or static obstacle makes it false.
                nodes[x][z] = new LandMovementSystemNode()
                {
                    worldPos = worldPos,

                    objectHeight = objectHeight,

                    walkable = walkable,
                    blockedObjectsAmount = obstacleOverlapCount,
                    isBlockedByObjects = staticObstacleOverlapCount == 0 && obstacleOverlapCount > 0,

                    staticPenalty = penalty,

                    isTerrain = true,

                    blockedStaticObstacleAmount = staticObstacleOverlapCount
                };

                // Same flat index the obstacles recorded and FlattenArray will use.
                int flatIndex = z * amount + x;

                int xIndex = (int)Math.Floor((double)(_x / bucketSize));
                int zIndex = (int)Math.Floor((double)(_z / bucketSize));
                // The vertical band is shifted by 20 / 2 + 1 = 11, so y = -3 gives -1 + 11 = 10
                // and y = 85 gives 8 + 11 = 19; only heights in [-110, 90) land in a band.
                int yIndex = (int)Math.Floor((double)(y / bucketSize)) + yBucketAmount / 2 + 1;

                // Nodes outside the bucket grid stay in the graph but cannot be found by the
                // edge-stitching pass.
                if (xIndex >= 0 && yIndex >= 0 && zIndex >= 0 && xIndex < bucketAmount && yIndex < yBucketAmount && zIndex < bucketAmount)
                {
                    nodeBuckets[xIndex, yIndex, zIndex].Add(flatIndex);
                }
            }
        }

        // Non-static obstacles leave calculation state once the grid probe is done; static ones
        // stay in it.
        for (int i = 0; i < obstacles.Count; i++)
        {
            if (!obstacles[i].isStatic)
            {
                obstacles[i].CalculationEnded();
            }
        }
        sw2.Stop();
        sw2.Reset();

        yield return (0.2f, null);

        sw2.Start();

        Vector3 stepHeightVector = (Vector3.up * stepHeight);

        int totalNeighbours = 0;
        // One list is cleared and reused per node; each node keeps its own array made from it.
        FastList<int> neighboursList2 = new FastList<int>(15, true);
        for (int x = 0; x < amount; x++)
        {
            for (int z = 0; z < amount; z++)
            {
                neighboursList2.Clear();

                for (int innerX = -1; innerX < 2; innerX++)
                {
                    for (int innerZ = -1; innerZ < 2; innerZ++)
                    {
                        if (innerX != 0 || innerZ != 0)
                        {
                            // Skips offsets that fall off the grid, so border nodes get at most
                            // three or five candidates.
                            if (x + innerX >= 0 && z + innerZ >= 0 && x + innerX < amount && z + innerZ < amount)
                            {
                                // A node touched by any static block gets no neighbours and is
                                // never linked from others, so it is cut off from the grid graph.
                                if (nodes[x][z].blockedStaticObstacleAmount <= 0 && nodes[x + innerX][z + innerZ].blockedStaticObstacleAmount <= 0)
                                {
                                    Vector3 subtractedVector3 = Mathp.SubtractVector3(nodes[x + innerX][z + innerZ].worldPos, nodes[x][z].worldPos);

                                    // The horizontal distance is fixed per case, so this 3D length
                                    // test effectively bounds the height difference by yDiffDiag
                                    // or yDiffDiag2.
                                    float subtractMagnitude = subtractedVector3.magnitude;
                                    // Orthogonal neighbours use the straight limit, diagonal ones
                                    // the longer diagonal limit.
                                    if (innerX == 0 || innerZ == 0)
                                    {
                                        if (subtractMagnitude <= maxSlopeLength0)
                                        {
                                            // Neighbours are stored as flat indices, not node
                                            // references.
                                            neighboursList2.Add((z + innerZ) * amount + (x + innerX));
                                            totalNeighbours++;
                                        }
                                    }
                                    else
                                    {
                                        if (subtractMagnitude <= maxSlopeLength1)
                                        {
                                            neighboursList2.Add((z + innerZ) * amount + (x + innerX));
                                            totalNeighbours++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Links are tested from both sides with the same symmetric test, so grid neighbour
                // lists end up mutual.
                nodes[x][z].neighbours = neighboursList2.ToArray();
            }
        }

        // Non-static obstacles re-enter calculation state for the surface object probe and leave
        // it again after it.
        for (int i = 0; i < obstacles.Count; i++)
        {
            if (!obstacles[i].isStatic)
            {
                obstacles[i].EnableForCalculation();
            }
        }

        sw2.Stop();
        sw2.Reset();

        yield return (0.3f, null);

        sw2.Start();

        List<LandMovementSurfaceObject> surfaceObjects = LandMovementSurfaceObject.Instances;
        // Running offset for surface node indices: it starts right after the grid's amount *
        // amount nodes and grows by each object's node count.
        int surfaceNodeAmount = amount * amount;

        List<LandMovementSystemNode> surfaceNodes = new List<LandMovementSystemNode>();

        // Other layers get only the terrain grid, with no surface nodes and no edge stitching.
        if (layer == LandMovementSystemLayer.Default)
        {
            for (int i = 0; i < surfaceObjects.Count; i++)
            {
                if (surfaceObjects[i].Nodes != null)
                {
                    Transform rootTransform = surfaceObjects[i].transform;
                    // specialRoot, when set, replaces the object's own transform as the hierarchy
                    // root whose colliders are ignored below.
                    if (surfaceObjects[i].specialRoot != null)
                    {
                        rootTransform = surfaceObjects[i].specialRoot;
                    }

                    bool isTerrain = surfaceObjects[i].isTerrainIce;

                    // Objects whose nodes are not yet in world space are converted first, so
                    // bounds and probes below use world positions.
                    if (!surfaceObjects[i].isAlreadyGlobal)
                    {
                        surfaceObjects[i].ConvertNodesToWorldSpace();
                    }

                    // Shifts the object's own neighbour indices by the current offset so they
                    // point into the global flat index space; this must happen before
                    // surfaceNodeAmount is advanced below.
                    surfaceObjects[i].IncreaseNeighbourIndices(surfaceNodeAmount);

                    // Records the global index range this object's nodes will occupy.
                    for (int k = surfaceNodeAmount; k < surfaceNodeAmount + surfaceObjects[i].Nodes.Length; k++)
                    {
                        surfaceObjects[i].providedNodeIndices.Add(k);
                    }

                    for (int k = 0; k < surfaceObjects[i].Nodes.Length; k++)
                    {
                        Vector3 worldPos = surfaceObjects[i].Nodes[k].worldPos;

                        if (worldPos.x < minX)
                        {
                            minX = worldPos.x;
                        }
                        if (worldPos.x > maxX)
                        {
                            maxX = worldPos.x;
                        }
                        if (worldPos.y < minY)
                        {
                            minY = worldPos.y;
                        }
                        if (worldPos.y > maxY)
                        {
                            maxY = worldPos.y;
                        }
                        if (worldPos.z < minZ)
                        {
                            minZ = worldPos.z;
                        }
                        if (worldPos.z > maxZ)
                        {
                            maxZ = worldPos.z;
                        }

                        // Surface nodes start from the object's own walkable flag; a probe hit can
                        // only turn it off.
                        bool walkable = surfaceObjects[i].Nodes[k].walkable;

                        int obstacleOverlapCount = 0;
                        int staticObstacleOverlapCount = 0;
                        int overlapCount = 0;

                        float objectHeight = 0f;
                        // Same capsule as the grid pass, but hits on the object itself are treated
                        // differently below.
                        if ((overlapCount = Physics.OverlapCapsuleNonAlloc(worldPos + unitRadiusHeightVector, worldPos + unitHeightVector, unitRadius, tempColliders, overlapSphereMask)) > 0)
                        {
                            for (int j = 0; j < overlapCount; j++)
                            {
                                // Colliders under the object's own root never block its nodes.
                                if (tempColliders[j].transform.root != rootTransform)
                                {
                                    // For ice-terrain objects a collider sitting on rootTransform
                                    // itself does not block, even when its hierarchy root differs
                                    // from rootTransform.
                                    if (!isTerrain || tempColliders[j].transform != rootTransform)
                                    {
                                        walkable = false;
                                    }
                                }

                                // Unlike the grid pass, static and non-static obstacles are both
                                // recorded in blockedNodesIndices and neither adds to the static
                                // count; only non-obstacle colliders do.
                                if (tempColliders[j].transform.root != rootTransform)
                                {
                                    if (tempColliders[j].gameObject.layer == obstacleLayer)
                                    {
                                        npo = tempColliders[j].GetComponent<LandMovementObstacle>();
                                        if (npo != null)
                                        {
                                            npo.blockedNodesIndices.Add(surfaceNodeAmount + k);
                                            obstacleOverlapCount++;

                                            if (npo.customHeight == 0f)
                                            {
                                                objectHeight = tempColliders[j].bounds.size.y;
                                            }
                                            else
                                            {
                                                objectHeight = npo.customHeight;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        staticObstacleOverlapCount++;
                                    }
                                }
                            }
                        }

                        // These flags are written back into the object's node instances, which are
                        // the same instances appended to surfaceNodes below.
                        surfaceObjects[i].Nodes[k].isTerrain = surfaceObjects[i].isTerrain;
                        surfaceObjects[i].Nodes[k].isBuilding = surfaceObjects[i].isTower;
                        surfaceObjects[i].Nodes[k].isClimbableBuilding = surfaceObjects[i].isWalkableTower;
                        surfaceObjects[i].Nodes[k].walkable = walkable;
                        surfaceObjects[i].Nodes[k].isBlockedByObjects = staticObstacleOverlapCount == 0 && obstacleOverlapCount > 0;
                        surfaceObjects[i].Nodes[k].blockedObjectsAmount = obstacleOverlapCount;
                        surfaceObjects[i].Nodes[k].objectHeight = objectHeight;
                        surfaceObjects[i].Nodes[k].blockedStaticObstacleAmount = staticObstacleOverlapCount;

                        // Global flat index: offset of this object plus the node's local position.
                        int flatIndex = surfaceNodeAmount + k;

                        int xIndex = (int)Math.Floor((double)(worldPos.x / bucketSize));
                        int zIndex = (int)Math.Floor((double)(worldPos.z / bucketSize));
                        int yIndex = (int)Math.Floor((double)(worldPos.y / bucketSize)) + yBucketAmount / 2 + 1;

                        if (xIndex >= 0 && yIndex >= 0 && zIndex >= 0 && xIndex < bucketAmount && yIndex < yBucketAmount && zIndex < bucketAmount)
                        {
                            nodeBuckets[xIndex, yIndex, zIndex].Add(flatIndex);
                        }
                    }

                    // The offset is advanced only after the object's nodes are added, keeping each
                    // object's indices in one contiguous block.
                    surfaceNodes.AddRange(surfaceObjects[i].Nodes);
                    surfaceNodeAmount += surfaceObjects[i].Nodes.Length;
                }
            }
        }

        // Final node order is the flattened grid followed by surface nodes in object order,
        // matching the indices assigned above.
        data.nodes = FlattenArray(nodes, amount).Concat(surfaceNodes).ToArray();

        // Ends calculation state for non-static obstacles after the surface probe.
        for (int i = 0; i < obstacles.Count; i++)
        {
            if (!obstacles[i].isStatic)
            {
                obstacles[i].CalculationEnded();
            }
        }

        sw2.Stop();
        sw2.Reset();

        yield return (0.4f, null);

        sw2.Start();

        Stopwatch loadingSw = new Stopwatch();
        loadingSw.Start();

        Vector3 dir = new Vector3();
        // Link radius for edge stitching, 1.75 node distances despite the local's name: with
        // nodeDistance 2 that is 3.5 units, compared squared as 12.25.
        float nodeDistanceTimesThree = nodeDistance * 1.75f;
        float nodeDistanceTimesThreeSqr = nodeDistanceTimesThree * nodeDistanceTimesThree;

        int surfaceNodeCount = surfaceNodes.Count;

        FastList<int> bucket = null;

        int averageBucketSize = 0;
        int averageBucketDivisor = 0;

        int c = 0;

        // Surface nodes exist only for the Default layer, so other layers skip stitching.
        if (layer == LandMovementSystemLayer.Default)
        {
            sw.Start();
            for (int i = 0; i < surfaceNodeCount; i++)
            {
                // Only surface nodes flagged as object edges are joined to the terrain grid and to
                // other objects' nodes.
                if (surfaceNodes[i].isObjectEdgeNode)
                {
                    // Scans whichever bucket is currently in the captured bucket variable, so
                    // every call below sets bucket first and then runs act.
                    Action act = () =>
                    {
                        for (int k = 0; k < bucket.Count; k++)
                        {
                            dir = Mathp.SubtractVector3(data.nodes[bucket[k]].worldPos, surfaceNodes[i].worldPos);

                            // Cheap per-axis rejects before the squared distance test.
                            if (Mathf.Abs(dir.x) < nodeDistanceTimesThree)
                            {
                                if (Mathf.Abs(dir.y) < nodeDistanceTimesThree)
                                {
                                    if (Mathf.Abs(dir.z) < nodeDistanceTimesThree)
                                    {
                                        if (dir.sqrMagnitude < nodeDistanceTimesThreeSqr)
                                        {
                                            // The edge node's global index: surface nodes follow
                                            // the amount * amount grid nodes in the same order as
                                            // surfaceNodes.
                                            int realIndex = amount * amount + i;

                                            // Avoids duplicate links and self-links, since the
                                            // same node can show up in several scanned buckets.
                                            if (Array.IndexOf(surfaceNodes[i].neighbours, (int)bucket[k]) == -1 && bucket[k] != realIndex)
                                            {
                                                // Node instances are shared with data.nodes, so this
                                                // change is visible in the final node array.
                                                surfaceNodes[i].neighbours = surfaceNodes[i].neighbours.Concat(new int[] { bucket[k] }).ToArray();
                                                // The reverse link is added only to non-edge nodes;
                                                // an edge candidate adds its own link when its turn
                                                // comes in this loop.
                                                if (!data.nodes[bucket[k]].isObjectEdgeNode)
                                                {
                                                    data.nodes[bucket[k]].neighbours = data.nodes[bucket[k]].neighbours.Concat(new int[] { realIndex }).ToArray();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    };

                    // Returns true only when all three bucket indices are inside the bucket grid.
                    Func<int, int, int, bool> checkIndexOutOfRange = new Func<int, int, int, bool>((x, y, z) =>
                    {
                        if (x < 0 || y < 0 || z < 0)
                        {
                            return false;
                        }
                        else if (x >= bucketAmount || y >= yBucketAmount || z >= bucketAmount)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    });

                    // Bucket coordinates as fractions, e.g. x = 21.5 gives xBucket 2.15, index 2,
                    // and 0.15 of the way through.
                    float xBucket = surfaceNodes[i].worldPos.x / bucketSize;
                    float zBucket = surfaceNodes[i].worldPos.z / bucketSize;
                    float yBucket = surfaceNodes[i].worldPos.y / bucketSize;

                    int xBucketIndex = (int)Mathf.Floor(xBucket);
                    int zBucketIndex = (int)Mathf.Floor(zBucket);
                    // Same vertical band shift as when buckets were filled.
                    int yBucketIndex = (int)Mathf.Floor(yBucket) + yBucketAmount / 2 + 1;

                    // A node closer than this to a bucket face also scans the bucket across that
                    // face.
                    float innerNodeDistance = nodeDistance * 1.5f;

                    // An index outside the bucket grid throws here; such an edge node is skipped
                    // entirely and gets no stitching links.
                    try
                    {
                        bucket = nodeBuckets[xBucketIndex, yBucketIndex, zBucketIndex];
                    }
                    catch
                    {
                        continue;
                    }

                    // The node's own bucket is always scanned first.
                    act();

                    // Neighbouring buckets are scanned only when x and z are positive; for such
                    // values Truncate and Floor agree.
                    if (xBucket > 0 && zBucket > 0)
                    {
                        float xBucketDecimals = xBucket - (float)Math.Truncate(xBucket);
                        float zBucketDecimals = zBucket - (float)Math.Truncate(zBucket);
                        // Height can be negative, so the vertical fraction uses Floor.
                        float yBucketDecimals = yBucket - Mathf.Floor(yBucket);

                        float[] sides = new float[] { xBucketDecimals, yBucketDecimals, zBucketDecimals };

                        Directions dirs = new Directions();

                        // With nodeDistance 2 the face margin is 3: x = 21.5 sits 1.5 from its
                        // lower face, so bucket 1 is scanned too; x = 28 sits at 8 > 10 - 3, so
                        // bucket 3 is scanned instead.
                        if (sides[0] * bucketSize < innerNodeDistance && checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex, zBucketIndex))
                        {
                            bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex, zBucketIndex];
                            act();
                            dirs.left = true;
                        }

                        if (sides[0] * bucketSize > bucketSize - innerNodeDistance && checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex, zBucketIndex))
                        {
                            bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex, zBucketIndex];
                            act();
                            dirs.right = true;
                        }

                        if (sides[2] * bucketSize < innerNodeDistance && checkIndexOutOfRange(xBucketIndex, yBucketIndex, zBucketIndex - 1))
                        {
                            bucket = nodeBuckets[xBucketIndex, yBucketIndex, zBucketIndex - 1];
                            act();
                            dirs.back = true;
                        }

                        if (sides[2] * bucketSize > bucketSize - innerNodeDistance && checkIndexOutOfRange(xBucketIndex, yBucketIndex, zBucketIndex + 1))
                        {
                            bucket = nodeBuckets[xBucketIndex, yBucketIndex, zBucketIndex + 1];
                            act();
                            dirs.forward = true;
                        }

                        if (sides[1] * bucketSize < innerNodeDistance && checkIndexOutOfRange(xBucketIndex, yBucketIndex - 1, zBucketIndex))
                        {
                            bucket = nodeBuckets[xBucketIndex, yBucketIndex - 1, zBucketIndex];
                            act();
                            dirs.bottom = true;
                        }

                        if (sides[1] * bucketSize > bucketSize - innerNodeDistance && checkIndexOutOfRange(xBucketIndex, yBucketIndex + 1, zBucketIndex))
                        {
                            bucket = nodeBuckets[xBucketIndex, yBucketIndex + 1, zBucketIndex];
                            act();
                            dirs.top = true;
                        }

                        // When a node is near two horizontal faces, the bucket across the shared
                        // edge is scanned as well.
                        if (dirs.left && dirs.back)
                        {
                            if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex, zBucketIndex - 1))
                            {
                                bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex, zBucketIndex - 1];
                                act();
                            }
                        }

                        if (dirs.right && dirs.forward)
                        {
                            if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex, zBucketIndex + 1))
                            {
                                bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex, zBucketIndex + 1];
                                act();
                            }
                        }

                        if (dirs.left && dirs.forward)
                        {
                            if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex, zBucketIndex + 1))
                            {
                                bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex, zBucketIndex + 1];
                                act();
                            }
                        }

                        if (dirs.right && dirs.back)
                        {
                            if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex, zBucketIndex - 1))
                            {
                                bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex, zBucketIndex - 1];
                                act();
                            }
                        }

                        // Edge buckets mixing the x and vertical directions.
                        if (dirs.left && dirs.bottom && checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex - 1, zBucketIndex))
                        {
                            bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex - 1, zBucketIndex];
                            act();
                        }

                        if (dirs.right && dirs.top && checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex + 1, zBucketIndex))
                        {
                            bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex + 1, zBucketIndex];
                            act();
                        }

                        if (dirs.left && dirs.top)
                        {
                            if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex + 1, zBucketIndex))
                            {
                                bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex + 1, zBucketIndex];
                                act();
                            }
                        }

                        if (dirs.right && dirs.bottom)
                        {
                            if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex - 1, zBucketIndex))
                            {
                                bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex - 1, zBucketIndex];
                                act();
                            }
                        }

                        // Edge buckets mixing the z and vertical directions.
                        if (dirs.back && dirs.bottom)
                        {
                            if (checkIndexOutOfRange(xBucketIndex, yBucketIndex - 1, zBucketIndex - 1))
                            {
                                bucket = nodeBuckets[xBucketIndex, yBucketIndex - 1, zBucketIndex - 1];
                                act();
                            }
                        }

                        if (dirs.forward && dirs.top && checkIndexOutOfRange(xBucketIndex, yBucketIndex + 1, zBucketIndex + 1))
                        {
                            bucket = nodeBuckets[xBucketIndex, yBucketIndex + 1, zBucketIndex + 1];
                            act();
                        }

                        if (dirs.back && dirs.top)
                        {
                            if (checkIndexOutOfRange(xBucketIndex, yBucketIndex + 1, zBucketIndex - 1))
                            {
                                bucket = nodeBuckets[xBucketIndex, yBucketIndex + 1, zBucketIndex - 1];
                                act();
                            }
                        }

                        if (dirs.forward && dirs.bottom)
                        {
                            if (checkIndexOutOfRange(xBucketIndex, yBucketIndex - 1, zBucketIndex + 1))
                            {
                                bucket = nodeBuckets[xBucketIndex, yBucketIndex - 1, zBucketIndex + 1];
                                act();
                            }
                        }

                        // Corner buckets, only for the x-z pairs; when both top and bottom are
                        // flagged, only the top corner is scanned.
                        if (dirs.left && dirs.back)
                        {
                            if (dirs.top)
                            {
                                if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex + 1, zBucketIndex - 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex + 1, zBucketIndex - 1];
                                    act();
                                }
                            }
                            else if (dirs.bottom)
                            {
                                if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex - 1, zBucketIndex - 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex - 1, zBucketIndex - 1];
                                    act();
                                }
                            }
                        }

                        if (dirs.right && dirs.forward)
                        {
                            if (dirs.top)
                            {
                                if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex + 1, zBucketIndex + 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex + 1, zBucketIndex + 1];
                                    act();
                                }
                            }
                            else if (dirs.bottom)
                            {
                                if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex - 1, zBucketIndex + 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex - 1, zBucketIndex + 1];
                                    act();
                                }
                            }
                        }

                        if (dirs.left && dirs.forward)
                        {
                            if (dirs.top)
                            {
                                if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex + 1, zBucketIndex + 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex + 1, zBucketIndex + 1];
                                    act();
                                }
                            }
                            else if (dirs.bottom)
                            {
                                if (checkIndexOutOfRange(xBucketIndex - 1, yBucketIndex - 1, zBucketIndex + 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex - 1, yBucketIndex - 1, zBucketIndex + 1];
                                    act();
                                }
                            }
                        }

                        if (dirs.right && dirs.back)
                        {
                            if (dirs.top)
                            {
                                if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex + 1, zBucketIndex - 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex + 1, zBucketIndex - 1];
                                    act();
                                }
                            }
                            else if (dirs.bottom)
                            {
                                if (checkIndexOutOfRange(xBucketIndex + 1, yBucketIndex - 1, zBucketIndex - 1))
                                {
                                    bucket = nodeBuckets[xBucketIndex + 1, yBucketIndex - 1, zBucketIndex - 1];
                                    act();
                                }
                            }
                        }
                    }

                    averageBucketSize += bucket.Count;
                    averageBucketDivisor++;
                    c++;
                }

                // Yields roughly every 256 ms, mapping progress through this loop onto 0.4 to 0.8.
                if (loadingSw.ElapsedMilliseconds > 256)
                {
                    yield return (0.4f + ((float)i / (float)surfaceNodeCount) * 0.4f, null);
                    c++;

                    loadingSw.Restart();
                }
            }
        }

        yield return (0.8f, null);

        if (genCoverPoints)
        {
            loadingSw.Restart();

            // Holds positions already used as cover points, so two nodes at the same position
            // yield at most one.
            HashSet<Vector3> blockedCoverPoints = new HashSet<Vector3>();

            int dataNodeAmount = data.nodes.Length;
            for (int i = 0; i < data.nodes.Length; i++)
            {
                // Yields roughly every 128 ms, mapping progress onto 0.8 to 0.9.
                if (loadingSw.ElapsedMilliseconds > 128)
                {
                    yield return (0.8f + (((float)i / (float)dataNodeAmount) * 0.1f), null);
                    loadingSw.Restart();
                }

                // A walkable node becomes a cover point from the first neighbour that is
                // unwalkable, blocked by at least one obstacle, and lower than 2.5.
                if (data.nodes[i].Walkable && !blockedCoverPoints.Contains(data.nodes[i].worldPos))
                {
                    for (int j = 0; j < data.nodes[i].neighbours.Length; j++)
                    {
                        LandMovementSystemNode neighbourNode = data.nodes[data.nodes[i].neighbours[j]];
                        if (!neighbourNode.Walkable && neighbourNode.objectHeight < 2.5f && neighbourNode.blockedObjectsAmount > 0)
                        {
                            // The cover direction points from the node toward that blocking
                            // neighbour.
                            CoverPointData coverPoint = new CoverPointData(data.nodes[i].worldPos, (data.nodes[data.nodes[i].neighbours[j]].worldPos - data.nodes[i].worldPos).normalized, data.nodes[i]);

                            List<HealthComponent> dependencies = new List<HealthComponent>();

                            // Collects a HealthComponent from the parents of each non-static
                            // obstacle whose recorded blocked indices include the neighbour, one
                            // entry per matching index, so a parent shared by several obstacles
                            // can appear more than once.
                            for (int k = 0; k < LandMovementObstacle.Instances.Count; k++)
                            {
                                if (!LandMovementObstacle.Instances[k].isStatic)
                                {
                                    for (int l = 0; l < LandMovementObstacle.Instances[k].blockedNodesIndices.Count; l++)
                                    {
                                        if (LandMovementObstacle.Instances[k].blockedNodesIndices[l] == data.nodes[i].neighbours[j])
                                        {
                                            HealthComponent healthComponent = LandMovementObstacle.Instances[k].GetComponentInParent<HealthComponent>();
                                            if (healthComponent != null)
                                            {
                                                dependencies.Add(healthComponent);
                                            }
                                        }
                                    }
                                }
                            }
                            coverPoint.SetDependencies(dependencies);

                            coverPoints.Add(coverPoint);
                            blockedCoverPoints.Add(coverPoint.worldPos);
                            // At most one cover point per node: the first qualifying neighbour
                            // wins.
                            break;
                        }
                    }
                }
            }
        }

        // Static obstacles leave calculation state only here, after the cover pass has read
        // obstacle data.
        for (int i = 0; i < obstacles.Count; i++)
        {
            if (obstacles[i].isStatic)
            {
                obstacles[i].CalculationEnded();
            }
        }

        sw2.Stop();

        yield return (0.9f, null);

        Stopwatch innerSw = Stopwatch.StartNew();

        int yRange = 0;
        // The lookup grid is limited to heights between -40 and 120; nodes outside that band get
        // no reference.
        if (minY < -40f)
        {
            minY = -40f;
        }
        if (maxY > 120f)
        {
            maxY = 120f;
        }
        // Example: minY -3.2 and maxY 45.6 round to -3 and 46, so yRange is 49 and the grid has 50
        // layers.
        int minYRound = Mathp.RoundToInt(minY);
        yRange = Mathp.RoundToInt(maxY) - minYRound;

        data.worldNodeReferenceYOffset = minYRound;

        int minXRound = Mathp.RoundToInt(minX);

        // For a grid from 0 to 498 this gives 498, so the grid has 499 cells along x.
        int lxLength = Mathp.Abs(minXRound - Mathp.RoundToInt(maxX));

        int minZRound = Mathp.RoundToInt(minZ);
        int lzLength = Mathp.Abs(minZRound - Mathp.RoundToInt(maxZ));

        data.worldNodeReferenceXOffset = minXRound;
        data.worldNodeReferenceZOffset = minZRound;

        // One cell per whole world unit; a position maps to [round(x) - XOffset, round(y) -
        // YOffset, round(z) - ZOffset].
        data.worldNodeReferences = new LandMovementSystemNodeReference[lxLength + 1, yRange + 1, lzLength + 1];
        data.worldNodeReferencesL1 = lxLength + 1;
        data.worldNodeReferencesL2 = yRange + 1;
        data.worldNodeReferencesL3 = lzLength + 1;

        // Several nodes can round into one cell, so each cell collects references instead of
        // holding one node.
        for (int i = 0; i < data.nodes.Length; i++)
        {
            int lX = Mathp.RoundToInt(data.nodes[i].worldPos.x) - minXRound;
            int lY = Mathp.RoundToInt(data.nodes[i].worldPos.y) - minYRound;
            int lZ = Mathp.RoundToInt(data.nodes[i].worldPos.z) - minZRound;

            // Any failure here, such as an index outside the clamped height range, is swallowed
            // and that node is left out of the lookup grid.
            try
            {
                data.worldNodeReferences[lX, lY, lZ].AddReference(data.nodes[i]);
            }
            catch
            {
            }
        }

        innerSw.Stop();
        sw.Stop();

        data.nodeDistance = nodeDistance;

        // The only yield carrying data; callers must not read data from earlier tuples.
        yield return (1f, data);
    }

    /// <summary>
    /// Writes nodes[x][z] to z * amount + x, the same flat index used throughout generation.
    /// </summary>
    public static LandMovementSystemNode[] FlattenArray(LandMovementSystemNode[][] nodes, int amount)
    {
        LandMovementSystemNode[] result = new LandMovementSystemNode[amount * amount];

        // Both loops run to nodes.Length, so the input must be square with nodes.Length equal to
        // amount.
        for (int x = 0; x < nodes.Length; x++)
        {
            for (int z = 0; z < nodes.Length; z++)
            {
                result[z * amount + x] = nodes[x][z];
            }
        }

        return result;
    }
}

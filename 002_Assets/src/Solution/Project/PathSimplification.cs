/*
 * Reduces a node path to waypoints with the Ramer-Douglas-Peucker method, recording for each
 * waypoint the index of its node so the full path stays reachable.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PathSimplification
{
    // Keeps the first, the last and every node further than epsilon from the line of the kept ones;
    // each waypoint holds the index of its node in the path
    public static LandMovementPath RamerDouglasPeucker(List<LandMovementSystemNode> nodes, float epsilon)
    {
        LandMovementPath path = new LandMovementPath(nodes);
        if (nodes.Count == 0)
            return path;

        bool[] keep = new bool[nodes.Count];
        keep[0] = true;
        keep[nodes.Count - 1] = true;
        // With a single node, index 0 is marked as both ends, so the path gets one waypoint.
        Simplify(nodes, 0, nodes.Count - 1, epsilon, keep);

        for (int i = 0; i < nodes.Count; i++)
        {
            if (keep[i])
                path.AddWaypoint(nodes[i].worldPos, i);
        }
        return path;
    }

    private static void Simplify(List<LandMovementSystemNode> nodes, int first, int last, float epsilon, bool[] keep)
    {
        Vector3 a = nodes[first].worldPos;
        Vector3 ab = nodes[last].worldPos - a;
        float sqrLength = ab.sqrMagnitude;

        float maxDistance = 0;
        int index = -1;
        for (int i = first + 1; i < last; i++)
        {
            Vector3 p = nodes[i].worldPos;
            // Clamping the projection to 0..1 measures distance to the segment between the ends,
            // not the infinite line; when both ends coincide, t is 0. For example, ends (0,0,0)
            // and (2,0,0) with a node at (1,0.2,0) give 0.2, so that node is kept only if epsilon
            // is below 0.2.
            float t = sqrLength > 0 ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / sqrLength) : 0;
            float distance = (a + ab * t - p).magnitude;
            if (distance > maxDistance)
            {
                maxDistance = distance;
                index = i;
            }
        }

        if (index != -1 && maxDistance > epsilon)
        {
            keep[index] = true;
            Simplify(nodes, first, index, epsilon, keep);
            Simplify(nodes, index, last, epsilon, keep);
        }
    }
}

/*
 * Builds procedural meshes along a path of world points: a road that follows the ground, a simple
 * raised road strip, and two kinds of railway track with crossties. Each builder walks the path
 * once per strip. At each point it places a fixed cross-section of vertices, offset sideways along
 * the segment vector turned 90 degrees about the world Y axis. After the first point it joins the
 * new row to the previous one with triangles indexed back from the current vertex count. The
 * results are collected in a MeshData and returned through its ToMesh. Tie placement and the
 * public resampler share CalculatePathLength and GetPointOnPath to find points at even spacing
 * along the path.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RoadMeshGenerator
{
    /// <summary>
    /// Each path point yields a row of xAmount + 2 vertices: an outer edge vertex, xAmount crown
    /// vertices spread across the inner width, and the other outer edge. Every vertex is dropped
    /// onto whatever the raycast against mask hits, so the road follows the ground. The crown is
    /// then lifted by half of depth and the edges sunk by the same amount.
    /// </summary>
    public static Mesh DetailRoadFromSpline(LayerMask mask, Vector3[] path, float innerWidth = 2, float outerWidth = 4, float depth = 0.15f)
    {
        MeshData m = new MeshData();

        Vector3 up = Vector3.up;

        // A shoulder narrower than the crown is pushed just past it, so the outer edges stay
        // outside the inner ones.
        if (outerWidth < innerWidth)
        {
            outerWidth = innerWidth + 0.01f;
        }

        // The number of crown columns grows with width. innerWidth 2 gives 2 + 0, plus 2 on the
        // next line, so 4 columns; innerWidth 6 gives 2 + 2 + 2 = 6. The Max stops widths below 2
        // from going under 4 columns.
        int xAmount = 2 + Mathp.Max(0, Mathp.RoundToInt((innerWidth - 2f) * 0.5f));
        xAmount += 2;

        for (int i = 0; i < path.Length; i++)
        {
            var pos = path[i];
            // The last point has no successor, so it looks back at its predecessor; the flip below
            // keeps the sides the right way round.
            var nextPos = i < path.Length - 1 ? path[i + 1] : path[i - 1];

            // Turning the segment vector 90 degrees about world Y gives the sideways direction,
            // and oppositeDir points to the other side; both are normalized, so widths are in
            // world units.
            var dir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;
            var oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (nextPos - pos)).normalized;

            // The vector now points backwards, so without this flip the last row would have its
            // sides swapped and the final quad strip would twist.
            if (i == path.Length - 1)
            {
                dir = (Quaternion.Euler(0f, 90f, 0f) * (pos - nextPos)).normalized;
                oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (pos - nextPos)).normalized;
            }

            var p1 = pos + dir * outerWidth;
            var p2 = pos + oppositeDir * outerWidth;

            // Rays start 75 units above the point and reach 200 down, so ground up to 125 below
            // the path is still found; with no hit the path's own height is kept.
            if (Physics.Raycast(p1 + Vector3.up * 75f, Vector3.down, out RaycastHit hit, 200f, mask))
            {
                p1.y = hit.point.y;
            }

            if (Physics.Raycast(p2 + Vector3.up * 75f, Vector3.down, out hit, 200f, mask))
            {
                p2.y = hit.point.y;
            }

            int vertexAmount = xAmount + 2;

            // For a level segment, dir and oppositeDir are exact opposites, so sideDir has length
            // 2 and newTotalWidth is 2 * innerWidth, the full crown span. After normalizing,
            // sideDir points from the dir side toward the other side.
            Vector3 sideDir = oppositeDir - dir;
            float newTotalWidth = sideDir.magnitude * innerWidth;
            sideDir.Normalize();

            float startX = 0f;

            // Each row is ordered as the dir-side edge, the crown columns from the dir side
            // across, then the other edge; the triangle indexing below depends on this order.
            m.vertices.Add(p1 - up * depth * 0.5f);
            m.normals.Add(up);

            for (int f = 0; f < xAmount; f++)
            {
                // For a level segment the first column sits at pos + dir * innerWidth and the
                // last, after xAmount - 1 steps, at pos - dir * innerWidth; with innerWidth 2 each
                // step is 4 / 3.
                var pos2 = pos + dir * innerWidth + sideDir * startX;

                if (Physics.Raycast(pos2 + Vector3.up * 75f, Vector3.down, out hit, 200f, mask))
                {
                    pos2.y = hit.point.y;
                }

                m.vertices.Add(pos2 + up * depth * 0.5f);
                m.normals.Add(up);

                startX += newTotalWidth / (xAmount - 1);
            }

            m.vertices.Add(p2 - up * depth * 0.5f);
            m.normals.Add(up);

            ///// triangles
            if (i > 0)
            {
                // count is the size after this row was added. start = count + f - vertexAmount is
                // column f of this row, and start - vertexAmount is the same column one row back.
                // Each f makes the quad between columns f and f + 1 of the two rows, giving
                // vertexAmount - 1 quads per segment.
                int count = m.vertices.Count;

                for (int f = 0; f < vertexAmount - 1; f++)
                {
                    int start = count + (f - vertexAmount);

                    m.triangles.Add(start - vertexAmount);
                    m.triangles.Add(start - vertexAmount + 1);
                    m.triangles.Add(start);

                    m.triangles.Add(start - vertexAmount + 1);
                    m.triangles.Add(start + 1);
                    m.triangles.Add(start);
                }
            }
        }

        return m.ToMesh();
    }

    /// <summary>
    /// Builds a ridge-shaped strip with four vertices per point and no ground sampling. Two crown
    /// vertices sit innerWidth to each side, raised by half of depth, and two shoulder vertices sit
    /// outerWidth out, lowered by half of depth.
    /// </summary>
    public static Mesh RoadFromSpline(Vector3[] path, float innerWidth = 2, float outerWidth = 4, float depth = 0.15f)
    {
        MeshData m = new MeshData();

        Vector3 up = Vector3.up;

        if (outerWidth < innerWidth)
        {
            outerWidth = innerWidth + 0.01f;
        }

        for (int i = 0; i < path.Length; i++)
        {
            var pos = path[i];
            var nextPos = i < path.Length - 1 ? path[i + 1] : path[i - 1];

            var dir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;
            var oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (nextPos - pos)).normalized;

            if (i == path.Length - 1)
            {
                dir = (Quaternion.Euler(0f, 90f, 0f) * (pos - nextPos)).normalized;
                oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (pos - nextPos)).normalized;
            }

            // Row order for the indices below: 0 is the crown on the dir side, 1 the crown on the
            // other side, 2 the shoulder on the dir side, 3 the shoulder on the other side.
            m.vertices.Add(pos + dir * innerWidth + up * depth * 0.5f);
            m.vertices.Add(pos + oppositeDir * innerWidth + up * depth * 0.5f);
            m.vertices.Add(pos + dir * outerWidth + -up * depth * 0.5f);
            m.vertices.Add(pos + oppositeDir * outerWidth + -up * depth * 0.5f);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            if (i > 0)
            {
                // count - 4 to count - 1 are this row's vertices 0 to 3, and count - 8 to count -
                // 5 the previous row's. The six triangles form three quads, in turn: the
                // opposite-side slope (1 and 3), the crown top (0 and 1) and the dir-side slope (0
                // and 2).
                int count = m.vertices.Count;

                m.triangles.Add(count - 5);
                m.triangles.Add(count - 1);
                m.triangles.Add(count - 3);

                m.triangles.Add(count - 3);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 5);

                m.triangles.Add(count - 7);
                m.triangles.Add(count - 3);
                m.triangles.Add(count - 4);

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 8);
                m.triangles.Add(count - 7);

                m.triangles.Add(count - 8);
                m.triangles.Add(count - 4);
                m.triangles.Add(count - 2);

                m.triangles.Add(count - 2);
                m.triangles.Add(count - 6);
                m.triangles.Add(count - 8);
            }
        }

        return m.ToMesh();
    }

    /// <summary>
    /// Builds two rails as square tubes of side railSize, centred railDistance to each side of the
    /// path. It then adds box-shaped ties every woodDistance along the path, in a separate triangle
    /// list. Corners are shared between the faces of a rail.
    /// </summary>
    public static Mesh RailFromSpline(Vector3[] path, float railSize = 0.05f, float railDistance = 0.4f, float woodDistance = 1f, float woodWidth = 1f, float woodHeight = 0.1f, float woodLength = 0.3f)
    {
        MeshData m = new MeshData();

        Vector3 up = Vector3.up;

        for (int i = 0; i < path.Length; i++)
        {
            var pos = path[i];
            // At the end the direction is carried on from the last segment, so no flip is needed;
            // Mathf.Max keeps the index valid when i is 0.
            var nextPos = i < path.Length - 1 ? path[i + 1] : pos + (pos - path[Mathf.Max(i - 1, 0)]);

            var dir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;
            var oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (nextPos - pos)).normalized;

            // Corners per row: 0 inner top, 1 outer top, 2 inner bottom, 3 outer bottom, where
            // inner means nearer the path.
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f - up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f - up * railSize * 0.5f);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            if (i > 0)
            {
                // count - 4 to count - 1 are this row's corners 0 to 3, and count - 8 to count - 5
                // the previous row's. The pairs below close the inner side (0, 2), the top (0, 1),
                // the outer side (1, 3) and the bottom (2, 3), and leave the tube ends open.
                int count = m.vertices.Count;

                // up

                // A
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 8);
                m.triangles.Add(count - 6);

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 8);
                m.triangles.Add(count - 2);

                // B                

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 8);

                m.triangles.Add(count - 3);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 4);

                // down

                // C
                m.triangles.Add(count - 1);
                m.triangles.Add(count - 5);
                m.triangles.Add(count - 7);

                m.triangles.Add(count - 1);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 3);

                // D
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 6);
                m.triangles.Add(count - 5);

                m.triangles.Add(count - 1);
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 5);
            }
        }

        // The second rail uses the same cross-section and indexing, but takes dir from the -90
        // degree rotation so it lies on the other side of the path.
        for (int i = 0; i < path.Length; i++)
        {
            var pos = path[i];
            var nextPos = i < path.Length - 1 ? path[i + 1] : pos + (pos - path[Mathf.Max(i - 1, 0)]);

            var dir = (Quaternion.Euler(0f, -90f, 0f) * (nextPos - pos)).normalized;
            var oppositeDir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;

            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f - up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f - up * railSize * 0.5f);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            if (i > 0)
            {
                int count = m.vertices.Count;

                // up

                // A
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 8);
                m.triangles.Add(count - 6);

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 8);
                m.triangles.Add(count - 2);

                // B                

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 8);

                m.triangles.Add(count - 3);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 4);

                // down

                // C
                m.triangles.Add(count - 1);
                m.triangles.Add(count - 5);
                m.triangles.Add(count - 7);

                m.triangles.Add(count - 1);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 3);

                // D
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 6);
                m.triangles.Add(count - 5);

                m.triangles.Add(count - 1);
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 5);
            }
        }

        // The count is truncated to a whole number: a path 10 long with woodDistance 1 gets 10
        // ties, at distances 0 to 9.
        int woodAmount = (int)(CalculatePathLength(path) / woodDistance);

        int index = 0;
        float dis = 0f;

        // Ties go into the first entry of subMeshTriangles rather than m.triangles, so they stay
        // separate from the rail triangles.
        m.subMeshTriangles.Add(new List<int>());

        for (int i = 0; i < woodAmount; i++)
        {
            if (index >= path.Length - 1)
            {
                break;
            }

            // item1 is the start index of the segment holding dis, and item3 is the distance
            // already covered along it; -1 means dis has reached the end of the path.
            var p = GetPointOnPath(path, dis);

            if (p.item1 == -1)
            {
                break;
            }

            dis += woodDistance;
            index = p.item1;

            var pos = path[index];
            var nextPos = path[index + 1];

            var dir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;

            var offsetDir = (nextPos - pos).normalized;

            // item3 is in world units, not a 0 to 1 fraction, so it scales the unit segment
            // direction directly.
            pos += offsetDir * p.item3;

            // Vertices 0 to 3 are the tie's cross-section at pos (top and bottom, each at minus
            // and plus half the width). Vertices 4 to 7 are the same shape moved woodLength along
            // the segment. The whole box sits railSize below the path.
            m.vertices.Add(pos - dir * woodWidth * 0.5f + up * woodHeight * 0.5f - up * railSize);
            m.vertices.Add(pos + dir * woodWidth * 0.5f + up * woodHeight * 0.5f - up * railSize);
            m.vertices.Add(pos - dir * woodWidth * 0.5f - up * woodHeight * 0.5f - up * railSize);
            m.vertices.Add(pos + dir * woodWidth * 0.5f - up * woodHeight * 0.5f - up * railSize);

            m.vertices.Add(pos - dir * woodWidth * 0.5f + up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize);
            m.vertices.Add(pos + dir * woodWidth * 0.5f + up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize);
            m.vertices.Add(pos - dir * woodWidth * 0.5f - up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize);
            m.vertices.Add(pos + dir * woodWidth * 0.5f - up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            // count - 8 to count - 1 are the eight corners just added; the twelve triangles below
            // close all six faces of the box, with corners shared between faces.
            var count = m.vertices.Count;

            // up
            m.subMeshTriangles[0].Add(count - 2);
            m.subMeshTriangles[0].Add(count - 8);
            m.subMeshTriangles[0].Add(count - 6);

            m.subMeshTriangles[0].Add(count - 4);
            m.subMeshTriangles[0].Add(count - 8);
            m.subMeshTriangles[0].Add(count - 2);

            m.subMeshTriangles[0].Add(count - 4);
            m.subMeshTriangles[0].Add(count - 7);
            m.subMeshTriangles[0].Add(count - 8);

            m.subMeshTriangles[0].Add(count - 3);
            m.subMeshTriangles[0].Add(count - 7);
            m.subMeshTriangles[0].Add(count - 4);

            // down
            m.subMeshTriangles[0].Add(count - 1);
            m.subMeshTriangles[0].Add(count - 5);
            m.subMeshTriangles[0].Add(count - 7);

            m.subMeshTriangles[0].Add(count - 1);
            m.subMeshTriangles[0].Add(count - 7);
            m.subMeshTriangles[0].Add(count - 3);

            // right
            m.subMeshTriangles[0].Add(count - 2);
            m.subMeshTriangles[0].Add(count - 6);
            m.subMeshTriangles[0].Add(count - 5);

            m.subMeshTriangles[0].Add(count - 1);
            m.subMeshTriangles[0].Add(count - 2);
            m.subMeshTriangles[0].Add(count - 5);

            // left
            m.subMeshTriangles[0].Add(count - 6);
            m.subMeshTriangles[0].Add(count - 8);
            m.subMeshTriangles[0].Add(count - 5);

            m.subMeshTriangles[0].Add(count - 5);
            m.subMeshTriangles[0].Add(count - 8);
            m.subMeshTriangles[0].Add(count - 7);

            // front
            m.subMeshTriangles[0].Add(count - 1);
            m.subMeshTriangles[0].Add(count - 4);
            m.subMeshTriangles[0].Add(count - 2);

            m.subMeshTriangles[0].Add(count - 3);
            m.subMeshTriangles[0].Add(count - 4);
            m.subMeshTriangles[0].Add(count - 1);
        }

        return m.ToMesh();
    }

    /// <summary>
    /// Same layout as RailFromSpline, but faces get separate vertices: each rail row adds its four
    /// corners twice, and each tie uses 24 vertices, four per face. The last point uses the
    /// look-back-and-flip scheme of the road builders rather than carrying the last segment on.
    /// </summary>
    public static Mesh FlatShadedRailFromSpline(Vector3[] path, float railSize = 0.2f, float railDistance = 1.6f, float woodDistance = 4f, float woodWidth = 4f, float woodHeight = 0.4f, float woodLength = 1.2f)
    {
        MeshData m = new MeshData();

        Vector3 up = Vector3.up;

        for (int i = 0; i < path.Length; i++)
        {
            var pos = path[i];
            var nextPos = i < path.Length - 1 ? path[i + 1] : path[i - 1];

            var dir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;
            var oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (nextPos - pos)).normalized;

            if (i == path.Length - 1)
            {
                dir = (Quaternion.Euler(0f, 90f, 0f) * (pos - nextPos)).normalized;
                oppositeDir = (Quaternion.Euler(0f, -90f, 0f) * (pos - nextPos)).normalized;
            }

            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f - up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f - up * railSize * 0.5f);

            // This is a second copy of the same four corners. Copy one is used by the top and
            // bottom faces and copy two by the inner and outer sides, so faces that share an edge
            // never share a vertex.
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f - up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f - up * railSize * 0.5f);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            if (i > 0)
            {
                // count - 16 to count - 9 are the previous row's two copies, and count - 8 to
                // count - 1 this row's. A is the top from copy one, B the inner side and C the
                // outer side from copy two, and D the bottom from copy one.
                int count = m.vertices.Count;

                // up

                // A
                m.triangles.Add(count - 16);
                m.triangles.Add(count - 8);
                m.triangles.Add(count - 15);

                m.triangles.Add(count - 8);
                m.triangles.Add(count - 7);
                m.triangles.Add(count - 15);

                //// B                

                m.triangles.Add(count - 12);
                m.triangles.Add(count - 10);
                m.triangles.Add(count - 4);

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 10);
                m.triangles.Add(count - 2);

                //// down

                // C
                m.triangles.Add(count - 9);
                m.triangles.Add(count - 11);
                m.triangles.Add(count - 3);

                m.triangles.Add(count - 1);
                m.triangles.Add(count - 9);
                m.triangles.Add(count - 3);

                // D
                m.triangles.Add(count - 14);
                m.triangles.Add(count - 13);
                m.triangles.Add(count - 6);

                m.triangles.Add(count - 6);
                m.triangles.Add(count - 13);
                m.triangles.Add(count - 5);
            }
        }

        for (int i = 0; i < path.Length; i++)
        {
            var pos = path[i];
            var nextPos = i < path.Length - 1 ? path[i + 1] : path[i - 1];

            // This is the mirrored rail: dir is the -90 degree side, and each triangle below lists
            // the same three vertices in reverse order compared with the first rail.
            var dir = (Quaternion.Euler(0f, -90f, 0f) * (nextPos - pos)).normalized;
            var oppositeDir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;

            if (i == path.Length - 1)
            {
                dir = (Quaternion.Euler(0f, -90f, 0f) * (pos - nextPos)).normalized;
                oppositeDir = (Quaternion.Euler(0f, 90f, 0f) * (pos - nextPos)).normalized;
            }

            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f - up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f - up * railSize * 0.5f);

            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f + up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance - dir * railSize * 0.5f - up * railSize * 0.5f);
            m.vertices.Add(pos + dir * railDistance + dir * railSize * 0.5f - up * railSize * 0.5f);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);
            m.normals.Add(up);

            if (i > 0)
            {
                int count = m.vertices.Count;

                // up

                // A
                m.triangles.Add(count - 16);
                m.triangles.Add(count - 15);
                m.triangles.Add(count - 8);

                m.triangles.Add(count - 8);
                m.triangles.Add(count - 15);
                m.triangles.Add(count - 7);

                //// B                

                m.triangles.Add(count - 12);
                m.triangles.Add(count - 4);
                m.triangles.Add(count - 10);

                m.triangles.Add(count - 4);
                m.triangles.Add(count - 2);
                m.triangles.Add(count - 10);

                //// down

                // C
                m.triangles.Add(count - 9);
                m.triangles.Add(count - 3);
                m.triangles.Add(count - 11);

                m.triangles.Add(count - 1);
                m.triangles.Add(count - 3);
                m.triangles.Add(count - 9);

                // D
                m.triangles.Add(count - 14);
                m.triangles.Add(count - 6);
                m.triangles.Add(count - 13);

                m.triangles.Add(count - 6);
                m.triangles.Add(count - 5);
                m.triangles.Add(count - 13);
            }
        }

        int woodAmount = (int)(CalculatePathLength(path) / woodDistance);

        int index = 0;
        float dis = 0f;

        m.subMeshTriangles.Add(new List<int>());

        for (int i = 0; i < woodAmount; i++)
        {
            if (index >= path.Length - 1)
            {
                break;
            }

            var p = GetPointOnPath(path, dis);

            if (p.item1 == -1)
            {
                break;
            }

            dis += woodDistance;
            index = p.item1;

            var pos = path[index];
            var nextPos = path[index + 1];

            var dir = (Quaternion.Euler(0f, 90f, 0f) * (nextPos - pos)).normalized;

            var offsetDir = (nextPos - pos).normalized;

            pos += offsetDir * p.item3;

            // p1 to p4 go round the start face (top minus-width, top plus-width, bottom
            // plus-width, bottom minus-width); p5 to p8 go round the end face, woodLength further
            // along, in the same order.
            var p1 = pos - dir * woodWidth * 0.5f + up * woodHeight * 0.5f - up * railSize;
            var p2 = pos + dir * woodWidth * 0.5f + up * woodHeight * 0.5f - up * railSize;
            var p3 = pos + dir * woodWidth * 0.5f - up * woodHeight * 0.5f - up * railSize;
            var p4 = pos - dir * woodWidth * 0.5f - up * woodHeight * 0.5f - up * railSize;

            var p5 = pos - dir * woodWidth * 0.5f + up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize;
            var p6 = pos + dir * woodWidth * 0.5f + up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize;
            var p7 = pos + dir * woodWidth * 0.5f - up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize;
            var p8 = pos - dir * woodWidth * 0.5f - up * woodHeight * 0.5f + offsetDir * woodLength - up * railSize;

            int count = m.vertices.Count;

            // The list holds six groups of four: the start face, the minus-width side, the top,
            // the bottom, the plus-width side and the end face. Each group is ordered so that
            // triangles (3, 0, 1) and (3, 1, 2) within it cover the face.
            m.vertices.AddRange(new Vector3[]
            {
                p1, p2, p3, p4,
                p8, p5, p1, p4,
                p5, p6, p2, p1,
                p7, p8, p4, p3,
                p6, p7, p3, p2,
                p8, p7, p6, p5
            });

            for (int f = 0; f < 24; f++)
            {
                m.normals.Add(up);
            }

            // Group k uses count + 4k to count + 4k + 3 with the same two-triangle pattern, giving
            // 12 triangles per tie.
            m.subMeshTriangles[0].AddRange(new int[]
            {
                count + 3, count + 0, count + 1,
                count + 3, count + 1, count + 2,

                count + 3 + 4, count + 4, count + 1 + 4,
                count + 3 + 4, count + 1 + 4, count + 2 + 4,

                count + 3 + 8, count + 8, count + 1 + 8,
                count + 3 + 8, count + 1 + 8, count + 2 + 8,

                count + 3 + 12, count + 12, count + 1 + 12,
                count + 3 + 12, count + 1 + 12, count + 2 + 12,

                count + 3 + 16, count + 16, count + 1 + 16,
                count + 3 + 16, count + 1 + 16, count + 2 + 16,

                count + 3 + 20, count + 20, count + 1
                + 20, count + 3 + 20, count + 1 + 20, count + 2 + 20
            });
        }

        return m.ToMesh();
    }

    /// <summary>
    /// Sums the straight segment lengths; a path of zero or one point gives 0.
    /// </summary>
    private static float CalculatePathLength(Vector3[] path)
    {
        float length = 0f;
        for (int i = 0; i < path.Length - 1; i++)
        {
            length += Vector3.Distance(path[i], path[i + 1]);
        }
        return length;
    }

    /// <summary>
    /// Walks the segments, adding up length, until one passes distance. With segments 3 and 4 long
    /// and distance 5: the first fails (3 &gt; 5 is false), the second holds (7 &gt; 5), giving (1,
    /// 2, 2). The third value is the world distance into that segment. A distance landing exactly
    /// on a joint goes to the next segment at 0, and any distance at or past the total gives (-1,
    /// -1, 0).
    /// </summary>
    private static Tuple<int, int, float> GetPointOnPath(Vector3[] path, float distance)
    {
        float currentDistance = 0f;
        for (int i = 0; i < path.Length - 1; i++)
        {
            float segmentLength = Vector3.Distance(path[i], path[i + 1]);
            if (currentDistance + segmentLength > distance)
            {
                float t = distance - currentDistance;

                return new Tuple<int, int, float>(i, i + 1, t);
            }
            currentDistance += segmentLength;
        }
        return new Tuple<int, int, float>(-1, -1, 0f);
    }

    /// <summary>
    /// Resamples the path every stepDistance along its length, starting at the first point. The
    /// count is truncated, so length 10 with step 3 gives points at 0, 3 and 6 but not 9. The
    /// points lie on the original straight segments.
    /// </summary>
    public static Vector3[] GetPointsOnPath(Vector3[] path, float stepDistance)
    {
        List<Vector3> ps = new List<Vector3>();

        int amount = (int)(CalculatePathLength(path) / stepDistance);

        int index = 0;
        float dis = 0f;

        for (int i = 0; i < amount; i++)
        {
            // index holds the segment of the previous sample; this check and the -1 check below
            // both stop sampling at the end of the path.
            if (index >= path.Length - 1)
            {
                break;
            }

            var p = GetPointOnPath(path, dis);

            if (p.item1 == -1)
            {
                break;
            }

            dis += stepDistance;
            index = p.item1;

            var pos = path[index];
            pos += (path[index + 1] - pos).normalized * p.item3;

            ps.Add(pos);
        }

        return ps.ToArray();
    }
}

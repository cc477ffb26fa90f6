/*
 * Cuts a river across the terrain. It plans an A* path over a grid of random-cost nodes, from a
 * random point in the first x column to one in the last. It then lowers each path vertex and its
 * neighbours to -0.5 and reports -0.5 as the new minimum.
 */
using AncientWarfare3;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates a river in the terrain
/// </summary>
public class RiverGenerator : WaterGenerator
{
    public RiverGenerator(int seed, int size) : base (seed, size)
    {
    }

    public override void Generate(ref List<Vector3> verts, ref float min)
    {
        const float height = -0.5f;

        //Generate nodes
        AStar.Node[,] nodes = new AStar.Node[size, size];

        for (int x = 0; x < nodes.GetLength(0); x++)
        {
            for (int z = 0; z < nodes.GetLength(1); z++)
            {
                // Integer Random.Range excludes the top value, so costs run from 0 to 199 and each
                // river winds differently.
                nodes[x, z] = new AStar.Node(x, z, UnityEngine.Random.Range(0, 200));
            }
        }

        AStar aStar = new AStar(nodes);

        //Generate path
        int startX = 0;
        int startZ = UnityEngine.Random.Range(0, size);
        int endX = size - 1;
        int endZ = UnityEngine.Random.Range(0, size);

        Vector2[] path = aStar.GetPath2D(nodes[startX, startZ], nodes[endX, endZ]);

        Vector3 v3 = new Vector3(0, 0, 0);

        for(int i = 0; i < path.Length; i++)
        {
            int index = (int)path[i].x * size + (int)path[i].y;
            v3 = verts[index];
            v3.y = height;
            verts[index] = v3;

            for(int j = 0; j < verts.Count; j++)
            {
                // A squared distance under 8 means within about 2.83 units, measured in 3D from
                // the already lowered point; every vertex is scanned for each path point.
                if ((v3 - verts[j]).sqrMagnitude < 8)
                {
                    Vector3 v = verts[j];
                    v.y = height;
                    verts[j] = v;
                }
            }
        }

        min = height;
    }
}

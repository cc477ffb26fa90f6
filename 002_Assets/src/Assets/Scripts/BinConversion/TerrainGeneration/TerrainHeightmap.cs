/*
 * Stores terrain heights taken from a mesh vertex list in a flat array and answers height queries
 * in world units, where the grid is scaled by 3. The constructor also measures the share of water
 * vertices and fills a (size + 1) square grid of ship pathfinding nodes, with penalties by depth.
 * GetHeight, GetExactHeight and SetHeight all index the array as x * (size + 1) + z, so the
 * vertices must form a (size + 1) by (size + 1) grid ordered by x, then z.
 */
using System.Collections.Generic;
using UnityEngine;
using AncientWarfare3.ShipMovement;

[System.Serializable]
public class TerrainHeightmap : System.ICloneable
{
    private float[] heights;
    private int size;
    private int scale;

    private float waterAmountPercentage;
    public float WaterAmountPercentage
    {
        get
        {
            return waterAmountPercentage;
        }
    }

    public int Size
    {
        get
        {
            return size;
        }
    }

    public Node2D[,] shipNodes;

    public TerrainHeightmap(List<Vector3> verts, int size)
    {
        scale = 3;
        heights = new float[verts.Count];
        shipNodes = new Node2D[size + 1, size + 1];
        int waterCount = 0;
        float height = 0;
        float x = 0, z = 0;

        for (int i = 0; i < heights.Length; i++)
        {
            // Heights are scaled by 3 before every threshold below, so a vertex at y = -1 stores
            // -3 and counts as ship water.
            height = verts[i].y * scale;
            heights[i] = height;
            if (height <= -0.2f)
            {
                waterCount++;
            }

            //Pathfinding
            //Ship area
            if (height <= -3)
            {
                //Water
                x = verts[i].x;
                z = verts[i].z;
                // The node stores its position in world units (grid coordinate × 3), while the
                // array index is the raw grid coordinate, truncated by the int cast.
                shipNodes[(int)x, (int)z] = new Node2D(x * scale, z * scale, true);

                //Near Island
                if (height >= -9)
                {
                    // Water between -9 and -3 gets a small penalty, while deeper water keeps the
                    // node's default.
                    shipNodes[(int)x, (int)z].staticPenalty = 500;
                }
            }
            else
            {
                x = verts[i].x;
                z = verts[i].z;
                shipNodes[(int)x, (int)z] = new Node2D(x * scale, z * scale, true);
                // Every node above -3 gets the heavy penalty, and those above -1.55 are also
                // marked as coast.
                shipNodes[(int)x, (int)z].staticPenalty = 2500;

                if (height > -1.55f)
                {
                    shipNodes[(int)x, (int)z].isCoast = true;
                }
            }
        }

        // Example: 30 of 100 vertices at or below -0.2 give 0.3. An empty vertex list gives 0 / 0,
        // which is NaN.
        this.waterAmountPercentage = (float)waterCount / heights.Length;
        this.size = size;
    }

    public TerrainHeightmap() { }

    public float GetHeight(float x, float z)
    {
        // Rounds to the nearest grid point. Example with size 100: x = 7.4 gives 2.47, which
        // rounds to 2, and z = 4.6 gives 1.53, which rounds to 2, so the index is 2 × 101 + 2 =
        // 204.
        return heights[Mathp.RoundToInt(x / scale) * (size + 1) + Mathp.RoundToInt(z / scale)];
    }

    public float GetExactHeight(float x, float z)
    {
        int x1 = Mathp.FloorToInt(x / scale);
        int x2 = Mathp.CeilToInt(x / scale);
        int z1 = Mathp.FloorToInt(z / scale);
        int z2 = Mathp.CeilToInt(z / scale);

        float height11 = heights[x1 * (size + 1) + z1];
        float height21 = heights[x2 * (size + 1) + z1];
        float height12 = heights[x1 * (size + 1) + z2];
        float height22 = heights[x2 * (size + 1) + z2];

        // Bilinear blend of the four surrounding grid heights. Example: x / scale = 2.25 weights
        // column 3 by 0.25 and column 2 by 0.75. On an exact grid point, floor and ceil match, so
        // the corners coincide.
        float xLerp = (x / scale) - x1;
        float zLerp = (z / scale) - z1;

        float h1 = height11 + (height21 - height11) * xLerp;
        float h2 = height12 + (height22 - height12) * xLerp;

        return h1 + (h2 - h1) * zLerp;
    }

    public void SetHeight(Vector3 pos, float height)
    {
        heights[Mathp.RoundToInt(pos.x / scale) * (size + 1) + Mathp.RoundToInt(pos.z / scale)] = height;
    }

    //Clone
    public object Clone()
    {
        float[] heightsCopy = new float[heights.Length];

        for (int i = 0; i < heightsCopy.Length; i++)
        {
            heightsCopy[i] = heights[i];
        }

        // The heights go into a new array, so edits on the clone leave this map unchanged;
        // shipNodes stays null on the clone.
        return new TerrainHeightmap()
        {
            heights = heightsCopy,
            size = size,
            scale = scale,
            waterAmountPercentage = waterAmountPercentage,
            shipNodes = null
        };
    }
}

/*
 * Shapes a square terrain grid into an island basin: vertex i maps to grid cell (i / size, i %
 * size), its height comes from a radial falloff map plus Perlin noise, heights are capped at 0,
 * and the lowest height is written back through min.
 */
using UnityEngine;
using System.Collections.Generic;

public class IslandGenerator : WaterGenerator
{
    private static readonly Vector2 islandSizeRange = new Vector2(0.2f, 0.35f);

    public IslandGenerator(int seed, int size) : base(seed, size)
    { }

    public override void Generate(ref List<Vector3> verts, ref float min)
    {
        float islandSize = UnityEngine.Random.Range(islandSizeRange.x, islandSizeRange.y);
        float[,] falloff = CreateFalloffMap(islandSize);

        int x, z;
        float y = 0;

        // verts must hold no more than size * size entries, since x and z index the falloff map.
        for (int i = 0; i < verts.Count; i++)
        {
            x = i / size;
            z = i - x * size;

            // With size 100 and islandSize 0.3 the centre cell has falloff 2.1, becomes 4.2 and
            // later caps at 0; a cell 50 away has falloff -1.4, doubled twice to -5.6 before noise
            // is added.
            y = falloff[x, z] * 2;
            if (y <= 0)
                y *= 2;
            y += Mathf.PerlinNoise((x + seed) * 0.2f, (z + seed) * 0.2f) * 2;
            if (y > 0)
                y = 0;

            verts[i] = new Vector3(verts[i].x, y, verts[i].z);

            if (verts[i].y < min)
            {
                min = verts[i].y;
            }
        }
    }

    public float[,] CreateFalloffMap(float islandSize)
    {
        float[,] map = new float[size, size];
        float falloffModifier = 7;

        Vector2 mapCenter = new Vector2(size / 2f, size / 2f);

        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                float distanceFromCenter = Vector2.Distance(mapCenter, new Vector2(x, z));
                float falloffValue = (islandSize - (distanceFromCenter / size)) * falloffModifier;
                map[x, z] = falloffValue;
            }
        }

        return map;
    }
}

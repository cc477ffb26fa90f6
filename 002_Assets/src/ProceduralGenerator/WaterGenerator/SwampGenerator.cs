/*
 * Flattens low-noise patches of a water mesh into swamp: each vertex whose seed-shifted Perlin
 * value is below 0.375 drops to height -0.5, and min reports -0.5 even when no vertex was lowered.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwampGenerator : WaterGenerator
{
    public SwampGenerator(int seed, int size) : base(seed, size) { }

    public override void Generate(ref List<Vector3> verts, ref float min)
    {
        for (int i = 0; i < verts.Count; i++)
        {
            float noise = Mathp.Abs(Mathf.PerlinNoise(verts[i].x * 0.0999f + seed, verts[i].z * 0.0999f + seed));
            // For example, noise 0.3 sets y to -0.5, while noise 0.6 leaves the vertex untouched.
            if (noise < 0.375f)
            {
                Vector3 vec = verts[i];
                vec.y = -0.5f;
                verts[i] = vec;
            }
        }
        min = -0.5f;
    }
}

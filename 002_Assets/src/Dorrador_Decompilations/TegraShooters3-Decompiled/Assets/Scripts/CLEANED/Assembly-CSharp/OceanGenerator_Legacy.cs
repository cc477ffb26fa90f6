/*
 * Shapes ocean depth with a rectangular falloff. Each inner vertex gets the falloff value at its
 * grid cell multiplied by one random base depth, plus seeded Perlin noise, so the water is deepest
 * at the centre and rises toward the edges.
 */
using System;
using UnityEngine;

[Obsolete("Use OceanGenerator instead")]
public class OceanGenerator_Legacy : WaterGenerator
{
	private static readonly Vector2 depthRange = new Vector2(-10f, -15f);

	public OceanGenerator_Legacy(int seed, int size)
		: base(seed, size)
	{
	}

	public override void Generate(ref System.Collections.Generic.List<Vector3> verts, ref float min)
	{
		float[,] falloffMap = CreateRectangularFalloffMap();
		min = depthRange.y;
		Vector3 vertex = new Vector3(0f, 0f, 0f);
		float baseDepth = UnityEngine.Random.Range(depthRange.x, depthRange.y);
		for (int i = 0; i < verts.Count; i++)
		{
			int row = i / size;
			int column = i - row * size;
			// Rows and columns 0, 1, size-2 and size-1 are skipped, which leaves a border two
			// cells wide at its original height.
			if (row > 1 && row < size - 2 && column > 1 && column < size - 2)
			{
				vertex = verts[i];
				float height = falloffMap[row, column] * baseDepth;
				if (height <= -0.05f)
				{
					height += Mathf.PerlinNoise((float)(row + seed) * 0.1f, (float)(column + seed) * 0.1f) * 1.5f;
				}
				vertex.y = height;
				verts[i] = vertex;
			}
		}
	}

	public float[,] CreateFalloffMap()
	{
		float falloffStrength = 7f;
		float[,] map = new float[size, size];
		Vector2 center = new Vector2(size / 2f, size / 2f);
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				float distance = Vector2.Distance(center, new Vector2(i, j));
				// The value is 3.5 at the centre and drops by 7 for every size of distance, going
				// negative past half the size; with size 100 and distance 25 it is (0.5 - 0.25) *
				// 7 = 1.75.
				float value = (0.5f - distance / (float)size) * falloffStrength;
				map[i, j] = value;
			}
		}
		return map;
	}

	public float[,] CreateRectangularFalloffMap()
	{
		float[,] map = new float[size, size];
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				// One minus the larger of the two axis distances from the centre, each normalised
				// to 0..1: 1 at the centre and close to 0 at the edges. With size 10, i 5 and j 2,
				// the distances are 0 and 0.6, which gives 0.4.
				float value = 1f - Mathf.Max(Mathf.Abs((float)i / (float)size * 2f - 1f), Mathf.Abs((float)j / (float)size * 2f - 1f));
				map[i, j] = value;
			}
		}
		return map;
	}
}

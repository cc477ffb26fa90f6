/*
 * Sets ocean floor depth: every vertex gets one shared random base depth between -10 and -15, plus
 * Perlin noise of up to 1.5 sampled at its seed-offset row and column, and min is set to -15.
 */
using UnityEngine;

public class OceanGenerator : WaterGenerator
{
	private static readonly Vector2 depthRange = new Vector2(-10f, -15f);

	public OceanGenerator(int seed, int size)
		: base(seed, size)
	{
	}

	public override void Generate(ref System.Collections.Generic.List<Vector3> verts, ref float min)
	{
		min = depthRange.y;
		Vector3 vertex = new Vector3(0f, 0f, 0f);
		float baseDepth = Random.Range(depthRange.x, depthRange.y);
		for (int i = 0; i < verts.Count; i++)
		{
			// Vertices are indexed row by row across a grid that is size wide; with size 4, index
			// 9 is row 2, column 1.
			int row = i / size;
			int column = i - row * size;
			vertex = verts[i];
			float height = baseDepth;
			if (height <= -0.05f)
			{
				height += Mathf.PerlinNoise((float)(row + seed) * 0.1f, (float)(column + seed) * 0.1f) * 1.5f;
			}
			vertex.y = height;
			verts[i] = vertex;
		}
	}
}

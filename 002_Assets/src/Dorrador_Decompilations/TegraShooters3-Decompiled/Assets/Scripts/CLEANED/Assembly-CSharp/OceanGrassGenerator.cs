/*
 * Grass generator that passes every setting to GrassGenerator unchanged and only marks its grass
 * as underwater.
 */
using UnityEngine;

public class OceanGrassGenerator : GrassGenerator
{
	public OceanGrassGenerator(TerrainSize terrainSize, int amount, TerrainHeightType height, bool detectObstacles, bool addCollider, Material overrideMaterial)
		: base(terrainSize, amount, height, detectObstacles, addCollider, overrideMaterial)
	{
		isUnderwater = true;
	}
}

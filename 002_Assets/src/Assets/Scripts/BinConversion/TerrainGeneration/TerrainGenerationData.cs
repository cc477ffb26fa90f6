/*
 * Carries the choices for generating one terrain: height and terrain type, size, cloud, water and
 * fog amounts, vegetation and weather switches, time and seed. It also carries optional
 * custom-terrain data, namely heightmap control points, roads and a tree-free area. The short
 * constructor is for purely generated terrain and leaves the custom fields null; the long one
 * chains to it and then fills them in.
 */
using MELDEVEX.BinConversion;
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class TerrainGenerationData
{
    public TerrainHeightType heightType;
    public TerrainType terrainType;
    public TerrainSize terrainSize;
    public CloudAmount cloudAmount;
    public WaterAmount waterAmount;
    public FogAmount fogAmount;

    //Vegetation
    public bool placeGrass;
    public bool placeRocks;
    public bool placeTrees;

    //Environment
    public bool weather;
    public float time;

    //General
    public int seed;

    //Custom terrains
    //Heightmap control points
    public CustomBattleData.CustomTerrainData.HeightmapPoint[] points;

    //Roads
    public List<CustomBattleData.CustomTerrainData.RoadData> roads;

    //No trees area (for testing terrain with vehicles)
    public CustomBattleData.CustomTerrainData.NonTreeArea nonTreeArea;

    /// <summary>
    /// The three custom-terrain fields end up null here, so an instance built this way has no
    /// control points, roads or tree-free area.
    /// </summary>
    public TerrainGenerationData(TerrainHeightType heightType, TerrainType terrainType, TerrainSize terrainSize, CloudAmount cloudAmount, WaterAmount waterAmount, FogAmount fogAmount, bool placeGrass, bool placeRocks, bool placeTrees, bool weather, float time, int seed)
    {
        this.heightType = heightType;
        this.terrainType = terrainType;
        this.terrainSize = terrainSize;
        this.cloudAmount = cloudAmount;
        this.waterAmount = waterAmount;
        this.fogAmount = fogAmount;
        this.placeGrass = placeGrass;
        this.placeRocks = placeRocks;
        this.placeTrees = placeTrees;
        this.weather = weather;
        this.time = time;
        this.seed = seed;

        this.points = null;
        this.roads = null;
        this.nonTreeArea = null;      
    }

    /// <summary>
    /// The chained call runs first and nulls the custom fields, then this body sets them; passing
    /// null for any of them leaves it null.
    /// </summary>
    public TerrainGenerationData(TerrainHeightType heightType, TerrainType terrainType, TerrainSize terrainSize, CloudAmount cloudAmount, WaterAmount waterAmount, FogAmount fogAmount, bool placeGrass, bool placeRocks, bool placeTrees, bool weather, float time, int seed, CustomBattleData.CustomTerrainData.HeightmapPoint[] points, List<CustomBattleData.CustomTerrainData.RoadData> roads, CustomBattleData.CustomTerrainData.NonTreeArea nonTreeArea) : this (heightType,  terrainType,  terrainSize,  cloudAmount,  waterAmount,  fogAmount,  placeGrass,  placeRocks,  placeTrees,  weather,  time,  seed)
    {
        this.points = points;
        this.roads = roads;
        this.nonTreeArea = nonTreeArea;
    }
}

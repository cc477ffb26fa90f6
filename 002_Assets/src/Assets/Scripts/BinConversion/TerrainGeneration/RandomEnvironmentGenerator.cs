/*
 * GenerateTerrain does all the building in one pass. It picks the environment data for the terrain
 * type and seeds UnityEngine.Random. It then builds a (size + 1) square grid of heights in mesh
 * units, lowers it with a water generator or the beach slope, and applies the editor's points and,
 * at runtime, the trench holes. That grid is published as CurrentHeightmap before the meshes,
 * objects, sound and lighting are built on it. Every child mesh sits under the terrain object
 * scaled by scale, so it is in grid units. SetupLighting reads the environment stored by the last
 * generation, and SetFakeTerrain replaces the shared heightmap for editors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Builds the battle's terrain from the terrain data and seed: the heights (RandomEnvironmentNoise, the water generators,
/// the edited points), the terrain mesh, the ground around it, water, vegetation, clouds, roads, sound and lighting
/// </summary>
public class RandomEnvironmentGenerator : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points to this generator, so
    /// destroying an older one does not clear a newer one.
    /// </summary>
    public static RandomEnvironmentGenerator Instance { get; private set; }
    /// <summary>
    /// Replaced by every GenerateTerrain and SetFakeTerrain call; built from vertices in mesh
    /// units.
    /// </summary>
    public static TerrainHeightmap CurrentHeightmap { get; private set; }

    //One per TerrainType, in the order of the enum
    public RandomEnvironmentData[] environments;
    public GameObject[] cloudPrefabs;
    public Light sun;
    public Transform skyDome;
    public bool useSkyDome = true;

    /// <summary>
    /// The time as passed to SetupLighting, kept even when the environment overrides it with
    /// fixedTime.
    /// </summary>
    public float currentTime;
    //Land, water and too steep parts of the terrain, for the navigation generation
    public MeshCollider[] navigationMeshColliders;
    /// <summary>
    /// Cleared on every generation and refilled with the MeshColliders under the ice floes; stays
    /// empty when the water is not ice.
    /// </summary>
    public List<MeshCollider> editorIceColliders = new List<MeshCollider>();
    /// <summary>
    /// Raised at the very end of GenerateTerrain, after lighting is set up.
    /// </summary>
    public event Action onTerrainCreated;

    public TerrainSize CurrentTerrainSize { get; private set; }
    public bool CurrentIsLava { get; private set; }

    //World height of the water surface; the terrain mesh is scaled by scale
    private const float waterLevel = -0.5f;
    /// <summary>
    /// World heights divide by this to become mesh heights: the water plane sits at local y -0.5 /
    /// 3, about -0.167, which is -0.5 in the world.
    /// </summary>
    private const int scale = 3;

    /// <summary>
    /// Null until the first GenerateTerrain, so SetupLighting falls back to the first environment.
    /// </summary>
    private RandomEnvironmentData current;
    /// <summary>
    /// Instantiated at most once per generation by SetupLighting and later only switched on or off.
    /// </summary>
    private GameObject weatherObject;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private RandomEnvironmentData GetEnvironment(TerrainType type)
    {
        // A missing array, a too short array or an empty slot gives a default
        // RandomEnvironmentData, so later reads of current need no null checks; Ocean (6) needs at
        // least seven entries.
        return environments != null && (int)type < environments.Length && environments[(int)type] != null ? environments[(int)type] : new RandomEnvironmentData();
    }

    //Runtime: the terrain of the battle itself, with navigation colliders and animals; else a preview (editor, loading)
    public GameObject GenerateTerrain(TerrainGenerationData data, bool runtime)
    {
        current = GetEnvironment(data.terrainType);
        CurrentTerrainSize = data.terrainSize;
        CurrentIsLava = current.waterIsLava;
        // Gravity is a global physics setting, so it stays in effect until another terrain is
        // generated.
        Physics.gravity = new Vector3(0f, current.gravity, 0f);
        // Seeding Unity's global generator makes the later Random.Range calls, such as animal
        // placement, repeat for the same seed.
        Random.InitState(data.seed);
        // The enum value is the cell count: Default gives 100 cells and 101 vertices a side, 10201
        // vertices in all.
        int size = (int)data.terrainSize, n = size + 1;

        //World heights of the height type at the grid points, then the water (in mesh units, as the water generators work)
        RandomEnvironmentNoise noise = new RandomEnvironmentNoise(data.seed, data.heightType);
        // Divided by scale because the terrain object is scaled up by it again.
        List<Vector3> verts = Grid(size, (x, z) => noise.GetHeight(x, z) / scale);
        // The Ocean and IceOcean types always get the ocean generator, whatever waterAmount says.
        bool ocean = data.terrainType == TerrainType.Ocean || data.terrainType == TerrainType.IceOcean || data.waterAmount == WaterAmount.Ocean;
        // current.noWater overrides every water amount; None and Beach get no generator here.
        WaterGenerator water = current.noWater ? null : ocean ? new OceanGenerator(data.seed, n) : data.waterAmount == WaterAmount.River ? new RiverGenerator(data.seed, n)
            : data.waterAmount == WaterAmount.Swamp ? new SwampGenerator(data.seed, n) : data.waterAmount == WaterAmount.Island ? (WaterGenerator)new IslandGenerator(data.seed, n) : null;
        // The generator may lower min, but it is computed again over all final heights below.
        float min = float.MaxValue;
        if (water != null)
        {
            water.Generate(ref verts, ref min);
        }
        else if (data.waterAmount == WaterAmount.Beach && !current.noWater)
        {
            //The last third along z sinks into the sea
            for (int i = 0; i < verts.Count; i++)
            {
                // Example with size 100: z 80 gives (0.8 - 0.65) * 30 = 4.5, so that vertex goes
                // to at most -4.5; z 65 gives 0, and the far edge z 100 gives 10.5. Mathf.Min
                // keeps points that are already lower.
                float depth = (verts[i].z / size - 0.65f) * 30f;
                verts[i] = new Vector3(verts[i].x, depth > 0f ? Mathf.Min(verts[i].y, -depth) : verts[i].y, verts[i].z);
            }
        }

        //The heights edited in the editor over the generated ones
        float[] rootHeights = new float[verts.Count];
        // Copied after water but before the editor points and holes, so CustomTerrain receives the
        // purely generated heights.
        for (int i = 0; i < verts.Count; i++)
        {
            rootHeights[i] = verts[i].y;
        }
        if (data.points != null)
        {
            foreach (CustomBattleData.CustomTerrainData.HeightmapPoint p in data.points)
            {
                // Out of range indexes are ignored, and a later point with the same index
                // overwrites an earlier one; the height is written as it is into the mesh-unit
                // grid.
                if (p.index >= 0 && p.index < verts.Count)
                {
                    verts[p.index] = new Vector3(verts[p.index].x, p.height, verts[p.index].z);
                }
            }
        }
        // Holes are cut after this, so they never lower min or cause the water plane.
        foreach (Vector3 v in verts)
        {
            min = Mathf.Min(min, v.y);
        }
        //The battle's terrain holes (trenches) cut as CustomTerrain.CutHole cuts them; the editor cuts its own once placed
        if (runtime)
        {
            foreach (TerrainHole hole in TerrainHole.Instances)
            {
                for (int i = 0; i < verts.Count; i++)
                {
                    // The area test runs in world units (vertex times scale) and the hole floor is
                    // turned back into mesh units: a hole at y 0 with depth 3 gives a mesh height
                    // of -1.
                    if (hole.AreaContainsPoint(verts[i] * scale))
                    {
                        verts[i] = new Vector3(verts[i].x, (hole.transform.position.y - hole.depth) / scale, verts[i].z);
                    }
                }
            }
        }
        // At runtime this heightmap already contains the holes, so height queries see the
        // trenches.
        CurrentHeightmap = new TerrainHeightmap(verts, size);

        //Terrain mesh: cell (x, z) has the triangles (v, v + 1, v + n) and (v + n, v + 1, v + n + 1)
        int[] triangles = new int[size * size * 6];
        for (int x = 0, t = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++, t += 6)
            {
                // The index follows the Grid order; with size 100, cell (0, 0) gives the triangles
                // (0, 1, 101) and (101, 1, 102), wound so that their normals point up.
                int v = x * n + z;
                triangles[t] = v;
                triangles[t + 1] = triangles[t + 4] = v + 1;
                triangles[t + 2] = triangles[t + 3] = v + n;
                triangles[t + 5] = v + n + 1;
            }
        }
        GameObject terrain = new GameObject("Terrain");
        terrain.tag = "TerrainPlane";
        terrain.layer = LayerMask.NameToLayer("TerrainPlane");
        // From here on every child mesh is in grid units and is tripled in the world.
        terrain.transform.localScale = Vector3.one * scale;
        Mesh mesh = new Mesh();
        mesh.vertices = verts.ToArray();
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        terrain.AddComponent<MeshFilter>().sharedMesh = mesh;
        terrain.AddComponent<MeshRenderer>().sharedMaterial = current.terrainMaterial;
        terrain.AddComponent<MeshCollider>().sharedMesh = mesh;
        CustomTerrain customTerrain = terrain.AddComponent<CustomTerrain>();
        customTerrain.size = data.terrainSize;
        customTerrain.min = min;
        customTerrain.SetRootHeights(rootHeights);

        //Ground around the battlefield: a ring from the border vertices out to three times the size, the solver pairs its inner vertices with the terrain's
        MeshData ground = new MeshData();
        customTerrain.worldGroundVertSolver = new List<Tuple<int, int>>();
        Vector3 centre = new Vector3(size * 0.5f, 0f, size * 0.5f);
        // The loop walks the border once around: side 0 along z = 0 with x rising, side 1 along x
        // = size, side 2 along z = size with x falling and side 3 along x = 0. With size 100, i =
        // 150 is side 1, k = 50, the point (100, 50).
        for (int i = 0; i < 4 * size; i++)
        {
            int side = i / size, k = i % size;
            int x = side == 0 ? k : side == 1 ? size : side == 2 ? size - k : 0;
            int z = side == 0 ? 0 : side == 1 ? k : side == 2 ? size : size - k;
            // Each border point owns ground vertices 2i (inner) and 2i + 1 (outer); the modulo
            // makes the last segment join vertex 0 and close the ring.
            int a = 2 * i, b = 2 * ((i + 1) % (4 * size));
            // Records which terrain vertex each inner ground vertex copies.
            customTerrain.worldGroundVertSolver.Add(new Tuple<int, int>(a, x * n + z));
            // Pushed away from the centre three times as far: with size 100, the corner (0, 0)
            // goes to (-100, 0, -100); the outer edge keeps the border height.
            Vector3 outer = centre + (new Vector3(x, 0f, z) - centre) * 3f;
            outer.y = verts[x * n + z].y;
            ground.vertices.Add(verts[x * n + z]);
            ground.vertices.Add(outer);
            // Two triangles fill the strip between this border point and the next.
            ground.triangles.AddRange(new int[] { a, b, a + 1, b, b + 1, a + 1 });
        }
        customTerrain.worldGround = Child(terrain, "WorldGround", ground.ToMesh(), current.terrainMaterial);
        customTerrain.worldCollider = customTerrain.worldGround.gameObject.AddComponent<MeshCollider>();
        customTerrain.worldCollider.sharedMesh = customTerrain.worldGround.sharedMesh;

        // -0.05 in mesh units is -0.15 in the world, so only terrain reaching that low gets the
        // water plane.
        if (min <= -0.05f)
        {
            GenerateWater(terrain, data.terrainType);
        }

        //Vegetation (ice floes and rocks on them on ice), more on a larger terrain
        int areaFactor = size * size / 10000;
        // Null when no non-tree area is given or it is empty.
        bool[,] nonTreeArea = data.nonTreeArea != null && data.nonTreeArea.Size > 0 ? data.nonTreeArea.ToBool2DArray() : null;
        EnvironmentObstacle[] obstacles = EnvironmentObstacle.Instances.ToArray();
        FullEnvironmentObstacle[] fullObstacles = FullEnvironmentObstacle.Instances.ToArray();
        TerrainSize ts = data.terrainSize;
        TerrainHeightType ht = data.heightType;
        // Skips the generator when the environment has no prefabs of that kind.
        void Place(ObjectGenerator generator, RandomEnvironmentData.EnvironmentObject[] prefabs)
        {
            if (prefabs != null && prefabs.Length > 0)
            {
                generator.GenerateObjects(terrain, ref verts, ref prefabs, ref obstacles, ref fullObstacles, ref nonTreeArea);
            }
        }
        editorIceColliders.Clear();
        // On ice the tree prefabs become floes and rocks go only onto floes; grass and the other
        // collections are not placed.
        if (current.waterIsIce)
        {
            GameObject ice = new GameObject("IceFloes");
            ice.transform.SetParent(terrain.transform, false);
            List<IceFloe> floes = new List<IceFloe>();
            RandomEnvironmentData.EnvironmentObject[] objects = current.treeObjects;
            if (data.placeTrees && objects != null && objects.Length > 0)
            {
                new IceFloeGenerator(ts, current.treeAmount * areaFactor, ht, true, true, false, !runtime, false, current.overrideTreeMaterial, "IceFloe", "TerrainPlane").GenerateObjects(ref floes, ice, ref objects);
            }
            objects = current.stoneObjects;
            if (data.placeRocks && floes.Count > 0 && objects != null && objects.Length > 0)
            {
                new IceFloeRockGenerator(ts, current.stoneAmount * areaFactor, ht, true, true, true, !runtime, false, current.overrideStoneMaterial, "Stone", "Untagged").GenerateObjects(floes, ice, ref objects);
            }
            editorIceColliders.AddRange(ice.GetComponentsInChildren<MeshCollider>());
        }
        else
        {
            if (data.placeGrass)
            {
                Place(new GrassGenerator(ts, current.grassAmount * areaFactor, ht, true, false, current.overrideGrassMaterial), current.grassObjects);
            }
            if (data.placeRocks)
            {
                Place(new ObjectGenerator(ts, current.stoneAmount * areaFactor, ht, true, true, true, !runtime, false, current.overrideStoneMaterial, "Stone"), current.stoneObjects);
            }
            if (data.placeTrees)
            {
                Place(new ObjectGenerator(ts, current.treeAmount * areaFactor, ht, true, true, true, !runtime, false, current.overrideTreeMaterial, "Tree"), current.treeObjects);
                // The other collections are placed only when trees are placed.
                foreach (RandomEnvironmentData.EnvironmentObjectCollection c in current.others ?? new RandomEnvironmentData.EnvironmentObjectCollection[0])
                {
                    Place(c.useFoliageSystem ? new GrassGenerator(ts, c.amountToPlace * areaFactor, ht, c.detectObstacles, c.addCollider, c.overrideMaterial)
                        : new ObjectGenerator(ts, c.amountToPlace * areaFactor, ht, c.detectObstacles, true, c.addCollider, !runtime, false, c.overrideMaterial), c.objectPrefabs);
                }
            }
        }

        // Roads with fewer than two points are skipped.
        if (data.roads != null)
        {
            foreach (CustomBattleData.CustomTerrainData.RoadData road in data.roads)
            {
                if (road.points != null && road.points.Count > 1)
                {
                    DrawRoad(road).transform.SetParent(terrain.transform);
                }
            }
        }

        if (!current.noClouds && cloudPrefabs != null && cloudPrefabs.Length > 0)
        {
            GameObject clouds = new GameObject("Clouds");
            clouds.transform.SetParent(terrain.transform, false);
            // Weather picks the dark cloud material only when the environment darkens with
            // weather.
            new CloudGenerator(cloudPrefabs, data.terrainSize, data.cloudAmount, clouds.transform, data.weather && current.weatherDarkensEnvironment ? current.darkCloudMaterial : current.cloudMaterial, data.seed).Generate();
            customTerrain.clouds = new GameObject[] { clouds };
        }

        AddSound(customTerrain, current.ambientEffect, current.ambientVolume);
        // The weather sound follows the same test as the weather in SetupLighting.
        if (data.weather && !current.noWeather)
        {
            AddSound(customTerrain, current.weatherEffect, current.weatherVolume);
        }

        // Stays null for previews; only the runtime branch fills it.
        navigationMeshColliders = null;
        if (runtime)
        {
            //Triangles under water, too steep (over 55 degrees) or walkable land
            List<int>[] parts = { new List<int>(), new List<int>(), new List<int>() };
            for (int i = 0; i < triangles.Length; i += 3)
            {
                Vector3 a = verts[triangles[i]], b = verts[triangles[i + 1]], c = verts[triangles[i + 2]];
                // Index 1 (water) when the highest corner is at or below waterLevel in the world;
                // else index 2 (steep) when the face normal's y is below 0.5736, the cosine of 55
                // degrees; else index 0 (land). The angle is measured in mesh units, which is fine
                // because the scale is uniform.
                parts[Mathf.Max(a.y, b.y, c.y) * scale <= waterLevel ? 1 : Vector3.Cross(b - a, c - a).normalized.y < 0.5736f ? 2 : 0].AddRange(new int[] { triangles[i], triangles[i + 1], triangles[i + 2] });
            }
            navigationMeshColliders = new MeshCollider[3];
            for (int i = 0; i < 3; i++)
            {
                Mesh part = new Mesh();
                // All three parts share the full vertex array and differ only in their triangles.
                part.vertices = mesh.vertices;
                part.triangles = parts[i].ToArray();
                GameObject g = new GameObject("NavigationCollider");
                g.transform.SetParent(terrain.transform, false);
                navigationMeshColliders[i] = g.AddComponent<MeshCollider>();
                navigationMeshColliders[i].sharedMesh = part;
            }

            //Animals on land, in the water or in the air
            foreach (RandomEnvironmentData.AnimalSpawnData animal in current.animals ?? new RandomEnvironmentData.AnimalSpawnData[0])
            {
                // The integer Range excludes its upper bound, hence the + 1; positions rejected
                // below are not retried, so fewer animals may appear.
                for (int i = Random.Range(animal.minAmountToPlace, animal.maxAmountToPlace + 1); i > 0 && animal.prefab != null; i--)
                {
                    // Drawn over the whole grid in world units, then raised onto the terrain by
                    // the heightmap.
                    Vector3 p = new Vector3(Random.Range(0f, size), 0f, Random.Range(0f, size)) * scale;
                    p.y = CurrentHeightmap.GetExactHeight(p.x, p.z);
                    // Ground at or below -0.2 in the world counts as water for placement.
                    bool inWater = p.y <= -0.2f;
                    if (animal.placementType == RandomEnvironmentData.AnimalSpawnData.AnimalPlacementType.Air)
                    {
                        // Air animals fly 30 above the ground or the water surface, whichever is
                        // higher.
                        p.y = Mathf.Max(p.y, waterLevel) + 30f;
                    }
                    else if (inWater != (animal.placementType == RandomEnvironmentData.AnimalSpawnData.AnimalPlacementType.Water))
                    {
                        continue;
                    }
                    Instantiate(animal.prefab, p, Quaternion.Euler(0f, Random.value * 360f, 0f));
                }
            }
        }

        // Cleared so that SetupLighting creates a fresh weather object for this terrain.
        weatherObject = null;
        SetupLighting(data.time, data.fogAmount, data.weather);
        if (onTerrainCreated != null)
        {
            onTerrainCreated();
        }
        return terrain;
    }

    //Water plane reaching over the ground around the battlefield, unless the terrain has water already
    public void GenerateWater(GameObject terrain, TerrainType type)
    {
        RandomEnvironmentData env = GetEnvironment(type);
        CustomTerrain customTerrain = terrain.GetComponent<CustomTerrain>();
        // Returns early when the environment has no water or the terrain already has a water
        // script, for example from the water generators, so the terrain gets at most one such
        // plane.
        if (env.noWater || terrain.GetComponentInChildren<LPWAsset.LowPolyWaterScript>() != null)
        {
            return;
        }
        int size = (int)customTerrain.size;
        Mesh mesh = new Mesh();
        // The quad spans -size to 2 * size, the same extent as the ground ring around the
        // battlefield.
        mesh.vertices = new Vector3[] { new Vector3(-size, 0f, -size), new Vector3(-size, 0f, 2 * size), new Vector3(2 * size, 0f, 2 * size), new Vector3(2 * size, 0f, -size) };
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh.RecalculateNormals();
        MeshFilter water = Child(terrain, "Water", mesh, env.overrideWaterMaterial);
        water.gameObject.layer = LayerMask.NameToLayer("Water");
        water.gameObject.AddComponent<LPWAsset.LowPolyWaterScript>();
        // Divided by scale so that the plane sits at waterLevel in the world.
        water.transform.localPosition = new Vector3(0f, waterLevel / scale, 0f);
        customTerrain.water = water.gameObject;
        customTerrain.waterIsIce = env.waterIsIce;
    }

    //Time 0-1 (sunrise 0.25, noon 0.5, sunset 0.75): sun, ambient light and fog of the current environment, and the weather
    public void SetupLighting(float time, FogAmount fogAmount, bool weather)
    {
        currentTime = time;
        // Before any generation this is the environment of the first terrain type.
        RandomEnvironmentData env = current ?? GetEnvironment(default(TerrainType));
        if (env.overwriteTime)
        {
            time = env.fixedTime;
        }
        weather &= !env.noWeather;
        // Example: time 0.5 gives sin(pi / 2) + 0.35 = 1.35, clamped to 1; time 0.25 gives 0.35;
        // time 0 gives -0.65, clamped to 0. Darkening weather multiplies by 0.6.
        float light = Mathf.Clamp01(Mathf.Sin((time - 0.25f) * 2f * Mathf.PI) + 0.35f) * (weather && env.weatherDarkensEnvironment ? 0.6f : 1f);
        Color sky = env.overwriteEnvironmentColors && env.environmentColors != null && env.environmentColors.Length > 0 ? env.environmentColors[0] : new Color(0.6f, 0.7f, 0.8f);
        Light s = sun != null ? sun : RenderSettings.sun;
        if (s != null)
        {
            // Pitch (time - 0.25) * 360: at 0.25 the sun is level with the horizon, at 0.5 it
            // points straight down.
            s.transform.rotation = Quaternion.Euler((time - 0.25f) * 360f, -30f, 0f);
            s.color = (env.overwriteSunColor ? env.sunColor : Color.white) * light;
        }
        RenderSettings.ambientSkyColor = sky * light;
        // Example: Light fog (1) with weather gives 2 * 0.01 = 0.02 times the multiplier; None
        // without weather gives 0 and turns fog off.
        RenderSettings.fogDensity = ((int)fogAmount + (weather ? 1 : 0)) * 0.01f * env.fogMultiplier;
        RenderSettings.fog = RenderSettings.fogDensity > 0f;
        RenderSettings.fogColor = (env.overwriteFogColor ? env.fogColor : sky) * light;

        // Created once and parented to the current CustomTerrain if there is one; later calls only
        // switch it on or off.
        if (weather && weatherObject == null && env.weatherPrefab != null)
        {
            weatherObject = Instantiate(env.weatherPrefab, CustomTerrain.Instance != null ? CustomTerrain.Instance.transform : null);
        }
        if (weatherObject != null)
        {
            weatherObject.SetActive(weather);
        }
        if (skyDome != null)
        {
            skyDome.gameObject.SetActive(useSkyDome);
        }
    }

    //Editors without a generated terrain: a flat heightmap of the size, the sky dome around the bounds
    public void SetFakeTerrain(Bounds bounds, TerrainSize size)
    {
        CurrentTerrainSize = size;
        // All heights are 0, so height queries return a flat ground.
        CurrentHeightmap = new TerrainHeightmap(Grid((int)size, (x, z) => 0f), (int)size);
        if (skyDome != null)
        {
            skyDome.position = bounds.center;
        }
    }

    //Road type 0 dirt, 1 asphalt, else rails
    public static GameObject DrawRoad(CustomBattleData.CustomTerrainData.RoadData road)
    {
        Vector3[] path = new Vector3[road.points.Count];
        for (int i = 0; i < path.Length; i++)
        {
            path[i] = (Vector3)road.points[i];
        }
        GameObject g = new GameObject("Road");
        bool rail = road.index > 1;
        // The road mesh is built against the TerrainPlane layer, which the generated terrain
        // carries.
        g.AddComponent<MeshFilter>().sharedMesh = rail ? RoadMeshGenerator.FlatShadedRailFromSpline(path) : RoadMeshGenerator.DetailRoadFromSpline(LayerMask.GetMask("TerrainPlane"), path, road.width, road.width + 2f);
        // Rails take two materials, metal then wood; roads take one.
        g.AddComponent<MeshRenderer>().sharedMaterials = rail ? new Material[] { GameManager.RoadRailMetalMaterial, GameManager.RoadRailWoodMaterial }
            : new Material[] { road.index == 0 ? GameManager.RoadDirtMaterial : GameManager.RoadAsphaltMaterial };
        return g;
    }

    //Vertices (x, height, z) of a grid with size cells a side, vertex x * (size + 1) + z
    private static List<Vector3> Grid(int size, Func<float, float, float> height)
    {
        // x in the outer loop and z in the inner one give the index order the triangles and the
        // border ring rely on.
        List<Vector3> verts = new List<Vector3>((size + 1) * (size + 1));
        for (int x = 0; x <= size; x++)
        {
            for (int z = 0; z <= size; z++)
            {
                verts.Add(new Vector3(x, height(x, z), z));
            }
        }
        return verts;
    }

    private static MeshFilter Child(GameObject parent, string name, Mesh mesh, Material material)
    {
        GameObject g = new GameObject(name);
        // Keeping the local transform makes the child inherit the terrain's scale, so its mesh is
        // given in grid units.
        g.transform.SetParent(parent.transform, false);
        g.AddComponent<MeshRenderer>().sharedMaterial = material;
        MeshFilter filter = g.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        return filter;
    }

    private static void AddSound(CustomTerrain terrain, AudioClip clip, float volume)
    {
        if (clip == null)
        {
            return;
        }
        AudioSource source = terrain.gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        // Looped so that the ambient sound plays as long as the terrain exists.
        source.loop = true;
        source.Play();
        // The base volume is stored with the source so that it stays known after the source's
        // volume is changed.
        terrain.audioSources.Add((source, volume));
    }
}

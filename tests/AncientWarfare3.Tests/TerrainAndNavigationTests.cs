/*
 * Builds battle terrain and land navigation outside a running scene and checks them through the
 * calls the battle itself makes. The terrain tests give a RandomEnvironmentGenerator its sky, sun,
 * clouds and environments, generate terrain from TerrainGenerationData, and read the result back
 * through the static current heightmap, which each generation replaces. The navigation tests turn
 * a small height function into a heightmap and run the generator's enumerator to its end. They
 * load the result into the scene's LandMovementSystemManager, then let LandMovementAgent objects
 * request paths and walk them frame by frame through EngineLoop. Every setup calls
 * EngineLoop.Reset before building anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace AncientWarfare3.Tests
{
	// The battle's terrain as CustomBattleRuntime and the editor have RandomEnvironmentGenerator build it.
	public class TerrainGenerationTests
	{
		// The scene's generator with its sky, sun and clouds, one environment per TerrainType.
		static RandomEnvironmentGenerator Generator(out RandomEnvironmentData[] environments)
		{
			EngineLoop.Reset();
			RandomEnvironmentGenerator generator = new GameObject("RandomEnvironmentGenerator").AddComponent<RandomEnvironmentGenerator>();
			// One default RandomEnvironmentData per TerrainType value, in enum order; the tests
			// reach an environment by casting its TerrainType to an index and edit it before
			// generating.
			environments = Enum.GetValues(typeof(TerrainType)).Cast<TerrainType>().Select(t => new RandomEnvironmentData()).ToArray();
			generator.environments = environments;
			generator.cloudPrefabs = new[] { Quad("Cloud") };
			generator.sun = new GameObject("Sun").AddComponent<Light>();
			generator.skyDome = new GameObject("SkyDome").transform;
			return generator;
		}

		// An object of four vertices, so that a combined mesh counts the objects placed.
		internal static GameObject Quad(string name)
		{
			GameObject g = new GameObject(name);
			Mesh mesh = new Mesh();
			// Vertex 0 sits at the object's own origin, so it stays there under any rotation or
			// scale; the object tests use it to find where each placed copy stands.
			mesh.vertices = new[] { Vector3.zero, Vector3.up, Vector3.right, new Vector3(1, 1, 0) };
			mesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
			g.AddComponent<MeshFilter>().sharedMesh = mesh;
			g.AddComponent<MeshRenderer>();
			return g;
		}

		/// <summary>
		/// Only height type, terrain type, water, seed and edited points vary between tests; the
		/// objects flag fills both object switches, and the other options stay fixed.
		/// </summary>
		static TerrainGenerationData Settings(TerrainHeightType height, TerrainType type, WaterAmount water, int seed, bool objects = false, params CustomBattleData.CustomTerrainData.HeightmapPoint[] points)
		{
			return new TerrainGenerationData(height, type, TerrainSize.Default, CloudAmount.Middle, water, FogAmount.Light, false, objects, objects, false, 0.5f, seed, points, null, null);
		}

		// The world heights of the current heightmap at every vertex (3 m apart)
		static float[] Heights()
		{
			TerrainHeightmap map = RandomEnvironmentGenerator.CurrentHeightmap;
			int n = map.Size + 1;
			// Index i maps to row i / n and column i % n, each step 3 m apart; with Size 100, n is
			// 101, so i = 5070 reads the height at x 150 m, z 60 m.
			return Enumerable.Range(0, n * n).Select(i => map.GetHeight(i / n * 3, i % n * 3)).ToArray();
		}

		[Fact]
		public void SameSeedAndSettingsGiveTheSameHeightsAndAnotherSeedOthers()
		{
			RandomEnvironmentGenerator generator = Generator(out _);
			// CustomBattleRuntime: a first terrain without objects, destroyed, then the battle's own
			GameObject first = generator.GenerateTerrain(Settings(TerrainHeightType.Hills, TerrainType.Forest, WaterAmount.River, 1234), false);
			// The heights are copied before the first terrain is destroyed, since the next
			// generation replaces the current heightmap.
			float[] firstHeights = Heights();
			// Unity destroys objects only at the end of a frame, so a frame is run before the
			// battle's terrain is generated.
			UnityEngine.Object.Destroy(first);
			EngineLoop.RunFrame();
			// with a height edited in the editor (in terrain mesh units, a third of a metre)
			const int edited = 50 * 101 + 20;
			// Index 5070 is row 50, column 20; 4 mesh units times the 3 m scale should read back
			// as 12 m.
			GameObject terrain = generator.GenerateTerrain(Settings(TerrainHeightType.Hills, TerrainType.Forest, WaterAmount.River, 1234, false, new CustomBattleData.CustomTerrainData.HeightmapPoint(edited, 4f)), true);
			float[] heights = Heights();

			Assert.Equal(12f, heights[edited]);
			// The same seed must reproduce every other height exactly, so the edit touches only
			// its own vertex.
			Assert.Equal(firstHeights.Where((h, i) => i != edited), heights.Where((h, i) => i != edited));
			// Guards against a flat map, on which the equality above would pass for any seed.
			Assert.True(firstHeights.Max() - firstHeights.Min() > 3f);
			// A 101 × 101 grid means a map Size of 100 cells.
			Assert.Equal(101 * 101, firstHeights.Length);
			CustomTerrain customTerrain = terrain.GetComponent<CustomTerrain>();
			// The newest terrain registers itself as the CustomTerrain instance.
			Assert.Same(customTerrain, CustomTerrain.Instance);
			// RootHeights keeps the generated height in mesh units before the edit, so it matches
			// the first terrain's height divided by 3.
			Assert.Equal(firstHeights[edited] / 3f, customTerrain.RootHeights[edited], 4);
			Vector3[] vertices = terrain.GetComponent<MeshFilter>().sharedMesh.vertices;
			// Mesh vertex heights times the terrain's y scale must give the heightmap's world
			// heights, edited point included.
			Assert.Equal(heights, vertices.Select(v => v.y * terrain.transform.localScale.y).ToArray());

			// Only the seed changes here, and the heights must differ.
			generator.GenerateTerrain(Settings(TerrainHeightType.Hills, TerrainType.Forest, WaterAmount.River, 98765), true);
			Assert.NotEqual(firstHeights, Heights());
		}

		// Water under -0.2 m, the water plane and the navigation's water part, or none of them
		static void AssertWater(bool expected, GameObject terrain, RandomEnvironmentGenerator generator)
		{
			// Four views of water must agree: the heightmap's percentage, some vertex at or below
			// -0.2 m, the terrain's water plane, and triangles in the second navigation collider.
			Assert.Equal(expected, RandomEnvironmentGenerator.CurrentHeightmap.WaterAmountPercentage > 0f);
			Assert.Equal(expected, Heights().Any(h => h <= -0.2f));
			Assert.Equal(expected, terrain.GetComponent<CustomTerrain>().water != null);
			Assert.Equal(expected, generator.navigationMeshColliders[1].sharedMesh.triangles.Length > 0);
		}

		[Fact]
		public void WaterAmountGivesWaterNoneOrAnEnvironmentWithoutWaterGiveNone()
		{
			RandomEnvironmentGenerator generator = Generator(out RandomEnvironmentData[] environments);
			// The desert environment forbids water, so the check below expects none even though
			// the settings ask for a river.
			environments[(int)TerrainType.Desert].noWater = true;
			foreach (WaterAmount water in new[] { WaterAmount.River, WaterAmount.Beach, WaterAmount.Island })
			{
				AssertWater(true, generator.GenerateTerrain(Settings(TerrainHeightType.Plains, TerrainType.Plains, water, 77), true), generator);
			}
			AssertWater(false, generator.GenerateTerrain(Settings(TerrainHeightType.Plains, TerrainType.Plains, WaterAmount.None, 77), true), generator);
			AssertWater(false, generator.GenerateTerrain(Settings(TerrainHeightType.Plains, TerrainType.Desert, WaterAmount.River, 77), true), generator);

			// Beach: the last third along z is sea
			generator.GenerateTerrain(Settings(TerrainHeightType.Flat, TerrainType.Plains, WaterAmount.Beach, 77), true);
			TerrainHeightmap map = RandomEnvironmentGenerator.CurrentHeightmap;
			// On flat Beach terrain, z 30 m (near the start) stays land and z 270 m (in the last
			// third) lies more than 3 m under water.
			Assert.True(map.GetHeight(150, 30) >= 0f && map.GetHeight(150, 270) < -3f);
		}

		[Fact]
		public void ObjectsFollowTheirAmountsAndAreLeftOutWhenSwitchedOff()
		{
			RandomEnvironmentGenerator generator = Generator(out RandomEnvironmentData[] environments);
			// Object amounts and prefabs come from the environment of the chosen TerrainType; each
			// Quad adds 4 vertices to a combined mesh.
			RandomEnvironmentData forest = environments[(int)TerrainType.Forest];
			forest.stoneAmount = 50;
			forest.stoneObjects = new[] { new RandomEnvironmentData.EnvironmentObject { prefab = Quad("Rock") } };
			forest.treeAmount = 80;
			forest.treeObjects = new[] { new RandomEnvironmentData.EnvironmentObject { prefab = Quad("Pine"), randomRotation = true, rYRot = true } };

			// Hills without water: every object finds its place, on the ground; combined into one mesh each
			GameObject terrain = generator.GenerateTerrain(Settings(TerrainHeightType.Hills, TerrainType.Forest, WaterAmount.None, 5, true), true);
			// Gathers the vertices of every child mesh with the given name, across however many
			// combined meshes share it.
			Vector3[] Vertices(string name) => terrain.GetComponentsInChildren<MeshFilter>().Where(f => f.name == name).SelectMany(f => f.sharedMesh.vertices).ToArray();
			// 50 stones × 4 vertices = 200; fewer would mean some stone was left out.
			Assert.Equal(50 * 4, Vertices("Stone").Length);
			Assert.Equal(80 * 4, Vertices("Tree").Length);
			// Each fourth vertex is a tree's origin, which must lie on the terrain's exact height
			// to three decimals despite the random rotation.
			Assert.All(Vertices("Tree").Where((v, i) => i % 4 == 0), origin => Assert.Equal(RandomEnvironmentGenerator.CurrentHeightmap.GetExactHeight(origin.x, origin.z), origin.y, 3));
			// After combining, no copy of the rock or pine prefab remains in the hierarchy.
			Assert.DoesNotContain(terrain.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Rock") || t.name.StartsWith("Pine"));

			// Same seed and settings with objects switched off: no Stone or Tree mesh is built.
			terrain = generator.GenerateTerrain(Settings(TerrainHeightType.Hills, TerrainType.Forest, WaterAmount.None, 5, false), true);
			Assert.DoesNotContain(terrain.GetComponentsInChildren<Transform>(), t => t.name == "Stone" || t.name == "Tree");
		}
	}

	// Land navigation as a battle runs it: data generated over the terrain, the manager serving the agents' path requests.
	public class LandNavigationTests
	{
		// A 60 m square at 1 m (21 x 21 heights 3 m apart), changed where height says; navigation data as
		// CustomBattleRuntime generates it, in the scene's manager
		static LandMovementSystemData Navigation(Func<int, int, float> height, bool vehicles = false)
		{
			EngineLoop.Reset();
			// Vertices go x-major, z inner, 21 × 21; heights are divided by 3 into mesh units, so
			// 30 m becomes 10.
			List<Vector3> vertices = new List<Vector3>();
			for (int x = 0; x <= 20; x++)
				for (int z = 0; z <= 20; z++)
					vertices.Add(new Vector3(x, height(x, z) / 3f, z));
			// 20 cells at 3 m each cover the 60 m passed to the generator below.
			TerrainHeightmap heightmap = new TerrainHeightmap(vertices, 20);
			LandMovementSystemManager manager = new GameObject("LandMovementSystemManager").AddComponent<LandMovementSystemManager>();
			// The vehicle layer, when asked for, gets a 7 m radius against the unit's 0.5 m; each
			// layer is generated from the same heightmap.
			foreach ((LandMovementSystemLayer layer, float radius, float unitHeight) in vehicles ? new[] { (LandMovementSystemLayer.Unit, 0.5f, 3.5f), (LandMovementSystemLayer.Vehicle, 7f, 4.02f) } : new[] { (LandMovementSystemLayer.Unit, 0.5f, 3.5f) })
			{
				var generation = LandMovementSystemGenerator.GenerateNavigationData(layer, 1f, heightmap, 60f, radius, unitHeight, 55f, null, 0.1f);
				// Generation is an enumerator; it is run to its end here, and Current then holds
				// the finished data.
				while (generation.MoveNext()) { }
				manager.AddData(layer, generation.Current.data);
			}
			// Even when vehicles are added, the unit layer's data is what the tests inspect.
			return manager.GetData(LandMovementSystemLayer.Unit);
		}

		// A 30 m wall along x = 30, open at z 51..54
		static float Wall(int x, int z) => x == 10 && z != 17 && z != 18 ? 30f : 1f;

		static LandMovementAgent Agent(Vector3 position, LandMovementSystemLayer layer = LandMovementSystemLayer.Unit)
		{
			GameObject g = new GameObject("Unit");
			g.transform.position = position;
			LandMovementAgent agent = g.AddComponent<LandMovementAgent>();
			agent.agentLayer = layer;
			// A high speed lets the walk finish well within the frame budget in Walk.
			agent.speed = 20f;
			return agent;
		}

		// As a unit's AI: the agent asks for the target, the manager answers in its frame, the agent walks the path.
		// Returns the nodes it stood on.
		static List<LandMovementSystemNode> Walk(LandMovementAgent agent, Vector3 target)
		{
			// The new agent and manager first get some frames to set themselves up before any
			// request.
			EngineLoop.Run(25);
			agent.SetDestination(target);
			// The request is only queued here; the manager answers it on the next frame, which
			// empties the queue.
			Assert.Equal(1, LandMovementSystemManager.Instance.PathQueueAmount);
			List<LandMovementSystemNode> visited = new List<LandMovementSystemNode> { agent.CurrentNode };
			EngineLoop.RunFrame();
			Assert.Equal(0, LandMovementSystemManager.Instance.PathQueueAmount);
			// The loop stops once the agent reports its path finished, or after 2000 frames; a
			// node is recorded only when the agent steps onto a new one.
			for (int frame = 0; frame < 2000 && !agent.FinishedPath; frame++)
			{
				EngineLoop.RunFrame();
				if (agent.CurrentNode != visited[visited.Count - 1])
					visited.Add(agent.CurrentNode);
			}
			return visited;
		}

		/// <summary>
		/// Compares on x and z only, within 0.01 m; height is ignored.
		/// </summary>
		static bool At(LandMovementSystemNode node, float x, float z) => Mathf.Abs(node.worldPos.x - x) < 0.01f && Mathf.Abs(node.worldPos.z - z) < 0.01f;

		[Fact]
		public void AgentsPathLeadsThroughTheGapOfAWallTooSteepToClimb()
		{
			Navigation(Wall);
			LandMovementAgent agent = Agent(new Vector3(5f, 1f, 30f));
			List<LandMovementSystemNode> path = Walk(agent, new Vector3(55f, 1f, 30f));

			Assert.True(At(path[0], 5, 30) && At(path[path.Count - 1], 55, 30));
			Assert.True(agent.FinishedPath);
			Assert.True(Vector3.Distance(new Vector3(55f, 1f, 30f), agent.transform.position) < 0.01f);
			// Each step must go to a node listed among the previous node's neighbours, which hold
			// indices into the nodes array.
			Assert.All(path.Zip(path.Skip(1)), step => Assert.Contains(Array.IndexOf(LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit).nodes, step.Second), step.First.neighbours));
			// Ground is at 1 m and the wall top at 30 m, so no node of the path lies on the wall.
			Assert.All(path, node => Assert.True(node.worldPos.y < 1.01f));
			// The wall stands at x 30 m and is open only at z 51 to 54 m.
			Assert.Contains(path, node => node.worldPos.x == 30f && node.worldPos.z >= 51f && node.worldPos.z <= 54f);
		}

		[Fact]
		public void NoPathWhenTheGapIsBlockedAndTheAreasTellTheSidesApart()
		{
			LandMovementSystemData data = Navigation(Wall);
			LandMovementSystemManager manager = LandMovementSystemManager.Instance;
			// Nodes from x 27 to 33 and z 48 to 57 cover the gap with a margin of one node on each
			// side.
			foreach (LandMovementSystemNode node in data.nodes.Where(n => n.worldPos.x >= 27 && n.worldPos.x <= 33 && n.worldPos.z >= 48 && n.worldPos.z <= 57))
				manager.ForceBlockNode(LandMovementSystemLayer.Unit, Array.IndexOf(data.nodes, node));
			LandMovementAgent agent = Agent(new Vector3(5f, 1f, 30f));

			List<LandMovementSystemNode> path = Walk(agent, new Vector3(55f, 1f, 30f));
			Assert.False(agent.HasPath);
			// With no path the agent never moves, so only its starting node is recorded.
			Assert.Single(path);
			Assert.True(Vector3.Distance(new Vector3(5f, 1f, 30f), agent.transform.position) < 0.01f);

			// Areas are built after blocking, so the two sides of the wall fall into separate
			// areas.
			manager.CreateAreas(LandMovementSystemLayer.Unit);
			LandMovementSystemNode target = manager.GetNearestNode(LandMovementSystemLayer.Unit, new Vector3(55f, 1f, 30f));
			Assert.True(At(target, 55, 30));
			Assert.NotEqual(-1, agent.NodeArea);
			Assert.NotEqual(agent.NodeArea, target.nodeArea);
			Assert.Equal(agent.CurrentNode.nodeArea, agent.NodeArea);
		}

		[Fact]
		public void ShallowWaterCostsSoPathsGoAroundItCarriesWhenItMustAndDeepWaterBlocks()
		{
			// A pond 1.5 m deep at x 6..18, z 6..18: cheaper around
			Navigation((x, z) => x >= 2 && x <= 6 && z >= 2 && z <= 6 ? -1.5f : 1f);
			// The pond spans x and z 6 to 18 m; a walk along z 12 m must go around it, so no node
			// on the path carries a penalty.
			List<LandMovementSystemNode> path = Walk(Agent(new Vector3(3f, 1f, 12f)), new Vector3(21f, 1f, 12f));
			Assert.True(At(path[path.Count - 1], 21, 12));
			Assert.All(path, node => Assert.Equal(0, node.staticPenalty));

			// A ditch 1.5 m deep across the square: waded through
			Navigation((x, z) => x == 10 ? -1.5f : 1f);
			path = Walk(Agent(new Vector3(15f, 1f, 30f)), new Vector3(45f, 1f, 30f));
			Assert.True(At(path[path.Count - 1], 45, 30));
			// Wading 1.5 m of water gives crossing nodes a static penalty of 16.
			Assert.Contains(path, node => node.staticPenalty == 16);

			// 6 m deep: no way over
			Navigation((x, z) => x == 10 ? -6f : 1f);
			LandMovementAgent agent = Agent(new Vector3(15f, 1f, 30f));
			Walk(agent, new Vector3(45f, 1f, 30f));
			// 6 m deep water leaves no walkable node across, so the request finds no path.
			Assert.False(agent.HasPath);
		}

		[Fact]
		public void VehiclesPathsUseTheirLayerKeptFurtherFromTheEdge()
		{
			Navigation((x, z) => 1f, true);
			List<LandMovementSystemNode> unitPath = Walk(Agent(new Vector3(30f, 1f, 30f)), new Vector3(58f, 1f, 30f));
			LandMovementAgent vehicle = Agent(new Vector3(30f, 1f, 30f), LandMovementSystemLayer.Vehicle);
			List<LandMovementSystemNode> vehiclePath = Walk(vehicle, new Vector3(58f, 1f, 30f));

			Assert.True(At(unitPath[unitPath.Count - 1], 58, 30));
			// The unit reaches x 58 m, but the vehicle layer's nearest node lies at x 53 m, its 7
			// m radius inside the 60 m edge.
			Assert.True(At(vehiclePath[vehiclePath.Count - 1], 53, 30));
			// Vehicle paths use only nodes of the vehicle layer, never those of the unit layer.
			Assert.All(vehiclePath, node => Assert.Contains(node, LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Vehicle).nodes));
		}

		[Fact]
		public void DynamicObstacleInTheGapClosesItUntilItMovesOn()
		{
			LandMovementSystemData data = Navigation(Wall);
			// The battle is running (GameManager in the runtime scene, CustomBattleRuntime done loading)
			GameManager.SimulateCustomBattleRuntime();
			CustomBattleRuntime.SimulateLoaded();
			try
			{
				GameObject cart = new GameObject("Cart");
				cart.transform.position = new Vector3(30f, 1f, 52.5f);
				LandMovementDynamicObstacle obstacle = cart.AddComponent<LandMovementDynamicObstacle>();
				obstacle.blockedLayers = new[] { LandMovementSystemLayer.Unit };
				obstacle.shape = LandMovementDynamicObstacle.LandMovementObstacleShape.Cylinder;
				obstacle.radius = 2f;
				obstacle.height = 2f;
				obstacle.applyPenalty = true;
				obstacle.penaltyAmount = 50;
				// Two frames let the obstacle find and mark the nodes it covers.
				EngineLoop.Run(2);

				List<LandMovementSystemNode> blocked = data.nodes.Where(n => n.blockedDynamicObstacleAmount > 0).ToList();
				// Exactly the nodes within 2 m of the cart, its radius, are blocked; this circle
				// spans the whole gap at z 51 to 54 m.
				Assert.Equal(data.nodes.Where(n => (n.worldPos - new Vector3(30f, 1f, 52.5f)).sqrMagnitude <= 4f), blocked);
				Assert.All(blocked, node => Assert.False(node.Walkable));
				Assert.All(blocked, node => Assert.Equal(50, node.dynamicPenalty));
				LandMovementAgent agent = Agent(new Vector3(5f, 1f, 30f));
				Walk(agent, new Vector3(55f, 1f, 30f));
				Assert.False(agent.HasPath);

				// At x 10 m the cart stands far from the gap, so one frame must release every node
				// it held.
				cart.transform.position = new Vector3(10f, 1f, 45f);
				EngineLoop.RunFrame();
				Assert.All(blocked, node => Assert.True(node.Walkable && node.blockedDynamicObstacleAmount == 0 && node.dynamicPenalty == 0));
				List<LandMovementSystemNode> path = Walk(agent, new Vector3(55f, 1f, 30f));
				Assert.True(At(path[path.Count - 1], 55, 30));
				Assert.Contains(path, node => node.worldPos.x == 30f && node.worldPos.z >= 51f && node.worldPos.z <= 54f);
			}
			finally
			{
				// The flags stand for the scene; no later test runs in it
				typeof(GameManager).GetField("isCustomBattleRuntime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
				typeof(CustomBattleRuntime).GetField("battlePrepared", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
				typeof(CustomBattleRuntime).GetField("battleStarted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
				typeof(CustomBattleRuntime).GetProperty("LockCursor").SetValue(null, false);
			}
		}
	}
}

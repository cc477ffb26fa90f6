using System.Collections.Generic;
using System.Reflection;
using AncientWarfare3.AW3AI;
using TMPro;
using UnityEngine;

namespace AncientWarfare3.Host
{
	// The battle objects' prefabs: the object database's buildings, fortifications, siege weapon, props and other objects,
	// the environment database's tree, rock and bush, the game-mode objects the editor and the runtime load by path and the
	// effects ResourceReferences names. Each is made of the game's components with the fields their scripts read.
	public static class ObjectPrefabs
	{
		public static void Register()
		{
			Resources.RegisterPrefab("Prefabs/Flag", Flag);
			Resources.RegisterPrefab("Prefabs/HomeFlag_Blue", () => Mesh("HomeFlag_Blue"));
			Resources.RegisterPrefab("Prefabs/HomeFlag_Red", () => Mesh("HomeFlag_Red"));
			Resources.RegisterPrefab("Prefabs/TargetMarker", () => Mesh("TargetMarker"));
			Resources.RegisterPrefab("Prefabs/EvacZone", () => Mesh("EvacZone"));
			Resources.RegisterPrefab("Prefabs/SpawnArea_Blue", () => Mesh("SpawnArea_Blue"));
			Resources.RegisterPrefab("Prefabs/SpawnArea_Red", () => Mesh("SpawnArea_Red"));
			Resources.RegisterPrefab("Prefabs/HostageUnit", HostageUnit);
			Resources.RegisterPrefab("Prefabs/PlaneTargetTutorialMarker", PlaneTargetTutorialMarker);
			Resources.RegisterPrefab("Prefabs/ParticleSystems/UnitFire", () => Particles("UnitFire"));
			Resources.RegisterPrefab("Prefabs/ParticleSystems/Blood", () => Particles("Blood"));
			Resources.RegisterPrefab("Prefabs/ParticleSystems/MaterialMeltingGunEffect", () => Particles("MaterialMeltingGunEffect"));

			Resources.RegisterPrefab("Objects/House", () => Tower("House").gameObject);
			Resources.RegisterPrefab("Objects/StoneWall", StoneWall);
			Resources.RegisterPrefab("Objects/CastleGate", CastleGate);
			Resources.RegisterPrefab("Objects/Catapult", Catapult);
			Resources.RegisterPrefab("Objects/Sign", Sign);
			Resources.RegisterPrefab("Objects/Tent", Tent);
			Resources.RegisterPrefab("Objects/UnitSpawner", UnitSpawner);
			Resources.RegisterPrefab("Objects/ShieldField", ShieldField);
			Resources.RegisterPrefab("Objects/ShieldFieldDome", ShieldFieldDome);
			foreach (var type in new[] { EnvironmentDatabase.ED_Object.EnvironmentObjectType.Tree, EnvironmentDatabase.ED_Object.EnvironmentObjectType.Rock, EnvironmentDatabase.ED_Object.EnvironmentObjectType.Bush })
				Resources.RegisterPrefab("Environment/" + type, () => Environment(type));
			VehiclePrefabs.Register();
			Resources.RegisterPrefab("Objects/DogCageTower", DogCageTower);
			Resources.RegisterPrefab("Objects/Wolf", Wolf);
			Resources.RegisterPrefab("Objects/HorseStable", HorseStable);
			Resources.RegisterPrefab("Objects/CastleWall", CastleWall);
			Resources.RegisterPrefab("Objects/Bridge", Bridge);
			Resources.RegisterPrefab("Objects/Barricade", Barricade);
			Resources.RegisterPrefab("Objects/Trench", Trench);
			Resources.RegisterPrefab("Objects/Lantern", Lantern);
			Resources.RegisterPrefab("Environment/Ruins", Ruins);
		}

		// An object with a mesh: its renderer and filter on the root.
		internal static GameObject Mesh(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		internal static Transform Child(string name, Transform parent, Vector3 local)
		{
			Transform child = new GameObject(name).transform;
			child.SetParent(parent, false);
			child.localPosition = local;
			return child;
		}

		static GameObject Particles(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<ParticleSystem>();
			return go;
		}

		// The capture flag: its cloth's renderer takes the owner's material.
		static GameObject Flag()
		{
			GameObject go = new GameObject("Flag");
			Flag flag = go.AddComponent<Flag>();
			flag.flagRenderer = Child("Cloth", go.transform, new Vector3(0, 4, 0)).gameObject.AddComponent<MeshRenderer>();
			flag.blueMaterial = Resources.Load<Material>("Materials/Flag_Blue");
			flag.redMaterial = Resources.Load<Material>("Materials/Flag_Red");
			flag.noneMaterial = Resources.Load<Material>("Materials/Flag_None");
			flag.SetMaterial(flag.owner);
			return go;
		}

		// The hostage: a character body (its body parts make a killed hostage lose its Unit) with the equipment its type
		// dresses it in.
		static GameObject HostageUnit()
		{
			GameObject go = UnitPrefabs.Character("HostageUnit");
			go.AddComponent<Hostage>();
			return go;
		}

		static GameObject PlaneTargetTutorialMarker()
		{
			GameObject go = Mesh("PlaneTargetTutorialMarker");
			go.AddComponent<SphereCollider>().isTrigger = true;
			go.AddComponent<PlaneTargetTutorialMarker>();
			return go;
		}

		// A wall of the generic building system (fences, walls, fields): the nodes its neighbours join at.
		static GameObject StoneWall()
		{
			GameObject go = Mesh("StoneWall");
			go.AddComponent<BoxCollider>();
			GenericBuildingSystemObject building = go.AddComponent<GenericBuildingSystemObject>();
			building.type = GenericBuildingSystem.ObjectType.StoneWall;
			building.placementNodes = new[]
			{
				new GenericBuildingSystemObject.PlacementNode { node = Child("NodeLeft", go.transform, new Vector3(-3, 0, 0)) },
				new GenericBuildingSystemObject.PlacementNode { node = Child("NodeRight", go.transform, new Vector3(3, 0, 0)) },
			};
			return go;
		}

		// A tower (a house, a gate): one part, the platform units stand on and the point enemies attack.
		static Tower Tower(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<HealthComponent>();
			Tower tower = go.AddComponent<Tower>();
			GameObject part = Mesh("Part");
			part.transform.SetParent(go.transform, false);
			tower.parts = new[] { part };
			BoxCollider platform = Child("Platform", go.transform, new Vector3(0, 8, 0)).gameObject.AddComponent<BoxCollider>();
			platform.size = new Vector3(4, 0.2f, 4);
			tower.placementColliders = new Collider[] { platform };
			tower.placementCollidersHeight = new[] { 8f };
			tower.attackPoints = new[] { Child("AttackPoint", go.transform, new Vector3(0, 1, 0)) };
			return tower;
		}

		// A castle gate: the wall (a tower) holding the gate (a tower of its own, released at the battle's start) and the
		// point in front of it where ladder carriers set their ladders.
		static GameObject CastleGate()
		{
			Tower wall = Tower("CastleGate");
			Tower gate = Tower("Gate");
			gate.transform.SetParent(wall.transform, false);
			wall.gameObject.AddComponent<CastleGate>().gate = gate;
			Child("LadderAttachPoint", wall.transform, new Vector3(0, 0, -2)).gameObject.AddComponent<LadderAttachPoint>();
			return wall.gameObject;
		}

		// A catapult with its crewman: a character whose equipment holds the catapult (EquipmentPanel's siege weapon 1), which
		// the armorizer mounts and hands him; he aims as far as it throws.
		static GameObject Catapult()
		{
			GameObject go = UnitPrefabs.Character("Catapult");
			Ancient_AI crew = go.AddComponent<Ancient_AI>();
			crew.attackDistance = crew.followDistance = 100f;
			go.GetComponent<UnitEquipment>().data.siegeWeaponPrefab = 1;
			return go;
		}

		// A sign whose text the editor sets.
		static GameObject Sign()
		{
			GameObject go = Mesh("Sign");
			go.AddComponent<TextSign>().text = Child("Text", go.transform, new Vector3(0, 1.5f, 0.1f)).gameObject.AddComponent<TextMeshPro>();
			return go;
		}

		// A tent whose cloth takes the colour picked in the editor.
		static GameObject Tent()
		{
			GameObject go = Mesh("Tent");
			Renderer renderer = go.GetComponent<MeshRenderer>();
			renderer.sharedMaterials = new Material[] { null };
			ColorAdjustableObject colors = go.AddComponent<ColorAdjustableObject>();
			string[] names = { "White", "Red", "Blue", "Green" };
			colors.colors = new ColorAdjustableObject.ColorEntry[names.Length];
			for (int i = 0; i < names.Length; i++)
				colors.colors[i] = new ColorAdjustableObject.ColorEntry
				{
					displayName = names[i],
					material = Resources.Load<Material>("Materials/Tent_" + names[i]),
					renderer = new[] { new ColorAdjustableObject.ColorEntry.RendererSettings { renderer = renderer, materialIndex = 0 } },
				};
			colors.AdjustColor(0);
			return go;
		}

		// A building that sends the units of its queue into the battle.
		static GameObject UnitSpawner()
		{
			GameObject go = Mesh("UnitSpawner");
			go.AddComponent<BoxCollider>();
			go.AddComponent<HealthComponent>();
			go.AddComponent<UnitSpawner>();
			return go;
		}

		// A shield generator: it raises its dome where it stands.
		static GameObject ShieldField()
		{
			GameObject go = Mesh("ShieldField");
			ShieldField_Grenade field = go.AddComponent<ShieldField_Grenade>();
			field.shieldPrefab = Resources.Load<GameObject>("Objects/ShieldFieldDome");
			field.isShieldField = true;
			field.health = 500f;
			return go;
		}

		static GameObject ShieldFieldDome()
		{
			GameObject go = Mesh("ShieldFieldDome");
			go.transform.localScale = Vector3.one * 100f;
			go.AddComponent<SphereCollider>();
			go.AddComponent<FXV.FXVShield>();
			return go;
		}

		// A tree, rock or bush of the environment database.
		static GameObject Environment(EnvironmentDatabase.ED_Object.EnvironmentObjectType type)
		{
			GameObject go = Mesh(type.ToString());
			go.AddComponent<CapsuleCollider>();
			go.AddComponent<EnvironmentObject>().type = type;
			return go;
		}

		// A tower with a dog cage: its wolf waits in the cage (the editor shows it there) and breaks out, the cage with it, once
		// it has an enemy.
		static GameObject DogCageTower()
		{
			Tower tower = Tower("DogCageTower");
			DogCage cage = tower.gameObject.AddComponent<DogCage>();
			cage.wolfPrefab = Resources.Load<GameObject>("Objects/Wolf");
			cage.wolfSpawnPos = Child("Cage", tower.transform, new Vector3(0, 0, 3));
			cage.type = Unit.UnitType.Blue;
			return tower.gameObject;
		}

		// The wolf: runs at the enemies it sees and bites them (its mouth's trigger), coloured by its side.
		static GameObject Wolf()
		{
			GameObject go = Mesh("Wolf");
			go.AddComponent<Unit>();
			go.AddComponent<Animator>();
			go.AddComponent<CapsuleCollider>();
			go.AddComponent<HealthComponent>();
			MaterialChanger colors = go.AddComponent<MaterialChanger>();
			colors.blueMaterial = Resources.Load<Material>("Materials/Units/BlueUnit");
			colors.redMaterial = Resources.Load<Material>("Materials/Units/RedUnit");
			colors.noneMaterial = Resources.Load<Material>("Materials/Units/WhiteUnit");
			Wolf_AI wolf = go.AddComponent<Wolf_AI>();
			wolf.priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
			wolf.followDistance = 40f;
			wolf.attackDistance = 2f;
			wolf.movementSpeed = 8f;
			wolf.minAttackTimer = 1f;
			wolf.maxAttackTimer = 2f;
			Transform mouth = Child("Mouth", go.transform, new Vector3(0, 0.5f, 0.8f));
			mouth.gameObject.AddComponent<SphereCollider>().isTrigger = true;
			wolf.weapon = mouth.gameObject.AddComponent<WolfWeapon>();
			wolf.weapon.damage = 30f;
			return go;
		}

		// A stable: its two horses stand in their stalls and go to the side holding it when the battle starts.
		static GameObject HorseStable()
		{
			Tower tower = Tower("HorseStable");
			HorseStable stable = tower.gameObject.AddComponent<HorseStable>();
			stable.horsePrefab = Resources.Load<GameObject>("Animals/HorsePrefab");
			stable.horseSpawnPoints = new[] { Child("Stall1", tower.transform, new Vector3(-2, 0, 3)), Child("Stall2", tower.transform, new Vector3(2, 0, 3)) };
			return tower.gameObject;
		}

		// A castle wall piece 4 m long: the castle building system joins a piece at its ends (their colliders, the neighbour 2 m
		// beyond), the modular building system one at its attachment points (the editor shows the piece to place there, drawn
		// with the piece's model).
		static GameObject CastleWall()
		{
			Tower tower = Tower("CastleWall");
			tower.combinedObjects = tower.parts;
			CastleBuildingPart part = tower.gameObject.AddComponent<CastleBuildingPart>();
			part.attachmentPoints = new CastleBuildingPart.AttachmentPoint[2];
			tower.gameObject.AddComponent<ModularBuilding>().type = ModularBuilding.ModularBuildingType.Wall;
			for (int i = 0; i < 2; i++)
			{
				float side = i == 0 ? 1f : -1f;
				part.attachmentPoints[i] = new CastleBuildingPart.AttachmentPoint { origin = Child("End", tower.transform, new Vector3(0, 0, 2 * side)).gameObject.AddComponent<BoxCollider>(), direction = new Vector3(0, 0, side) };
				Child("Next", tower.transform, new Vector3(0, 0, 4 * side)).gameObject.AddComponent<ModularAttachmentPoint>().allowedTypes = new[] { ModularBuilding.ModularBuildingType.Wall };
			}
			return tower.gameObject;
		}

		// A bridge 30 m long: it levels itself on the banks under its ends; its deck is a walkable surface of 3 x 31 nodes 1 m
		// apart whose end rows join the ground's nodes, and the deck's collider stands for it in the navigation mesh until that
		// is calculated.
		static GameObject Bridge()
		{
			GameObject go = Mesh("Bridge");
			go.AddComponent<BridgePlacement>().endPoints = new[] { Child("End1", go.transform, new Vector3(0, 0, -15)), Child("End2", go.transform, new Vector3(0, 0, 15)) };
			LandMovementSystemNode[] nodes = new LandMovementSystemNode[93];
			for (int i = 0; i < nodes.Length; i++)
			{
				List<int> links = new List<int>();
				for (int row = i / 3 - 1; row <= i / 3 + 1; row++)
					for (int column = i % 3 - 1; column <= i % 3 + 1; column++)
						if (row >= 0 && row < 31 && column >= 0 && column < 3 && row * 3 + column != i) links.Add(row * 3 + column);
				nodes[i] = new LandMovementSystemNode { worldPos = new Vector3(i % 3 - 1, 0.5f, i / 3 - 15), neighbours = links.ToArray(), walkable = true, isObjectEdgeNode = i < 3 || i >= 90 };
			}
			LandMovementSurfaceObject deck = go.AddComponent<LandMovementSurfaceObject>();
			typeof(LandMovementSurfaceObject).GetField("nodes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(deck, nodes); //baked with the prefab
			Transform walkable = Child("Deck", go.transform, new Vector3(0, 0.5f, 0));
			walkable.gameObject.AddComponent<BoxCollider>().size = new Vector3(3, 0.2f, 30);
			walkable.gameObject.AddComponent<WalkableObject>().destroyAfterCalculation = true;
			return go;
		}

		// A barricade: its blocker is an obstacle for the navigation grid while that is calculated, then switched off; it is
		// placed only where the ground under its corners is flat.
		static GameObject Barricade()
		{
			GameObject go = Mesh("Barricade");
			go.AddComponent<BoxCollider>().size = new Vector3(4, 1.5f, 1);
			go.AddComponent<HealthComponent>();
			Transform blocker = Child("Blocker", go.transform, Vector3.zero);
			blocker.gameObject.AddComponent<BoxCollider>().size = new Vector3(4, 1.5f, 1);
			blocker.gameObject.AddComponent<LandMovementObstacle>().deactivateAfterCalculation = true;
			go.AddComponent<PointPlacementDetection>().placementHeightPoints = new[] { Child("Corner1", go.transform, new Vector3(-2, 0, 0)), Child("Corner2", go.transform, new Vector3(2, 0, 0)) };
			return go;
		}

		// A trench: cuts the ground of its area (2 x 8 m) 1.5 m deep; its walls are drawn with the terrain's material (its second).
		static GameObject Trench()
		{
			GameObject go = Mesh("Trench");
			go.GetComponent<MeshRenderer>().sharedMaterials = new Material[2];
			TerrainHole hole = go.AddComponent<TerrainHole>();
			hole.areaToCut = new Bounds(Vector3.zero, new Vector3(2, 4, 8));
			hole.depth = 1.5f;
			go.AddComponent<Trench>();
			return go;
		}

		// A lantern hung at the height chosen in the editor (the mouse wheel, half a metre a step).
		static GameObject Lantern()
		{
			GameObject go = Mesh("Lantern");
			go.AddComponent<DynamicHeightObject>().heightStepSize = 0.5f;
			return go;
		}

		// Ruins: an environment object no tree grows near.
		static GameObject Ruins()
		{
			GameObject go = Environment(EnvironmentDatabase.ED_Object.EnvironmentObjectType.Rock);
			go.name = "Ruins";
			go.AddComponent<EnvironmentObstacle>().range = 15f;
			return go;
		}
	}
}

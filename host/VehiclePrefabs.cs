using System.Collections.Generic;
using AncientWarfare3.AW3AI;
using AncientWarfare3.AW3Aero;
using AncientWarfare3.ShipMovement;
using UnityEngine;

namespace AncientWarfare3.Host
{
	// The object database's vehicles, aircraft and ship (and their red forms), and the aircraft the airdrop and the air
	// strike load by path, made of the game's components with the fields their scripts read.
	public static class VehiclePrefabs
	{
		public static void Register()
		{
			Resources.RegisterPrefab("Objects/Jeep", Jeep);
			Resources.RegisterPrefab("Objects/Truck", Truck);
			Resources.RegisterPrefab("Objects/Helicopter", Helicopter);
			Resources.RegisterPrefab("Objects/Fighter", Fighter);
			Resources.RegisterPrefab("Objects/FighterPilot", FighterPilot);
			Resources.RegisterPrefab("Objects/TransportPlane", TransportPlane);
			Resources.RegisterPrefab("Objects/Galleon", Galleon);
			Resources.RegisterPrefab("Objects/ShipGunner", ShipGunner);
			Resources.RegisterPrefab("Objects/CannonBall", () => { GameObject go = ObjectPrefabs.Mesh("CannonBall"); go.AddComponent<Rigidbody>(); return go; });
			Resources.RegisterPrefab("Prefabs/AC-130", AC130);
			Resources.RegisterPrefab("Prefabs/Jet", Jet);
			Resources.RegisterPrefab("Prefabs/AirdropPackage", AirdropPackage);
			Resources.RegisterPrefab("Prefabs/Parachute", Parachute);
			Resources.RegisterPrefab("Objects/HelicopterRocket", HelicopterRocket);
			Resources.RegisterPrefab("Objects/HelicopterCrew", HelicopterCrew);
			Resources.RegisterPrefab("Objects/Jeep_Red", Red(Jeep));
			Resources.RegisterPrefab("Objects/Truck_Red", Red(Truck));
			Resources.RegisterPrefab("Objects/Helicopter_Red", Red(Helicopter));
			Resources.RegisterPrefab("Objects/Fighter_Red", Red(Fighter));
			Resources.RegisterPrefab("Objects/TransportPlane_Red", Red(TransportPlane));
			Resources.RegisterPrefab("Objects/Galleon_Red", Red(Galleon));
			Resources.RegisterPrefab("Vehicles/Tank", Tank);
			Resources.RegisterPrefab("Vehicles/MLRS", MLRS);
			Resources.RegisterPrefab("Vehicles/MLRSRocket", MLRSRocket);
			Resources.RegisterPrefab("Vehicles/GroundDrone", GroundDrone);
			Resources.RegisterPrefab("Objects/Zeppelin", Zeppelin);
		}

		static Transform Child(string name, Transform parent, Vector3 local) => ObjectPrefabs.Child(name, parent, local);

		// A wheeled vehicle with no crew: its one axis of wheels, engine sound, and the body whose colour scheme the editor sets.
		static Vehicle GroundVehicle(string name, System.Type vehicle = null)
		{
			GameObject go = ObjectPrefabs.Mesh(name);
			go.AddComponent<Unit>().unitType = Unit.UnitType.Blue;
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			go.AddComponent<HealthComponent>();
			go.AddComponent<AudioSource>();
			VehicleController controller = go.AddComponent<VehicleController>();
			controller.axis = new[] { new VehicleController.Axis { isRotationAxis = true, isEngineAxis = true, leftWheel = Wheel("WheelLeft", go.transform, -1), rightWheel = Wheel("WheelRight", go.transform, 1) } };
			go.AddComponent<ColorChangeableVehicle>().renderers = new Renderer[] { go.GetComponent<MeshRenderer>() };
			return (Vehicle)go.AddComponent(vehicle ?? typeof(Vehicle));
		}

		static VehicleController.WheelData Wheel(string name, Transform parent, float side)
		{
			Transform wheel = Child(name, parent, new Vector3(side, 0.4f, 1.5f));
			return new VehicleController.WheelData { collider = wheel.gameObject.AddComponent<WheelCollider>(), transform = wheel };
		}

		// The transport: a ground vehicle with seats for its crew and the points at the back where they get off.
		static GameObject Truck()
		{
			Vehicle truck = GroundVehicle("Truck");
			TransportVehicleComponent transport = truck.gameObject.AddComponent<TransportVehicleComponent>();
			transport.unitPlacementPoints = new[] { Child("Seat1", truck.transform, new Vector3(-0.5f, 1, -1)), Child("Seat2", truck.transform, new Vector3(0.5f, 1, -1)) };
			transport.extractionPoints = new[] { Child("Exit", truck.transform, new Vector3(0, 0, -4)) };
			return truck.gameObject;
		}

		// An aircraft's body: unit, health and rigidbody.
		static GameObject Aircraft(string name, Vector3 position)
		{
			GameObject go = ObjectPrefabs.Mesh(name);
			go.transform.position = position;
			go.AddComponent<Unit>().unitType = Unit.UnitType.Blue;
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			go.AddComponent<HealthComponent>();
			return go;
		}

		// The pilot's seat of an aircraft: the crew place its updates need (the player takes it when flying it), a rifleman's template
		// unless the aircraft has its own pilot.
		static AirVehicle.UnitPlace[] PilotSeat(Transform aircraft, string pilot = "Character/UnitTemplates/ut_Modern") =>
			new[] { new AirVehicle.UnitPlace { position = Child("PilotSeat", aircraft, new Vector3(0, 0.5f, 2)), unitPrefab = Resources.Load<GameObject>(pilot) } };

		static void Pilot(AirVehicle vehicle)
		{
			vehicle.places = PilotSeat(vehicle.transform);
			vehicle.requiredIndex = 0;
		}

		// A helicopter with its pilot, flying at its target or the waypoints the editor gives it; its rotor turns. The pilot
		// sees as far as its attack range and fires its two rockets at his target (HelicopterData.useMissles); its gunner's
		// place mans the machine gun, which finds its own targets.
		static GameObject Helicopter()
		{
			GameObject go = Aircraft("Helicopter", Vector3.zero);
			HelicopterController controller = go.AddComponent<HelicopterController>();
			controller.minMovementSpeed = 5f;
			controller.maxMovementSpeed = 15f;
			controller.minFlatAttackDistance = 30f;
			controller.maxFlatAttackDistance = 80f;
			Helicopter helicopter = go.AddComponent<Helicopter>();
			AirVehicle.UnitPlace pilot = PilotSeat(go.transform, "Objects/HelicopterCrew")[0];
			helicopter.places = new[] { pilot, new AirVehicle.UnitPlace { position = Child("GunnerSeat", go.transform, new Vector3(1, 0.5f, 0)), unitPrefab = pilot.unitPrefab } };
			helicopter.requiredIndex = 0;
			helicopter.attackRange = 150f;
			helicopter.minAttackRange = 30f;
			Transform mount = Child("GunMount", go.transform, new Vector3(1.5f, 0, 0)), barrel = Child("GunBarrel", mount, Vector3.zero);
			helicopter.weapons = new[]
			{
				new AirVehicle.AirVehicleWeapon { isDefaultWeapon = false, requiredUnitIndex = 0, projectilePrefab = Resources.Load<GameObject>("Objects/HelicopterRocket"),
					projectileSpawnPoints = new[] { Child("RocketLeft", go.transform, new Vector3(-1.5f, -0.5f, 0.5f)), Child("RocketRight", go.transform, new Vector3(1.5f, -0.5f, 0.5f)) } },
				new AirVehicle.AirVehicleWeapon { weapon = Gun(barrel, Vector3.zero), horizontalRotator = mount, verticalRotator = barrel, findOwnTarget = true, maxAttackDistance = 100f, requiredUnitIndex = 1 }
			};
			helicopter.rotorData = new[] { new Helicopter.RotorData { t = Child("Rotor", go.transform, new Vector3(0, 2, 0)), axis = Vector3.up, speed = 720f } };
			return go;
		}

		// A war plane with its pilot, whose target it flies over (the pilot's priority queue by the battle's target mode:
		// automatic and ground the infantry's, air the flak cannon's); its propeller, engine sound, controller and AI control;
		// a bomb hanging under it and one more in its bay (the editor's bomb capacity), its nose gun firing at air targets.
		static GameObject Fighter()
		{
			GameObject go = Aircraft("Fighter", new Vector3(0, 35, 0));
			go.AddComponent<WarPlaneController>();
			go.AddComponent<WarPlaneAIControl>();
			WarPlane plane = go.AddComponent<WarPlane>();
			plane.places = PilotSeat(go.transform, "Objects/FighterPilot");
			plane.requiredUnitIndex = 0;
			PriorityQueue units = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
			plane.priorityQueues = new[] { units, units, Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/FlakCannon_PriorityQueue") };
			plane.planeAudioSource = go.AddComponent<AudioSource>();
			plane.rotors = new[] { Child("Propeller", go.transform, new Vector3(0, 0, 3)).gameObject.AddComponent<PlaneRotor>() };
			plane.bombSpawnPoints = new[] { Child("BombMount", go.transform, new Vector3(0, -1, 0)) };
			plane.invisibleBombPoint = Child("BombBay", go.transform, new Vector3(0, -1.5f, -1));
			plane.invisibleBombCapacity = 1;
			plane.modernWeapons = new[] { Gun(go.transform, new Vector3(0, 0, 3.5f)) };
			return go;
		}

		// The fighter's pilot, whose target the plane flies over: a rifleman who sees targets across the battlefield (his
		// follow distance; the unit manager searches no farther in Conquest and King of the Hill); WarPlane gives him his priority queue.
		static GameObject FighterPilot()
		{
			GameObject go = UnitPrefabs.Character("FighterPilot");
			go.AddComponent<Modern_AI>().followDistance = 1000f;
			return go;
		}

		// The drop plane with its pilot: flies to its drop position, opens its hatch and drops its passengers with parachutes.
		static GameObject TransportPlane()
		{
			GameObject go = Aircraft("TransportPlane", new Vector3(0, 80, 0));
			go.AddComponent<DropPlaneController>();
			DropPlane plane = go.AddComponent<DropPlane>();
			Pilot(plane);
			plane.setControllerTargetInUpdate = false;
			plane.localUnitSpawnPoints = new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(-1, 0, 2), new Vector3(1, 0, 2) };
			plane.localUnitSpawnRotations = new Vector3[4];
			plane.hatch = Child("Hatch", go.transform, new Vector3(0, -1, -6));
			plane.targetHatchRotation = new Vector3(60, 0, 0);
			plane.hatchSpeed = 1f;
			plane.hatchWidth = 2f;
			plane.parachutePrefab = Resources.Load<GameObject>("Prefabs/Parachute");
			return go;
		}

		// The ship: tagged "Ship", its deck's movement grid (3 x 7 nodes 2 m apart), its bow and stern ends (which the editor
		// checks are in deep water), the points its crew jumps off at and a cannon facing each way (front, left, right, back)
		// with its gunner and ball.
		static GameObject Galleon()
		{
			GameObject go = ObjectPrefabs.Mesh("Galleon");
			go.tag = "Ship";
			go.AddComponent<Unit>().unitType = Unit.UnitType.Blue;
			MovementGrid deck = go.AddComponent<MovementGrid>();
			deck.gridData = ScriptableObject.CreateInstance<MovementGridData>();
			Node[] nodes = new Node[21];
			for (int i = 0; i < nodes.Length; i++)
			{
				List<int> links = new List<int>();
				foreach (int n in new[] { i - 3, i + 3, i % 3 > 0 ? i - 1 : -1, i % 3 < 2 ? i + 1 : -1 })
					if (n >= 0 && n < nodes.Length) links.Add(n);
				nodes[i] = new Node(i % 3 * 2f - 2f, 1f, i / 3 * 2f - 6f, true, links.ToArray());
			}
			deck.gridData.Nodes = nodes;
			Ship ship = go.AddComponent<Ship>();
			ship.frontEndTransform = Child("FrontEnd", go.transform, new Vector3(0, 0, 8));
			ship.backEndTransform = Child("BackEnd", go.transform, new Vector3(0, 0, -8));
			ship.jumpOffPoints = new ShipJumpOffPoint[2];
			for (int i = 0; i < 2; i++)
			{
				Vector3 side = i == 0 ? Vector3.left : Vector3.right;
				ShipJumpOffPoint point = Child("JumpOff", go.transform, side * 2f + Vector3.up).gameObject.AddComponent<ShipJumpOffPoint>();
				point.selfTransform = point.transform;
				point.transform.localRotation = Quaternion.LookRotation(side);
				ship.jumpOffPoints[i] = point;
			}
			Ship.CannonDirection[] directions = { Ship.CannonDirection.Front, Ship.CannonDirection.Left, Ship.CannonDirection.Right, Ship.CannonDirection.Back };
			Vector3[] aims = { Vector3.forward, Vector3.left, Vector3.right, -Vector3.forward };
			ship.cannons = new ShipCannon[directions.Length];
			for (int i = 0; i < directions.Length; i++)
			{
				Transform at = Child(directions[i] + "Cannon", go.transform, aims[i] * 2f + Vector3.up);
				at.localRotation = Quaternion.LookRotation(aims[i]);
				ShipCannon cannon = ship.cannons[i] = at.gameObject.AddComponent<ShipCannon>();
				cannon.direction = directions[i];
				cannon.bulletSpawnPoint = Child("Muzzle", at, Vector3.forward);
				cannon.controlUnitSpawnPoint = Child("Gunner", at, -Vector3.forward);
				cannon.controlUnitPrefab = Resources.Load<GameObject>("Objects/ShipGunner");
				cannon.projectilePrefab = Resources.Load<GameObject>("Objects/CannonBall");
				cannon.shotParticleSystem = at.gameObject.AddComponent<ParticleSystem>();
				cannon.smokeParticleSystem = Child("Smoke", at, Vector3.zero).gameObject.AddComponent<ParticleSystem>();
			}
			return go;
		}

		// The gunner who stands at a ship's cannon.
		static GameObject ShipGunner()
		{
			GameObject go = new GameObject("ShipGunner");
			go.AddComponent<Unit>();
			go.AddComponent<Rigidbody>();
			go.AddComponent<ShipControlUnit>();
			go.AddComponent<CharacterBodyParts>();
			go.AddComponent<HealthComponent>();
			return go;
		}

		// The airdrop's aircraft and the supply package it drops.
		static GameObject AC130()
		{
			GameObject go = ObjectPrefabs.Mesh("AC-130");
			go.AddComponent<AC130>().airdropPackagePrefab = Resources.Load<GameObject>("Prefabs/AirdropPackage");
			return go;
		}

		// The air strike's jet: it flies over the target and drops its bombs (grenades) there.
		static GameObject Jet()
		{
			GameObject go = ObjectPrefabs.Mesh("Jet");
			Jet jet = go.AddComponent<Jet>();
			jet.bombPrefab = Resources.Load<GameObject>("Equipment/Grenade");
			jet.bombAmountRange = new Vector2(3, 6);
			jet.speed = 120f;
			jet.bombSpawnPoint = Child("BombBay", go.transform, new Vector3(0, -1, 0));
			return go;
		}

		static GameObject AirdropPackage()
		{
			GameObject go = ObjectPrefabs.Mesh("AirdropPackage");
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			go.AddComponent<AirdropPackage>().parachute = Child("Parachute", go.transform, new Vector3(0, 3, 0)).gameObject;
			go.GetComponent<AirdropPackage>().parachute.AddComponent<MeshRenderer>();
			return go;
		}

		// The parachute a dropped unit or package glides down on (ResourceReferences.parachutePrefab, the drop plane's).
		static GameObject Parachute()
		{
			GameObject go = ObjectPrefabs.Mesh("Parachute");
			go.AddComponent<Parachute>();
			return go;
		}

		// The jeep: a ground vehicle driving at the enemies its priority queue picks, a rifleman at its gun place shooting them.
		static GameObject Jeep()
		{
			Vehicle jeep = GroundVehicle("Jeep");
			jeep.priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
			Transform seat = Child("GunnerSeat", jeep.transform, new Vector3(0, 1.5f, -0.5f));
			jeep.places = new[] { new Vehicle.Place { unitSpawnPos = seat, rotationObject = seat, spawnAtStart = true, unitId = 2 } };
			return jeep.gameObject;
		}

		// An aircraft's machine gun: the game's firearm where it is mounted, firing along the mount's forward axis.
		static ModernWeapon Gun(Transform mount, Vector3 local)
		{
			ModernWeapon gun = EquipmentPrefabs.Firearm("MachineGun", Weapon.WeaponAnimationType.Rifle, ModernWeapon.AnimType.Rifle, BulletDatabase.Caliber._5_56x45mm, ModernWeapon.Caliber._556mm,
				900f, 200, 35f, 400f, Unit.UnitEra.Modern);
			gun.transform.SetParent(mount, false);
			gun.transform.localPosition = local;
			gun.dontAutoSetPosition = true;
			gun.bulletDirection = Vector3.forward;
			return gun;
		}

		// The helicopter's pilot and gunner: riflemen (the rifle is equipment 3) looking for the infantry's targets, as far as
		// the helicopter's attack range.
		static GameObject HelicopterCrew()
		{
			GameObject go = UnitPrefabs.Character("HelicopterCrew");
			go.GetComponent<UnitEquipment>().data.weaponId = 3;
			go.AddComponent<Modern_AI>().priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
			return go;
		}

		// A helicopter's rocket: it flies to its target and explodes there.
		static GameObject HelicopterRocket()
		{
			GameObject go = ObjectPrefabs.Mesh("HelicopterRocket");
			go.AddComponent<CapsuleCollider>();
			EquipmentPrefabs.Rocket(go, 300f);
			go.AddComponent<HelicopterRocket>();
			return go;
		}

		// The red form of an object database vehicle, aircraft or ship: the editor takes a placed object's side from its prefab.
		static System.Func<GameObject> Red(System.Func<GameObject> build) => () =>
		{
			GameObject go = build();
			go.name = "Red" + go.name;
			go.GetComponent<Unit>().unitType = Unit.UnitType.Red;
			return go;
		};

		// What a vehicle of the unit database aims at (its data asset names only its prefab): the infantry's targets, all around.
		static void Targeting(AI ai, float followDistance, float attackDistance)
		{
			ai.priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
			ai.followDistance = followDistance;
			ai.attackDistance = attackDistance;
			ai.fieldOfView = 360f;
		}

		// A turret or launcher turning about its local z, which is up, and facing its local -y, as the game's models are.
		static Transform Turret(string name, Transform parent, Vector3 local)
		{
			Transform turret = Child(name, parent, local);
			turret.localRotation = Quaternion.Euler(-90, 0, 0);
			return turret;
		}

		// The tank: a ground vehicle whose turret turns to its target and fires the bullet pool's rounds at it; its hull is the
		// bounds the editor keeps clear of other units.
		static GameObject Tank()
		{
			Tank tank = (Tank)GroundVehicle("Tank", typeof(Tank));
			Targeting(tank, 100f, 60f);
			tank.gameObject.AddComponent<PrefabBounds>().bounds = new Bounds(new Vector3(0, 1.5f, 0), new Vector3(4, 3, 7));
			Transform turret = Turret("Turret", tank.transform, new Vector3(0, 2.5f, 0));
			tank.weapons = new[]
			{
				new Tank.TankWeapon
				{
					weapon = turret.gameObject, bulletSpawnPoint = Child("Muzzle", turret, new Vector3(0, -3, 0)), useMainTarget = true,
					horizontalRotationTransform = turret, verticalRotationTransform = turret, horizontalRotationSpeed = 10f,
					projectileId = ObjectPoolExSettings.ObjectPoolId.Bullet, realCaliber = BulletDatabase.Caliber._12_7x99mm,
					damage = 150f, shootTimerRange = new Vector2(1, 2), bulletForce = 300f, attackRange = 60f, customSoundEffectRange = 300f, customSoundEffectVolume = 1f,
				}
			};
			return tank.gameObject;
		}

		// The rocket launcher: a tank without guns whose MLRS turns the launcher to the target and fires the rockets of its rack
		// one at a time.
		static GameObject MLRS()
		{
			Tank tank = (Tank)GroundVehicle("MLRS", typeof(Tank));
			Targeting(tank, 250f, 200f);
			MLRS mlrs = tank.gameObject.AddComponent<MLRS>();
			mlrs.hRotationTransform = Turret("Launcher", tank.transform, new Vector3(0, 2, -1));
			mlrs.vRotationTransform = Child("Rack", mlrs.hRotationTransform, Vector3.zero);
			mlrs.colliders = new Collider[] { tank.GetComponent<BoxCollider>() };
			mlrs.rocketPrefab = Resources.Load<GameObject>("Vehicles/MLRSRocket");
			mlrs.rocketSpawnPoints = new[] { Child("Rocket1", mlrs.vRotationTransform, new Vector3(-0.5f, 0, 0)), Child("Rocket2", mlrs.vRotationTransform, new Vector3(0.5f, 0, 0)) };
			return tank.gameObject;
		}

		// The MLRS rocket: the bomb's body and explosion, flying off its rack at the target with its smoke trail.
		static GameObject MLRSRocket()
		{
			GameObject go = Object.Instantiate(Resources.Load<GameObject>("Bombs/Bomb"));
			go.name = "MLRSRocket";
			go.GetComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<MLRS_Rocket>().trailParticleSystem = go.AddComponent<ParticleSystem>();
			return go;
		}

		// The ground drone: a walking machine (its walk and idle animations) whose turret turns to the target and fires its two
		// guns in turn.
		static GameObject GroundDrone()
		{
			GameObject go = ObjectPrefabs.Mesh("GroundDrone");
			go.AddComponent<Unit>().unitType = Unit.UnitType.Blue;
			go.AddComponent<BoxCollider>();
			go.AddComponent<HealthComponent>();
			go.AddComponent<Animation>();
			GroundDrone drone = go.AddComponent<GroundDrone>();
			Targeting(drone, 80f, 50f);
			drone.rotationTransform = Child("Turret", go.transform, new Vector3(0, 2, 0));
			drone.mw = new[] { SiegeWeaponPrefabs.Gun(drone.rotationTransform), SiegeWeaponPrefabs.Gun(drone.rotationTransform) };
			return go;
		}

		// The zeppelin: a war plane with its crew, which its ZeppelinController flies slowly, at its height, over the target the
		// crew picks (their priority queues by the battle's target mode, as the fighter's).
		static GameObject Zeppelin()
		{
			GameObject go = Aircraft("Zeppelin", new Vector3(0, 40, 0));
			ZeppelinController controller = go.AddComponent<ZeppelinController>();
			controller.speed = 8f;
			controller.rotationSpeed = 20f;
			WarPlane plane = go.AddComponent<WarPlane>();
			plane.defaultFlyHeight = 40f;
			plane.flyHeightVariance = 0f;
			plane.places = PilotSeat(go.transform, "Objects/FighterPilot");
			plane.requiredUnitIndex = 0;
			PriorityQueue units = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
			plane.priorityQueues = new[] { units, units, Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/FlakCannon_PriorityQueue") };
			return go;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using AncientWarfare3.ShipMovement;
using TMPro;
using UnityEngine.AI;
using UnityEngine.Events;
using System.Linq;
using System.IO;
using Debug = UnityEngine.Debug;

/// <summary>
/// This component loads the current custom battle into the scene. Gameplay components stay disabled
/// while loading and are enabled only when the start button is pressed.
/// </summary>
public class CustomBattleRuntime : MonoBehaviour {

	public RandomEnvironmentGenerator environmentGenerator;
	public EndGamePanel endGamePanel;
	public NavMeshGenerator navMeshGenerator;

	public Button startButton;
	public TextMeshProUGUI mapNameText;
	public GameObject loadingPanel;
	public Image progressImage;
	public Text loadingMessageText;
	public Text progressText;

	public GameObject errorPanel;
	public Text errorText;
	public Button copyErrorButton;

	public GameObject hudPrefab;

	/// <summary>
	/// LockCursor becomes true only on battle start or in SimulateLoaded.
	/// </summary>
	public static bool LockCursor { get; private set; } = false;

	public static List<Tuple<string, System.Action>> pauseMenuData;
	public static float lastCorrectionHeight = 0f;

	/// <summary>
	/// These static flags outlive scene loads, so each preparation resets both to false.
	/// </summary>
	static bool battlePrepared = false;
	static bool battleStarted = false;
	public static bool BattlePrepared {
		get { return battlePrepared; }
	}
	public static bool BattleStarted {
		get { return battleStarted; }
	}

	UnitSpawner[] preloadedUnitSpawner;

	void Start() {
		// Only spawn start button after battle is prepared
		startButton.transform.parent.gameObject.SetActive(false);

		// Start battle preparations
		Invoke("PrepareGame", 0.1f);

		// Disable error panel, which is enabled after starting the battle, if errors occurred
		errorPanel.SetActive(false);

		// Copy error, if error button was pressed
		copyErrorButton.onClick.AddListener(delegate { GUIUtility.systemCopyBuffer = errorText.text; });
	}

	void PrepareGame() {
		StartCoroutine(Internal_PrepareGame());
	}

	IEnumerator Internal_PrepareGame() {
		// Used to automatically print out all upcoming errors
		bool errorOccured = false;
		List<string> errors = new List<string>();

		// Used to check if battle preparation is done
		battlePrepared = false;
		battleStarted = false;

		// Null check
		if (CurrentCustomBattleData.data == null) {
			print("Critical error occurred! -> The current custom battle data is null");
		}
		LockCursor = false;

		// Cache
		CustomBattleData data = CurrentCustomBattleData.data;

		// Display map name
		mapNameText.text = data.name;

		// Remove layers from the main camera
		int originalCameraLayers = Camera.main.cullingMask;
		// While loading, the main camera renders only the UI layer, and the saved mask is restored
		// at 1566.
		Camera.main.cullingMask = LayerMask.GetMask("UI");

		// Enable loading panel
		AsyncOperationPanel.Instance.Show("Loading...");

		// This yield lets the loading panel appear before the heavy work starts.
		yield return null;

		// Setup fast map building, if it's toggled in the settings
		Texture2D fastLoadingProgressTexture = null;
		Sprite fastLoadingProgressSprite = null;

		// Apply saved camera transform
		Camera.main.transform.position = data.cameraPosition;
		Camera.main.transform.rotation = data.cameraRotation;
		SmoothFlyCamera flyCamera = Camera.main.GetComponent<SmoothFlyCamera>();
		if (flyCamera != null) {
			flyCamera.SetRotation(data.cameraRotation);
		}

		if (Settings.fastBattleLoading) {
			(fastLoadingProgressTexture, fastLoadingProgressSprite) = AsyncOperationPanel.Instance.CreateLoadingProgressTexture();
			AsyncOperationPanel.Instance.SetFastProgressImage(fastLoadingProgressSprite);
			yield return null;
		}

		SetLoadingProgress(0f, "Preparing battle file");

		// Clone saved battle data
		try {
			// The clone keeps the shuffle at 159 and UpdateForVersion from changing
			// CurrentCustomBattleData.data, which Retry loads again. If DeepClone throws, data
			// still holds the original, so those changes land on the shared data.
			data = CurrentCustomBattleData.data.DeepClone();
		} catch {
			// do nothing
		}
		// If deep copy does not work then use default data
		if (data == null) {
			Debug.LogWarning("Could not clone data and using original!");
			data = CurrentCustomBattleData.data;
		}

		// Convert old version map into the new one
		data.UpdateForVersion();

		// First terrain
		TerrainGenerationData tData = new TerrainGenerationData(data.terrainData.heightType, data.terrainData.terrainType, data.terrainData.terrainSize, data.terrainData.cloudAmount, data.terrainData.waterAmount, data.terrainData.fogAmount, false, false, false, data.terrainData.weather, data.terrainData.time, data.terrainData.seed, data.terrainData.points, null, null);

		// The first terrain is built without grass, rocks, trees, roads or non-tree areas. It
		// exists only so objects can be placed on it, and it is destroyed after the object loop
		// and replaced by the full terrain at 776.
		yield return null;

		// Prepare terrain blocker
		GameObject firstTerrain = environmentGenerator.GenerateTerrain(tData, false);

		// Generate grid for water map
		// This must be done here to ensure that the custom terrain instance is the correct one
		if (tData.terrainType == TerrainType.Ocean || tData.waterAmount == WaterAmount.Ocean || tData.waterAmount == WaterAmount.Beach || tData.waterAmount == WaterAmount.Island || CustomTerrain.Instance.min < -0.5f) {
			// The water movement grid is built only for ocean terrain, for ocean, beach or island
			// water, or when the terrain dips below -0.5. The grid reads
			// RandomEnvironmentGenerator.CurrentHeightmap, which the GenerateTerrain call above
			// has just produced. The map edge is terrainSize * 3, so a size of 100 gives 300.
			Bounds bounds = new Bounds();
			bounds.min = new Vector3(0, 0, 0);
			float mapSize = (int)tData.terrainSize * 3f;
			bounds.max = new Vector3(mapSize, 0, mapSize);
			TerrainHeightmap heightmap = RandomEnvironmentGenerator.CurrentHeightmap;
			MovementGrid2D.GenerateGrid(ref heightmap);
		}

		// Create random values for further environment generation
		UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));

		// Shuffle the spawn order of the objects
		if (data.objects != null && data.objects.Length > 0) {
			// Every load reseeds UnityEngine.Random from System.Random first, so the spawn order
			// differs on each load.
			data.objects = data.objects.OrderBy(n => UnityEngine.Random.value).ToArray();
		}

		// Calculate the amount of steps (each object + other steps)
		int steps = data.objects.Length + 27;

		// Calculate a progress value
		int objectAmount = data.objects.Length;
		// Progress is cs / steps, where steps is the object count plus 27 fixed steps. For
		// example, with 100 objects, steps is 127, and after the object loop the bar reads
		// 100/127, about 78%. Entries skipped by continue do not advance cs. The error tags print
		// cs minus objectAmount, which is the number of finishing steps already counted.
		int cs = 0;

		// Prepare lists
		Unit player = null;
		Unit eliminationTarget = null;
		GameObject targetMarker = null;
		List<GameObject> flags = new List<GameObject>();
		List<AI> squadUnits = new List<AI>();
		bool forbitSquad = false;
		GameObject evacZone = null;
		List<Unit> hostages = new List<Unit>();

		// Zombie Survival Spawnpoints
		List<GameObject> zombieSurvivalSpawnPoints = new List<GameObject>();

		// Prepare dependency objects
		List<(GameObject, bool, bool)> dependencyObjects = new List<(GameObject, bool, bool)>();

		Animal animal = null;
		SiegeWeapon siegeWeapon = null;
		UnitSpawner uSpawner = null;
		IObjectWithTargetSettings objectWithTargetSettings = null;

		// Prepare spawn flags
		List<GameObject> blueSpawnFlags = new List<GameObject>();
		List<GameObject> redSpawnFlags = new List<GameObject>();

		// Create timer to avoid loading times
		Stopwatch loadingTime = new Stopwatch();
		// The object loop yields only after more than 32 ms of work, so many cheap objects load in
		// one frame.
		loadingTime.Start();

		// Process each exported object
		for (int i = 0; i < data.objects.Length; i++) {
			GameObject gameObject = null;

			// Player
			if (data.objects[i].id == -1) {
				player = Armorizer.CreatePlayer(data.playerType, data.equipmentData).GetComponent<Unit>();
				gameObject = player.gameObject;

				// Disable movement, if vehicle or plane -> acvtivate it after battle start
				player.GetComponent<CharacterMovementController>().enabled = false;

				// Disable camera target, if vehicle -> so the camera can be flown away (only in runtime, so the camera can move without the player)
				if (data.equipmentData.vehicleId > 0) {
					if (player.GetComponent<CameraTarget>() != null) {
						player.GetComponent<CameraTarget>().enabled = false;
					}

					// Forbit squad assignment
					forbitSquad = true;
				}

				// Set player reference
				if (player.transform.root.GetComponent<WarPlane>() != null || player.transform.root.GetComponent<Helicopter>() != null) {
					// For a war plane or helicopter, the root vehicle object gets the saved pose
					// below, and the player is zeroed inside it at 453.
					gameObject = player.transform.root.gameObject;
				}
			}

			// Flag
			else if (data.objects[i].id == -2) {
				gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Flag"));

				// Disable flag until as long spawning all units
				Flag flag = gameObject.GetComponent<Flag>();
				flag.enabled = false;

				if (data.objects[i].flagSettings != null) {
					// Set starter faction
					flag.owner = data.objects[i].flagSettings.startType;

					// Determine strating capture progress
					flag.captureState = 0;
					// Blue starts fully captured at 1 and Red at -1; any other owner starts
					// neutral at 0. Without flagSettings, the prefab defaults for owner and
					// capture state stay.
					if (data.objects[i].flagSettings.startType == Unit.UnitType.Blue) {
						flag.captureState = 1;
					} else if (data.objects[i].flagSettings.startType == Unit.UnitType.Red) {
						flag.captureState = -1;
					}
				}

				// Add to flag list
				flags.Add(gameObject);
			}

			// Target marker
			else if (data.objects[i].id == -3) {
				gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/TargetMarker"));
				targetMarker = gameObject;
			}

			// Blue Spawn Flag
			else if (data.objects[i].id == -4) {
				gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/HomeFlag_Blue"));
				blueSpawnFlags.Add(gameObject);
			}

			// Red Spawn Flag
			else if (data.objects[i].id == -5) {
				gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/HomeFlag_Red"));
				redSpawnFlags.Add(gameObject);
			}

			// Hostage
			else if (data.objects[i].id == -6) {
				gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/HostageUnit"));
				Unit unit = gameObject.GetComponent<Unit>();
				if (unit != null) {
					unit.unitType = data.objects[i].type;
					hostages.Add(unit);
				}

				// Set hostage type
				Hostage hostage = gameObject.GetComponent<Hostage>();
				if (hostage != null) {
					hostage.ChangeVisuals((data.objects[i].hostageData != null ? data.objects[i].hostageData.hostageType : CustomBattleData.CustomBattleObject.HostageData.HostageType.Naked));
				}

				// Generalized color changing
				CharacterBodyParts body = gameObject.GetComponent<CharacterBodyParts>();
				if (body != null) {
					body.ChangeMaterialBasedOnUnitType(data.objects[i].type);
				}
			}

			// Evac-Zone
			else if (data.objects[i].id == -7) {
				gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/EvacZone"));
				evacZone = gameObject;
			}

			// Zombie Spawn Point
			else if (data.objects[i].id == -8) {
				GameObject spawnPoint = new GameObject("ZombieSpawnPoint");
				spawnPoint.transform.position = data.objects[i].pos;
				spawnPoint.transform.rotation = Quaternion.Euler(data.objects[i].rot);

				gameObject = spawnPoint;
				zombieSurvivalSpawnPoints.Add(spawnPoint);
			} 

			// Object
			else if (data.objects[i].isObject) {
				GameObject objectPrefab = GameManager.objectDatabase.GetPrefab(data.objects[i].id, data.objects[i].variantIndex).Item1;
				if (objectPrefab == null) {
					continue;
				}
				gameObject = (GameObject)Instantiate(objectPrefab);

				// Setup towers
				if (gameObject.GetComponent<Tower>() != null) {
					Tower tower = gameObject.GetComponent<Tower>();
					tower.Prepare();
					if (data.objects[i].buildingBehaviour != null && !data.objects[i].buildingBehaviour.allowDestruction)
						tower.forbitDestruction = true;
					tower.buildingFaction = (data.objects[i].buildingBehaviour != null ? data.objects[i].buildingBehaviour.buildingFaction : CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Auto);

					// Gate handling
					CastleGate cg = tower.GetComponent<CastleGate>();
					if (cg != null) {
						if (cg.gate != null) {
							// The gate under a tower is always destructible and takes the tower's
							// faction, whatever the tower's own setting is.
							cg.gate.forbitDestruction = false;
							cg.gate.buildingFaction = tower.buildingFaction;
						}
					}

					// Disable tower component until as long the last loading steps are done -> can prevent additional loading time
					tower.enabled = false;
				}

				// Prepare unit spawner to start later
				uSpawner = gameObject.GetComponent<UnitSpawner>();
				if (uSpawner != null) {
					uSpawner.SetQueue(data.objects[i].spawningQueue);
					uSpawner.spawnDirection = data.objects[i].unitSpawnerDirection;
					uSpawner.spawnLimit = data.objects[i].unitSpawnerLimit;

					// Disable spawner until as long loading is done
					uSpawner.enabled = false;
					// Spawners are collected again with FindObjectsOfType at 1151, so no reference
					// is kept here.
					uSpawner = null;
				}

				// Setup dependency objects
				dependencyObjects.Add((gameObject, true, false));
				// The Init flags match the (isObject, isEquipment) pair stored in the tuple above,
				// which is read again at 1173.
				gameObject.AddComponent<RuntimeDependencyObject>().Init(true, false);
			} 

			// Equipment
			else if (data.objects[i].isEquipment) {
				GameObject equipmentObject = (GameObject)GameManager.equipmentDatabase.GetPrefab(data.objects[i].id);
				if (equipmentObject == null) {
					continue;
				}
				gameObject = (GameObject)Instantiate(equipmentObject);
				dependencyObjects.Add((gameObject, false, true));
				gameObject.AddComponent<RuntimeDependencyObject>().Init(false, true);

				ModernWeapon weapon = gameObject.GetComponent<ModernWeapon>();
				if (weapon != null) {
					weapon.IsPlacedObject = true;
				}
			} 

			// Environment
			else if (data.objects[i].isEnvironment) {
				GameObject environmentObject = (GameObject)GameManager.environmentDatabase.GetPrefab(data.objects[i].id);
				if (environmentObject == null) {
					continue;
				}
				gameObject = (GameObject)Instantiate(environmentObject);
			} 

			// Unit
			else {
				// GetPrefabInstance already returns an instance, so no Instantiate call is needed
				// here.
				GameObject tempObject = GameManager.unitDatabase.GetPrefabInstance(data.objects[i].id, data.objects[i].type, (data.objects[i].isCustomUnit ? data.objects[i].customData : null));
				if (tempObject == null) {
					continue;
				}
				gameObject = tempObject;
			}

			// Armorize unit if the object does contain unit equipment
			if (gameObject.GetComponent<UnitEquipment>() != null) {
				// Apply equipment to unit
				UnitArmorizer.ArmorizeUnit(gameObject);
			}

			// Ship behaviour setup
			if (gameObject.tag == "Ship") {
				Ship ship = gameObject.GetComponent<Ship>();
				if (ship != null) {
					// Disable ship pathfinding for now
					ship.isLoadingMode = true;

					if (data.objects[i].shipBehaviour != null) {
						ship.experience = data.objects[i].shipBehaviour.experience;
						ship.behaviourType = data.objects[i].shipBehaviour.type;
						ship.projectileType = data.objects[i].shipBehaviour.projectileType;
						ship.boardingType = data.objects[i].shipBehaviour.boardingType;
					}
				}
			}

			// WarPlane dropPlane setup
			if (gameObject.tag == "WarPlane") {
				WarPlane warPlane = gameObject.GetComponent<WarPlane>();
				if (warPlane != null) {
					warPlane.Init(data.objects[i].warPlaneData);
				}
			}

			// Set transform positions
			Vector3 position = data.objects[i].pos;

			// Animals need to be considered, to avoid unwanted ground clipping -> this does mean that units for now can't be placed on animals (like horses)
			animal = gameObject.GetComponentInFirstChildRow<Animal>();
			if (animal != null) {
				position.y += animal.GetHeightDifference();
				if (data.objects[i].id == -1 && gameObject.GetComponent<CharacterMovementController>() != null) {
					gameObject.GetComponent<CharacterMovementController>().CurrentAnimal = animal;
				}
			}

			// Apply position
			gameObject.transform.position = position;
			gameObject.transform.rotation = Quaternion.Euler(data.objects[i].rot);

			// Apply explicit target behaviour
			objectWithTargetSettings = gameObject.GetComponent<IObjectWithTargetSettings>();
			if(objectWithTargetSettings != null) {
				objectWithTargetSettings.SetTargetBehaviour(data.objects[i].objectTargetBehaviour);
			}

			// Player moved to vehicle
			if (data.objects[i].id == -1) {
				// Reset controller vehicle position
				if (player.GetComponent<CharacterMovementController>().CurrentVehicle != null) {
					player.GetComponent<CharacterMovementController>().CurrentVehicle.transform.position = position;
					player.GetComponent<CharacterMovementController>().CurrentVehicle.transform.rotation = Quaternion.Euler(data.objects[i].rot);
					// The vehicle the player sits in takes the saved pose, and the player is
					// zeroed relative to its parent.
					gameObject.transform.localPosition = Mathp.zeroVector;
				}

				// Apply plane and helicopter
				if (gameObject.GetComponent<WarPlane>() != null || gameObject.GetComponent<Helicopter>() != null) {
					gameObject.transform.position = position;
					gameObject.transform.rotation = Quaternion.Euler(data.objects[i].rot);

					player.transform.localPosition = Mathp.zeroVector;
					player.transform.localRotation = Quaternion.identity;
				}
			}

			// Release animal
			if (animal != null) {
				// The animal is detached from the rider and stays disabled until the animal step
				// at 1230.
				animal.transform.SetParent(null);
				animal.enabled = false;
				animal = null;
			}

			// Configure dropPlane stuff
			if (gameObject.GetComponent<IDropAirVehicle>() != null) {
				gameObject.GetComponent<IDropAirVehicle>().CurrentDropPlaneData = data.objects[i].dropPlaneData;
				gameObject.GetComponent<IDropAirVehicle>().CurrentPlayerEquipmentData = data.equipmentData;
			}

			// Set airVehicle to unmovable until as long the game is started
			if (gameObject.GetComponent<IAirVehicleController>() != null) {
				gameObject.GetComponent<IAirVehicleController>().Enabled = false;
				gameObject.GetComponent<AirVehicle>().enabled = false;
			}

			// Apply transport vehicle data
			if (gameObject.GetComponent<TransportVehicleComponent>() != null) {
				gameObject.GetComponent<TransportVehicleComponent>().SetData(data.objects[i].transportVehicleData);
			}

			// Setup text sign
			if (gameObject.GetComponent<TextSign>() != null && data.objects[i].signSettings != null) {
				gameObject.GetComponent<TextSign>().SetDisplayText(data.objects[i].signSettings.textData);
			}

			// Update HelicopterData and add units to the carriage
			AirVehicle airVehicle = gameObject.GetComponent<AirVehicle>();
			if (airVehicle != null) {
				airVehicle.SetHelicopterData(data.objects[i].helicopterData);
				if (data.objects[i].id != -1) airVehicle.SpawnUnits(); // the player's helicopter has its crew from Armorizer.CreatePlayer, the player in the pilot's place
			}

			// Release SiegeWeapon
			siegeWeapon = gameObject.GetComponentInFirstChildRow<SiegeWeapon>();
			if (siegeWeapon == null) {
				siegeWeapon = gameObject.GetComponent<SiegeWeapon>();
			}
			if (siegeWeapon != null) {
				// The siege weapon is detached from its unit and stays disabled until the siege
				// step at 1247.
				siegeWeapon.transform.SetParent(null);
				siegeWeapon.enabled = false;

				// Set it as control unit of the player
				if (data.objects[i].id == -1 && gameObject.GetComponent<CharacterMovementController>() != null) {
					gameObject.GetComponent<CharacterMovementController>().currentSiegeWeapon = siegeWeapon;
				}
			}

			// Setup AI beahviour
			if (gameObject.GetComponent<AI>() != null) {
				AI ai = gameObject.GetComponent<AI>();
				CustomUnit customUnit = gameObject.GetComponent<CustomUnit>();

				// Start must be called separately since the unit is disabled immidiately afterwards
				if (customUnit != null) {
					customUnit.Start();
				}

				// The AI stays disabled until the AI step at 1306, after the ship grids and
				// passive units are handled.
				ai.enabled = false;

				// Special AI behaviour
				var behaviour = data.objects[i].behaviour.behaviourType;
				switch (behaviour) {
					case CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Default:
						ai.behaviour = AI.UnitBehaviour.Default;
						break;
					case CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Guard:
						ai.behaviour = AI.UnitBehaviour.Guard;

						// Increase ranges a bit
						if (ai.GetType() == typeof(Modern_AI)) {
							ai.attackDistance += 5;
							ai.followDistance += 5;
						}
						break;
					case CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol:
						ai.behaviour = AI.UnitBehaviour.Patrol;
						ai.waypoints = data.objects[i].behaviour.GetFinalWaypoints();
						ai.repeat = data.objects[i].behaviour.repeat;

						// Overwrite behaviour to guard, if patrol data is not valid
						if (ai.waypoints.Length <= 1 || (ai.waypoints.All(n => n == Vector3.zero) || data.objects[i].isOnShip)) {
							ai.behaviour = AI.UnitBehaviour.Guard;
						} else {
							// Calculate closest waypoint
							int closestIndex = 0;
							// The distances are measured from ai.transform.position, which was set
							// from the saved pose at 430. This makes the patrol start at the
							// waypoint nearest the placed unit.
							for (int k = 1; k < ai.waypoints.Length; k++) {
								if (Vector3.Distance(ai.waypoints[k], ai.transform.position) < Vector3.Distance(ai.waypoints[closestIndex], ai.transform.position)) {
									closestIndex = k;
								}
							}
							ai.patrolIndex = closestIndex;
						}

						// Increase ranges a bit
						if (ai.GetType() == typeof(Modern_AI)) {
							ai.attackDistance += 5;
							ai.followDistance += 5;
						}
						break;
					default:
						print("Switch label missing!");
						break;
				}

				// Modify attack range
				if (ai.GetType() == typeof(Ancient_AI) || ai.GetType() == typeof(Modern_AI) || ai.GetType() == typeof(Tank)) {
					if (!ai.isSiegeControlUnit) {
						bool modern = ai.GetType() == typeof(Modern_AI) || ai.GetType() == typeof(Tank);
						switch (data.objects[i].behaviour.attackRange) {
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1x:
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._2x:
								ai.followDistance *= 2;
								if (modern)
									ai.attackDistance *= 2;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._3x:
								ai.followDistance *= 3;
								if (modern)
									ai.attackDistance *= 3;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._4x:
								ai.followDistance *= 4;
								if (modern)
									ai.attackDistance *= 4;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_2x:
								ai.followDistance *= 0.50f;
								if (modern)
									ai.attackDistance *= 0.50f;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_4:
								ai.followDistance *= 0.25f;
								if (modern)
									ai.attackDistance *= 0.25f;
								break;
							default:
								print("Switch label missing!");
								break;
						}
					}
				}

				// Force guard mode if ai is controlling siege weapon and siege behaviour is enabled
				if (siegeWeapon != null && siegeWeapon.setControlUnitToGuardMode) {
					ai.behaviour = AI.UnitBehaviour.Guard;
				}

				// Set skill
				ai.SetSkill(data.objects[i].behaviour.skill);

				// Update if unit is on ship
				if (data.objects[i].isOnShip) {
					// On a ship, Modern_AI is forced to Guard and its follow and attack distances
					// are doubled. For example, a follow distance of 30 becomes 60, while
					// nonShipFollowDistance keeps 30. Other units keep their behaviour, and unless
					// they guard, they get a fixed follow distance of 150.
					ai.isOnShip = true;
					ai.shipAgent = ai.gameObject.AddComponent<MovementAgent>();

					// Modern units should never be done to follow or patrol
					if (ai.GetType() == typeof(Modern_AI)) {
						ai.behaviour = AI.UnitBehaviour.Guard;

						// Assign non-ship-follow-distance and set switch it with the follow diastance
						ai.nonShipFollowDistance = ai.followDistance;
						ai.followDistance = ai.followDistance * 2;
						ai.attackDistance = ai.attackDistance * 2;
					} else if (ai.behaviour != AI.UnitBehaviour.Guard) {
						// Assign non-ship-follow-distance and set fixed value for seeking the player on a ship
						ai.nonShipFollowDistance = ai.followDistance;

						// Reduce follow distance, so the units really chase the player
						ai.followDistance = 150;
					}
				}

				// Assign squad reference on spawned squad member
				if (data.objects[i].isSquadMember) {
					ai.isSquadUnit = true;
					squadUnits.Add(ai);
				}

				// Determine if it's a siege soldier
				if (data.objects[i].behaviour.behaviourType != CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Default && siegeWeapon != null) {
					siegeWeapon.isGuardMode = true;
				}

				// Modify weapon range of tank
				if (ai.GetType() == typeof(Tank)) {
					// The same multiplier as for the AI distances is applied to every tank
					// weapon's range.
					Tank.TankWeapon[] weapons = ((Tank)ai).weapons;
					for (int j = 0; j < weapons.Length; j++) {
						Tank.TankWeapon w = weapons[j];
						switch (data.objects[i].behaviour.attackRange) {
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1x:
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._2x:
								w.attackRange *= 2;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._3x:
								w.attackRange *= 3;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._4x:
								w.attackRange *= 4;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_2x:
								w.attackRange *= 0.50f;
								break;
							case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_4:
								w.attackRange *= 0.25f;
								break;
							default:
								print("Switch label missing!");
								break;
						}
					}
				}
			}

			// Apply vehicle color setting
			if (data.objects[i].vehicleColorSettings != null) {
				ColorChangeableVehicle vehicle = gameObject.GetComponent<ColorChangeableVehicle>();
				if (vehicle != null) {
					vehicle.SetMaterial(VehicleColorPanel.GetMaterial(data.objects[i].vehicleColorSettings.materialIndex));
				}
			}

			// Apply modern weapon attachment settings
			if (data.objects[i].modernWeaponSettings != null) {
				ModernWeapon weapon = gameObject.GetComponent<ModernWeapon>();
				if (weapon != null) {
					// An object instantiated in this frame has not had Start called by Unity yet.
					// Start is called by hand so the weapon is set up before the attachment data
					// and magazine content are applied.
					weapon.Start();
					weapon.LoadAttachmentData(data.objects[i].modernWeaponSettings);
					weapon.AttachmentSetup();

					// Apply bullet amount
					weapon.SetMagazineContent(data.objects[i].modernWeaponSettings.bulletAmount);
				}
			}

			// Apply shield field settings
			if (data.objects[i].shieldFieldSettings != null) {
				ShieldField_Grenade shieldField = gameObject.GetComponent<ShieldField_Grenade>();

				if (shieldField != null) {
					shieldField.SetSettings(data.objects[i].shieldFieldSettings);
				}
			}

			// Apply general color settings
			if (data.objects[i].objectColorSettings != null) {
				ColorAdjustableObject colorAdjustableObject = gameObject.GetComponent<ColorAdjustableObject>();
				if (colorAdjustableObject != null) {
					colorAdjustableObject.AdjustColor(data.objects[i].objectColorSettings.colorIndex);
				}
			}

			// Current Elimination Target
			if (data.objects[i].isCurrentEliminationTarget) {
				eliminationTarget = gameObject.GetComponent<Unit>();
			}

			// Reset variables for the next cycle
			if (siegeWeapon != null) {
				siegeWeapon = null;
			}

			// Deep customization
			if (data.objects[i].isEquipment) {
				try {
					Armor armor = gameObject.GetComponent<Armor>();
					if (armor != null) {
						SerializableColor[] armorColors = UnitArmorizer.GetArmorColors(armor, null);
						UnitArmorizer.TryColorizeArmor(armor.gameObject, ref armorColors);
					}
				} catch {
					print("An error occurred while setting the colors of a placed armor object!");
				}
			}

			// Fast preloading
			if (Settings.fastBattleLoading) {
				AsyncOperationPanel.Instance.DrawObjectOnLoadingTexture(fastLoadingProgressTexture, data.objects[i].pos, (int)data.terrainData.terrainSize, data.objects[i].isObject, data.objects[i].isEnvironment, data.objects[i].isEnvironment, data.objects[i].type);
			}

			// Incease number of loading actions
			SetLoadingProgress((float)(++cs) / (float)steps, "Loading objects");

			// Only allow 32ms loading steps -> skip 1 frame
			if (loadingTime.ElapsedMilliseconds > 32) {
				// Apply changes of fast map building
				if (Settings.fastBattleLoading) {
					// The texture is uploaded only when the loop yields. The Apply at 764 uploads
					// whatever was drawn after the last yield.
					fastLoadingProgressTexture.Apply();
					AsyncOperationPanel.Instance.SetFastProgressImage(fastLoadingProgressSprite);
				}

				// Skip their and continue in the next frame
				yield return null;

				// Restart timer
				loadingTime.Restart();
			}
		}

		// Apply changes of fast map building
		if (Settings.fastBattleLoading) {
			fastLoadingProgressTexture.Apply();
			AsyncOperationPanel.Instance.SetFastProgressImage(fastLoadingProgressSprite);
		}

		// Skip finishing steps or skip 2 frames if fast map loading is disabled
		yield return null;

		// Remove first terrain
		Destroy(firstTerrain);

		// Create terrain with final data
		tData = new TerrainGenerationData(data.terrainData.heightType, data.terrainData.terrainType, data.terrainData.terrainSize, data.terrainData.cloudAmount, data.terrainData.waterAmount, data.terrainData.fogAmount, data.terrainData.placeGrass, data.terrainData.placeRocks, data.terrainData.placeTrees, data.terrainData.weather, data.terrainData.time, data.terrainData.seed, data.terrainData.points, data.terrainData.roads, data.terrainData.nonTreeArea);
		// The final terrain has all the decoration, and the reseed below makes later random
		// generation differ on each load.
		GameObject terrain = environmentGenerator.GenerateTerrain(tData, true);

		// Create random values for further environment generation
		UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Loading terrain");

		// Apply possible day-night cycle
		if (data.terrainData.dayNightCycle != DayNightCycleSetting.Off) {
			terrain.AddComponent<DayNightController>().Init((int)data.terrainData.dayNightCycle, data.terrainData.time, data.terrainData.fogAmount, data.terrainData.weather);
		}

		yield return null;

		// Enable friendly fire mode or disable it
		GameManager.FriendlyFire = data.friendlyFireMode == 0;

		// Force despawn, if a useless unit was destroyed
		GameManager.ForceDespawn = (data.gameModeIndex == 2 || data.gameModeIndex == 3 || data.gameModeIndex == 4);

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Optimizing environment");

		yield return null;

		// Combine static objects
		try {
			EnvironmentObject[] _EnvironmentObjects = FindObjectsOfType<EnvironmentObject>();

			List<GameObject> staticObjects = new List<GameObject>();

			for (int j = 0; j < _EnvironmentObjects.Length; j++) {
				// Only combine static objects
				if (_EnvironmentObjects[j].type != EnvironmentDatabase.ED_Object.EnvironmentObjectType.Tree) {
					staticObjects.Add(_EnvironmentObjects[j].gameObject);
				}
			}

			// Combine these static objects
			if (staticObjects.Count > 0) {
				GameObject[] combinedObjects = DynamicMeshCombiner.CombineObjectsComplex(staticObjects.ToArray(), CustomTerrain.Instance.gameObject, true, false, false, false, false, false);
				GameObject[] combinedColliders = DynamicMeshCombiner.CombineMeshCollidersComplex(staticObjects.ToArray(), CustomTerrain.Instance.gameObject, false);

				for (int j = 0; j < combinedObjects.Length; j++) {
					combinedObjects[j].layer = LayerMask.NameToLayer("EnvironmentObjects");
				}

				for (int j = 0; j < combinedColliders.Length; j++) {
					combinedColliders[j].layer = LayerMask.NameToLayer("EnvironmentObjects");
				}
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		yield return null;

		// Combine environment objects
		try {
			// Actual combining
			EnvironmentCombiner.CombineEnvironment();
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Resetting navigation data");

		yield return null;

		// A new, empty terrain is merged, since the dynamic mesh combiner brakes it
		navMeshGenerator.Reset();

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Generating navigation data");

		yield return null;

		// Create movement system
		LandMovementSystemManager lmsm = new GameObject("LandMovementSystemManager").AddComponent<LandMovementSystemManager>();

		// Run main computation
		IEnumerator<(float, LandMovementSystemData)> navigationGeneration = LandMovementSystemGenerator.GenerateNavigationData(LandMovementSystemLayer.Unit, 1f, RandomEnvironmentGenerator.CurrentHeightmap, (int)data.terrainData.terrainSize * 3, 0.5f, 3.5f, 55f, null, 0.1f);
		while (navigationGeneration.MoveNext()) {
			SetLoadingProgress((float)cs / (float)steps, "Generating navigation data (" + Mathp.RoundToInt((navigationGeneration.Current.Item1 * 100)) + "%");
			yield return null;
		}

		// Add data
		lmsm.AddData(LandMovementSystemLayer.Unit, navigationGeneration.Current.Item2);

		yield return null;

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Generating vehicle navigation data");

		yield return null;

		// Destroy mesh colliders
		if (RandomEnvironmentGenerator.Instance.navigationMeshColliders != null) {
			foreach (var collider in RandomEnvironmentGenerator.Instance.navigationMeshColliders) {
				if (collider != null) {
					Destroy(collider.gameObject);
				}
			}
		}

		yield return null;

		// Only execute second computation, if needed (vehicles => more performance)
		if (FindObjectOfType<Vehicle>() != null || FindObjectOfType<GroundDrone>() != null) {
			// Run main computation (second)
			navigationGeneration = LandMovementSystemGenerator.GenerateNavigationData(LandMovementSystemLayer.Vehicle, 1f, RandomEnvironmentGenerator.CurrentHeightmap, (int)data.terrainData.terrainSize * 3, 7f, 4.02f, 55f, null, 0.1f);
			while (navigationGeneration.MoveNext()) {
				SetLoadingProgress((float)cs / (float)steps, "Generating vehicle navigation data (" + Mathp.RoundToInt((navigationGeneration.Current.Item1 * 100)) + "%");
				yield return null;
			}

			// Add data
			lmsm.AddData(LandMovementSystemLayer.Vehicle, navigationGeneration.Current.Item2);
		}

		yield return null;

		// Deactivate watch targets -> calculation is done
		List<LandMovementObstacle> obstacles = LandMovementObstacle.Instances;
		for (int j = obstacles.Count - 1; j >= 0; j--) {
			if (obstacles[j].deactivateAfterCalculation || obstacles[j].destroyAfterCalculation) {
				obstacles[j].gameObject.SetActive(false);
			}
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Adjusting battle settings");

		yield return null;

		// Enable flags and convert to flag objects
		List<Flag> flagList = new List<Flag>();
		for (int j = 0; j < flags.Count; j++) {
			flagList.Add(flags[j].GetComponent<Flag>());
			flagList[j].enabled = true;
		}

		// Gamemode specific unit spawning
		UnitManagerV2.GameType gameType = UnitManagerV2.GameType.Default;
		// The game mode index maps as follows: 0, 1, 4, 5 and 6 use Default, 2 uses Conquest, and
		// 3 uses KingOfTheHill. ForceDespawn was set above for 2, 3 and 4.
		if (data.gameModeIndex == 0 || data.gameModeIndex == 1 || data.gameModeIndex == 4 || data.gameModeIndex == 5 || data.gameModeIndex == 6) {
			// Classic, Zombie Survival
			gameType = UnitManagerV2.GameType.Default;
		} else if (data.gameModeIndex == 2) {
			// Battleground
			gameType = UnitManagerV2.GameType.Conquest;

			// Create conquest module with parameters
			CustomTerrain customTerrain = terrain.GetComponent<CustomTerrain>();
			ConquestModule conquestModule = new ConquestModule(CustomBattleEditor.CombineUnitSettingsData(data.unitSpawnData, data.customUnitSpawnData), 7, ArrayExtensions.ShuffleArray(customTerrain.GetSpawnPoints(48, Unit.UnitType.Red)), ArrayExtensions.ShuffleArray(customTerrain.GetSpawnPoints(48, Unit.UnitType.Blue)), blueSpawnFlags, redSpawnFlags, data.tickets, flagList);
			UnitManagerV2.Instance.ConquestModule = conquestModule;
		} else if (data.gameModeIndex == 3) {
			// King of the hill
			gameType = UnitManagerV2.GameType.KingOfTheHill;

			// Create conquest module with parameters
			CustomTerrain customTerrain = terrain.GetComponent<CustomTerrain>();
			KingOfTheHillModule module = new KingOfTheHillModule(CustomBattleEditor.CombineUnitSettingsData(data.unitSpawnData, data.customUnitSpawnData), 7, ArrayExtensions.ShuffleArray(customTerrain.GetSpawnPoints(48, Unit.UnitType.Red)), ArrayExtensions.ShuffleArray(customTerrain.GetSpawnPoints(48, Unit.UnitType.Blue)), blueSpawnFlags, redSpawnFlags, data.tickets, flagList[0]);
			UnitManagerV2.Instance.KingOfTheHillModule = module;
		} else {
			print("Gamemode missing!");
		}

		// Apply gamemode
		UnitManagerV2.Instance.gameType = gameType;

		// Spawn player later behaviour
		bool latePlayerSpawn = false;
		// In Conquest and KingOfTheHill, an unitSpawnData entry with item1 == -1 means the player
		// is spawned later by the mode. The HUD is then built even while player is still null.
		if (gameType == UnitManagerV2.GameType.Conquest) {
			if (data.unitSpawnData != null) {
				for (int j = 0; j < data.unitSpawnData.Count; j++) {
					if (data.unitSpawnData[j].item1 == -1) {
						latePlayerSpawn = true;
						break;
					}
				}
			}
		} else if (gameType == UnitManagerV2.GameType.KingOfTheHill) {
			if (data.unitSpawnData != null) {
				for (int j = 0; j < data.unitSpawnData.Count; j++) {
					if (data.unitSpawnData[j].item1 == -1) {
						latePlayerSpawn = true;
						break;
					}
				}
			}
		}

		yield return null;

		// Prepare airdrop units
		DropPlane[] dropPlanes;
		try {
			dropPlanes = FindObjectsOfType<DropPlane>();
			for (int j = 0; j < dropPlanes.Length; j++) {
				dropPlanes[j].PrepareDropUnits();
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing other objects");

		yield return null;

		// Player additional actions
		// Backup method to get player reference
		if (player == null) {
			// If no player object was loaded, the first CharacterMovementController found is used
			// as the player and frozen.
			CharacterMovementController movementController = FindObjectOfType<CharacterMovementController>();
			if (movementController != null) {
				player = movementController.GetComponent<Unit>();
				movementController.Freeze();
			}
		}

		// HUD Setup
		System.Action additionalAction = null;
		// Spectator mode is used only when there is no player and none will be spawned later.
		if (player == null && !latePlayerSpawn) {
			// Show spectator setup
			Camera.main.gameObject.AddComponent<SmoothFlyCamera>();
			Instantiate(Resources.Load<GameObject>("Prefabs/SpectateHUD"));
		} else {
			// Enable controls on battle start
			additionalAction = delegate {
				// The delegate reads player when the start button is clicked, not when it is
				// created. A missing player is simply skipped.
				if (player != null) {
					player.GetComponent<CharacterMovementController>().enabled = true;
				}
			};

			// Add default hud
			GameObject hudInstance = Instantiate(hudPrefab);
			hudInstance.GetComponent<HUD>().SetPlayer(player != null ? player.gameObject : null);

			// Add specialized hud to default hud
			if (gameType == UnitManagerV2.GameType.Conquest) {
				// Conquest
				hudInstance.GetComponent<HUD>().conquestHUD.Init(flagList);
			}

			// Apply equipment length and icon
			if (player != null) {
				player.GetComponent<CharacterHelpComponent>().UpdateHud(player.GetComponent<CharacterHelpComponent>().currentModernWeapon, player.GetComponent<CharacterWeaponTracker>().support);
			}
		}

		// Create general restart data
		List<Tuple<string, Sprite, System.Action, bool>> endGameData = new List<Tuple<string, Sprite, System.Action, bool>>();

		// End Screen Data
		endGameData.Add(new Tuple<string, Sprite, System.Action, bool>("Retry", GameManager.ResourceReferences.eg_RetrySprite, delegate { SceneManager.LoadScene("CustomBattleRuntime"); }, true));
		// The end screen buttons are as follows: Retry and Main Menu always appear, Next Random
		// Battle only for random battles, and the editor only for non-random battles outside a
		// campaign.
		if (data.isRandomBattle) {
			endGameData.Add(new Tuple<string, Sprite, System.Action, bool>("Next Random Battle", GameManager.ResourceReferences.eg_NextRandomSprite, delegate {
				// Randomize seed in case of manually invoking it
				UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));
				// The last random battle settings are reused unless there are none or they are
				// marked all random.
				CurrentCustomBattleData.data = RandomBattleGenerator.GenerateCustomBattle(RandomBattleGenerator.lastData == null || RandomBattleGenerator.lastData.allRandom ? RandomBattleData.CreateRandom() : RandomBattleGenerator.lastData, false);
				SceneManager.LoadScene("CustomBattleRuntime");
			}, true));
		} else {
			if (CurrentCustomBattleData.currentCampaign == null) {
				endGameData.Add(new Tuple<string, Sprite, System.Action, bool>("Custom Battle Editor", GameManager.ResourceReferences.eg_EditorSprite, delegate {
					endGamePanel.LoadCustomBattleEditor();
				}, true));
			}
		}
		endGameData.Add(new Tuple<string, Sprite, System.Action, bool>("Main Menu", GameManager.ResourceReferences.eg_HomeSprite, delegate {
			SceneManager.LoadScene("MainMenu");
		}, true));

		endGamePanel.Init(player, data.gameOverOnPlayerDeath, data.gameModeIndex, targetMarker, flags, data.gameModeIndex == 2 && data.captureAllToWin, eliminationTarget, hostages, evacZone != null ? evacZone.transform : null, endGameData.ToArray());

		yield return null;

		// Apply player settings
		if (player != null) {
			// Update health
			HealthComponent health = player.GetComponent<HealthComponent>();
			if (health != null) {
				// The health is at least 1. For example, a saved playerHealth of 0 spawns the
				// player with 1.
				health.ForceHealthSet(Mathp.Max(1, data.playerHealth), false);
				if (HUD.Instance != null) {
					HUD.Instance.HealReceived(health, 0);
				}
			}

			// Update swim settings
			CharacterMovementController characterMovement = player.GetComponent<CharacterMovementController>();
			if (characterMovement != null) {
				// Swimming is enabled only for an endurance of 1 or more.
				characterMovement.SetSwimSettings(data.playerSwimEndurance >= 1, data.playerSwimEndurance);
			}
		}

		// Apply campaign health if campaign is running
		if (player != null && CurrentCustomBattleData.currentCampaignSave != null && CurrentCustomBattleData.currentCampaign != null && CurrentCustomBattleData.currentCampaign.keepHealthFromPreviousLevel) {
			// Update health
			HealthComponent health = player.GetComponent<HealthComponent>();
			if (health != null) {
				health.ForceHealthSet(CurrentCustomBattleData.currentCampaignSave.hp, false);
				if (HUD.Instance != null) {
					HUD.Instance.HealReceived(health, 0);
				}
			}
		}

		yield return null;

		// Squad system
		try {
			if (!forbitSquad) {
				SquadController.Instance.Init(player, squadUnits);
			}

			// Add units for certain gamemodes and in addition add team spawning function to conquest
			if (gameType == UnitManagerV2.GameType.Conquest) {
				if (UnitManagerV2.Instance.ConquestModule != null) {
					UnitManagerV2.Instance.ConquestModule.Init(data.equipmentData);
				}
			} else if (gameType == UnitManagerV2.GameType.KingOfTheHill) {
				if (UnitManagerV2.Instance.KingOfTheHillModule != null) {
					UnitManagerV2.Instance.KingOfTheHillModule.Init(data.equipmentData);
				}
			}

			// Apply zombie settings and remove it if it should not be there
			if (data.gameModeIndex != 4) {
				// One try block covers the squad setup, the game mode module setup and the zombie
				// mode. An exception in an earlier call skips the later ones. The ZombieMode
				// object is destroyed for every mode except 4.
				Destroy(FindObjectOfType<ZombieMode>().gameObject);
			} else {
				ZombieMode mode = FindObjectOfType<ZombieMode>();
				mode.SetPlayer(player, data.zombieSurvivalHungerThirst);
				mode.Init(data.zombieSurvivalTimeLimitEnabled, data.zombieSurvivalTimeLimit, zombieSurvivalSpawnPoints);
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing building system");

		yield return null;

		// Setup all building connections for all towers
		CastleBuildingPart.BuildUpdate(Mathp.zeroVector, true);

		// Set their walkable neighbours dictionaries
		foreach (CastleBuildingPart part in CastleBuildingPart.Instances) {
			LandMovementSurfaceObject lmso = null;
			if ((lmso = part.GetComponent<LandMovementSurfaceObject>()) != null) {
				var neighbours = CastleBuildingPart.FindConnectedParts(part, lmso);
				lmso.walkableNeighbours = neighbours;
			}
		}

		yield return null;

		// Calculate walkability of surface objects
		foreach (LandMovementSurfaceObject lmso in LandMovementSurfaceObject.Instances) {
			lmso.CalculateIsWalkableAtStart();
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing spawners");

		yield return null;

		// Prepare spawners
		UnitSpawner[] allUnitSpawner = FindObjectsOfType<UnitSpawner>();
		// Unity never calls Start on a disabled component, and every spawner was disabled at 344,
		// so Start is called by hand here. The step yields once per spawner and ignores its
		// exceptions. The spawners stay disabled until the start button enables them.
		for (int j2 = 0; j2 < allUnitSpawner.Length; j2++) {
			try {
				allUnitSpawner[j2].Start();
			} catch {
				// No error, because this can also be safe
			}
			yield return null;
		}
		preloadedUnitSpawner = allUnitSpawner;
		EndGamePanel.Instance.SetUnitSpawner(allUnitSpawner);

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing details");

		yield return null;

		// Find dependencies
		Stopwatch sw2 = new Stopwatch();
		sw2.Start();
		for (int j2 = 0; j2 < dependencyObjects.Count; j2++) {
			try {
				CustomBattleEditor.FindDependencies(dependencyObjects[j2].Item1, dependencyObjects[j2].Item2, dependencyObjects[j2].Item3);
			} catch {
				// No error, because this can also be safe
			}
			// Dependency lookup gets a 60 ms budget per frame, against 32 ms in the object loop.
			if (sw2.ElapsedMilliseconds > 60) {
				yield return null;
				sw2.Restart();
			}
		}

		// Setup dependency objects destruction behaviour
		try {
			// Destruction listeners are created only after all dependencies were found. Entries
			// whose object was destroyed in the meantime compare equal to null and are skipped.
			for (int j = 0; j < dependencyObjects.Count; j++) {
				if (dependencyObjects[j].Item1 != null) {
					RuntimeDependencyObject com = dependencyObjects[j].Item1.GetComponent<RuntimeDependencyObject>();
					if (com != null) {
						com.CreateDestructionListener();
					}
				}
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing buildings");

		yield return null;

		// Prepare buildings
		try {
			Unit[] units = FindObjectsOfType<Unit>();
			Tower[] towers = FindObjectsOfType<Tower>();
			for (int j = 0; j < towers.Length; j++) {
				// Enable them, since they were disabled in the beginning
				towers[j].enabled = true;
				towers[j].PrepareUnitsOnTop(units);

				// Start calculation of attack points -> enemies shooting
				towers[j].GenerateAttackPoints();
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing animals");

		yield return null;

		// Prepare animals
		try {
			Animal[] animals = FindObjectsOfType<Animal>();
			for (int j = 0; j < animals.Length; j++) {
				// Enable them, since they were disabled in the beginning
				animals[j].enabled = true;
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing siege weapons");

		yield return null;

		// Prepare siege units
		try {
			SiegeWeapon[] siegeWeapons = FindObjectsOfType<SiegeWeapon>();
			for (int j = 0; j < siegeWeapons.Length; j++) {
				// Enable them, since they were disabled in the beginning
				siegeWeapons[j].enabled = true;
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing air vehicles");

		yield return null;

		// Prepare dog wolves
		try {
			foreach (DogCage cage in DogCage.Instances) {
				cage.SpawnWolf();
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing AI");

		yield return null;

		AI[] ais = FindObjectsOfType<AI>();

		// Finish AI setup
		try {
			for (int j = 0; j < ais.Length; j++) {
				// Update on ship
				if (ais[j].isOnShip) {
					// A sphere with a radius of 1 on the PlacementLayer finds the ship under the
					// unit. The first hit whose root is tagged "Ship" ends the search.
					Collider[] cols = Physics.OverlapSphere(ais[j].transform.position, 1, LayerMask.GetMask("PlacementLayer"));
					for (int k = 0; k < cols.Length; k++) {
						if (cols[k].transform.root.tag == "Ship") {
							Ship s = cols[k].transform.root.GetComponent<Ship>();
							if (s != null) {
								ais[j].shipAgent.SetGrid(s.GetComponent<MovementGrid>());

								// Enable pathfinding if disabled
								s.EnablePathfindingIfNotEnabled(ais[j].shipAgent);
							}
							break;
						}
					}
				}

				// Passive settings
				PassiveUnitController passiveController = ais[j].GetComponent<PassiveUnitController>();
				if (passiveController != null) {
					// Passive units that cannot flee, or that stand on a ship, lose only their AI
					// component, not their GameObject. The continue keeps them from being enabled
					// or added to the unit manager.
					if (passiveController.settings.cantFlee || ais[j].isOnShip) {
						Destroy(ais[j]);
						continue; // For-Iterator- Skip the AI setup -> useless since it will be destroyed
					}
				}

				// Enable all AI objects, since they were disabled in the beginning
				ais[j].enabled = true;

				// Add unit to unit manager
				UnitManagerV2.Instance.AddUnit(ais[j].GetComponent<Unit>());
			}

			// Add player to unit manager
			if (player != null) {
				UnitManagerV2.Instance.AddUnit(player);
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Cleaning up objects");

		yield return null;

		// Remove walkable objects that need to be destroyed after a calculation -> can save some performance, since the scene can be optimized to be easier calculated
		try {
			WalkableObject[] walkables = FindObjectsOfType<WalkableObject>();
			for (int j = walkables.Length - 1; j >= 0; j--) {
				if (walkables[j].destroyAfterCalculation) {
					Destroy(walkables[j].gameObject);
				}
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Generating ladders");

		yield return null;

		// Prepare ladders by disabling automatic position updates of the offmeshlinks
		try {
			OffMeshLink[] offMeshLinks = FindObjectsOfType<OffMeshLink>();
			for (int j = 0; j < offMeshLinks.Length; j++) {
				offMeshLinks[j].autoUpdatePositions = false;
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Preparing other objects");

		yield return null;

		// Spawn horses on stables
		try {
			foreach (HorseStable stable in HorseStable.Instances) {
				stable.SpawnHorses();
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Loading UI");

		yield return null;

		// Initialize pause menu script
		try {
			// The static list is rebuilt on every preparation, so entries from an earlier battle
			// do not remain.
			pauseMenuData = new List<Tuple<string, System.Action>>();
			pauseMenuData.Add(new Tuple<string, System.Action>("Continue", delegate { }));
			if (gameType == UnitManagerV2.GameType.Default) {
				if (player != null && CurrentCustomBattleData.currentCampaign == null) {
					pauseMenuData.Add(new Tuple<string, System.Action>("Spectate", delegate { endGamePanel.Spectate(); }));
				}
			}
			// Battles started from the main menu, and campaign levels, offer neither the editor
			// nor a next random battle.
			if (!data.fromMainMenu && CurrentCustomBattleData.currentCampaign == null) {
				if (data.isRandomBattle) {
					pauseMenuData.Add(new Tuple<string, System.Action>("Next Random Battle", delegate {
						// Randomize seed in case of manually invoking it
						UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));
						CurrentCustomBattleData.data = RandomBattleGenerator.GenerateCustomBattle(RandomBattleGenerator.lastData == null || RandomBattleGenerator.lastData.allRandom ? RandomBattleData.CreateRandom() : RandomBattleGenerator.lastData, false);
						SceneManager.LoadScene("CustomBattleRuntime");
					}));
				} else {
					pauseMenuData.Add(new Tuple<string, System.Action>("Custom Battle Editor", delegate {
						endGamePanel.LoadCustomBattleEditor();
					}));
				}
			}
			pauseMenuData.Add(new Tuple<string, System.Action>("Retry", delegate {
				SceneManager.LoadScene("CustomBattleRuntime");
			}));
			pauseMenuData.Add(new Tuple<string, System.Action>("Main Menu", delegate {
				SceneManager.LoadScene("MainMenu");
			}));
			PauseMenu.Instance.Init(pauseMenuData.ToArray());
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Loading UI");

		yield return null;

		// Initialize tutorial
		try {
			// A tutorialIndex of -1 means no tutorial, and 0 to 2 select the tutorial data
			// component.
			if (CurrentCustomBattleData.tutorialIndex != -1) {
				GameObject tutorialDataObject = new GameObject("TutorialData");
				switch (CurrentCustomBattleData.tutorialIndex) {
					case 0:
						tutorialDataObject.AddComponent<Tutorial1TutorialSystemData>();
						break;
					case 1:
						tutorialDataObject.AddComponent<Tutorial2TutorialSystemData>();
						break;
					case 2:
						tutorialDataObject.AddComponent<Tutorial3TutorialSystemData>();
						break;
					default:
						print("Missing switch label");
						break;
				}
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Connect all powerline points with other points
		try {
			Powerline.ConnectAllPoints();
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Adding units");

		yield return null;

		// Add ladder attach points for unit manager respawning
		try {
			foreach (LadderAttachPoint attachPoint in LadderAttachPoint.Instances) {
				// Setup various properties for backup systems
				attachPoint.Prepare();
				UnitManagerV2.Instance.AddUnit(attachPoint.GetComponent<Unit>());
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Optimizing objects...");

		yield return null;

		// Combine objects -> in the last step to prevent many weird transform effects
		try {
			CombineObject.CombineAll();
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "Calculating modular building dependencies...");

		yield return null;

		// Calculate modular building dependency data
		IEnumerator<Vector2Int> buildingDependencyCalculation = ModularBuildingSystem.AsyncFullBuildUpdate();
		while (buildingDependencyCalculation.MoveNext()) {
			SetLoadingProgress((float)cs / (float)steps, $"Calculating modular building dependencies... ({buildingDependencyCalculation.Current.x}/{buildingDependencyCalculation.Current.y})");

			yield return null;
		}

		// Calculate isolated modular building objects (heavily depending on the terrain heights)
		try {
			ModularBuildingSystem.CalculateBuildingClusters();
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		SetLoadingProgress((float)cs / (float)steps, "Calculating building paths");

		yield return null;

		// Generate terrain data for buildings
		int modularBuildingCount = ModularBuildingSystem.Buildings.Count;
		try {
			foreach (ModularBuilding building in ModularBuildingSystem.Buildings) {
				building.TestIfWalkable();
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		// This waits until the land movement system has worked off every queued path request. The
		// counter is the building count minus the requests still queued. For example, with 10
		// buildings and 3 requests pending it shows [7/10].
		while (LandMovementSystemManager.Instance.PathQueueAmount > 0) {
			SetLoadingProgress((float)cs / (float)steps, "Calculating building paths [" + (modularBuildingCount - LandMovementSystemManager.Instance.PathQueueAmount) + "/" + modularBuildingCount + "]");
			yield return null;
		}

		SetLoadingProgress((float)cs / (float)steps, "Calculating building paths");

		yield return null;

		// Create movement areas
		Stopwatch s5 = new Stopwatch();
		s5.Start();
		LandMovementSystemManager.Instance.CreateAreas(LandMovementSystemLayer.Unit);
		s5.Stop();
		print("Movement Area Generation = " + s5.Elapsed.Milliseconds + "ms");

		// Increase number of loading actions
		SetLoadingProgress((float)(++cs) / (float)steps, "");

		yield return null;

		// A value of exactly 1 also hides the loading panel.
		SetLoadingProgress(1, "");

		yield return null;

		// Apply movement data for player collisions
		ais = FindObjectsOfType<AI>();
		try {
			if (player != null) {
				Dictionary<int, LandMovementAgent> collisionData = new Dictionary<int, LandMovementAgent>();
				for (int j = 0; j < ais.Length; j++) {
					collisionData.Add(ais[j].gameObject.GetInstanceID(), ais[j].agent);
				}
				player.GetComponent<CharacterMovementController>().collisionData = collisionData;
			}
		} catch (Exception e) {
			errorOccured = true;
			errors.Add("[Loading Error " + (cs - objectAmount) + "_" + objectAmount + "]" + e.Message + " - " + e.StackTrace);
		}

		yield return null;

		if (player != null) {
			try {
				player.GetComponent<CharacterHelpComponent>().UpdateHud(player.GetComponent<CharacterHelpComponent>().currentModernWeapon, player.GetComponent<CharacterWeaponTracker>().support);
			} catch {
				print("Could not update the HUD before starting the battle!");
			}
		}

		yield return null;

		// Reactivate camera layer
		Camera.main.cullingMask = originalCameraLayers;

		// Disable loading panel
		AsyncOperationPanel.Instance.Hide();

		// Allow the the user to finally start his battle
		PrepareStart(additionalAction);

		// End initial loading sequence -> time to show the start button for the player
		battlePrepared = true;

		yield return null;

		// Finish up errors
		if (errorOccured) {
			// The error list is shown only after the start button is offered, and clicking it
			// hides the panel again.
			errorPanel.SetActive(true);
			errorText.text = "<b>Some errors occurred while loading the battle:</b>\n";
			for (int j = 0; j < errors.Count; j++) {
				errorText.text += errors[j] + "\n";
			}
		}

		yield return null;
	}

	/// <summary>
	/// Adds a start listener on every call. The listener enables spawners, ships, air vehicles,
	/// vehicles, planes and the singletons that were held back while loading.
	/// </summary>
	void PrepareStart(System.Action additionalAction = null) {
		startButton.transform.parent.gameObject.SetActive(true);
		startButton.onClick.AddListener(delegate {
			battleStarted = true;
			errorPanel.SetActive(false);
			LockCursor = true;

			// Play close animation for panel
			startButton.transform.parent.GetComponent<UnscaledAnimation>().Play(1);
			// The runtime object is hidden after 0.75 s, once the close animation has played.
			this.SuperInvoke(delegate { gameObject.SetActive(false); }, 0.75f, false);

			// Enable unit spawners
			if (preloadedUnitSpawner != null) {
				for (int j = 0; j < preloadedUnitSpawner.Length; j++) {
					preloadedUnitSpawner[j].enabled = true;
				}
			}

			// HUD Setup
			if (additionalAction != null) {
				additionalAction();
			}

			// Prepare ships that they can start -> disable loading mode, which is needed to for optimal ship loading
			if (Ship.AllShips.Count > 0) {
				// Create ship target manager
				ShipTargetManager.Create();

				// Disable loading mode of the ships
				for (int j = 0; j < Ship.AllShips.Count; j++) {
					Ship.AllShips[j].isLoadingMode = false;
				}
			}

			// Enable configuration of air vehicles
			AirVehicle[] airVehicles = FindObjectsOfType<AirVehicle>();
			for (int j = 0; j < airVehicles.Length; j++) {
				airVehicles[j].enabled = true;
				airVehicles[j].GetComponent<IAirVehicleController>().Enabled = true;
			}

			// Reactivate vehicles again
			VehicleController[] vehicles = FindObjectsOfType<VehicleController>();
			for (int j = 0; j < vehicles.Length; j++) {
				vehicles[j].EnableForRuntime();
			}

			// Reactivate dropPlanes
			DropPlane[] dropPlanes = FindObjectsOfType<DropPlane>();
			for (int j = 0; j < dropPlanes.Length; j++) {
				dropPlanes[j].EnableForRuntime();
			}

			// Reactivate warPlanes
			WarPlane[] warPlanes = FindObjectsOfType<WarPlane>();
			for (int j = 0; j < warPlanes.Length; j++) {
				warPlanes[j].EnableForRuntime();
			}

			// Reactivate player planes
			if (PlayerHelicopterController.Instance != null) {
				PlayerHelicopterController.Instance.Init();
			}

			// Force airdrops every 90 seconds in a ZombieSurvival match
			if(CurrentCustomBattleData.data.gameModeIndex == 4) {
				CurrentCustomBattleData.data.airdropInterval = CustomBattleData.AirdropInterval._90s;
			}

			// Update airdrop data
			if (CurrentCustomBattleData.data.airdropInterval != CustomBattleData.AirdropInterval.Off) {
				new GameObject("AirdropController").AddComponent<AirdropController>().Init(CurrentCustomBattleData.data.airdropInterval, CurrentCustomBattleData.data.airdropSettings);
			}

			// Start work of some singletons
			EndGamePanel.Instance.StartWork();
			UnitManagerV2.Instance.StartWork();

			// Tutorial
			if (CurrentCustomBattleData.tutorialIndex != -1) {
				TutorialSystemData data = FindObjectOfType<TutorialSystemData>();
				if (data != null) {
					data.StartTutorial();
				}
			}
		});
	}

	/// <summary>
	/// The percentage is truncated, so 0.999 shows "99%". The panel closes only at exactly 1.
	/// </summary>
	void SetLoadingProgress(float progress, string message) {
		loadingPanel.SetActive(true);
		progressImage.fillAmount = progress;
		progressText.text = ((int)(progress * 100)).ToString() + "%";
		loadingMessageText.text = "Loading...<size=17>(" + message + ")</size>";
		if (progress == 1f) {
			loadingPanel.SetActive(false);
		}
	}

	/// <summary>
	/// This sets the flags as if a battle had been prepared and started, without running any
	/// loading.
	/// </summary>
	public static void SimulateLoaded() {
		battlePrepared = true;
		battleStarted = true;
		LockCursor = true;
	}
}

/*
 * Runs a flying vehicle: it seats crew units at anchor points, fires turret weapons and rocket
 * pods, steers its controller toward the pilot's target or along a waypoint route, and plays a
 * crash sequence when destroyed. Start wires everything once: it looks up the controller and
 * rigidbody, spawns crew in the editor, hooks the kill event, prepares weapons and calls the
 * OnAwake and OnStart hooks. Update then drives steering, aiming and firing each frame and ends
 * with OnUpdate. DestroyVehicle sets the shared destroyed flag, which switches Update from combat
 * to a scripted fall; a delayed step then hands the body to physics until a collision or a timer
 * calls FinalDestruction.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirVehicle : MonoBehaviour
{
	/// <summary>
	/// A crew seat: SpawnUnits puts an instance of unitPrefab under position and fills unit and
	/// unitAI, and RemovePlayer clears both.
	/// </summary>
	[System.Serializable]
	public class UnitPlace
	{
		public Transform position;
		public GameObject unitPrefab;
		[HideInInspector]
		public Unit unit;
		[HideInInspector]
		public AI unitAI;
	}

	/// <summary>
	/// One weapon mount, used in one of two ways: a findOwnTarget turret that finds targets through
	/// its own PositionThreadSync and aims its rotators, or a non-default rocket pod that launches
	/// prebuilt rockets at the target of the required seat's AI.
	/// </summary>
	[System.Serializable]
	public class AirVehicleWeapon
	{
		[Space]
		public ModernWeapon weapon;
		public Transform horizontalRotator;
		public Transform verticalRotator;
		public bool isMinigun;
		public bool isLeftMinigun;
		[HideInInspector]
		public ChildTargetRotator horizontal_CTR;
		[HideInInspector]
		public ChildTargetRotator vertical_CTR;
		[Space]
		public Transform[] projectileSpawnPoints;
		public GameObject projectilePrefab;
		public AudioClip shotSound;
		public float shotSoundRange;
		public float shotSoundVolume;
		[HideInInspector]
		public AudioSource audioSource;
		[HideInInspector]
		public float timer;
		[Space]
		public bool findOwnTarget;
		[DrawIfTrue("findOwnTarget")]
		public float minAttackDistance;
		[DrawIfTrue("findOwnTarget")]
		public float maxAttackDistance;
		[HideInInspector]
		public PositionThreadSync pts;
		[HideInInspector]
		public float burstCooldownTimer;
		[HideInInspector]
		public int burstAmountLeft;

		public bool isDefaultWeapon = true;
		/// <summary>
		/// Index into places of the seat that must be occupied for this weapon to update; -1 means
		/// none, though a rocket pod also needs a value other than -1 before it will launch.
		/// </summary>
		public int requiredUnitIndex = -1;
		/// <summary>
		/// Half-width of the random x and z scatter added to a rocket's aim point, so 5 gives an
		/// offset of up to ±5 on each axis.
		/// </summary>
		public float accuracy = 5;
		public Vector2 timerRange = new Vector2(1, 2);

		[HideInInspector]
		public List<HelicopterRocket> rockets = new List<HelicopterRocket>();
	}

	[Header("Units")]
	public int requiredIndex = -1;
	public UnitPlace[] places;

	public AirVehicleWeapon[] weapons;

	/// <summary>
	/// Copied into each crew AI's attack and follow distance, and drawn as a gizmo when the object
	/// is selected.
	/// </summary>
	public float attackRange;
	/// <summary>
	/// Minimum attack distance for the required seat; rocket pods also need the target at least 0.6
	/// times this away, so 50 gives 30.
	/// </summary>
	public float minAttackRange;
	[Header("Settings")]
	public bool setControllerTargetInUpdate = true;
	public float burstCooldown = 1.5f;
	public int burstAmount = 10;

	[Header("Audio")]
	public AudioSource audioSource;

	[Header("ExplosionData")]
	public GameObject smokeParticleSystemPrefab;
	/// <summary>
	/// DestroyVehicle picks a delay from this range and passes it to SuperInvoke before the physics
	/// handover; its reciprocal also sets how fast the crash tilt is applied.
	/// </summary>
	public Vector2 explosionDelayRange;
	public GameObject explosionParticleSystemPrefab;
	public Vector3 particleSystemPrefabScale;
	public float explosionDuration;
	public AudioClip explosionSound;

	/// <summary>
	/// Crash-animation state set in DestroyVehicle and read by Update until stopExplosionAnimation
	/// is set.
	/// </summary>
	private Quaternion destroyedStartRotation;
	private Quaternion destroyedTargetRotation;
	private float destroyedRotationTimer;
	private float destroyedRotationTimerStep;
	/// <summary>
	/// Grows by deltaTime each crash frame and is scaled by deltaTime again, so the downward drift
	/// speeds up over time; it only matters when there is no controller.
	/// </summary>
	private float destroyedDownForce;

	/// <summary>
	/// Optional; when present it receives steering targets and supplies LastVelocity for the crash
	/// motion.
	/// </summary>
	protected IAirVehicleController airVehicleController;

	[HideInInspector]
	public PlayerHelicopterController phc;
	protected Unit unit;

	protected Rigidbody rb;

	[HideInInspector]
	public bool deactivateGunner;

	[HideInInspector]
	public AirVehicleCameraTarget vct;
	/// <summary>
	/// True only when the runtime type is exactly Helicopter; subclasses do not count.
	/// </summary>
	private bool isHelicopter;

	protected bool destroyed;
	protected bool stopExplosionAnimation;

	private CustomBattleData.CustomBattleObject.HelicopterData helicopterData;
	/// <summary>
	/// Lower end of the turret accuracy range; skill picks a value between 0.1 and this.
	/// </summary>
	private const float defaultWeaponAccuracy = 0.05f;

	/// <summary>
	/// Waypoint route state, filled only by SetHelicopterData when movementType is 1.
	/// </summary>
	private bool isInWayPointMode;
	private List<Vector3> wayPoints = new List<Vector3>();
	private int wayPointIndex;
	private bool despawnIfOffMap;

	/// <summary>
	/// Start is public and may be called directly, so this flag makes a second call return at once.
	/// </summary>
	private bool started;

	/// <summary>
	/// Tags the object, caches its Unit and keeps the camera target off until PlayerControlled
	/// turns it on.
	/// </summary>
	private void Awake()
	{
		gameObject.tag = "AirVehicle";
		unit = gameObject.GetComponent<Unit>();

		isHelicopter = GetType() == typeof(Helicopter);

		// Check if it is player-controlled
		vct = gameObject.GetComponent<AirVehicleCameraTarget>();
		if (vct != null)
		{
			vct.enabled = false;
		}
	}

	/// <summary>
	/// Ties the player's death to the vehicle's destruction and turns on the camera follow.
	/// </summary>
	public void PlayerControlled(GameObject player)
	{
		player.GetComponent<HealthComponent>().onKill += () => { DestroyVehicle(); };
		if (vct != null)
		{
			vct.enabled = true;
		}
	}

	/// <summary>
	/// Starts the crash: it stops the controller, adds smoke, sets up the tilt, removes the
	/// vehicle, its crew and its turret units from UnitManagerV2, disables rocket and crew
	/// colliders, and queues the physics handover and the final removal.
	/// </summary>
	protected virtual void DestroyVehicle()
	{
		destroyed = true;
		if(airVehicleController != null) { airVehicleController.Enabled = false; }
		if (phc != null)
		{
			Destroy(phc);
		}

		// Instantiate smoke
		var smoke = Instantiate(smokeParticleSystemPrefab, gameObject.transform, false);
		smoke.transform.localScale = Vector3.one;
		smoke.transform.localPosition = Vector3.zero;

		// Calculation for destroyed rotation
		destroyedStartRotation = gameObject.transform.rotation;
		// Target tilt relative to the current rotation: pitch between -30 and -25 degrees, a
		// random heading and a roll within ±25 degrees.
		destroyedTargetRotation = destroyedStartRotation * Quaternion.Euler(Random.Range(-30f, -25f), Random.value * 360.0f, Random.Range(-25f, 25f));

		var randExplosionRot = Random.Range(explosionDelayRange.x, explosionDelayRange.y);
		destroyedRotationTimer = 0;
		// Step is the reciprocal of the delay, so destroyedRotationTimer reaches 1 after that many
		// seconds of Update; a delay of 2.5 gives a step of 0.4.
		destroyedRotationTimerStep = 1 / randExplosionRot;

		// Dereference on minimap
		UnitManagerV2.Instance.RemoveUnit(unit);

		// Remove units inside 
		for (int i = 0; i < places.Length; i++)
		{
			if (places[i].unit != null)
			{
				UnitManagerV2.Instance.RemoveUnit(places[i].unit);
			}
		}
		// Removes the hidden turret units that PrepareWeapons created.
		for (int i = 0; i < weapons.Length; i++)
		{
			if (weapons[i] != null && weapons[i].pts != null) { UnitManagerV2.Instance.RemoveUnit(weapons[i].pts.GetComponent<Unit>()); }
		}

		// Release all rockets
		for (int i = 0; i < weapons.Length; i++)
		{
			if (weapons[i].rockets != null)
			{
				if (weapons[i].rockets.Count > 0)
				{
					for (int j = 0; j < weapons[i].rockets.Count; j++)
					{
						if (weapons[i].rockets[j] != null)
						{
							weapons[i].rockets[j].GetComponent<Collider>().enabled = false;
						}
					}
				}
			}
		}

		// Switches off the crew colliders, including body parts and armor pieces, so nothing hits
		// the crew during the fall.
		for (int i = 0; i < places.Length; i++)
		{
			if (places[i].unit != null)
			{
				var cbp = places[i].unit.GetComponent<CharacterBodyParts>();
				if (cbp != null)
				{
					// Disable body parts
					for (int j = 0; j < cbp.bodyParts.Length; j++)
					{
						cbp.bodyParts[j].GetComponent<Collider>().enabled = false;
					}

					var col = places[i].unit.GetComponent<Collider>();
					if (col != null)
					{
						col.enabled = false;
					}
				}

				var armors = places[i].unit.GetComponentsInChildren<Armor>();
				foreach(var armor in armors)
				{
					var col = armor.GetComponent<Collider>();
					if (col != null)
					{
						col.enabled = false;
					}
				}
			}
		}

		// After the delay, the scripted fall ends and physics takes over. LastVelocity is added to
		// the position once per frame in Update, so times 60 turns it into an approximate
		// per-second velocity at 60 frames per second. detectTerrainCollision lets
		// OnCollisionEnter react to the tag list from then on.
		this.SuperInvoke(() => {
			stopExplosionAnimation = true;
			rb.isKinematic = false;
			rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
			rb.useGravity = true;
			rb.constraints = RigidbodyConstraints.None;
			var downForce = Vector3.up * destroyedDownForce * Time.deltaTime;
			rb.velocity = airVehicleController != null ?  airVehicleController.LastVelocity * 60 : transform.forward - downForce;
			detectTerrainCollision = true;
		}, randExplosionRot);

		// Backup removal, so the wreck is cleared even if it never touches a tagged collider;
		// FinalDestruction adds its own 2 to 3 second delay on top.
		this.SuperInvoke(() => { FinalDestruction(); }, 7.5f);
	}

	/// <summary>
	/// Order matters: PrepareWeapons reads unit.unitType, which Awake cached, and the OnAwake hook
	/// runs only after weapons are prepared. Crew are spawned here only in the custom battle
	/// editor.
	/// </summary>
	public void Start()
	{
		if (started)
		{
			return;
		}

		started = true;

		airVehicleController = gameObject.GetComponent<IAirVehicleController>();
		rb = gameObject.GetComponent<Rigidbody>();

		if (GameManager.IsCustomBattleEditor)
		{
			SpawnUnits();
			
		}
		

		gameObject.GetComponent<HealthComponent>().onKill += () => { DestroyVehicle(); };

		PrepareWeapons();

		OnAwake();

		// Check if it is player-controlled
		vct = gameObject.GetComponent<AirVehicleCameraTarget>();
		if(vct != null)
		{
			vct.enabled = false;
		}

		// Only Helicopter and DropPlane keep a dynamic rigidbody; every other type becomes
		// kinematic without gravity and is moved through its transform.
		if(gameObject.GetComponent<Helicopter>() == null && gameObject.GetComponent<DropPlane>() == null)
		{
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			rb.isKinematic = true;
			rb.useGravity = false;
		}

		if (GameManager.IsCustomBattleRuntime && audioSource != null)
		{
			audioSource.Play();
		}

		OnStart();
	}

	/// <summary>
	/// Turrets get a target finder, accuracy and rotators, while non-default weapons get mounted
	/// rockets and an optional shot audio source; plain default weapons get nothing.
	/// </summary>
	private void PrepareWeapons()
	{
		// Prepare weapons
		if (weapons != null)
		{
			for (int i = 0; i < weapons.Length; i++)
			{
				if (weapons[i].findOwnTarget)
				{
					// The finder runs in passive mode with a 360-degree view and a priority queue
					// loaded from Resources. It gets a nonTargetable Unit on the vehicle's team,
					// so it can pick enemies without becoming a target itself.
					var litePTS = weapons[i].weapon.gameObject.AddComponent<PositionThreadSync>();
					litePTS.minAttackDistance = weapons[i].minAttackDistance;
					litePTS.attackDistance = weapons[i].maxAttackDistance;
					litePTS.followDistance = weapons[i].maxAttackDistance;
					litePTS.passiveMode = true;
					litePTS.fieldOfView = 360f;
					litePTS.priorityQueue = Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/HMG_PriorityQueue");
					var liteUnit = litePTS.gameObject.AddComponent<Unit>();
					liteUnit.unitType = unit.unitType;
					liteUnit.nonTargetable = true;
					weapons[i].pts = litePTS;

					weapons[i].burstAmountLeft = burstAmount;

					if (weapons[i].weapon != null)
					{
						// Without helicopter data, the skill defaults to 0.5; SetHelicopterData
						// later overwrites this value for helicopters.
						weapons[i].weapon.accuracy = Mathp.Lerp(0.1f, defaultWeaponAccuracy, isHelicopter && helicopterData != null ? helicopterData.skill : 0.5f);
					}

					if (GameManager.IsCustomBattleRuntime)
					{
						UnitManagerV2.Instance.AddUnit(liteUnit);
					}

					weapons[i].horizontal_CTR = new ChildTargetRotator(weapons[i].horizontalRotator, 10f, weapons[i].horizontalRotator.rotation.eulerAngles, ChildTargetRotator.Axis.Y);
					weapons[i].vertical_CTR = new ChildTargetRotator(weapons[i].verticalRotator, 10f, weapons[i].verticalRotator.rotation.eulerAngles, ChildTargetRotator.Axis.X);
				}
				else if (!weapons[i].isDefaultWeapon)
				{
					// Builds one rocket per spawn point and makes each ignore every collider on
					// the vehicle and every other rocket. The pairwise loop covers each pair
					// twice, so four rockets make twelve IgnoreCollision calls.
					var layers = new List<Collider>();

					for (int j = 0; j < weapons[i].projectileSpawnPoints.Length; j++)
					{
						var weapon = Instantiate(weapons[i].projectilePrefab);
						weapon.transform.SetParent(weapons[i].projectileSpawnPoints[j], true);
						weapon.transform.localPosition = Vector3.zero;
						weapon.transform.localRotation = Quaternion.identity;

						weapons[i].rockets.Add(weapon.GetComponent<HelicopterRocket>());
						var col = weapon.GetComponent<Collider>();
						layers.Add(col);
						var othercols = gameObject.GetComponentsInChildren<Collider>();
						for (int f = 0; f < othercols.Length; f++)
						{
							Physics.IgnoreCollision(othercols[f], col, true);
						}
					}

					for (int j = 0; j < layers.Count; j++)
					{
						for (int f = 0; f < layers.Count; f++)
						{
							if (j != f)
							{
								Physics.IgnoreCollision(layers[j], layers[f], true);
							}
						}
					}

					if(weapons[i].shotSound != null)
					{
						// A child 3D audio source for launch sounds, fading logarithmically out to
						// shotSoundRange.
						weapons[i].audioSource = new GameObject("WeaponAudioSource").AddComponent<AudioSource>();
						weapons[i].audioSource.transform.SetParent(gameObject.transform);
						weapons[i].audioSource.transform.localPosition = Vector3.zero;
						weapons[i].audioSource.playOnAwake = false;

						weapons[i].audioSource.loop = false;
						weapons[i].audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
						weapons[i].audioSource.maxDistance = weapons[i].shotSoundRange;
						weapons[i].audioSource.volume = weapons[i].shotSoundVolume;
						weapons[i].audioSource.spatialBlend = 1;
					}
				}

			}
		}
	}

	/// <summary>
	/// The unit prefab must carry Unit and AI components. Each crew member joins the vehicle's
	/// team, gets attackRange as both attack and follow distance and the team material on its
	/// first-row renderers, and is registered with UnitManagerV2 only at runtime. When the required
	/// seat's unit dies, the vehicle is destroyed.
	/// </summary>
	public void SpawnUnits()
	{
		// Spawn units
		if (places != null)
		{
			for (int i = 0; i < places.Length; i++)
			{
				var spawnedUnit = Instantiate(places[i].unitPrefab);
				spawnedUnit.transform.SetParent(places[i].position, true);
				spawnedUnit.transform.localPosition = new Vector3(0, 0, 0);
				spawnedUnit.transform.localRotation = Quaternion.identity;

				places[i].unit = spawnedUnit.GetComponent<Unit>();
				places[i].unit.unitType = unit.unitType;
				places[i].unitAI = spawnedUnit.GetComponent<AI>();
				places[i].unitAI.attackDistance = attackRange;
				places[i].unitAI.followDistance = attackRange;

				places[i].unitAI.isInVehicle = true;
				places[i].unitAI.isInAirVehicle = true;				

				if (i == requiredIndex)
				{
					places[i].unitAI.forceMinAttackDistance = true;
					places[i].unitAI.minAttackDistance = minAttackRange;
				}

				UnitArmorizer.ArmorizeUnit(spawnedUnit);
				var components = places[i].unit.GetComponentsInFirstChildRow<Renderer>();
				foreach (var comp in components)
				{
					comp.sharedMaterial = unit.unitType == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
				}

				if (GameManager.IsCustomBattleRuntime)
				{
					UnitManagerV2.Instance.AddUnit(places[i].unit);
				}
			}

			if (requiredIndex != -1)
			{
				places[requiredIndex].unit.GetComponent<HealthComponent>().onKill += () => { DestroyVehicle(); };
			}
		}
	}

	/// <summary>
	/// Each frame: set the steering target, then either animate the crash or run the weapons, and
	/// finally call OnUpdate. Nothing runs in the editor.
	/// </summary>
	private void Update()
	{
		if (GameManager.IsCustomBattleEditor)
		{
			return;
		}

		// WayPointMode status
		if (airVehicleController != null && setControllerTargetInUpdate)
		{
			if (!isInWayPointMode)
			{
				// The pilot AI's current target position takes priority over its move-to position.
				if (requiredIndex != -1 && places[requiredIndex].unit != null)
				{
					if (places[requiredIndex].unitAI.Target != null)
					{
						airVehicleController.Target = places[requiredIndex].unitAI.Target.transform.position;
					}
					else if (places[requiredIndex].unitAI.MoveToPos)
					{
						airVehicleController.Target = places[requiredIndex].unitAI.TargetPos;
					}
				}
			}
			else
			{
				// The controller gets the waypoint at ground level, but the arrival check uses the
				// vehicle's own altitude, so only horizontal distance under 25 counts.
				var target = wayPoints[wayPointIndex];
				target.y = 0;

				airVehicleController.Target = target;

				target.y = transform.position.y;

				if (despawnIfOffMap)
				{
					// The map bounds run from -100 to three times the terrain size on x and z, so
					// a size of 500 gives 1500.
					var x = (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3;
					if (transform.position.x < -100 || transform.position.z < -100 || transform.position.x > x || transform.position.z > x)
					{
						Destroy(gameObject);
					}
				}

				if (Vector3.Distance(transform.position, target) < 25)
				{
					// Mode 1, or no data at all, loops back to the first point. Mode 0 reverses
					// the list at the end to fly back and forth. Mode 2 flies the route once and
					// then heads 1000 units straight ahead with off-map despawn turned on; a list
					// holding a single point, including that exit point, destroys the vehicle once
					// it is reached.
					if (helicopterData == null || helicopterData.wayPointMode == 1)
					{
						wayPointIndex++;
						if (wayPointIndex >= wayPoints.Count)
						{
							wayPointIndex = 0;
						}
					}
					else
					{
						if (helicopterData.wayPointMode == 0)
						{
							wayPointIndex++;
							if (wayPointIndex >= wayPoints.Count)
							{
								wayPointIndex = 0;
								wayPoints.Reverse();
							}
						}
						else
						{
							if (helicopterData.wayPointMode == 2)
							{
								if (wayPoints.Count == 1)
								{
									Destroy(gameObject);
								}

								wayPointIndex++;
								if (wayPointIndex >= wayPoints.Count)
								{
									wayPoints = new List<Vector3>() { transform.position + transform.forward * 1000 };
									wayPointIndex = 0;
									despawnIfOffMap = true;
								}
							}
						}

					}
				}
			}
		}

		// A destroyed vehicle only plays the scripted fall, and only until the physics handover;
		// combat and OnUpdate stop.
		if (destroyed)
		{
			if (!stopExplosionAnimation)
			{
				destroyedDownForce += Time.deltaTime;
				var downForce = Vector3.up * destroyedDownForce * Time.deltaTime;
				// With a controller, the wreck keeps its last per-frame motion. Without one, it
				// drifts forward and sinks by a growing amount each frame.
				gameObject.transform.position += airVehicleController != null ? airVehicleController.LastVelocity : transform.forward - downForce;

				destroyedRotationTimer += Time.deltaTime * destroyedRotationTimerStep;
				gameObject.transform.rotation = Quaternion.Slerp(destroyedStartRotation, destroyedTargetRotation, Mathf.Clamp(destroyedRotationTimer, 0, 1));
			}
			return;
		}

		if (stopExplosionAnimation)
		{
			return;
		}

		// Rocket pods are held back when the required seat holds a unit that has no AI component.
		bool requiredUnitIsEmpty = false;

		if (requiredIndex != -1 && places[requiredIndex].unit != null && places[requiredIndex].unitAI == null)
		{
			requiredUnitIsEmpty = true;
		}

		// Update weapon rotator
		for (int i = 0; i < weapons.Length; i++)
		{
			// A weapon whose required seat is empty is skipped entirely; even its burst cooldown
			// does not count down.
			if (weapons[i].requiredUnitIndex != -1 && places[weapons[i].requiredUnitIndex].unit == null)
			{
				continue;
			}
			else
			{
				if (weapons[i].burstCooldownTimer > 0)
				{
					weapons[i].burstCooldownTimer -= Time.deltaTime;
				}

				if (weapons[i].findOwnTarget && !deactivateGunner)
				{
					if (weapons[i].pts.Target != null)
					{
						// Aims 3 units above the finder's target point.
						var shootPos = weapons[i].pts.TP + Vector3.up * 3f;
						var lookRotation = Quaternion.LookRotation(shootPos - weapons[i].verticalRotator.position);
						weapons[i].verticalRotator.rotation = Quaternion.Slerp(weapons[i].verticalRotator.rotation, lookRotation, Time.deltaTime * 12.5f);

						if (weapons[i].isMinigun)
						{
							// Local yaw is kept out of a blocked band and snapped to the nearer
							// edge. For a left minigun the band is 8 to 179, so a yaw of 100
							// becomes 179 (79 away versus 92); for a right minigun it is 181 to
							// 352, so 200 becomes 181.
							var euler = weapons[i].verticalRotator.localRotation.eulerAngles;
							if (weapons[i].isLeftMinigun)
							{
								var min = 8f;
								var max = 179f;

								if (euler.y >= min && euler.y <= max)
								{
									if (Mathp.Abs(min - euler.y) < Mathp.Abs(max - euler.y))
									{
										euler.y = min;
									}
									else
									{
										euler.y = max;
									}
								}
							}
							else
							{
								var min = 181f;
								var max = 352f;

								if (euler.y >= min && euler.y <= max)
								{
									if (Mathp.Abs(min - euler.y) < Mathp.Abs(max - euler.y))
									{
										euler.y = min;
									}
									else
									{
										euler.y = max;
									}
								}
							}
							weapons[i].verticalRotator.localRotation = Quaternion.Euler(euler);
						}


						// Shoot check
						var forward = weapons[i].verticalRotator.forward;

						// Fires only when the barrel points within 15 degrees of the aim line and
						// no burst cooldown is running.
						if (Vector3.Angle(forward, (shootPos - weapons[i].verticalRotator.position).normalized) < 15f)
						{
							if (weapons[i].burstCooldownTimer <= 0)
							{
								// A drop in MagazineContent shows that a round actually left; only
								// such shots count toward the burst.
								var prevMagazineContent = weapons[i].weapon.MagazineContent;
								weapons[i].weapon.Shoot();

								// Check shoot
								if (prevMagazineContent > weapons[i].weapon.MagazineContent)
								{
									weapons[i].burstAmountLeft--;
									if (weapons[i].burstAmountLeft <= 0)
									{
										weapons[i].burstAmountLeft = burstAmount;
										weapons[i].burstCooldownTimer = burstCooldown;
									}
								}
							}
						}
					}
					else
					{
						// A turret without a target eases back to a local pitch of 90 degrees;
						// miniguns keep their last pose.
						if (!weapons[i].isMinigun)
						{
							weapons[i].verticalRotator.localRotation = Quaternion.Slerp(weapons[i].verticalRotator.localRotation, Quaternion.Euler(90, 0, 0),
								Time.deltaTime * 10f);
						}
					}
				}
				else
				{
					if (!requiredUnitIsEmpty)
					{
						// Helicopters only launch rockets when there is no data or useMissles is
						// set.
						if (isHelicopter == false || helicopterData == null || helicopterData.useMissles)
						{
							weapons[i].timer -= Time.deltaTime;

							if (!weapons[i].isDefaultWeapon)
							{
								if (weapons[i].timer <= 0)
								{
									// A launch needs all of these: the timer has run out, the
									// required seat's AI has a target, rockets are left, the
									// target is far enough away, and it lies within 20 degrees of
									// the nose. A random rocket is then sent at the target plus
									// scatter.
									if (weapons[i].requiredUnitIndex != -1 && places[weapons[i].requiredUnitIndex].unitAI.Target != null)
									{
										if (weapons[i].rockets.Count > 0)
										{
											var attackPos = places[weapons[i].requiredUnitIndex].unitAI.Target.transform.position;

											if (Vector3.Distance(transform.position, attackPos) >= minAttackRange * 0.6f)
											{
												// Forward angle check
												Vector3 forward = transform.forward;

												if (Vector3.Angle(forward, (attackPos - transform.position).normalized) <= 20)
												{
													// Shoot if every condition is true
													var rand = Random.Range(0, weapons[i].rockets.Count);
													HelicopterRocket missle = weapons[i].rockets[rand];
													missle.Activate(places[weapons[i].requiredUnitIndex].unitAI.Target.transform.position + 
														new Vector3(Random.Range(-weapons[i].accuracy, weapons[i].accuracy), 0, 
														Random.Range(-weapons[i].accuracy, weapons[i].accuracy)));
													weapons[i].rockets.RemoveAt(rand);
													weapons[i].timer = Random.Range(weapons[i].timerRange.x, weapons[i].timerRange.y);

													if (weapons[i].audioSource != null)
													{
														weapons[i].audioSource.PlayOneShot(weapons[i].shotSound, weapons[i].shotSoundVolume);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		// Runs for subclasses only while the vehicle is intact and not in the editor.
		OnUpdate();
	}

	/// <summary>
	/// Has no effect on anything other than a Helicopter. Turret accuracy is set from skill using
	/// the same endpoints as PrepareWeapons, and movementType 1 loads the waypoint route.
	/// </summary>
	public void SetHelicopterData(CustomBattleData.CustomBattleObject.HelicopterData helicopterData)
	{
		if(!isHelicopter)
		{
			return;
		}

		this.helicopterData = helicopterData;

		// Base movement accuracy
		if(helicopterData != null)
		{
			for (int i = 0; i < weapons.Length; i++)
			{
				if (weapons[i].findOwnTarget)
				{
					if (weapons[i].weapon != null)
					{
						weapons[i].weapon.accuracy = Mathp.Lerp(defaultWeaponAccuracy, 0.1f, 1 - helicopterData.skill);
					}
				}
			}

			if(helicopterData.movementType == 1)
			{
				if (helicopterData.wayPoints != null)
				{
					for (int i = 0; i < helicopterData.wayPoints.Length; i++)
					{
						// Entries equal to the default vector are unset slots and are skipped; if
						// none remain, waypoint mode stays off.
						if (helicopterData.wayPoints[i] != default(SerializableVector3))
						{
							wayPoints.Add(helicopterData.wayPoints[i]);
						}
					}

					if (wayPoints.Count > 0)
					{
						isInWayPointMode = true;
						wayPointIndex = 0;

						var heliController = gameObject.GetComponent<HelicopterController>();
						if(heliController != null)
						{
							heliController.ignoreFlatAttackDistances = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Subclass hooks: Start calls OnAwake and then OnStart, and every intact Update ends with
	/// OnUpdate.
	/// </summary>
	protected virtual void OnUpdate() { }
	protected virtual void OnStart() { }
	protected virtual void OnAwake() { }

	/// <summary>
	/// Clears the first seat tagged ControlledPlayer before destroying the vehicle, so
	/// DestroyVehicle neither unregisters that unit nor disables its colliders.
	/// </summary>
	public void RemovePlayer()
	{
		for (int i = 0; i < places.Length; i++)
		{
			if (places[i].unit != null && places[i].unit.CompareTag("ControlledPlayer"))
			{
				places[i].unit = null;
				places[i].unitAI = null;
				break;
			}
		}
		DestroyVehicle();
	}

	/// <summary>
	/// Stays false until the physics handover in DestroyVehicle.
	/// </summary>
	private bool detectTerrainCollision;
	private string[] collisionTags = new string[]
	{
		"TerrainPlane", "Tree", "Concrete", "Wood", "Metal", "WarPlane"
	};

	/// <summary>
	/// Touching another air vehicle destroys this one even when it is intact; the tag list only
	/// applies once a wreck is falling under physics.
	/// </summary>
	private void OnCollisionEnter(Collision col)
	{
		if (col.transform.CompareTag("AirVehicle"))
		{
			FinalDestruction();
		}

		if(!detectTerrainCollision)
		{
			return;
		}

		// Check collision
		if(System.Array.IndexOf(collisionTags, col.transform.tag) != -1)
		{
			FinalDestruction();
		}
	}

	/// <summary>
	/// Touching a trigger with a listed tag destroys the vehicle almost at once, whether it is
	/// wrecked or not, except in the editor.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (GameManager.IsCustomBattleEditor)
		{
			return;
		}

		if (System.Array.IndexOf(collisionTags, other.tag) != -1)
		{
			FinalDestruction(true);
		}
	}

	/// <summary>
	/// Waits 0.01 seconds for direct hits, otherwise 2 to 3 seconds. It then spawns a timed
	/// explosion, plays the blast sound, stops the engine audio and destroys the object. The Unity
	/// null check skips all of this if the object is already gone.
	/// </summary>
	private void FinalDestruction(bool directDestruction = false)
	{
		this.SuperInvoke(() =>
		{
			if (gameObject == null)
			{
				return;
			}

			var smoke = Instantiate(explosionParticleSystemPrefab);
			smoke.transform.localScale = particleSystemPrefabScale;
			smoke.transform.position = transform.position;
			smoke.GetComponent<ParticleSystem>().Play();
			Destroy(smoke, explosionDuration);

			AudioEffectManager.Play(ref explosionSound, 1, 150, transform.position);

			if(audioSource != null)
			{
				audioSource.Stop();
			}

			Destroy(gameObject);
		}, directDestruction ? 0.01f : Random.Range(2f, 3f));
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, attackRange);
	}
}

using AncientWarfare3.AW3AI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A wheeled vehicle drives through VehicleController along corners from a LandMovementAgent, while
/// a mech moves through the agent with Animation clips. The vehicle is also registered as a
/// mountable object.
/// </summary>
public class Vehicle : AI, IMountableObject
{
	[Space()]
	[Header("Vehicle")]

	public bool isMech = false;
	public bool mechRotatesToTarget = true;

	[Serializable]
	public class Place
	{
		public Transform unitSpawnPos;
		public Transform rotationObject;
		public Vector3 additionalRotation;

		[Space()]

		public bool spawnAtStart;
		public int unitId;
		public GameObject unitPrefab;
		public bool passiveAI;

        public bool protectControlUnit;
        public float increasedAttackRange;

        [HideInInspector]
		public Unit currentUnit;
		[HideInInspector]
		public AI currentAI;
		[HideInInspector]
		public Transform currentTransform;

		public void SetUnit(GameObject u)
		{
			currentUnit = u.GetComponent<Unit>();
			currentAI = u.GetComponent<AI>();
			currentTransform = u.GetComponent<Transform>();

			if(currentAI != null)
			{
				currentAI.isInVehicle = true;
				currentAI.behaviour = UnitBehaviour.Guard;
				currentAI.passiveMode = passiveAI;

                // Modify AI settings for Tank and Humvee Crewmen
                if (currentAI.GetType() == typeof(Modern_AI))
                {
                    currentAI.attackDistance += increasedAttackRange;
                    currentAI.followDistance += increasedAttackRange;
                }
            }
		}
	}

	public Place[] places;
	/// <summary>
	/// -1 means there is no driver seat. With needDriver set, OnUpdate then brakes and returns
	/// every frame.
	/// </summary>
	public int driverPlaceIndex = -1;
	public float jumpOutDistance = 5f;

	public bool needDriver = false;

    public bool alwaysPlaySound = false;

	[Header("Destruction")]

	public GameObject fireParticleSytem;
	public Vector3 fireParticleSystemPosition;
	public float thisTargetHeight = 3f;

	[Serializable]
	public class PartDestructionData
	{
		public GameObject part;
		public Vector3 rotationModification;
		public bool rotateToFixedRotation;
		[DrawIfTrue("rotateToFixedRotation")]
		public Vector3 fixedRotation;
		public bool destroy = false;
	}

	public PartDestructionData[] destructionParts;

	[HideInInspector]
	public AudioSource audioSource;
	[HideInInspector]
	public Unit thisUnit;
	protected NavMeshObstacle obstacle;
	[HideInInspector]
	public bool isPlayerControlled = false;
	[HideInInspector]
	public VehicleCameraTarget vct;

	[HideInInspector]
	public UnityEngine.Events.UnityEvent onVehicleDestroyed;

	protected VehicleController vc;
	protected Transform t;
	protected Rigidbody rb;

	public Transform centerOfMassPoint;
	public string idleAnimationName;
	public string walkAnimationName;

	private float lastNodeChangeCounter;
	private bool waitForStuckPathUpdate;
	private TransportVehicleComponent transportComponent;
	private bool queuedTransportTarget;
	private bool requirePathUpdate;
	private bool updateQueued;
	private HealthComponent hc;

	public List<Vector3> CurrentPath
	{
		get
		{
			return currentPath;
		}
	}


	/// <summary>
	/// Only upward speed is capped, at 3, and falling and horizontal speed are left as they are.
	/// </summary>
	private void FixedUpdate()
	{
		if(rb.velocity.y > 3f)
		{
			rb.velocity = new Vector3(rb.velocity.x, 3f, rb.velocity.z);
		}
	}

	/// <summary>
	/// Calling this on a vehicle that has already started subscribes another kill handler, spawns
	/// the start crews again and scales the volume again.
	/// </summary>
	public void ForceStart()
	{
		OnStart();
	}

	protected override void OnAwake()
	{
		//if vehicle has a VehicleCameraTarget script, assign it to vct
		if(gameObject.GetComponent<VehicleCameraTarget>() != null)
		{
			vct = gameObject.GetComponent<VehicleCameraTarget>();
		}
		//if vct is not null, disable it
		if(vct != null)
		{
			vct.enabled = false;
		}
		//set thisTransform to transform
		t = gameObject.transform;
		thisTransform = gameObject.transform;
		transportComponent = gameObject.GetComponent<TransportVehicleComponent>();

		//if the vehicle is a mech, set animation to the animation object, otherwise set vc to the vehicle controller
		if(!isMech)
		{
			vc = gameObject.GetComponent<VehicleController>();

			// These change the controller's values in place: maxSpeed 40 becomes 20 and an axle
			// force of 100 becomes 300.
			vc.maxSpeed *= 0.5f;
			for(int i = 0; i < vc.axis.Length; i++)
			{
				vc.axis[i].force *= 3;
			}
		}
		else
		{
			animation = gameObject.GetComponent<Animation>();
		}

		cl = LayerMask.NameToLayer("Character_MovementCollider");
		cl2 = LayerMask.NameToLayer("Character_ArmatureCollider");

        //set rb to rigidbody
        rb = gameObject.GetComponent<Rigidbody>();

		//set isGroundVehicle to true
		isGroundVehicle = true;
		//set noAnimator to true
		noAnimator = true;

		SetUnitHeight(thisTargetHeight);


        mlrs = gameObject.GetComponent<MLRS>();
        isMLRS = mlrs != null;

        // Paired with RemoveInstance in OnDestroy, so the instance list follows live vehicles.
        AddInstance();

        LandMovementDynamicObstacle lmdo = gameObject.GetComponent<LandMovementDynamicObstacle>();
        if (lmdo != null)
        {
            lmdo.applyPenalty = true;
            lmdo.penaltyAmount = 1000;
        }
    }

    protected override void OnStart()
	{
		// disable camera
		if(!isPlayerControlled)
		{
			if(vct != null)
			{
				vct.enabled = false;
			}
		}
		else
		{
			if(vct != null)
			{
				vct.enabled = true;
			}
			passiveMode = true;
		}

		//set audioSource to the audioSource component
		audioSource = gameObject.GetComponent<AudioSource>();
        // The volume is scaled in place. For example, 1.0 with a setting of 0.5 becomes 0.5, and a
        // second OnStart makes it 0.25.
        audioSource.volume *= Settings.soundEffectVolume;
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;

        //set obstacle to the navmeshobstacle component
        obstacle = gameObject.GetComponent<NavMeshObstacle>();

		//if vehicle's behaviour is guard and vehicle isn't a mech, set the obstacle's enabled to true
		//and force brake the vehicle
		if(behaviour == UnitBehaviour.Guard && !isMech)
		{
			if(obstacle != null)
				obstacle.enabled = true;

			vc.ForceBrake();
		}

		//set thisUnit to the Unit component
		thisUnit = gameObject.GetComponent<Unit>();

		//subscribe to the HealthComponent's kill event
		gameObject.GetComponent<HealthComponent>().onKill += new HealthComponent.Kill(() =>
		{
			//invoke any event on the vehicle death
			if(onVehicleDestroyed != null)
				onVehicleDestroyed.Invoke();

			//disable rb
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			rb.isKinematic = true;

			//if vehicle is not a mech, move destruction objects in the vehicle
			if(!isMech)
			{
				for(int i = 0; i < destructionParts.Length; i++)
				{
					if(destructionParts[i].part != null)
					{
						if(destructionParts[i].rotateToFixedRotation)
						{
							destructionParts[i].part.transform.localRotation = Quaternion.Euler(destructionParts[i].fixedRotation);
						}

						// This is applied after any fixed rotation, so the modification adds on
						// top of it. For example, fixed (0,90,0) plus modification (10,0,0) gives
						// (10,90,0).
						destructionParts[i].part.transform.localRotation = Quaternion.Euler(destructionParts[i].part.transform.localRotation.eulerAngles + 
							destructionParts[i].rotationModification);

						if(destructionParts[i].destroy)
						{
							Destroy(destructionParts[i].part);
						}
					}
				}
			}

			//if vehicle has any assigned VFX, spawn it and move it in the vehicle
			if(fireParticleSytem != null)
			{
				GameObject fpsCopy = Instantiate(fireParticleSytem);
				fpsCopy.transform.SetParent(gameObject.transform);
				fpsCopy.transform.localPosition = fireParticleSystemPosition;
			}

			//for the vehicle place in the places, check if a unit is corrently present
			//if it is, destory it
			for(int i = 0; i < places.Length; i++)
			{
				if(places[i].currentUnit != null)
				{
					if(!isMech)
					{
						places[i].currentUnit.GetComponent<HealthComponent>().ForceKill();
					}
					else
					{
						Destroy(places[i].currentUnit.gameObject);
					}
				}
			}

			//if obstacle is not null, enable the obstacle
			if(obstacle != null)
				obstacle.enabled = true;

			//destory stuff
			Destroy(gameObject, UnityEngine.Random.Range(DespawnData.minUnitTime, DespawnData.maxUnitTime));
			Destroy(thisUnit);
			Destroy(gameObject.GetComponent<HealthComponent>());

			if(transportComponent != null)
			{
				// Destroys the object in each entry's Item1. The entries themselves stay in
				// UnitsInside.
				for(int i = transportComponent.UnitsInside.Count - 1; i >= 0; i--)
				{
					if(transportComponent.UnitsInside[i].Item1 != null)
					{
						Destroy(transportComponent.UnitsInside[i].Item1);
					}
				}
			}

			if (isMech)
			{
				if (animation != null)
					Destroy(animation);

				// cs is indexed in step with destructionParts, and each pair is ignored in both
				// orders. The parts then get their own rigidbodies, are detached and despawn on
				// their own timers.
				List<Collider> cs = new List<Collider>();
				for (int i = 0; i < destructionParts.Length; i++)
				{
					cs.Add(destructionParts[i].part.GetComponent<Collider>());
				}

				for (int i = 0; i < destructionParts.Length; i++)
				{
					for (int j = 0; j < destructionParts.Length; j++)
					{
						if (i != j)
						{
							Physics.IgnoreCollision(cs[i], cs[j]);
						}
					}
				}

				//enable rb for parts and make them independant
				for (int i = 0; i < destructionParts.Length; i++)
				{
					destructionParts[i].part.gameObject.AddComponent<Rigidbody>();
					destructionParts[i].part.transform.SetParent(null);
					Destroy(destructionParts[i].part.gameObject, UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
				}

				rb.useGravity = true;
				rb.mass = 1000;

				Destroy(agent);
			}

			if (audioSource != null)
				audioSource.enabled = false;

			Destroy(this);
		});


		//Place stuff in the vehicle here
		if (GameManager.IsCustomBattleEditor)
		{
			Rigidbody rb = gameObject.GetComponent<Rigidbody>();
			rb.useGravity = false;
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			rb.isKinematic = true;
		}

		if (places != null)
		{
			//for all possible vehicle places
			Collider[] c = gameObject.GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < places.Length; i++)
			{
				//if the vehicle has a unit at spawn, instantiate it
                if (places[i].spawnAtStart)
                {
                    GameObject cu = null;

                    // Without a prefab, the crewman comes from the database by unitId for this
                    // vehicle's side. With a prefab, that prefab is prepared for the side.
                    if (places[i].unitPrefab == null)
					{
                        cu = GameManager.unitDatabase.GetPrefabInstance(places[i].unitId, thisUnit.unitType);
					}
					else
					{
						cu = Instantiate(places[i].unitPrefab);
                        GameManager.unitDatabase.PrepareInstance(ref cu, thisUnit.unitType);
                    }

					//armorize armored crewmen
					UnitArmorizer.ArmorizeUnit(cu);
					
					//for all unit colliders, if crewman can't be reached, disable colliders
					//ignore unit and vehicle colliders
					//also disable weapon colliders
					foreach (Collider col in cu.GetComponentsInChildren<Collider>())
					{
						if(places[i].protectControlUnit)
						{
							col.enabled = false;
						}

						for(int j = 0; j < c.Length; j++)
						{
							Physics.IgnoreCollision(c[j], col);
						}
					}
					// Weapon colliders are disabled for every crewman, protected or not.
					foreach(Weapon w in cu.GetComponentsInChildren<Weapon>())
					{
						foreach(Collider col in w.GetComponentsInChildren<Collider>())
						{
							col.enabled = false;
						}
					}

					//set unit in vehicle place and spawn
					places[i].SetUnit(cu);
					// The crewman joins UnitManagerV2 only when it has AI and a manager exists.
					if(UnitManagerV2.Instance != null && places[i].currentAI != null)
					{
						places[i].currentAI.isInVehicle = true;
						UnitManagerV2.Instance.AddUnit(cu.GetComponent<Unit>());
					}

					if(GameManager.IsCustomBattleEditor)
					{
						// In the editor, crew are placed, parented and tagged by side at once. At
						// runtime OnUpdate moves them each frame without parenting.
						cu.transform.position = places[i].unitSpawnPos.position;
						cu.transform.rotation = places[i].rotationObject.rotation * Quaternion.Euler(places[i].additionalRotation);
						cu.transform.SetParent(gameObject.transform);
		
						cu.tag = thisUnit.unitType == Unit.UnitType.Blue ? "EditorBlueUnit" : "EditorRedUnit";
					}

					if(isMech)
					{
						cu.GetComponent<Animator>().Play("Legs_SittingTight", 0);
					}
				}
			}
		}

		//set thisTransform to transform
		thisTransform = gameObject.transform;
		//set vc to the vehicleController component
		vc = gameObject.GetComponent<VehicleController>();

		//set cl and cl2 to their respective layers
		cl = LayerMask.NameToLayer("Character_MovementCollider");
		cl2 = LayerMask.NameToLayer("Character_ArmatureCollider");

		//if custom battle running and vehicle is not guarding and vehicle isn't a mech, 
		//create agent on the vehicle and set their position to this position
		if(GameManager.IsCustomBattleRuntime && behaviour != UnitBehaviour.Guard && !isMech)
		{
			GameObject agent = new GameObject("VehicleAgent");
			this.agent = agent.AddComponent<LandMovementAgent>();
			this.agent.speed = 0;
			this.agent.rotationSpeed = 0;
			this.agent.agentLayer = LandMovementSystemLayer.Vehicle;
			Vector3 pos2 = thisTransform.position;
			agent.transform.position = pos2;
			this.agent.fastNodeDetectionMode = true;
			this.SuperInvoke(() =>
			{
				thisTransform.position = this.agent.transform.position;		
			}, 1);

		}
		if(centerOfMassPoint != null && rb != null)
		{
            // centerOfMass is local to the rigidbody, so the world point is converted first.
            rb.centerOfMass = rb.transform.InverseTransformPoint(centerOfMassPoint.position);
		}

		if(vc != null)
		{
			// WheelFrictionCurve is a struct, so each curve is copied, edited and assigned back.
			// Both slip points are set to 0 on the sideways and forward curves of every wheel.
			for(int i = 0; i < vc.axis.Length; i++)
			{
				WheelFrictionCurve wfc = vc.axis[i].rightWheel.collider.sidewaysFriction;
				wfc.asymptoteSlip = 0f;
				wfc.extremumSlip = 0f;
				vc.axis[i].rightWheel.collider.sidewaysFriction = wfc;

				wfc = vc.axis[i].leftWheel.collider.sidewaysFriction;
				wfc.asymptoteSlip = 0f;
				wfc.extremumSlip = 0f;
				vc.axis[i].leftWheel.collider.sidewaysFriction = wfc;
				
				wfc = vc.axis[i].rightWheel.collider.forwardFriction;
				wfc.asymptoteSlip = 0f;
				wfc.extremumSlip = 0f;
				vc.axis[i].rightWheel.collider.forwardFriction = wfc;
				
				wfc = vc.axis[i].leftWheel.collider.forwardFriction;
				wfc.asymptoteSlip = 0f;
				wfc.extremumSlip = 0f;
				vc.axis[i].leftWheel.collider.forwardFriction = wfc;
			} //adjust the tires
		}

		OnStartLayer2();
	}

	protected override void ModifyLandMovementAgent()
	{
		agent.agentLayer = LandMovementSystemLayer.Vehicle;
	}

    protected override void OnUpdate()
    {
        // idle sound
        if (!isMech)
        {
            if (alwaysPlaySound)
            {
                audioSource.enabled = true;
            }
            else if(vc.PlayEngineSound != audioSource.enabled)
            {
                audioSource.enabled = vc.PlayEngineSound;
            }
        }

        // Without a driver, nothing else runs this frame: seats are not pinned, currentPos is not
        // refreshed and OnUpdateLayer2 is skipped.
        if (needDriver)
        {
            if (driverPlaceIndex == -1)
            {
                if (vc != null && !isPlayerControlled)
                    vc.ForceBrake();

                return;
            }
            else
            {
                if (places[driverPlaceIndex].currentUnit == null)
                {
                    if (isMech)
                        agent.IsStopped = true;

                    if (vc != null && !isPlayerControlled)
                        vc.ForceBrake();

                    return;
                }
            }
        }

        //if vehicle is not player controlled
        if (!isPlayerControlled)
        {
            //if vehicle is not a mech
            if (!isMech)
            {
                //if vehicle is not guarding
                if (behaviour != UnitBehaviour.Guard)
                {
                    // if vehicle has a transport component and transport target is not queued, set target to drop position
                    if (transportComponent != null && !queuedTransportTarget && CustomBattleRuntime.BattleStarted)
                    {
                        // TargetChanged has to run before queuedTransportTarget is set, because it
                        // returns early while that flag is true. Once the flag is set, SetTarget
                        // and TargetChanged ignore every other target, so the vehicle only drives
                        // to the drop position.
                        target = null;
                        targetPos = transportComponent.DropPosition;
                        movementTarget = targetPos;
                        TargetChanged();
                        queuedTransportTarget = true;
                    }

                    //update the agent position
                    agent.transform.position = thisTransform.position;

                    //if path requires update and agent has a path, set the path to the agent's path corners
                    if (requirePathUpdate && agent.HasPath)
                    {
                        // Corners closer than 5 to the vehicle are dropped. Looping backwards
                        // keeps the indices valid while removing.
                        currentPath = agent.PathCorners;
                        Vector3 vehiclePos = transform.position;

                        for (int i = currentPath.Count - 1; i >= 0; i--)
                        {
                            if (Vector3.Distance(currentPath[i], vehiclePos) < 5)
                            {
                                currentPath.RemoveAt(i);
                            }
                        }

                        requirePathUpdate = false;

                        // The obstacle was turned off in TargetChanged while the path was
                        // requested, and it comes back on once the path is taken.
                        if (obstacle != null)
                            obstacle.enabled = true;
                    }

                    //if vehicle is waiting for stuck path update, reverse
                    if (waitForStuckPathUpdate)
                    {
                        vc.Move(-0.9f, 0);
                    }
                    else if (currentPath != null && currentPath.Count > 0)
                    {
                        waitForStuckPathUpdate = false;
                        lastNodeChangeCounter += Time.deltaTime;

                        //if vehicle has stuck, update the path, brake the vehicle
                        if (lastNodeChangeCounter > 3.0f)
                        {
                            vc.Move(0, 0);
                            vc.ForceBrake();
                            currentPath.Clear();
                            if (Mathp.Abs(vc.Speed) < 0.1f)
                            {
                                waitForStuckPathUpdate = true;
                            }
                            this.SuperInvoke(() => { TargetChanged(); lastNodeChangeCounter = 0; waitForStuckPathUpdate = false; }, 1.5f);
                        }
                        else
                        {
                            Vector3 node = currentPath[0];
                            Vector3 dir = node - currentPos;
                            // A node to the right gives a negative angle, so the steering uses
                            // -angle. For example, with maxSteer 30 a node 15° to the right gives
                            // angle -15 and steering input 0.5.
                            float angle = Vector3.SignedAngle(dir.normalized, t.forward, Vector3.up);

                            // For a sharp turn from near standstill, the vehicle turns in place at
                            // 10°/s while braking. Subtracting deltaTime cancels this frame's
                            // increment, so turning in place never counts toward the stuck
                            // timeout.
                            if (Mathp.Abs(angle) > 25 && Mathp.Abs(vc.Speed) < 0.5f)
                            {
                                lastNodeChangeCounter -= Time.deltaTime;
                                transform.Rotate(transform.up * Mathf.Sign(angle * -1), 10 * Time.deltaTime);
                                vc.ForceBrake();
                            }
                            else if (Mathp.Abs(angle) > 90)
                            {
                                vc.ForceBrake();
                            }
                            else
                            {
                                // Half throttle normally, quarter throttle beyond 30°. Steering is
                                // clamped to ±3.
                                float speed = 0.5f;
                                if (Mathp.Abs(angle) > 30)
                                {
                                    speed = 0.25f;
                                }

                                if (!vc.isChainVehicle)
                                {
                                    vc.Move(speed, Mathf.Clamp(-angle / vc.axis[0].maxSteer, -3f, 3f));
                                }
                                else
                                {
                                    vc.Move(speed, Mathf.Clamp(-angle / vc.axis[0].maxSteer, -3f, 3f));
                                }
                            }

                            //if in vehicle spot, remove node
                            if (dir.magnitude < 7.5f)
                            {
                                currentPath.RemoveAt(0);
                                lastNodeChangeCounter = 0;
                            }
                        }
                    }
                    else
                    {
                        vc.Move(0, 0);
                        vc.ForceBrake();

                        // Units are unloaded only once a path exists and the vehicle has stopped.
                        if (transportComponent != null && agent.HasPath && Mathp.Abs(vc.Speed) < 0.1f)
                        {
                            transportComponent.ExtractUnits();
                        }
                    }
                }
            }
            //if vehicle is a mech
            else
            {
                // A mech turns toward its target only while stopped, at 22.5°/s (45 × 0.5).
                // Shooting is allowed within 1.5° of the target heading. Outside this block
                // allowShooting keeps its last value.
                if (agent.IsStopped && Target != null && mechRotatesToTarget)
                {
                    Vector3 ta = Quaternion.LookRotation(Target.transform.position - transform.position).eulerAngles;
                    float angle = Mathf.MoveTowardsAngle(thisTransform.rotation.eulerAngles.y, ta.y, Time.deltaTime * 45 * 0.5f);
                    thisTransform.rotation = Quaternion.Euler(0, angle, 0);

                    if (Mathp.Abs(angle - ta.y) < 1.5f)
                    {
                        allowShooting = true;
                    }
                    else
                    {
                        allowShooting = false;
                    }
                }

                if (!agent.IsStopped)
                {
                    //if animation does not play walk animation, play it
                    if (!animation.IsPlaying(walkAnimationName))
                    {
                        animation.CrossFade(walkAnimationName, 0.3f);
                    }
                }
                else
                {
                    //if animation does not play idle animation, play it
                    if (!animation.IsPlaying(idleAnimationName))
                    {
                        animation.CrossFade(idleAnimationName, 0.3f);
                    }
                }
            }
        } // if vehicle is player controlled, play walk and idle animations for mechs
        else if (isMech)
        {
            // Move sets the timer to 0.15, so walking plays until 0.15 after the last input.
            if (playerMovementTimer > 0)
            {
                playerMovementTimer -= Time.deltaTime;

                //if animation does not play walk animation, play it
                if (!animation.IsPlaying(walkAnimationName))
                {
                    animation.CrossFade(walkAnimationName, 0.3f);
                }
            }
            else
            {
                //if animation does not play idle animation, play it
                if (!animation.IsPlaying(idleAnimationName))
                {
                    animation.CrossFade(idleAnimationName, 0.3f);
                }
            }
        }

        //for each place for units on the vehicle, if a unit exists in that place, update it to the spawn position
        //if unit has no target, lerp rotation to the place rotation
        for (int i = 0; i < places.Length; i++)
        {
            if (places[i].currentUnit != null && places[i].currentAI != null)
            {
                // TransformPoint of the zero vector is the seat's world position.
                places[i].currentTransform.position = places[i].unitSpawnPos.TransformPoint(Mathp.zeroVector);

                if (places[i].currentAI.Target == null)
                {
                    places[i].currentTransform.rotation = Quaternion.Lerp(places[i].currentTransform.rotation,
                        places[i].rotationObject.rotation * Quaternion.Euler(places[i].additionalRotation), Time.deltaTime * 5f);
                }
            }
        }

        //set currentPos
        currentPos = thisTransform.position;
        // currentTargetPos keeps its last value while there is no target.
        if (target != null)
        {
            currentTargetPos = target.transform.position;
        }

        OnUpdateLayer2();

        //if vehicle is a guard, return
        if (behaviour == UnitBehaviour.Guard)
            return;

        //if vehicle is not player controlled
        if (!isPlayerControlled)
        {
            if (agent != null)
            {
                if (agent.enabled)
                {
                    // The vehicle counts as arrived within minAttackDistance of movementTarget and
                    // stops there. A direct instruction keeps going while moveToPos is still set.
                    if (Vector3.Distance(currentPos, movementTarget) <= minAttackDistance)
                    {
                        if (!CurrentTargetData.IsDirectInstruction)
                        {
                            TargetChanged(true);
                        }
                        else
                        {
                            if (!moveToPos)
                                TargetChanged(true);
                        }
                    }
                }
            }
        }
    }

	


	/// <summary>
	/// This also runs after the death handler destroys the component, so a mech falls back to idle
	/// and its rigidbody stays kinematic.
	/// </summary>
	private void OnDestroy()
	{
		//if vehilce is a mech, play idle animation, disable rb
		if(isMech)
		{
			if(animation != null && !animation.IsPlaying(idleAnimationName))
			{
				animation.CrossFade(idleAnimationName, 0.3f);
			}

			if(rb != null)
			{
				rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
				rb.isKinematic = true;
			}
		}

		RemoveInstance();
	}

	private int cl = -1, cl2 = -1;
	protected bool allowShooting = true;
	private Animation animation;
	private List<Vector3>	currentPath;
	private float			playerMovementTimer = 0;

	/// <summary>
	/// Requests a new path after a delay of 1. updateQueued keeps at most one request pending. A
	/// stop request, a zero movementTarget, or an MLRS already within followDistance brakes a
	/// wheeled vehicle instead. Mechs get neither.
	/// </summary>
	protected virtual void TargetChanged(bool stop = false)
	{
		//if vehicle is player controlled, return
		if (isPlayerControlled)
			return;

		//if vehicle has transport component and transport target is queued, return
		if (transportComponent != null && queuedTransportTarget)
		{
			return;
		}

		bool change = true;

		//if vehicle is artillery and target is less than follow distance away, don't change
		if (isMLRS && Vector3.Distance(movementTarget, transform.position) < followDistance)
		{
			change = false;
		}

		//if movement target is not zero and are not stopped, change settings
		if (movementTarget != Mathp.zeroVector && !stop && change)
		{
			//if vehicle is not a mech and path is not queued to be updated
			if (!isMech && !updateQueued)
			{
                //if the vehicle has an obstacle, disable it
                if (obstacle != null)
                    obstacle.enabled = false;
				
				//get the target position
				Vector3 tp = target == null ? targetPos : target.transform.position;

				//queue the path update, set a flag for it
				this.SuperInvoke(() =>
				{
					//set the agent position to the vehicle position and set their destination to the target position
					agent.transform.position = thisTransform.position;
					agent.SetDestination(tp, true);

					//flag the path for an update and clear the agents path
					requirePathUpdate = true;
					agent.ClearPath();

					//flag the update as UNQUEUED
					updateQueued = false;
                }, 1);

				updateQueued = true;
			}
		}
		//if the movement target is zero, enable the vehicle's obstacle if not a mech and brake the vehicle
		else if(!isMech)
		{
			if (obstacle != null)
				if (!obstacle.enabled)
					obstacle.enabled = true;

			vc.ForceBrake();
		}
	}

	protected virtual void OnStartLayer2()
	{
		
	}

	protected virtual void OnUpdateLayer2()
	{

	}

	/// <summary>
	/// Wheeled input passes straight to the controller. A mech moves at half agent speed and half
	/// rotation speed, so an agent speed of 4 with input 1 gives 2 units/s.
	/// </summary>
	public void Move(float verticalInput, float horizontalInput)
	{
		//if vehicle is not a mech, move it using the vc's method
		if(!isMech)
		{
			vc.Move(verticalInput, horizontalInput);
			return;
		}

		//if vertical or horizontal input if not 0, move the vehicle forward and rotate it
		if(verticalInput != 0 || horizontalInput != 0)
		{
			agent.Move(transform.forward * verticalInput * agent.speed * 0.5f * Time.deltaTime);
			thisTransform.Rotate(0, horizontalInput * Time.deltaTime * agent.rotationSpeed * 0.5f, 0);
			playerMovementTimer = 0.15f;
		}
	}

    protected bool isMLRS = false;
    protected MLRS mlrs;
    protected Vector3 movementTarget = Mathp.zeroVector;

	private void OnTriggerEnter(Collider other)
	{
		//if vehicle is a mech, return
		if (isMech)
			return;

		// Within ±0.1 speed there is no damage, and a controlled player touching the vehicle is
		// moved back by his last step times his speed.
		if (vc.Speed > -0.1f && vc.Speed < 0.1f)
        {
			if (other.transform.root.tag == "ControlledPlayer")
			{
				other.transform.root.position -= (CharacterMovementController.Instance.LastMovementStep * CharacterMovementController.Instance.speed);
			}
			return;
        }

		//if vehicle is barely moving, return
		if (Mathp.Abs(vc.Speed) < 0.05f)
			return;

		hc = other.transform.root.GetComponent<HealthComponent>();
		if(hc != null && other.transform.root.tag != "Vehicle")
		{
			// Damage is 100 + 200 × Speed, so a speed of 2 deals 500. Objects whose root is tagged
			// "Vehicle" take none.
			hc.AddDamage(100 + 200 * vc.Speed);
		}
	}

	/// <summary>
	/// While the drop run is queued, outside targets are ignored.
	/// </summary>
	public override void SetTarget(TargetData data)
	{
		//if vehicle has transport component and transport target is queued, return instead of setting target
		if (transportComponent != null && queuedTransportTarget)
		{
			return;
		}

		base.SetTarget(data);
	}

	public Vector3 Position
	{
		get
		{
			return transform.position;
		}
	}

	public GameObject GetSelf()
	{
		//if this vehicle has been destroyed, return nothing
		if (this == null)
			return null;

		return gameObject;
	}

	public bool CanBeUsed
	{
		get
		{
			//usable if no driver is required or the driver place is empty,
			//and the vehicle belongs to the player or to no side and is not artillery
			if (!needDriver || driverPlaceIndex == -1 || places[driverPlaceIndex].currentUnit == null)
			{
				if (thisUnit != null)
				{
					if (thisUnit.unitType == Settings.playerType || thisUnit.unitType == Unit.UnitType.None)
					{
						return !isMLRS;
					}
				}
			}

			return false;
		}
	}

	public void AddInstance()
	{
		MountableObject.Instances.Add(this);
	}

	public void RemoveInstance()
	{
		MountableObject.Instances.Remove(this);
	}
}

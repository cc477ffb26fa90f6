/*
 * Base for mountable siege weapons that are driven by a control unit's AI. Awake and OnDestroy add
 * and remove the weapon in the shared MountableObject list. SetControlUnit binds a unit, strips
 * its own navigation components and subscribes NavigationUpdate, so the weapon's LandMovementAgent
 * does the moving. Once the battle has started, Update takes the target from the AI and seats the
 * control unit. It then chooses between moving, turning and firing based on range and a throttled
 * raycast visibility test. Subclasses plug in through OnStart, OnUpdate, OnAttackPossible,
 * OnEndUpdate and Shoot.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public abstract class SiegeWeapon : MonoBehaviour, IMountableObject
{
    public bool allowWallPlacement;

    public bool canMove = true;
    public bool canRotate = true;
    public bool doBaseUpdate = true;

    public Transform unitSpawnPos;
    public Transform unitRotationTransform;
    public bool checkRotationBeforeShoot = false;
    public bool animateControlUnit = false;
    public bool destroyControlUnitOnDestruction;
    public Transform[] axis;
    public bool setControlUnitToGuardMode;

    /// <summary>
    /// Unsigned vertical gap between the weapon's origin and the control unit's seat.
    /// </summary>
    public float CorrectionHeight
    {
        get
        {
            return Mathp.Abs(transform.position.y - unitSpawnPos.position.y);
        }
    }

    #region target_position_system
    [HideInInspector] public Vector3 playerTargetPos = Mathp.zeroVector;
    public Vector2 playerRange = new Vector2(5, 150);
    public bool playerCanAdjustTarget;
    #endregion

    #region visibility_test
    public bool doVisibilityTest = true;
    float visibilityTestTickRate = 0.15f;
    float visibilityTestTimer = 0f;
    float targetVisibilityHeight = 0.0f;
    float attackDistance = 0.0f;
    int visibilityCalculationLayers;
    bool lastVisibilityResult;
    #endregion

    #region control_unit_settings
    /// <summary>
    /// Caches the AI's visibility layers and attack distance for ExecuteVisibilityTest. It removes
    /// the unit's NavMeshAgent and LandMovementAgent so the unit cannot walk off on its own. From
    /// then on UpdateControlUnit places it on the seat every frame.
    /// </summary>
    public void SetControlUnit(Unit unit)
    {
        if (unit == null) return;
        controlUnit = unit;
        
        controlUnitAI = unit.GetComponent<AI>();
        if (controlUnitAI != null)
        {
            controlUnitAI.isSiegeControlUnit = true;
            controlUnitAI.siegeWeaponTransform = gameObject.transform;
            controlUnitAI.onUpdateExternalNavigation += NavigationUpdate;

            visibilityCalculationLayers = controlUnitAI.VisibilityCalculationLayers;
            attackDistance = controlUnitAI.attackDistance;

            if (controlUnitAI.GetComponent<NavMeshAgent>() != null) Destroy(controlUnitAI.GetComponent<NavMeshAgent>());
            if (controlUnitAI.GetComponent<LandMovementAgent>() != null) Destroy(controlUnitAI.GetComponent<LandMovementAgent>());
        }
        
        if (controlUnit.GetComponent<CharacterBodyParts>() != null)
        {
            controlUnit.GetComponent<CharacterBodyParts>().onCreatedCompleteRagdoll += delegate
            {
                // Once the rider has ragdolled, the weapon stops driving.
                if (agent != null) agent.IsStopped = true;
            };
        }
    }

    /// <summary>
    /// Only clears the references, which makes CanBeUsed true again.
    /// </summary>
    public void ResetControlUnit()
    {
        controlUnit = null;
        controlUnitAI = null;
    }
    
    /// <summary>
    /// Signed height of the seat above the weapon's origin, or 0 without a seat. TransformPoint of
    /// the zero vector is the seat's world position.
    /// </summary>
    public float GetHeightDifference()
    {
        if (unitSpawnPos == null) return 0.0f;
        return unitSpawnPos.transform.TransformPoint(Mathp.zeroVector).y - gameObject.transform.position.y;
    }
    #endregion

    #region movement
    protected LandMovementAgent agent;

    public float speed = 5.0f;
    public float rotateSpeed = 2.0f;
    #endregion

    protected Transform t;

    public Unit controlUnit;
    protected AI controlUnitAI;

    protected Vector3 currentPos;
    protected Vector3 currentTargetPos;

    [SerializeField] protected bool isMoving = false;

    public Vector2 timerRange;
    [Readonly] public float timer;

    [HideInInspector] public bool _ipC;
    public bool isGuardMode;

    private CharacterController cc;

    /// <summary>
    /// On the first call this adds a CharacterController sized from the required CapsuleCollider.
    /// After moving, it re-seats the control unit so the rider follows.
    /// </summary>
    public void MoveRelative(Vector3 pos)
    {
        if (cc == null)
        {
            cc = gameObject.AddComponent<CharacterController>();
            cc.radius = gameObject.GetComponent<CapsuleCollider>().radius;
            cc.height = gameObject.GetComponent<CapsuleCollider>().height;
            cc.center = gameObject.GetComponent<CapsuleCollider>().center;
        }
        cc.Move(pos);

        UpdateControlUnit();
    }

    private Ballista ballista;
    bool isBallista = false;
    public virtual void Rotate(Vector3 angle, Space space = Space.World)
    {
        // A ballista that cannot move turns only its horizontal mechanic instead of its whole
        // body.
        if (isBallista && !canMove) ballista.horizontalMechanic.Rotate(angle, space);
        else t.Rotate(angle, space);
    }

    public void UpdateControlUnit()
    {
        if (controlUnit == null) return;
        controlUnit.transform.position = unitSpawnPos.TransformPoint(Mathp.zeroVector);
        // The rider faces the rotation transform's direction, offset by the seat's local rotation.
        controlUnit.transform.rotation = Quaternion.Euler(unitRotationTransform.rotation.eulerAngles + unitSpawnPos.localRotation.eulerAngles);
    }

    void KillControlUnit()
    {
        if (controlUnit != null && controlUnit.GetComponent<CharacterBodyParts>() != null)
        {
            controlUnit.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
        }
    }

    public virtual void Shoot(bool isFromPlayer = false)
    {

    }

    private void Awake()
    {
        // Registering in Awake puts the weapon in the mountable list before any Start runs.
        AddInstance();
    }

    private void Start()
    {
        gameObject.tag = "SiegeWeapon";
        t = gameObject.transform;

        if (destroyControlUnitOnDestruction && gameObject.GetComponent<HealthComponent>() != null)
        {
            gameObject.GetComponent<HealthComponent>().onKill += delegate
            {
                KillControlUnit();
            };
        }
        #region movement_agent
        // The movement agent exists only at battle runtime and only for movable weapons. It starts
        // stopped until NavigationUpdate gives it a destination.
        if (!GameManager.IsCustomBattleEditor && canMove)
        {
            agent = gameObject.AddComponent<LandMovementAgent>();
            agent.speed = speed;
            agent.IsStopped = true;
        }

        // An exact type match, so only Ballista itself, not a subclass of it, takes the ballista
        // rotation path.
        if (GetType() == typeof(Ballista))
        {
            isBallista = true;
            ballista = (Ballista)(this as object);
        }
        #endregion

        // Called after t and the agent are set, so subclasses can rely on them.
        OnStart();

        #region player team siege weapon destruction
        if (GameManager.IsCustomBattleRuntime)
        {
            HealthComponent health = gameObject.GetComponent<HealthComponent>();
            // Breaking into parts is wired up only when there are parts to break into.
            if (health != null && parts.Length > 0)
            {
                health.onKill += delegate
                {
                    DestroyToParts();
                };
            }
        }
        #endregion
    }

    private void Update()
    {
        // Nothing runs before the battle starts, so weapons stay idle in setup.
        if (!CustomBattleRuntime.BattleStarted) return;

        visibilityTestTimer -= Time.deltaTime;
        currentPos = t.position;

        // Without a target, currentTargetPos keeps its last value.
        if (controlUnitAI != null && controlUnitAI.Target != null)
        {
            attackDistance = controlUnitAI.attackDistance;
            currentTargetPos = controlUnitAI.Target.transform.position;
            targetVisibilityHeight = controlUnitAI.TargetVisibilityHeight;
        }

        OnUpdate();

        UpdateControlUnit();
        if (doBaseUpdate && controlUnitAI != null)
        {
            float distance = Vector3.Distance(currentTargetPos, currentPos);

            #region range
            // The firing window is (minAttackDistance, attackDistance]. For example, with 10 and
            // 100, a target at exactly 10 is outside it and one at 100 is inside.
            if (distance <= controlUnitAI.attackDistance && distance > controlUnitAI.minAttackDistance)
            {
                isMoving = false;
                
                #region visibility_test
                if (doVisibilityTest && controlUnitAI.Target != null)
                {
                    // If the target is hidden, the agent is released to reposition. If it is
                    // visible, the weapon halts.
                    if (!ExecuteVisibilityTest(controlUnitAI.Target.transform, currentTargetPos)) // not visible
                    {
                        isMoving = true;
                        if (agent != null) agent.IsStopped = false;
                    }
                    else // visible
                    {
                        isMoving = false;
                        if (agent != null) agent.IsStopped = true;
                    }
                }
                #endregion
                
                #region rotation
                // Only yaw turns. MoveTowardsAngle advances at most rotateSpeed × 10 degrees per
                // second, so the default 2 gives 20°/s. The zero-vector check skips turning before
                // any target position has been read.
                if (!isMoving && canRotate && currentTargetPos != Vector3.zero)
                {
                    Vector3 dir = (currentTargetPos - currentPos);
                    Vector3 targetRotation = Quaternion.LookRotation(dir).eulerAngles;

                    Vector3 newRotation = transform.eulerAngles;
                    newRotation.y = Mathf.MoveTowardsAngle(newRotation.y, targetRotation.y, Time.deltaTime * rotateSpeed * 10);
                    gameObject.transform.rotation = Quaternion.Euler(newRotation);

                    if (checkRotationBeforeShoot)
                    {
                        dir.y = 0.0f;
                        // Height is dropped, so only horizontal aim counts. Firing needs the
                        // facing to be within 2 degrees of the target.
                        if (Mathp.Abs(Vector3.SignedAngle(dir, transform.forward, Vector3.up)) < 2.0f)
                        {
                            OnAttackPossible();
                        }
                    }
                }
                #endregion

                if (!isMoving)
                {
                    // Weapons that do not wait for alignment, or that cannot turn, fire whenever
                    // they are stationary in range.
                    if (!checkRotationBeforeShoot || !canRotate) OnAttackPossible();
                }

                // ai_movement
                if (canMove && controlUnitAI.behaviour != AI.UnitBehaviour.Default)
                {
                    // Units with a non-Default behaviour hold position once in range.
                    agent.IsStopped = true;
                    isMoving = false;
                }
            }
            else if (agent != null && !agent.IsStopped && !agent.FinishedPath) // if not in the range
            {
                // Out of range: the weapon counts as moving only while the agent is still
                // following an unfinished path.
                isMoving = true;
            }
            else
            {
                isMoving = false;
            }
            #endregion
        }

        if (isMoving)
        {
            MoveAxis();
            if (animateControlUnit && controlUnitAI != null)
            {
                controlUnitAI.SetWalkingAnimation(true, controlUnitAI.movementSpeed * 0.5f);
            }
        }
        else
        {
            if (animateControlUnit && controlUnitAI != null)
            {
                controlUnitAI.SetWalkingAnimation(false, 0.0f);
            }
        }

        OnEndUpdate();
    }

    public void MoveAxis()
    {
        for (int i = 0; i < axis.Length; ++i)
        {
            // Spins each wheel about its local X by speed × 0.5 degrees per call. With the default
            // speed of 5 that is 2.5° per frame.
            axis[i].Rotate(Vector3.right * speed * 0.5f);
        }
    }

    #region part_destruction
    [Header("DestructionData")]
    public Collider[] parts;
    /// <summary>
    /// Each part with a Rigidbody gets physics, becomes visible and is detached from the weapon. A
    /// part without one only has its collider enabled. Detaching before Destroy lets the debris
    /// outlive the weapon. The rider is force-killed along with it.
    /// </summary>
    void DestroyToParts()
    {
        for (int i = 0; i < parts.Length; ++i)
        {
            if (parts[i] != null)
            {
                parts[i].enabled = true;
                Rigidbody rb = parts[i].GetComponent<Rigidbody>();
                if (rb == null) continue;
                rb.isKinematic = false;
                rb.useGravity = true;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                Renderer renderer = parts[i].GetComponent<Renderer>();
                if (renderer != null) renderer.enabled = true;
                parts[i].transform.SetParent(null);
            }
        }
        if (controlUnit != null && controlUnit.GetComponent<HealthComponent>() != null)
        {
            controlUnit.GetComponent<HealthComponent>().ForceKill();
        }
        Destroy(gameObject);
    }
    #endregion

    private void OnDestroy()
    {
        RemoveInstance();
    }

    public bool ExecuteVisibilityTest(Transform target, Vector3 targetPos)
    {
        // Tests run at most every 0.15 s. Between tests the cached result is returned.
        if (visibilityTestTimer > 0)
        {
            return (lastVisibilityResult);
        }
        visibilityTestTimer = visibilityTestTickRate;

        RaycastHit hit;
        // The ray starts 3 units above the rider, or above the weapon if there is none. It reaches
        // at most attackDistance + 2 on the AI's layers.
        Vector3 visibilityTestStartPos = (((controlUnit != null) ? controlUnit.transform.position : transform.position) + Vector3.up * 3);
        Vector3 visibilityTestTargetPos = targetPos + Vector3.up * targetVisibilityHeight;

        // Visible only if the first hit belongs to the same root object as the target.
        if (Physics.Raycast(visibilityTestStartPos, visibilityTestTargetPos - visibilityTestStartPos, out hit, attackDistance + 2, visibilityCalculationLayers) && hit.transform.root == target.root)
        {
            lastVisibilityResult = true;
            return (true);
        }
        lastVisibilityResult = false;
        return (false);
    }

    #region IMountable_interface
    public Vector3 Position
    {
        get { return transform.position; }
    }

	public GameObject GetSelf ()
	{
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // returns null instead of touching a dead gameObject.
        if (this == null) return null;
		return gameObject;
	}

    public bool CanBeUsed
    {
        get
        {
            // A weapon is free to mount only while no control unit is bound.
            return controlUnit == null;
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

    public virtual bool IsInteractable()
    {
        return false;
    }
    #endregion

    #region abstract_methods
    protected virtual void OnStart() { }
    protected virtual void OnUpdate() { }
    protected virtual void OnEndUpdate() { }
    protected virtual void OnAttackPossible() { }
    #endregion

    #region navigation_methods
    /// <summary>
    /// Called from the AI's external navigation event. In guard mode the weapon stops. Otherwise it
    /// moves to an ordered position, chases a target beyond attack distance, or, for Default
    /// behaviour with visibility testing, chases a target it cannot see. Every other case stops the
    /// agent.
    /// </summary>
    public virtual void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
        if (!canMove) return;
        if (controlUnitAI == null) return;

        bool stopAgent = false;

        if (!isGuardMode)
        {
            if (moveToPos)
            {
                agent.speed = speed;
                agent.SetDestination(targetPos);
            }
            else if (target != null && Vector3.Distance(target.transform.position, currentPos) > controlUnitAI.attackDistance)
            {
                agent.speed = speed;
                agent.SetDestination(target.transform.position);
            }
            else if (controlUnitAI.behaviour == AI.UnitBehaviour.Default && doVisibilityTest && target != null)
            {
                if (!controlUnitAI.ExecuteVisibilityTest(target.transform, targetPos))
                {
                    agent.speed = speed;
                    agent.SetDestination(target.transform.position);
                }
                else
                {
                    stopAgent = true;
                }
            }
            else stopAgent = true;
        }
        else stopAgent = true;

        // IsStopped is written only when it changes.
        if (agent.IsStopped != stopAgent)
        {
            agent.IsStopped = stopAgent;
        }
    }
    #endregion
}

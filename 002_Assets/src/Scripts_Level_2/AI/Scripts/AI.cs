/*
 * Each frame the unit freezes while a custom battle has not started, then refreshes its damage
 * sense, adopts whatever target SetTarget left under the lock, caches its own and its target's
 * positions, and runs the subclass hooks around navigation and attack. SetTarget is the only entry
 * from the manager's thread; it writes pendingTargetData, and ApplyPendingTarget copies it into
 * currentTargetData on the main thread. The ITargeting members hand the manager values cached by
 * UpdatePos, so UpdatePosFor in Start must run before the manager first reads them. Killed and
 * OnDestroy end the unit's part in this loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using AncientWarfare3.AW3AI;
using AncientWarfare3.ShipMovement;

// Base of every computer unit. The unit manager finds its targets (SetTarget, from its worker thread); each frame the unit
// moves towards the target (land agent, ship agent, or the animal / siege weapon it controls), attacks once the target is
// in range (OnAttackPossible), and stops when killed. Subclasses fill in the hooks.
public class AI : MonoBehaviour, ITargeting
{
    /// <summary>
    /// Navigate reads only Guard here: a guarding unit holds still unless it has a direct order.
    /// </summary>
    public enum UnitBehaviour { Default, Guard, Patrol, STAY_PUT }

    /// <summary>
    /// Awake hands out the current value as Id and then increments it, so ids rise from 0 in
    /// creation order.
    /// </summary>
    public static int _nextId;
    private static List<AI> instances = new List<AI>();
    /// <summary>
    /// Destroyed units compare equal to null in Unity and are pruned before the shared list itself
    /// is returned.
    /// </summary>
    public static List<AI> Instances { get { instances.RemoveAll(a => a == null); return instances; } }

    /// <summary>
    /// Navigate runs at most every 0.25 s, unless the target changed.
    /// </summary>
    private const float navigationInterval = 0.25f;
    /// <summary>
    /// Within 1.5 units a position order counts as reached and its direct order ends.
    /// </summary>
    private const float arriveDistance = 1.5f;
    /// <summary>
    /// Seconds lastDamageTimer stays positive after a health drop.
    /// </summary>
    private const float damageSenseTime = 3f;
    /// <summary>
    /// Added while the unit is inside at least one flag bearer's range, e.g. skill 0.5 becomes
    /// 0.75; Skill clamps the sum to 1.
    /// </summary>
    private const float flagBearerSkillBonus = 0.25f;
    /// <summary>
    /// A raycast result is reused for 0.15 s.
    /// </summary>
    private const float visibilityTestTickRate = 0.15f;
    protected const string blueAITag = "BlueAI";
    protected const string redAITag = "RedAI";

    [Header("Targeting")]
    public PriorityQueue priorityQueue;
    public float followDistance = 50f;
    /// <summary>
    /// Upper bound of InAttackRange; the visibility ray is also attackDistance + 2 long.
    /// </summary>
    public float attackDistance = 2f;
    /// <summary>
    /// When set, the attack range becomes the interval (minAttackDistance, attackDistance].
    /// </summary>
    public bool forceMinAttackDistance;
    public float minAttackDistance;
    public float movementSpeed = 5f;
    public float fieldOfView = 120f;
    public bool useAngleDetection;
    public Vector2 angleRange = new Vector2(-90f, 90f);

    [Header("Behaviour")]
    public UnitBehaviour behaviour;
    [HideInInspector] public Vector3[] waypoints;
    [HideInInspector] public bool repeat;
    [HideInInspector] public int patrolIndex;
    [HideInInspector] public bool partolIndexUpwards = true;
    /// <summary>
    /// A passive unit gets no land agent and never navigates, animates walking or attacks, though
    /// its hooks still run.
    /// </summary>
    [HideInInspector] public bool passiveMode;

    /// <summary>
    /// These flags must be set before Start, which uses them to decide whether a land agent is
    /// added; GetClassification reads them too.
    /// </summary>
    [HideInInspector] public bool isModern, isInVehicle, isInAirVehicle, isGroundVehicle, isOnShip, isRider, isSquadUnit;
    [HideInInspector] public bool isSiegeControlUnit, isOnTower, isOnClimbableTower;
    [HideInInspector] public float nonShipFollowDistance;
    [HideInInspector] public Transform siegeWeaponTransform;
    [HideInInspector] public Transform animal;
    [HideInInspector] public LandMovementAgent agent;
    [HideInInspector] public MovementAgent shipAgent;
    // Set by a siege weapon or an animal this unit controls: they move instead of the unit.
    public Action<bool, Vector3, Unit> onUpdateExternalNavigation;

    protected Unit target;
    protected Vector3 targetPos;
    protected bool moveToPos;
    protected Vector3 currentPos;
    /// <summary>
    /// Equals the target's position while a target exists, otherwise Mathp.zeroVector.
    /// </summary>
    protected Vector3 currentTargetPos;
    protected Transform thisTransform;
    protected Animator an;
    protected AnimationHelper animHelper;
    protected CharacterHelpComponent helpComponent;
    protected NoiseController nc;
    protected Unit.UnitType unitType;
    protected bool targetOwnFaction;
    protected bool noAnimator;
    /// <summary>
    /// Base skill in [0, 1]; SetSkill clamps it.
    /// </summary>
    protected float skill = 0.5f;

    private Unit unit;
    private HealthComponent hc;
    private bool init;
    private float unitHeight = 3f;
    /// <summary>
    /// The target this unit acts on, changed only on the main thread and handed to the manager as
    /// CurrentTarget.
    /// </summary>
    private readonly TargetData currentTargetData = new TargetData();
    /// <summary>
    /// Written by SetTarget under targetLock and consumed by ApplyPendingTarget.
    /// </summary>
    private readonly TargetData pendingTargetData = new TargetData();
    private readonly object targetLock = new object();
    /// <summary>
    /// targetChanged forces a Navigate on the next tick; directOrder marks a player's order that
    /// manager choices cannot replace.
    /// </summary>
    private bool hasPendingTarget, targetChanged, directOrder;
    private float navigationTimer, lastHealth = 1f, lastDamageTimer;
    /// <summary>
    /// walkingState starts at -1 so the first SetWalkingAnimation always writes the animator;
    /// flagBearerRanges counts overlapping flag bearer ranges.
    /// </summary>
    private int walkingState = -1, flagBearerRanges;
    private float visibilityTestTimer;
    private bool lastVisibilityResult;
    private int visibilityLayers;

    // Cached on the main thread for the unit manager's thread.
    private Vector3 cachedPos, cachedForward;
    private UClassification classification;
    private bool classificationChanged;
    /// <summary>
    /// -1 means the unit has no land agent.
    /// </summary>
    private int nodeArea = -1;

    public int Id { get; private set; }
    public Unit Unit => unit;
    public Unit Target => target;
    public Vector3 TargetPos => targetPos;
    public bool MoveToPos => moveToPos;
    public TargetData CurrentTargetData => currentTargetData;
    public float UnitHeight => unitHeight;
    public Animator An => an;
    /// <summary>
    /// Finds or adds the NoiseController on first read, so it returns a component from then on.
    /// </summary>
    public NoiseController Nc
    {
        get
        {
            if (nc == null)
                nc = gameObject.GetComponent<NoiseController>();
            if (nc == null)
                nc = gameObject.AddComponent<NoiseController>();
            return nc;
        }
    }
    /// <summary>
    /// waypoints must be set and patrolIndex must lie within it.
    /// </summary>
    public Vector3 CurrentWaypoint => waypoints[patrolIndex];
    // Seconds the unit stays stunned (flashbang).
    public float DeactivatedTimer { get; set; }
    protected float Skill => Mathf.Clamp01(skill + (flagBearerRanges > 0 ? flagBearerSkillBonus : 0f));

    /// <summary>
    /// Only Modern_AI units raycast; buildings are never tested, and the ray aims at two thirds of
    /// the target's height.
    /// </summary>
    public bool DoVisibilityTest => isModern;
    public bool TargetAllowsVisibilityTest => target != null && !UClassificationHelper.HasFlag(currentTargetData.classification, UClassification.Is_Building);
    public float TargetVisibilityHeight => currentTargetData.targetHeight * 0.66f;
    public int VisibilityCalculationLayers => visibilityLayers;
    public bool LastVisiblityTestResult => lastVisibilityResult;

    /// <summary>
    /// OnAwake runs last, so subclasses already see the cached components.
    /// </summary>
    private void Awake()
    {
        thisTransform = transform;
        unit = gameObject.GetComponent<Unit>();
        an = gameObject.GetComponent<Animator>();
        animHelper = gameObject.GetComponent<AnimationHelper>();
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        agent = gameObject.GetComponent<LandMovementAgent>();
        shipAgent = gameObject.GetComponent<MovementAgent>();
        visibilityLayers = LayerMask.GetMask("Default", "Character_MovementCollider");
        isModern = this is Modern_AI;
        Id = _nextId++;
        instances.Add(this);

        OnAwake();
    }

    /// <summary>
    /// init makes a second call a no-op, so onKill is hooked once even if something calls Start
    /// before Unity does.
    /// </summary>
    public void Start()
    {
        if (init)
            return;
        init = true;

        nc = Nc;
        if (unit != null)
            unitType = unit.unitType;
        targetOwnFaction = priorityQueue != null && priorityQueue.targetOwnFaction;

        hc = gameObject.GetComponent<HealthComponent>();
        if (hc != null)
        {
            lastHealth = hc.NormalizedHealth;
            // On kill the unit stops moving and disables itself.
            hc.onKill += Killed;
        }

        // Units walk on the land navigation wherever the scene has one (battles, arena), not in the editor;
        // passive trackers (turrets' PositionThreadSync) never walk.
        if (LandMovementSystemManager.Instance != null && !GameManager.IsCustomBattleEditor && !passiveMode && !isInVehicle && !isRider && !isOnShip && !isSiegeControlUnit && !isGroundVehicle)
            AddLandMovementAgent();

        ((ITargeting)this).UpdatePosFor();
        OnStart();
    }

    private void Update()
    {
        if (GameManager.IsCustomBattleRuntime && !CustomBattleRuntime.BattleStarted)
            return;

        float dt = Time.deltaTime;
        if (lastDamageTimer > 0)
            lastDamageTimer -= dt;
        if (hc != null)
        {
            float h = hc.NormalizedHealth;
            // Only a drop restarts the timer; healing leaves it running down.
            if (h < lastHealth)
                lastDamageTimer = damageSenseTime;
            lastHealth = h;
        }

        // Applied before reading target so this frame already uses the newest choice.
        ApplyPendingTarget();

        currentPos = thisTransform.position;
        if (target != null)
        {
            currentTargetPos = target.transform.position;
        }
        else
        {
            // A destroyed ordered target ends the order so the manager's choices apply again;
            // assigning null also drops the destroyed reference.
            if (directOrder && !moveToPos)
                directOrder = false; // the ordered target is gone
            target = null;
            currentTargetPos = Mathp.zeroVector;
        }

        OnUpdate();

        // While stunned the agent is held stopped each frame and navigation, walking animation and
        // attacks are skipped; movement resumes at the next navigation tick.
        if (DeactivatedTimer > 0)
        {
            DeactivatedTimer -= dt;
            if (agent != null)
                agent.IsStopped = true;
        }
        else if (!passiveMode)
        {
            navigationTimer -= dt;
            if (navigationTimer <= 0 || targetChanged)
            {
                navigationTimer = navigationInterval;
                targetChanged = false;
                Navigate();
            }

            if (!isRider && !isInVehicle && !isSiegeControlUnit)
                SetWalkingAnimation(isOnShip ? shipAgent != null && !shipAgent.IsStopped : agent != null && agent.IsMoving, movementSpeed);

            // Range and sight are checked every frame; subclasses rate-limit their attacks in
            // OnAttackPossible.
            if (!isSiegeControlUnit && target != null && InAttackRange(Vector3.Distance(currentPos, currentTargetPos)) && TargetVisible())
                OnAttackPossible();
        }

        // Runs even while stunned or passive, but never for siege controllers.
        if (!isSiegeControlUnit)
            OnEndUpdate();
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }

    /// <summary>
    /// Disabling the component stops Update; OnDestroy still removes the unit from instances.
    /// </summary>
    private void Killed()
    {
        if (agent != null)
            agent.IsStopped = true;
        if (shipAgent != null)
            shipAgent.IsStopped = true;
        target = null;
        enabled = false;
    }

    /// <summary>
    /// The lock covers only the copy; the fields below are touched on the main thread alone.
    /// </summary>
    private void ApplyPendingTarget()
    {
        lock (targetLock)
        {
            if (!hasPendingTarget)
                return;
            hasPendingTarget = false;

            // A player's order stands until it is done; the manager's choices wait.
            if (directOrder && !pendingTargetData.IsDirectInstruction)
                return;

            currentTargetData.CopyFrom(pendingTargetData);
        }

        Unit newTarget = currentTargetData.target;
        Vector3 newPos = currentTargetData.position;
        // Unity's Vector3 comparison tolerates tiny differences, so jitter in the position does
        // not count as a change.
        if (newTarget != target || newPos != targetPos)
            targetChanged = true;

        target = newTarget;
        targetPos = newPos;
        // Vector3.zero stands for no position: with no target and targetPos (10, 0, 5) the unit
        // moves there, with targetPos zero it has no goal.
        moveToPos = newTarget == null && newPos != Vector3.zero;
        directOrder = currentTargetData.IsDirectInstruction;
    }

    /// <summary>
    /// E.g. attackDistance 10, minAttackDistance 3 with the minimum forced: distance 3 fails, 3.5
    /// and 10 pass.
    /// </summary>
    private bool InAttackRange(float distance)
    {
        return distance <= attackDistance && (!forceMinAttackDistance || distance > minAttackDistance);
    }

    /// <summary>
    /// Passes without a raycast for non-modern units and building targets; target is non-null
    /// whenever the raycast is reached.
    /// </summary>
    private bool TargetVisible()
    {
        return !DoVisibilityTest || !TargetAllowsVisibilityTest || ExecuteVisibilityTest(target.transform, currentTargetPos);
    }

    private void Navigate()
    {
        // Riders and siege controllers hand movement to the animal or weapon and do not drive an
        // agent here.
        if ((isRider || isSiegeControlUnit) && onUpdateExternalNavigation != null)
        {
            onUpdateExternalNavigation(moveToPos, targetPos, target);
            return;
        }

        bool hasGoal = target != null || moveToPos;
        Vector3 destination = target != null ? currentTargetPos : targetPos;
        float distance = hasGoal ? Vector3.Distance(currentPos, destination) : 0f;

        // Reaching an ordered position ends the order so manager targets are accepted again.
        if (moveToPos && distance < arriveDistance)
            directOrder = false;

        // With a target the unit halts once it can attack; with only a position it halts within
        // arriveDistance.
        bool stay = !hasGoal || (behaviour == UnitBehaviour.Guard && !directOrder)
            || (target != null ? InAttackRange(distance) && TargetVisible() : distance < arriveDistance);

        if (isOnShip)
        {
            if (shipAgent == null)
                return;

            // Ships steer to the target's current node from the target data, not to its position,
            // and stop when it has none.
            IShipAgentTargeting shipTarget = currentTargetData.shipAgentTarget;
            if (!stay && shipTarget != null && shipTarget.GetCurrentNode() != null)
            {
                shipAgent.SetDestination(shipTarget.GetCurrentNode());
                shipAgent.IsStopped = false;
            }
            else
            {
                shipAgent.IsStopped = true;
            }
            return;
        }

        // A vehicle keeps its path agent on another object and drives by itself; crews sit still.
        if (agent == null || isInVehicle || agent.gameObject != gameObject)
            return;

        // Speed is reapplied before each new destination, so changes to movementSpeed reach the
        // agent.
        if (stay)
        {
            agent.IsStopped = true;
        }
        else
        {
            agent.speed = movementSpeed;
            agent.SetDestination(destination);
            agent.IsStopped = false;
        }
    }

    /// <summary>
    /// Called from the manager's thread; several calls before the next Update leave only the last
    /// one to be applied.
    /// </summary>
    public virtual void SetTarget(TargetData data)
    {
        lock (targetLock)
        {
            pendingTargetData.CopyFrom(data);
            hasPendingTarget = true;
        }
    }

    public virtual void SetSkill(float skill)
    {
        this.skill = Mathf.Clamp01(skill);
    }

    public void SetUnitHeight(float height)
    {
        unitHeight = height;
    }

    /// <summary>
    /// An existing agent is reused as it is; only a newly added one gets the unit layer, fast node
    /// detection and the subclass tweak.
    /// </summary>
    public void AddLandMovementAgent()
    {
        if (agent == null)
            agent = gameObject.GetComponent<LandMovementAgent>();

        if (agent == null)
        {
            agent = gameObject.AddComponent<LandMovementAgent>();
            agent.agentLayer = LandMovementSystemLayer.Unit;
            agent.fastNodeDetectionMode = true;
            ModifyLandMovementAgent();
        }

        agent.speed = movementSpeed;
    }

    // walkingState 0 idle, 1 walking (slower than the unit's own speed), 2 running.
    public void SetWalkingAnimation(bool walking, float speed)
    {
        if (noAnimator || an == null)
            return;

        int state = !walking ? 0 : speed < movementSpeed ? 1 : 2;
        // The animator is written only when the state changes.
        if (state != walkingState)
        {
            walkingState = state;
            an.SetInteger("WalkingState", state);
        }
    }

    // Line of sight from the unit's head to the target: clear when nothing is hit before the target.
    public bool ExecuteVisibilityTest(Transform target, Vector3 targetPos)
    {
        // Within the tick the cached result is returned whatever target is passed.
        if (visibilityTestTimer > Time.time)
            return lastVisibilityResult;
        visibilityTestTimer = Time.time + visibilityTestTickRate;

        RaycastHit hit;
        Vector3 start = thisTransform.position + Vector3.up * 3f;
        Vector3 end = targetPos + Vector3.up * TargetVisibilityHeight;
        // The ray starts 3 units above the feet; e.g. attackDistance 2 gives a 4-unit ray, and the
        // target counts as visible if that ray hits nothing or hits the target's own hierarchy.
        lastVisibilityResult = !Physics.Raycast(start, end - start, out hit, attackDistance + 2f, visibilityLayers) || hit.transform.root == target.root;
        return lastVisibilityResult;
    }

    // Units near a friendly flag bearer fight better.
    public void EnteredFlagBearerRange()
    {
        // A counter, so leaving one of two overlapping ranges keeps the bonus.
        flagBearerRanges++;
    }

    public void LeftFlagBearerRange()
    {
        // Never drops below zero.
        if (flagBearerRanges > 0)
            flagBearerRanges--;
    }

    /// <summary>
    /// E.g. an Ancient_AI on a ship yields Is_On_Ship | Is_Ancient_AI; an air vehicle never gets
    /// Is_On_Terrain.
    /// </summary>
    private UClassification GetClassification()
    {
        UClassification c = isInAirVehicle ? UClassification.Is_Air_Vehicle : isGroundVehicle ? UClassification.Is_Ground_Vehicle : UClassification.None;
        if (isOnShip)
            c |= UClassification.Is_On_Ship;
        else if (isOnClimbableTower)
            c |= UClassification.Is_On_Climbable_Object;
        else if (!isOnTower && !isInAirVehicle)
            c |= UClassification.Is_On_Terrain;
        if (this is Ancient_AI)
            c |= UClassification.Is_Ancient_AI;
        return c;
    }

    // True while the unit is not walking (its agent stopped, or it has none).
    protected bool IsStopped => isInVehicle || isRider || (isOnShip ? shipAgent == null || shipAgent.IsStopped : agent == null || agent.IsStopped);

    // Turns the unit towards its target around the vertical axis.
    protected void TurnToTarget()
    {
        // Flattened so the unit turns only around the vertical axis.
        Vector3 dir = currentTargetPos - currentPos;
        dir.y = 0;
        // Skipped within 0.1 units horizontally, where LookRotation would get a near-zero
        // direction; the slerp step of dt * 5 eases the turn.
        if (target != null && dir.sqrMagnitude > 0.01f)
            thisTransform.rotation = Quaternion.Slerp(thisTransform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 5f);
    }

    // A cooldown scaled by skill: a skilled unit waits half as long, an unskilled one half as long again.
    protected float SkillCooldown(Vector2 range)
    {
        // E.g. range (1, 2): skill 0.5 keeps 1 to 2 s, skill 1 gives 0.5 to 1 s; Skill includes
        // the flag bearer bonus.
        return Random.Range(range.x, range.y) * Mathf.Lerp(1.5f, 0.5f, Skill);
    }

    protected virtual void OnAwake() { }
    protected virtual void OnStart() { }
    /// <summary>
    /// OnUpdate runs after targets and positions are refreshed and before navigation;
    /// OnAttackPossible follows it, and OnEndUpdate comes last.
    /// </summary>
    protected virtual void OnUpdate() { }
    protected virtual void OnEndUpdate() { }
    protected virtual void OnAttackPossible() { }
    /// <summary>
    /// Called only for a land agent that AddLandMovementAgent has just created.
    /// </summary>
    protected virtual void ModifyLandMovementAgent() { }

    #region ITargeting
    float ITargeting.FieldOfView => fieldOfView;
    bool ITargeting.IsTargetOnly => false;
    bool ITargeting.CountAsUnit => true;
    /// <summary>
    /// Returns the position cached on the main thread so the manager's thread never reads the
    /// transform.
    /// </summary>
    Vector3 ITargeting.CurrentPos => cachedPos;
    Vector3 ITargeting.CurrentForward => cachedForward;
    bool ITargeting.ClassificationChanged { get => classificationChanged; set => classificationChanged = value; }
    UClassification ITargeting.CurrentClassification => classification;
    TargetData ITargeting.CurrentTarget => currentTargetData;
    /// <summary>
    /// Zero when the unit has no NoiseController yet.
    /// </summary>
    float ITargeting.LastNoiseTimer => nc != null ? nc.lastNoiseTimer : 0f;
    float ITargeting.LastNoiseRange => nc != null ? nc.lastNoiseRange : 0f;
    float ITargeting.LastDamageTimer => lastDamageTimer;
    bool ITargeting.UseMinAttackRange => forceMinAttackDistance;
    float ITargeting.MinAttackDistance => minAttackDistance;
    float ITargeting.AttackDistance => attackDistance;
    float ITargeting.FollowDistance => followDistance;
    // Read when the unit is added to the manager, which may come before Start.
    bool ITargeting.TargetOwnFaction => priorityQueue != null && priorityQueue.targetOwnFaction;
    bool ITargeting.PrioritizeLowestHealth => priorityQueue != null && priorityQueue.prioritizeLowestHealth;
    bool ITargeting.AlsoPrioritizeFullHealthTargets => priorityQueue != null && priorityQueue.alsoPrioritizeFullHealthTargets;
    bool ITargeting.IsFlagBearer => gameObject.GetComponentInChildren<FlagBearerFlag>() != null;
    bool ITargeting.UseFlatDistanceDetection => isInAirVehicle;
    bool ITargeting.UseAngleDetection => useAngleDetection;
    Vector2 ITargeting.AngleRange => angleRange;
    int ITargeting.NodeArea => nodeArea;
    TClassification[] ITargeting.GetPriorityQueue() => priorityQueue != null ? priorityQueue.priorities : null;

    /// <summary>
    /// Runs on the main thread; the changed flag is raised here and cleared by the manager through
    /// its setter.
    /// </summary>
    void ITargeting.UpdatePos()
    {
        cachedPos = thisTransform.position;
        nodeArea = agent != null ? agent.NodeArea : -1;
        UClassification c = GetClassification();
        // Kept set once changed (the manager only reads it): Start and the manager's pass may both update before its thread reads it.
        if (c != classification)
            classificationChanged = true;
        classification = c;
    }

    void ITargeting.UpdatePosFor()
    {
        ((ITargeting)this).UpdatePos();
        // Forward is refreshed only here, not by UpdatePos.
        cachedForward = thisTransform.forward;
    }
    #endregion
}

// Imported by ThrowableTurret next to AW3AI; the AI types it uses live in the global and AW3AI namespaces.
namespace AncientWarfare3.Intelligence { }

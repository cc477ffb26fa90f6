/*
 * Drives a mount ridden by a unit. SetRider links the rider's AI, whose navigation events call
 * NavigationUpdate to move the animal's own LandMovementAgent. LateUpdate then sets the rider onto
 * the saddle. Subclasses add behaviour through OnStart and OnUpdate, and Update calls OnUpdate
 * only while a rider and its AI exist.
 */
using UnityEngine;

// A mount (horse, elephant). With a computer rider it walks on its own agent, carries the rider on riderPos and is steered
// by the rider's AI through NavigationUpdate; a player rider moves it himself.
public class Animal : MonoBehaviour
{
    public Transform riderPos;
    public float speed = 10f;
    // Parts coloured in the owner's faction colour.
    public Renderer[] factionRenderers;

    protected LandMovementAgent agent;
    protected Transform t;
    protected Unit rider;
    protected AI riderAI;
    protected CharacterAnimationHelper riderAncientAnimationHelper;
    protected Vector3 currentPos;
    protected Vector3 currentTargetPos;
    protected bool isCurrentWalking;

    private Animator an;

    /// <summary>
    /// The rider must not be null. This has to run before Start, because Start creates the agent
    /// only when the rider has an AI.
    /// </summary>
    public void SetRider(Unit rider)
    {
        this.rider = rider;
        riderAI = rider.GetComponent<AI>();
        riderAncientAnimationHelper = rider.GetComponent<CharacterAnimationHelper>();

        if (riderAI != null)
        {
            riderAI.isRider = true;
            riderAI.animal = transform;
            riderAI.onUpdateExternalNavigation += NavigationUpdate;
        }
    }

    // Height of the saddle above the animal's feet.
    public float GetHeightDifference()
    {
        // The result is the difference in world height between riderPos and the animal, or 0 when
        // no saddle transform is set.
        if (riderPos == null)
            return 0f;
        return riderPos.TransformPoint(Mathp.zeroVector).y - transform.position.y;
    }

    public void UpdateFactionRenderer(Unit.UnitType owner)
    {
        if (factionRenderers == null)
            return;

        // Blue and Red owners get their own materials, and any other owner gets the white one;
        // empty renderer slots are skipped.
        Material m = owner == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : owner == Unit.UnitType.Red ? GameManager.RedUnitMaterial : GameManager.WhiteUnitMaterial;
        for (int i = 0; i < factionRenderers.Length; i++)
        {
            if (factionRenderers[i] != null)
                factionRenderers[i].sharedMaterial = m;
        }
    }

    private void Start()
    {
        t = transform;
        an = gameObject.GetComponent<Animator>();

        if (LandMovementSystemManager.Instance != null && !GameManager.IsCustomBattleEditor && riderAI != null)
        {
            // The animal is detached from any parent before the agent is added, and the agent
            // starts stopped until the rider's AI sends a destination.
            t.SetParent(null);
            agent = gameObject.AddComponent<LandMovementAgent>();
            agent.agentLayer = LandMovementSystemLayer.Unit;
            agent.speed = speed;
            agent.IsStopped = true;
        }

        OnStart();
    }

    private void Update()
    {
        if (riderAI == null || rider == null)
        {
            // Stops the agent once after the rider or its AI is gone; later frames find it already
            // stopped.
            if (agent != null && !agent.IsStopped)
            {
                agent.IsStopped = true;
                SetIsWalkingBool(false);
            }
            return;
        }

        currentPos = t.position;
        if (riderAI.Target != null)
            currentTargetPos = riderAI.Target.transform.position;

        OnUpdate();
    }

    private void LateUpdate()
    {
        if (agent != null && rider != null && riderAI != null)
        {
            rider.transform.position = riderPos.TransformPoint(Mathp.zeroVector);
            // Runs after the frame's Update calls and copies only the animal's yaw to the rider,
            // so he stays upright on slopes.
            rider.transform.rotation = Quaternion.Euler(0f, t.rotation.eulerAngles.y, 0f);
        }
    }

    protected void SetIsWalkingBool(bool walking)
    {
        isCurrentWalking = walking;
        if (an != null)
            an.SetBool("IsWalking", walking);
    }

    // Called by the rider's AI with where it wants to go.
    public virtual void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
        if (agent == null)
            return;

        // A position order takes priority over a target unit; with neither, the agent stops and
        // the walking animation ends.
        bool walk = moveToPos || target != null;
        if (walk)
        {
            agent.speed = speed;
            agent.SetDestination(moveToPos ? targetPos : target.transform.position);
        }
        agent.IsStopped = !walk;
        SetIsWalkingBool(walk);
    }

    protected virtual void OnStart() { }
    protected virtual void OnUpdate() { }
}

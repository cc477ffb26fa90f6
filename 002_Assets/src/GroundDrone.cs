/*
 * Drives a ground drone: when enabled for a custom battle it gets a land movement agent, and every
 * frame it cycles through its weapons, turns its turret toward the current target and picks a walk
 * or idle animation. Each frame OnEndUpdate moves weaponIndex forward every 0.25 seconds and sets
 * rotationAllowShot once the turret is within 1.5 degrees of its aim. OnAttackPossible reads both
 * values to fire a single weapon. On death in a custom battle, DestroyDrone breaks the model into
 * loose physics pieces and removes the drone.
 */
using UnityEngine;

public class GroundDrone : AI
{
    public ModernWeapon[] mw;

    public Transform rotationTransform;

    private HealthComponent hc;

    private Animation animation;

    private float weaponTimer;

    private int weaponIndex;

    private bool rotationAllowShot;

    private Quaternion defaultRotation = Quaternion.Euler(0f, 0f, 0f);

    protected override void OnAwake()
	{
		// Marks the drone as a ground vehicle during Awake, so the base AI sees the flag before
		// OnStart runs.
		base.isGroundVehicle = true;
	}

    protected override void OnStart()
    {
        hc = base.gameObject.GetComponent<HealthComponent>();
        animation = base.gameObject.GetComponent<Animation>();
        // Only custom battles give the drone a movement agent and the death handler, and halving
        // the agent's rotation speed makes it turn more slowly.
        if (GameManager.IsCustomBattleRuntime)
        {
            noAnimator = true;
            AddLandMovementAgent();
            agent.rotationSpeed *= 0.5f;
            // In custom battles weapon cycling waits 0.25 seconds first; otherwise the timer
            // starts at 0 and the first frame advances weaponIndex straight away.
            weaponTimer = 0.25f;
            hc.onKill += () =>
            {
                DestroyDrone();
            };
        }
        if (base.gameObject.GetComponent<MaterialChanger>() != null)
        {
            base.gameObject.GetComponent<MaterialChanger>().AdjustMaterials();
        }
    }

    protected override void OnEndUpdate()
    {
        // weaponIndex cycles through mw and wraps to 0. At 60 fps (deltaTime about 0.0167) each
        // weapon stays selected for about 15 frames.
        if (weaponTimer > 0f)
        {
            weaponTimer -= Time.deltaTime;
        }
        else
        {
            weaponTimer = 0.25f;
            weaponIndex++;
            if (weaponIndex >= mw.Length)
            {
                weaponIndex = 0;
            }
        }
        Quaternion quaternion;
        // A target position equal to the default zero vector means there is no target. The turret
        // then eases back to the identity local rotation instead of a world-space look direction.
        if (currentTargetPos != default(Vector3))
        {
            quaternion = Quaternion.LookRotation(currentTargetPos - currentPos);
            // A slerp factor of deltaTime * 2 closes a fixed share of the remaining angle each
            // frame, so the turret slows as it nears the aim and firing waits until the gap drops
            // below 1.5 degrees.
            rotationTransform.rotation = Quaternion.Slerp(rotationTransform.rotation, quaternion, Time.deltaTime * 2f);
            rotationAllowShot = Quaternion.Angle(rotationTransform.rotation, quaternion) < 1.5f;
        }
        else
        {
            quaternion = defaultRotation;
            rotationTransform.localRotation = Quaternion.Slerp(rotationTransform.localRotation, quaternion, Time.deltaTime * 2f);
            rotationAllowShot = Quaternion.Angle(rotationTransform.localRotation, quaternion) < 1.5f;
        }
        // The drone walks while its agent is moving, unless its behaviour is Guard. Checking
        // IsPlaying first stops the 0.3 second crossfade from restarting every frame.
        if ((!agent.IsStopped && behaviour != UnitBehaviour.Guard))
        {
            if (!animation.IsPlaying("FutureMech1_Walk"))
            {
                animation.CrossFade("FutureMech1_Walk", 0.3f, PlayMode.StopSameLayer);
                return;
            }
        }
        else if (!animation.IsPlaying("FutureMech1_Idle"))
        {
            animation.CrossFade("FutureMech1_Idle", 0.3f, PlayMode.StopSameLayer);
        }
    }

    protected override void ModifyLandMovementAgent()
    {
        agent.agentLayer = LandMovementSystemLayer.Vehicle;
    }

    protected override void OnAttackPossible()
    {
        if (rotationAllowShot)
        {
            // Fires only the weapon chosen by the timer cycle, and only when the turret has
            // finished turning.
            mw[weaponIndex].Shoot();
        }
    }

    private void DestroyDrone()
    {
        // Every child collider is detached as its own physics body: it gets a new Rigidbody, or
        // its existing one is unlocked and switched to gravity. The root object is destroyed after
        // the loop, once the pieces are unparented.
        Collider[] componentsInChildren = base.gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            if (componentsInChildren[i].GetComponent<Rigidbody>() == null)
            {
                componentsInChildren[i].gameObject.AddComponent<Rigidbody>();
            }
            else
            {
                componentsInChildren[i].attachedRigidbody.constraints = RigidbodyConstraints.None;
                componentsInChildren[i].attachedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                componentsInChildren[i].attachedRigidbody.useGravity = true;
                componentsInChildren[i].attachedRigidbody.isKinematic = false;
            }
            componentsInChildren[i].transform.SetParent(null);
        }
        Destroy(base.gameObject);
    }
}

/*
 * Carries an AI unit or the player down after a drop. SetToAI or SetToPlayer attaches the carried
 * object; with nothing attached, Update destroys the parachute. Each frame the carried object
 * moves by the fall speed, the decaying plane and side velocities, a correction drift and, for the
 * player only, axis steering. A downward raycast every few seconds updates the ground height. Near
 * the ground the parachute hides and the animations return to idle, and on landing the unit goes
 * back to ground control and is re-added to UnitManagerV2.
 */
using UnityEngine;

public class Parachute : MonoBehaviour
{
    public float flySpeed = 3f;

    public bool targetTerrain = true;

    /// <summary>
    /// Offsets used in Start to place the parachute relative to the unit it hangs under.
    /// </summary>
    public Vector3 localUnitPos;

    public Vector3 localUnitRot;

    private Transform root;

    private AI ai;

    private GameObject player;

    private bool isCmc;

    /// <summary>
    /// Seconds to wait before the rotation starts; both setters reset it to 0.3.
    /// </summary>
    private float rotationDelay = 0.2f;

    private Renderer ownRenderer;

    private Quaternion aiStartRotation;

    private Quaternion aiTargetRotation;

    /// <summary>
    /// Progress from 0 to 1 of the slerp between aiStartRotation and aiTargetRotation, also used as
    /// the lerp factor that slows planeVelocity.
    /// </summary>
    private float aiRotationTime;

    private Vector3 planeVelocity;

    private Vector3 sideVelocity;

    private Vector3 correctionVelocity;

    private int terrainLayer;

    private float raycastTimer = 3f;

    /// <summary>
    /// Ground height from the last raycast; it stays -20 until the first hit, so the landing checks
    /// cannot fire early.
    /// </summary>
    private float groundYPos = -20f;

    private void Start()
    {
        root = base.transform.root;
        terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        // Skipped when the parachute is its own root, which leaves the local offsets unapplied and
        // ownRenderer unset.
        if (!(root == base.transform))
        {
            base.transform.localPosition = localUnitPos;
            base.transform.localRotation = Quaternion.Euler(localUnitRot);
            ownRenderer = base.gameObject.GetComponent<Renderer>();
        }
    }

    private void Update()
    {
        if (!(player != null))
        {
            Object.Destroy(base.gameObject);
        }
        else
        {
            Vector3 steering = Vector3.zero;
            if (isCmc)
            {
                float horizontalInput = Input.GetAxis("Horizontal") * 2f;
                float verticalInput = Input.GetAxis("Vertical") * 2f;
                steering += player.transform.right * horizontalInput;
                steering += (player.transform.forward - player.transform.up) * verticalInput;
            }
            player.transform.position += Vector3.down * Time.deltaTime * flySpeed + planeVelocity * Time.deltaTime + sideVelocity * Time.deltaTime * 2.5f + correctionVelocity * Time.deltaTime * 2.5f + steering * Time.deltaTime;
            // Because aiRotationTime climbs toward 1, planeVelocity has almost vanished by the
            // time the turn finishes, while sideVelocity fades by only deltaTime each frame.
            planeVelocity = Vector3.Lerp(planeVelocity, Vector3.zero, aiRotationTime);
            sideVelocity = Vector3.Lerp(sideVelocity, Vector3.zero, Time.deltaTime);
            rotationDelay -= Time.deltaTime;
            // With rotationDelay at 0.3 and aiRotationTime rising by 2 per second, the turn begins
            // after 0.3 seconds and lasts about half a second.
            if (aiRotationTime < 1f && rotationDelay <= 0f)
            {
                player.transform.rotation = Quaternion.Slerp(aiStartRotation, aiTargetRotation, aiRotationTime);
                aiRotationTime += Time.deltaTime * 2f;
            }
            Vector3 position = player.transform.position;
            if (raycastTimer > 0f)
            {
                raycastTimer -= Time.deltaTime;
            }
            else
            {
                raycastTimer = Random.Range(2f, 4f);
                // Casts only when the carried object is more than 0.5 away from the last ground
                // height, so near the ground the stored height stays fixed.
                if (Mathp.Abs(position.y - groundYPos) > 0.5f && Physics.Raycast(position + Vector3.down, Vector3.down, out var hitInfo, float.PositiveInfinity))
                {
                    groundYPos = hitInfo.point.y;
                    // With targetTerrain on, a hit that is not on the terrain layer, or that lies
                    // at or below -2.5, counts as a bad landing spot.
                    if ((hitInfo.transform.gameObject.layer != terrainLayer || groundYPos <= -2.5f) && targetTerrain)
                    {
                        // Only AI carriers get a correction direction. It is a flat unit vector
                        // chosen once and kept until a good terrain hit clears it.
                        if (correctionVelocity == default(Vector3) && ai != null)
                        {
                            correctionVelocity = Random.insideUnitSphere;
                            correctionVelocity.y = 0f;
                            correctionVelocity.Normalize();
                        }
                        // Over a bad spot the next check comes within 0.25 to 0.5 seconds instead
                        // of 2 to 4.
                        raycastTimer = Random.Range(0.25f, 0.5f);
                    }
                    else
                    {
                        correctionVelocity = default(Vector3);
                    }
                }
            }
            // Falling below -2.5 kills the carried object outright, before any landing handling.
            if (position.y < -2.5f)
            {
                player.GetComponent<HealthComponent>().ForceKill();
                return;
            }
            // Within 2 units of the ground, the unit is stood up, the parachute is hidden, and the
            // fall speeds up by 5 per second.
            if (position.y < groundYPos + 2f)
            {
                // Zombie_AI and AIs without an animator skip this reset and take the other branch,
                // which clears IsSitting on any Animator of the carried object.
                if (ai != null && ai.GetType() != typeof(Zombie_AI) && ai.An != null)
                {
                    ai.An.SetBool("IsSitting", value: false);
                    if (!ai.An.GetCurrentAnimatorStateInfo(0).IsName("Legs_Idle"))
                    {
                        ai.An.CrossFade("Legs_Idle", 0.35f, 0);
                    }
                    if (!ai.An.GetCurrentAnimatorStateInfo(1).IsName("Idle"))
                    {
                        ai.An.CrossFade("Idle", 0.35f, 1);
                    }
                    AIWeaponSlot weaponSlot = ai.GetComponent<AIWeaponSlot>();
                    if (weaponSlot != null)
                    {
                        weaponSlot.Show();
                    }
                }
                else
                {
                    Animator animator = player.GetComponent<Animator>();
                    if (animator != null)
                    {
                        animator.SetBool("IsSitting", value: false);
                    }
                }
                ownRenderer.enabled = false;
                flySpeed += 5f * Time.deltaTime;
            }
            // At or below the ground height, the AI is snapped to the ground and its agent is
            // restarted, or the player's movement is unfrozen.
            if (position.y <= groundYPos)
            {
                if (ai != null)
                {
                    ai.transform.position = new Vector3(ai.transform.position.x, groundYPos, ai.transform.position.z);
                    ai.AddLandMovementAgent();
                    ai.passiveMode = false;
                    ai.isInVehicle = false;
                    ai.enabled = true;
                    ai.agent.safeNodeDetectionMode = true;
                    ai.agent.Start();
                    // An agent that finds no node at the landing point means the AI is killed.
                    if (ai.agent.CurrentNode == null)
                    {
                        HealthComponent health = ai.GetComponent<HealthComponent>();
                        if (health != null)
                        {
                            health.ForceKill();
                        }
                    }
                }
                else
                {
                    CharacterMovementController movementController = player.GetComponent<CharacterMovementController>();
                    if (movementController != null)
                    {
                        movementController.UnFreeze();
                    }
                }
                UnitManagerV2.Instance.RemoveUnit(player.GetComponent<Unit>());
                UnitManagerV2.Instance.AddUnit(player.GetComponent<Unit>());
                Object.Destroy(base.gameObject);
            }
        }
    }

    public void SetToAI(AI ai, Vector3 planeVelocity, Vector3 sideVelocity, int dropTargetLocation)
    {
        if (!(ai == null))
        {
            this.ai = ai;
            player = ai.gameObject;
            ai.enabled = false;
            this.planeVelocity = planeVelocity;
            this.sideVelocity = sideVelocity;
            flySpeed += Random.Range(-0.2f, 0.2f);
            raycastTimer = 3f;
            aiRotationTime = 0f;
            aiStartRotation = ai.transform.rotation;
            // Rotates about the local right axis by 360 minus the current x angle, which levels
            // the pitch when there is no roll; the player version adds 10 more degrees.
            aiTargetRotation = aiStartRotation * Quaternion.AngleAxis(360f - aiStartRotation.eulerAngles.x, Vector3.right);
            rotationDelay = 0.3f;
            // Only drop location 0 turns on the steering away from bad landing spots.
            targetTerrain = dropTargetLocation == 0;
            AIWeaponSlot weaponSlot = ai.GetComponent<AIWeaponSlot>();
            if (weaponSlot != null)
            {
                weaponSlot.Hide();
            }
            Animator animator = ai.GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("Body_ParachuteDrop", 1);
                animator.Play("Legs_ParachuteDrop", 0);
            }
        }
    }

    public void SetToPlayer(GameObject player, Vector3 planeVelocity, Vector3 sideVelocity, int dropTargetLocation)
    {
        if (!(player == null))
        {
            this.player = player;
            // The player's plane velocity is normalised to length 1, while the AI's is used as
            // given.
            this.planeVelocity = planeVelocity.normalized;
            this.sideVelocity = sideVelocity;
            flySpeed += Random.Range(-0.2f, 0.2f);
            raycastTimer = 3f;
            aiRotationTime = 0f;
            aiStartRotation = player.transform.rotation;
            aiTargetRotation = aiStartRotation * Quaternion.AngleAxis(360f - aiStartRotation.eulerAngles.x + 10f, Vector3.right);
            rotationDelay = 0.3f;
            targetTerrain = dropTargetLocation == 0;
            if (player.GetComponent<Animator>() != null)
            {
                player.GetComponent<Animator>().SetBool("IsSitting", value: true);
            }
            // Marks the carried object as the player, which turns on axis steering in Update.
            isCmc = true;
        }
    }
}

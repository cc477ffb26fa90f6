/*
 * Pushes rigidbodies that enter this object's trigger upward with a buoyancy-like force, and tells
 * the controlled player's movement controller when it enters or leaves. OnTriggerEnter gives each
 * new rigidbody water drag, records it in a list and stops collisions between it and the water
 * collider. FixedUpdate walks that list every physics step, removes entries whose object was
 * destroyed, and lifts each body whose position is below the surface height of -0.2. The most
 * recent instance to run Awake is exposed through Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterPhysics : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so with several water objects only the last one to wake is reachable here.
    /// </summary>
    private static WaterPhysics instance;

    public static WaterPhysics Instance
    {
        get
        {
            return instance;
        }
    }

    private const float liquidDensity = 2f;
    public float multiplier = 1.35f;
    /// <summary>
    /// Entries are added on trigger enter and removed only when their transform or rigidbody has
    /// been destroyed, not on exit.
    /// </summary>
    private List<RigidbodyCollider> allRigidbodies = new List<RigidbodyCollider>();
    private Collider thisCollider;
    private static readonly Vector3 up = new Vector3(0, 1, 0);
    Rigidbody tempRb;

    /// <summary>
    /// Mass and bounds size are captured once when the body enters, so later changes to either are
    /// not seen by FixedUpdate.
    /// </summary>
    struct RigidbodyCollider
    {
        public Rigidbody rb;
        public float mass;
        public Vector3 size;
        public float multiplier;
        public Transform t;

        public RigidbodyCollider(Rigidbody rb, float mass, Collider c, float multiplier, Transform t)
        {
            this.rb = rb;
            this.mass = mass;
            this.size = c.bounds.size;
            this.multiplier = multiplier;
            this.t = t;
        }
    }

    private void Awake()
    {
        instance = this;
        thisCollider = gameObject.GetComponent<Collider>();
    }

    private void FixedUpdate()
    {
        float depth = 0;
        float volume = 0;
        int ac = 0;
        RigidbodyCollider v;

        // Walking backwards lets RemoveAt drop an entry without skipping the one after it.
        for (int i = allRigidbodies.Count - 1; i >= 0; i--)
        {
            v = allRigidbodies[i];

            // Unity's overloaded null check is also true for destroyed objects, so stale entries
            // are removed here.
            if (v.t == null || v.rb == null)
            {
                allRigidbodies.RemoveAt(i);
                continue;
            }
            depth = v.t.position.y;
            // Bodies at or above -0.2 on the y axis get no force this step.
            if (depth > -0.2f)
            {
                continue;
            }
            // Bounds volume times distance below the surface, e.g. size 1x2x1 at y = -1.2 gives 2
            // * 1.0 = 2.
            volume = v.size.x * v.size.y * v.size.z * Mathp.Abs(depth - -0.2f);
            // With mass 3 and the component multiplier 1.35, that example gives 19.62 * 2 * 3 *
            // 1.35 = 158.922 upward, added again every physics step.
            v.rb.AddForce(Mathp.MultiplyVector3(
                 up,
                 19.62f * volume * v.mass * multiplier));
            ac++;
        }
    }

    /// <summary>
    /// Same formula as FixedUpdate, but it takes the depth as given rather than measuring it from
    /// the -0.2 surface.
    /// </summary>
    private Vector3 CalcForce(float depth, Vector3 size, float mass, float multiplier)
    {
        float volume = size.x * size.y * size.z * Mathp.Abs(depth);
        return Mathp.MultiplyVector3(up, 19.62f * volume * multiplier * mass);
    }

    private void OnTriggerEnter(Collider other)
    {
        // A controlled player that has a movement controller is reported to it and returns early,
        // so it gets no drag and no buoyancy entry.
        if (other.tag == "ControlledPlayer")
        {
            CharacterMovementController cmc = other.GetComponent<CharacterMovementController>();
            if (cmc != null)
            {
                cmc.IsInWater();
                return;
            }
        }

        // Colliders without an attached rigidbody are ignored.
        tempRb = other.attachedRigidbody;

        if (tempRb != null)
        {
            tempRb.drag = 1f;
            tempRb.angularDrag = 0.3f;

            // Body parts are stored with a 0.65 multiplier, everything else with 1.
            if (other.tag == "BodyPart")
            {
                allRigidbodies.Add(new RigidbodyCollider(
                    tempRb,
                    tempRb.mass,
                    other, 
                    0.65f,
                    other.transform));
            }
            else
            {
                allRigidbodies.Add(new RigidbodyCollider(
                    tempRb,
                    tempRb.mass,
                    other, 
                    1f,
                    other.transform));
            }

            Physics.IgnoreCollision(thisCollider, other, true);
        }
    }

    /// <summary>
    /// Only the controlled player is handled on exit; other bodies stay in the list.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.tag == "ControlledPlayer")
        {
            CharacterMovementController cmc = other.GetComponent<CharacterMovementController>();
            if (cmc != null)
            {
                cmc.IsNotInWater();
                return;
            }
        }
    }
}

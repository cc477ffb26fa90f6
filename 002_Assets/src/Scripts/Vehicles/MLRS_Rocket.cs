/*
 * One rocket that stays attached to a launcher until Shoot detaches it, hands it to physics on a
 * computed trajectory velocity and activates its Grenade component. While active it keeps its nose
 * along its velocity, and its first collision deactivates it again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Animations;


public class MLRS_Rocket : MonoBehaviour
{
    private bool deactivated = true;

    private Rigidbody rb;
    private Grenade g;

    public ParticleSystem trailParticleSystem;

    private Vector3 targetPos;

    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        g = gameObject.GetComponent<Grenade>();
    }

    public void Shoot(Vector3 targetPos)
    {
        this.targetPos = targetPos;

        // Remove parent
        transform.SetParent(null);

        // Activate RB
        rb.isKinematic = false;
        rb.useGravity = true;
        // ContinuousDynamic makes a fast rocket less likely to pass through thin colliders. The
        // trajectory's last argument is the distance capped at 250, divided by 25, so 100 units
        // gives 4 and anything past 250 gives 10.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic; 

        // Get Velocity
        rb.velocity = Math3D.TrajectoryVelocity(rb.position, targetPos, Mathf.Min(Vector3.Distance(rb.position, targetPos), 250) / 25);

        deactivated = false;
        g.deactivated = false;

        trailParticleSystem.Play();
    }

    private void Update()
    {
        if (deactivated)
            return;

        // Avoid divison 0 error
        if (rb.velocity == default)
            return;

        // Look directon
        transform.rotation = Quaternion.LookRotation(rb.velocity);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (deactivated)
            return;

        // This stops only Update's alignment; the Grenade's own flag keeps the value set in Shoot.
        deactivated = true;
    }
}

/*
 * Makes the object face along its velocity and spin about its local right axis. The angle builds
 * up over time, so the spin keeps going smoothly.
 */
using UnityEngine;

public class LookAtVelocityWithRotation : LookAtVelocity
{
    private float angle;
    public float anglePerSecond = 360;

    protected override void OnUpdate()
    {
        thisTransform.rotation = Quaternion.LookRotation(rb.velocity);

        angle += Time.deltaTime * anglePerSecond;

        // Wrapping keeps the angle near 0 to 360; at 360 per second and 60 fps it rises 6 degrees
        // per frame.
        if (angle > 360)
            angle -= 360;

        thisTransform.Rotate(Vector3.right, angle, Space.Self);
    }
}

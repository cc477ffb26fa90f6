/*
 * Moves a plane each frame along its flattened forward at speed units per second, turning it by at
 * most rotationSpeed degrees per second towards Target. It does nothing while
 * GameManager.IsCustomBattleEditor is set. Height is never changed here; defaultHeight is only
 * handed out through OriginalDefaultHeight.
 */
using UnityEngine;

// Flies a drop plane at a constant speed and height, turning towards its target.
public class DropPlaneController : MonoBehaviour, IAirVehicleController
{
    public float speed = 30f;
    public float rotationSpeed = 20f;
    public float defaultHeight = 80f;

    private Vector3 target;
    private Vector3 cv;

    public Vector3 Target
    {
        get { return target; }
        set { target = value; }
    }

    public Vector3 LastVelocity
    {
        get { return cv; }
    }

    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    public float OriginalDefaultHeight
    {
        get { return defaultHeight; }
    }

    void Update()
    {
        if (GameManager.IsCustomBattleEditor)
        {
            return;
        }

        Vector3 dir = target - transform.position;
        dir.y = 0;
        // A zero Target counts as none and keeps the heading; the distance check avoids
        // LookRotation of a zero vector.
        if (target != Vector3.zero && dir.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), rotationSpeed * Time.deltaTime);
        }

        Vector3 forward = transform.forward;
        forward.y = 0;
        cv = forward.normalized * speed * Time.deltaTime;
        transform.position += cv;
    }
}

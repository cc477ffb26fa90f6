/*
 * Aims a rocket launcher mounted on a vehicle at a target and fires its preloaded rockets one at a
 * time. Awake attaches one rocket to every spawn point and makes it ignore the vehicle's
 * colliders. An owner then calls _Update each frame with the current target or null. _Update
 * counts down the shot cooldown, turns the horizontal mount via RotateHorizontal and raises the
 * vertical mount with distance. It calls Shoot only when RotateHorizontal reports the mount
 * aligned. Shoot launches the first rocket still attached and forgets it, so each rocket fires
 * once.
 */
using UnityEngine;

public class MLRS : MonoBehaviour
{
    public Transform hRotationTransform;
    public Transform vRotationTransform;

    public Vector2 shootInterval = new Vector2(7.5f, 10);
    public Collider[] colliders;

    public GameObject rocketPrefab;
    public Transform[] rocketSpawnPoints;

    private float shootTimer;

    private GameObject[] rockets;
    private Quaternion defaultVRot;


    private void Awake()
    {
        rockets = new GameObject[rocketSpawnPoints.Length];

        for (int i = 0; i < rocketSpawnPoints.Length; i++)
        {
            GameObject rocket = Instantiate(rocketPrefab);
            rocket.transform.SetParent(rocketSpawnPoints[i]);
            rocket.transform.localPosition = Vector3.zero;
            rocket.transform.localRotation = Quaternion.Euler(90, 0, 0);

            rockets[i] = rocket;
            Collider rocketCol = rocket.GetComponent<Collider>();

            // Ignore Colliders
            for (int index = 0; index < colliders.Length; index++)
            {
                // Without this, rockets would hit the launcher's own colliders as they leave.
                Physics.IgnoreCollision(rocketCol, colliders[index]);
            }
        }

        defaultVRot = Quaternion.identity;

        transform.tag = "Vehicle";
    }

    public void _Update(Transform target)
    {
        // The cooldown drops only while _Update is called, so it pauses whenever the owner stops
        // calling.
        if (shootTimer > 0)
            shootTimer -= Time.deltaTime;

        // With no target, the cannon eases back to level and the mount turns toward the vehicle's
        // own forward direction.
        if (target == null)
        {
            // Make sure the vertical goes back to default rotation
            vRotationTransform.localRotation = Quaternion.Slerp(vRotationTransform.localRotation, defaultVRot, Time.deltaTime * 5);

            // Horizontal rotation of the vehicle
            RotateHorizontal(transform.forward);

            return;
        }

        Vector3 distance = target.position - this.transform.position;
        // Elevation grows with range. Mathf.Lerp clamps t, so 100 units gives -22.5 degrees and
        // 200 or more gives -45, eased in at a rate of 3 per second.
        float dist = distance.magnitude;

        // Horizontal rotation of the vehicle
        bool horRot = RotateHorizontal(distance);

        // Vertical rotation of the cannon
        vRotationTransform.localRotation = Quaternion.Slerp(vRotationTransform.localRotation, Quaternion.Euler(-Mathf.Lerp(0, 45, dist / 200f), 0, 0), Time.deltaTime * 3);

        // Shoot !!
        if (horRot)
            Shoot(target.position);
    }

    private bool RotateHorizontal(Vector3 direction)
    {
        bool turnReady = true;

        // Horizontal rotation of the vehicle
        Vector3 hRot = direction;
        // Flattening to the horizontal plane makes the aim check ignore height differences.
        hRot.y = 0;
        Quaternion targetRot = Quaternion.LookRotation(hRot);

        // The mount's negative local up, flattened, is its horizontal aiming direction, so
        // alignment is measured against it.
        Vector3 up = -hRotationTransform.up;
        up.y = 0;
        float dist = -Vector3.SignedAngle(hRot.normalized, up, Vector3.up);

        // Outside ±1 degree, the mount turns at 25 degrees per second (5 × 5) about its local
        // forward axis toward the target, and the method reports not ready.
        if (dist < -1 || dist > 1)
        {
            // Keep rotating to the target
            hRotationTransform.localRotation *= Quaternion.AngleAxis(Mathf.Sign(dist) * Time.deltaTime * 5 * 5, Vector3.forward);
            turnReady = false;

            // Near the target, the unflattened aim axis is rechecked after this frame's turn, so
            // crossing into the ±1 degree window counts as ready at once.
            if (dist > -2 && dist < 2)
            {
                dist = -Vector3.SignedAngle(hRot.normalized, -hRotationTransform.up, Vector3.up);

                if (dist > -1 && dist < 1)
                    turnReady = true;
            }
        }

        return turnReady;
    }

    public void Shoot(Vector3 targetPos)
    {
        if (shootTimer > 0)
            return;

        // The float Random.Range gives 7.5 to 10 seconds by default. The timer restarts even when
        // no rockets remain.
        shootTimer = Random.Range(shootInterval.x, shootInterval.y);

        for (int i = 0; i < rockets.Length; i++)
        {
            if (rockets[i] != null)
            {
                rockets[i].GetComponent<MLRS_Rocket>().Shoot(targetPos);
                // Clearing the slot makes the next Shoot pick the next rocket, and the break
                // limits each call to one rocket.
                rockets[i] = null;
                break;
            }
        }
    }
}

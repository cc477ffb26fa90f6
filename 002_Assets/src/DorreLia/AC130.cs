/*
 * Moves the aircraft each frame at a fixed speed and height, first to the drop position and then
 * to the exit point. When it reaches the drop point, it spawns the package five units below and
 * hands it the equipment selection. When it reaches the exit, it destroys itself.
 */
using UnityEngine;

// The airdrop aircraft: flies over the drop position, drops a supply package there and leaves the map at targetPos.
public class AC130 : MonoBehaviour
{
    public GameObject airdropPackagePrefab;
    public float speed = 40f;

    public Vector3 targetPos;
    public Vector3 dropPosition;
    public EquipmentSelection equipment;

    private bool dropped;

    void Update()
    {
        Vector3 goal = dropped ? targetPos : dropPosition;
        // Goals take the current height, so the flight stays level and arrival depends only on
        // horizontal position.
        goal.y = transform.position.y;

        Vector3 dir = goal - transform.position;
        // Skips turning when the aircraft is almost on the goal, where a near-zero vector gives no
        // usable direction.
        if (dir.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.LookRotation(dir);
        }
        transform.position = Vector3.MoveTowards(transform.position, goal, speed * Time.deltaTime);

        // MoveTowards lands exactly on the goal once the remaining distance is below one frame's
        // step, so this equality holds on arrival.
        if (transform.position != goal)
        {
            return;
        }

        if (dropped)
        {
            Destroy(gameObject);
            return;
        }

        dropped = true;
        if (airdropPackagePrefab != null)
        {
            GameObject package = Instantiate(airdropPackagePrefab);
            package.transform.position = transform.position - Vector3.up * 5f;
            package.GetComponent<AirdropPackage>().equipment = equipment;
        }
    }
}

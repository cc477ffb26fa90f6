/*
 * Steers the object toward TargetPos on the horizontal plane, turning its yaw at rotationSpeed
 * degrees per second and moving at speed units per second. With no target, or near the target, it
 * coasts on its last frame's movement, which shrinks each frame.
 */
using UnityEngine;

public class ZeppelinController : MonoBehaviour
{
    public float speed;
    public float rotationSpeed;

    Vector3 targetPos;

    public Vector3 TargetPos
    {
        get { return targetPos; }
        set { targetPos = value; }
    }

    Vector3 lastDelta;

    void Update()
    {
        // A zero target means none; coast on the last step, scaling it by (1 - deltaTime) each
        // frame, e.g. 0.98 at deltaTime 0.02.
        if (targetPos == Vector3.zero)
        {
            if (lastDelta != Vector3.zero)
            {
                transform.position += lastDelta;
                lastDelta *= 1 - Time.deltaTime;
            }

            return;
        }

        Vector3 curPos = transform.position;
        Vector3 tPos = targetPos;
        // Flattening the target to its own height keeps turning and movement horizontal.
        tPos.y = transform.position.y;

        // Within 5 units of the target, including height difference, it brakes faster, with factor
        // 1 - 5·deltaTime, e.g. 0.9 at deltaTime 0.02.
        if (Vector3.Distance(curPos, targetPos) < 5)
        {
            if (lastDelta != Vector3.zero)
            {
                transform.position += lastDelta;
                lastDelta *= 1 - Time.deltaTime * 5;
            }

            return;
        }

        Vector3 targetRot = Quaternion.LookRotation(tPos - curPos).eulerAngles;

        Vector3 curRot = transform.eulerAngles;

        curRot.y = Mathf.MoveTowardsAngle(curRot.y, targetRot.y, Time.deltaTime * rotationSpeed);

        transform.rotation = Quaternion.Euler(curRot);

        // It moves only once its heading is within 45 degrees of the target, so it turns in place
        // first.
        if (Mathf.Abs(Mathf.DeltaAngle(curRot.y, targetRot.y)) > 45)
        {
            return;
        }

        transform.position = Vector3.MoveTowards(curPos, tPos, Time.deltaTime * speed);
        // The step is stored so the coasting branches can continue it.
        lastDelta = transform.position - curPos;
    }
}

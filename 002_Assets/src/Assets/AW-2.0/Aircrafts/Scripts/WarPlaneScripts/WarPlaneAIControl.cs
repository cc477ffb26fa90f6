/*
 * Each frame it puts the target into the plane's local space and compares angles in radians. The
 * bearing sets the wanted roll, capped at maxRollAngle, and the yaw. The climb angle, capped at
 * maxClimbAngle, is weighed against the nose's pitch. Each error is multiplied by its sensitivity
 * and clamped to -1..1 before it goes to the controller.
 */
using UnityEngine;

namespace AncientWarfare3.AW3Aero
{
    // Steers the war plane's controller towards the target position the war plane hands it.
    public class WarPlaneAIControl : MonoBehaviour
    {
        public float maxRollAngle = 60f;
        public float maxClimbAngle = 30f;
        public float rollSensitivity = 2f;
        public float pitchSensitivity = 2f;
        public float yawSensitivity = 1f;

        Vector3 target;
        WarPlaneController controller;

        void Awake()
        {
            controller = gameObject.GetComponent<WarPlaneController>();
        }

        public void SetTarget(Vector3 target)
        {
            this.target = target;
        }

        void Update()
        {
            if (controller == null) return;

            Vector3 local = transform.InverseTransformPoint(target);
            Vector3 toTarget = target - transform.position;
            // Bearing from the nose: a target 10 ahead and 10 to the right gives atan2(10, 10) =
            // 0.785 rad, or 45°, so the plane banks 45°, under the 60° cap.
            float yawAngle = Mathf.Atan2(local.x, local.z);
            float climb = Mathf.Clamp(Mathf.Atan2(toTarget.y, new Vector2(toTarget.x, toTarget.z).magnitude), -maxClimbAngle * Mathf.Deg2Rad, maxClimbAngle * Mathf.Deg2Rad);
            float pitchAngle = Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f));
            float rollAngle = Mathf.Asin(Mathf.Clamp(-transform.right.y, -1f, 1f));
            float desiredRoll = Mathf.Clamp(yawAngle, -maxRollAngle * Mathf.Deg2Rad, maxRollAngle * Mathf.Deg2Rad);

            controller.Move(
                Mathf.Clamp((desiredRoll - rollAngle) * rollSensitivity, -1f, 1f),
                Mathf.Clamp((climb - pitchAngle) * pitchSensitivity, -1f, 1f),
                Mathf.Clamp(yawAngle * yawSensitivity, -1f, 1f),
                // slow down while the target is behind, to turn tighter
                local.z > 0f ? 1f : 0f);
        }
    }
}

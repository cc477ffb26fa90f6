/*
 * Turns a two-part mount toward a target point at a fixed angular speed. TargetChanged caches the
 * direction from transform to the target. Update, called once per frame by its owner, turns
 * horizontalRotator about horizontalRotationAxis until horizontalAxis lines up with the flattened
 * direction, and turns verticalRotator about verticalRotationAxis until verticalAxis lines up with
 * the full direction. FinishedRotation tells whether the last Update found both parts aligned
 * within rotationAccuracy.
 */
using UnityEngine;

public class TwoChildAxisRotator
{
    /// <summary>
    /// Degrees per second, because each frame's step of speed times deltaTime is passed to
    /// Quaternion.AngleAxis.
    /// </summary>
    float rotationSpeed = 1;
    /// <summary>
    /// Dead zone: angle errors between minus and plus this value count as aligned.
    /// </summary>
    float rotationAccuracy = 0.1f;

    public bool rotateHorizontal = true;
    public bool rotateVertical = true;

    public float verticalRotationSpeedMultiplier = 1f;

    Transform transform;

    Transform horizontalRotator;
    Vector3 horizontalAxis;
    Vector3 horizontalRotationAxis;
    public Vector3 horizontalDetectionAxis;

    Transform verticalRotator;
    Vector3 verticalAxis;
    Vector3 verticalRotationAxis;
    Vector3 verticalDetectionAxis;

    Vector3 currentTargetPos;
    Vector3 currentDir;
    Vector3 currentNormDir;
    Vector3 currentHDir;
    Vector3 currentNormHDir;

    bool finishedRotation;

    public bool FinishedRotation
    {
        get
        {
            return finishedRotation;
        }
    }

    public bool useVerticalAngleLimit;
    public Vector2 verticalAngleLimit;

    public TwoChildAxisRotator(Transform transform, Transform horizontalRotator, Vector3 horizontalAxis, Vector3 horizontalRotationAxis, Vector3 horizontalDetectionAxis, Transform verticalRotator, Vector3 verticalAxis, Vector3 verticalRotationAxis, Vector3 verticalDetectionAxis, float rotationSpeed, float rotationAccuracy = 0.1f)
    {
        this.transform = transform;
        this.horizontalRotator = horizontalRotator;
        this.horizontalAxis = horizontalAxis;
        this.horizontalRotationAxis = horizontalRotationAxis;
        this.horizontalDetectionAxis = horizontalDetectionAxis;
        this.verticalRotator = verticalRotator;
        this.verticalAxis = verticalAxis;
        this.verticalRotationAxis = verticalRotationAxis;
        this.verticalDetectionAxis = verticalDetectionAxis;
        this.rotationSpeed = rotationSpeed;
        this.rotationAccuracy = rotationAccuracy;
    }

    public void TargetChanged(Vector3 targetPos)
    {
        // Skips the recalculation when neither the target nor the owner's offset to it has
        // changed.
        if (currentTargetPos == targetPos && currentDir == targetPos - transform.position)
        {
            return;
        }

        currentTargetPos = targetPos;
        currentDir = targetPos - transform.position;
        currentNormDir = currentDir.normalized;
        currentHDir = currentDir;
        // Zeroing y leaves the level direction that the horizontal part aims along.
        currentHDir.y = 0;
        currentNormHDir = currentHDir.normalized;
    }

    public void Update()
    {
        // Starts true and is cleared by any part that still has to turn, so it stays true only
        // when both parts are aligned or switched off.
        finishedRotation = true;

        if (rotateHorizontal)
        {
            float a = Vector3.SignedAngle(currentNormHDir, horizontalRotator.TransformDirection(horizontalAxis), horizontalRotator.TransformDirection(horizontalDetectionAxis));
            if (a < -rotationAccuracy || a > rotationAccuracy)
            {
                // Step size: at 90 degrees per second and 60 frames per second this is 1.5
                // degrees, with the sign of the error.
                float x = Mathf.Sign(a) * Time.deltaTime * rotationSpeed;

                x = LimitDelta(x, a);

                horizontalRotator.localRotation *= Quaternion.AngleAxis(x, horizontalRotationAxis);
                finishedRotation = false;
            }
        }


        if (rotateVertical)
        {
            Vector3 verticalDir = verticalRotator.TransformDirection(verticalAxis);
            float a = Math3D.SignedAngleAroundAxis(currentNormDir, verticalDir, verticalRotator.TransformDirection(verticalDetectionAxis));
            if (a < -rotationAccuracy || a > rotationAccuracy)
            {
                float x = Mathf.Sign(a) * Time.deltaTime * (rotationSpeed * verticalRotationSpeedMultiplier);

                x = LimitDelta(x, a);

                verticalRotator.localRotation *= Quaternion.AngleAxis(x, verticalRotationAxis);
                finishedRotation = false;
            }
        }
    }

    /// <summary>
    /// Caps the step at the remaining angle so a part never turns past alignment. Example: angle
    /// 0.5 and delta 0.8 give angle minus delta -0.3, so 0.5 is returned; angle 10 and delta 1.5
    /// return 1.5.
    /// </summary>
    float LimitDelta(float delta, float angle)
    {
        if (angle < 0 && angle - delta > 0)
        {
            return angle;
        }
        if (angle > 0 && angle - delta < 0)
        {
            return angle;
        }
        return delta;
    }

    /// <summary>
    /// Gizmos draw only when called from a gizmo callback such as OnDrawGizmos. The lines show the
    /// vertical part's aim axis in red, the target direction in green and the detection axis in
    /// blue.
    /// </summary>
    public void DrawGizmos()
    {
        //visualization
        Vector3 rotatorPos = verticalRotator.position;
        Vector3 axisDir = verticalRotator.TransformDirection(verticalAxis);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(rotatorPos, rotatorPos + axisDir);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(rotatorPos, rotatorPos + currentNormDir);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(rotatorPos, rotatorPos + verticalRotator.TransformDirection(verticalDetectionAxis));
    }
}

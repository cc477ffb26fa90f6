/*
 * Turns a transform toward a target point around one chosen axis at a roughly constant angular
 * speed, holding the other two axes at fixed default angles. TargetChanged captures the start
 * angle and the look angle for the new target, then resets progress. Update, called by the owner
 * each frame, advances progress and applies the interpolated angle.
 */
using UnityEngine;

public class ChildTargetRotator
{
    private Transform transform;
    private float rotationSpeed;
    private Vector3 defaultRotation;
    private Axis axis;
    private float startRot;
    private float targetRot;
    private float currentRotationProgress;
    private float currentRotationSpeed;
    private Vector3 currentTargetPos;
    public float Progress => currentRotationProgress;
    public ChildTargetRotator(Transform transform, float rotationSpeed, Vector3 defaultRotation, Axis axis)
    {
        this.transform = transform;
        this.rotationSpeed = rotationSpeed;
        this.defaultRotation = defaultRotation;
        this.axis = axis;
    }
    public void TargetChanged(Vector3 targetPos, bool forceUpdate = false)
    {
        if (targetPos == currentTargetPos && !forceUpdate)
        {
            return;
        }
        currentTargetPos = targetPos;

        Quaternion r = Quaternion.LookRotation(targetPos - transform.position);

        switch (axis)
        {
            case Axis.X:
                startRot = transform.eulerAngles.x;
                targetRot = r.eulerAngles.x;
                break;
            case Axis.Y:
                startRot = transform.eulerAngles.y;
                targetRot = r.eulerAngles.y;
                break;
            case Axis.Z:
                startRot = transform.eulerAngles.z;
                targetRot = r.eulerAngles.z;
                break;
        }
        currentRotationProgress = 0;
        // Speed divided by the angle to cover gives progress per second. For example, 90 degrees
        // per second over a 45 degree turn gives 2, so the turn takes half a second.
        currentRotationSpeed = rotationSpeed / Mathp.Abs(Mathf.DeltaAngle(startRot, targetRot));
    }

    public void Update()
    {
        // Update keeps writing the rotation after progress reaches 1, so it also keeps enforcing
        // the default angles on the other axes.
        if (currentRotationProgress < 1)
        {
            currentRotationProgress += Time.deltaTime * currentRotationSpeed;
        }
        float rot = Mathp.LerpAngle(startRot, targetRot, currentRotationProgress);
        switch (axis)
        {
            case Axis.X:
                transform.rotation = Quaternion.Euler(rot, defaultRotation.y, defaultRotation.z);
                break;
            case Axis.Y:
                transform.rotation = Quaternion.Euler(defaultRotation.x, rot, defaultRotation.z);
                break;
            case Axis.Z:
                transform.rotation = Quaternion.Euler(defaultRotation.x, defaultRotation.y, rot);
                break;
        }
    }

    public enum Axis
    {
        X, Y, Z
    }
}

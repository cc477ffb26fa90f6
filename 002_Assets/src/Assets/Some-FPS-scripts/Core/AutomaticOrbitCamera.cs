/*
 * Each late frame advances an angle in degrees and places the camera behind and above the offset
 * target point, rotated about the vertical axis.
 */
using UnityEngine;

// Circles the camera slowly around a target, looking at it.
public class AutomaticOrbitCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 targetOffset = Vector3.up;
    public float distance = 8f;
    public float height = 2f;
    public float speed = 10f;

    private float angle;

    private void LateUpdate()
    {
        if (target == null)
            return;

        // At speed 10, one full circle takes 36 seconds.
        angle += speed * Time.deltaTime;
        Vector3 center = target.position + targetOffset;
        transform.position = center + Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, height, -distance);
        transform.LookAt(center);
    }
}

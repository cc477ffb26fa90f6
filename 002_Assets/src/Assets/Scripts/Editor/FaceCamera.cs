using UnityEngine;

// Turns the object towards the main camera; inverse turns its back to it (text), ignoreHeight keeps it upright.
public class FaceCamera : MonoBehaviour
{
    public bool inverse;
    public bool ignoreHeight;

    private void LateUpdate()
    {
        Camera cam = Camera.main;
        if (cam == null)
            return;

        Vector3 direction = cam.transform.position - transform.position;
        if (ignoreHeight)
            direction.y = 0f;
        if (inverse)
            direction = -direction;
        if (direction.sqrMagnitude > 0f)
            transform.rotation = Quaternion.LookRotation(direction);
    }
}

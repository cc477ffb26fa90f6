/*
 * Keeps an object facing the same way as the main camera, which is cached once in Awake. It copies
 * the camera's forward axis rather than pointing at the camera's position.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{

    Transform cameraTransform;

    private void Awake()
    {
        cameraTransform = Camera.main.transform;
    }

    private void Update()
    {
        // Skips while the cached transform reports null, such as after the camera object is
        // destroyed.
        if(cameraTransform == null)
        {
            return;
        }

        transform.rotation = Quaternion.LookRotation(cameraTransform.forward);
    }
}

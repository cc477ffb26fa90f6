/*
 * Adds two sine sways to the starting rotation: pitch moves at 0.7 of the yaw's rate and with half
 * its amplitude.
 */
using UnityEngine;

// Gently sways the main menu camera around its start rotation.
public class MainMenuCameraAnimation : MonoBehaviour
{
    public float amplitude = 2f;
    public float speed = 0.2f;

    private Quaternion startRotation;
    private float time;

    private void Start()
    {
        startRotation = transform.localRotation;
    }

    private void Update()
    {
        // Speed 0.2 gives a yaw period of about 31 seconds.
        time += Time.deltaTime * speed;
        transform.localRotation = startRotation * Quaternion.Euler(Mathf.Sin(time * 0.7f) * amplitude * 0.5f, Mathf.Sin(time) * amplitude, 0f);
    }
}

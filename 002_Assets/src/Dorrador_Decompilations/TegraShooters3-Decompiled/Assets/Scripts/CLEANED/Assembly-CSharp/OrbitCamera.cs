/*
 * Orbits the camera around a target: the vertical axis sets pitch, the horizontal axis sets yaw,
 * and the scroll wheel sets distance. An optional slider shares the distance with the scroll
 * wheel. The slider's listener writes the distance, and LateUpdate writes it back to the slider
 * each frame. Input is ignored while an input field is selected, and SkipOneFrame skips exactly
 * one update.
 */
using UnityEngine;

public class OrbitCamera : MonoBehaviour
{
    public Transform target;

    public float minDistance = 1f;

    public float maxDistance = 15f;

    public float distance = 8f;

    public UnityEngine.UI.Slider controlSlider;

    private bool skipFrame;

    private void Awake()
    {
        if (controlSlider != null)
        {
            controlSlider.minValue = minDistance;
            controlSlider.maxValue = maxDistance;
            controlSlider.value = distance;
            controlSlider.onValueChanged.AddListener(delegate
            {
                distance = controlSlider.value;
            });
        }
    }

    private void LateUpdate()
    {
        // Stops typing in a text field from also rotating the camera.
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null)
        {
            return;
        }
        if (skipFrame)
        {
            skipFrame = false;
            return;
        }
        Vector3 eulerAngles = base.gameObject.transform.rotation.eulerAngles;
        float verticalInput = Input.GetAxis("Vertical");
        float horizontalInput = 0f - Input.GetAxis("Horizontal");
        // Turn rate grows with distance; at distance 8, a full axis input gives 80 degrees of
        // pitch per second.
        eulerAngles.x += verticalInput * 10f * distance * Time.deltaTime;
        // Pitch is held between 15 and 75 degrees.
        eulerAngles.x = Mathp.Clamp(eulerAngles.x, 15f, 75f);
        eulerAngles.y += horizontalInput * 15f * distance * Time.deltaTime;
        Quaternion quaternion = Quaternion.Euler(eulerAngles);
        distance = Mathp.Lerp(distance, distance - Input.GetAxis("Mouse ScrollWheel") * 10f, Time.deltaTime * 15f);
        distance = Mathp.Clamp(distance, minDistance, maxDistance);
        if (controlSlider != null)
        {
            controlSlider.value = distance;
        }
        // Puts the camera distance units back along its rotated view direction from a point 1.5
        // units above the target.
        base.gameObject.transform.position = quaternion * new Vector3(0f, 0f, 0f - distance) + (target.position + Vector3.up * 1.5f);
        base.gameObject.transform.rotation = quaternion;
    }

    public void SkipOneFrame()
    {
        skipFrame = true;
    }
}

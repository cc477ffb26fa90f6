using UnityEngine;

// Free spectator camera: the move keys fly it, the right mouse button turns it, both smoothed.
public class SmoothFlyCamera : MonoBehaviour
{
	public static SmoothFlyCamera Instance { get; private set; }

	public float moveSpeed = 15f;
	public float smoothing = 8f;
	// Move by real time, also while the game's time is slowed or stopped
	public bool useUnscaledInput;

	private Transform t;
	private Vector3 targetPosition;
	private float pitch, yaw;

	private void Awake()
	{
		Instance = this;
		t = base.gameObject.transform;
		SetRotation(t.rotation);
	}

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	// Turns the camera at once, and takes its current position as the one to hold
	public void SetRotation(Quaternion rotation)
	{
		Vector3 euler = rotation.eulerAngles;
		pitch = euler.x > 180f ? euler.x - 360f : euler.x;
		yaw = euler.y;
		t.rotation = rotation;
		targetPosition = t.position;
	}

	public bool LockCursor()
	{
		return Input.GetKey(KeyCode.Mouse1);
	}

	private void LateUpdate()
	{
		if (PauseMenu.Instance != null && PauseMenu.Instance.isActive)
			return;

		float dt = useUnscaledInput ? Time.unscaledDeltaTime : Time.deltaTime;
		if (Input.GetKey(KeyCode.Mouse1))
		{
			yaw += Input.GetAxis("Mouse X") * Settings.mouseSensitivity;
			pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * Settings.mouseSensitivity * (Settings.invertMouse ? -1f : 1f), -90f, 90f);
		}
		float speed = moveSpeed;
		if (Input.GetKey(KeyCode.LeftShift))
			speed *= 5f;
		else if (Input.GetKey(KeyCode.LeftControl))
			speed *= 0.5f;
		float up = (Input.GetKey(KeyCode.E) ? 1f : 0f) - (Input.GetKey(KeyCode.Q) ? 1f : 0f);

		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
		targetPosition += rotation * new Vector3(Input.GetAxisRaw("Horizontal"), up, Input.GetAxisRaw("Vertical")) * speed * dt;
		float s = Mathf.Clamp01(dt * smoothing);
		t.position = Vector3.Lerp(t.position, targetPosition, s);
		t.rotation = Quaternion.Slerp(t.rotation, rotation, s);
	}
}

/*
 * Moves a top-down strategy camera each frame from keyboard, middle mouse and scroll input. Pan
 * follows the camera's heading flattened onto the ground. Middle mouse orbits around a ground
 * point picked only while no pan keys are held. Scroll sets a target height that the camera eases
 * toward, and the pitch follows that height. The result is kept inside a square area. Input is
 * ignored while the pause menu is open or a text field has focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RTSCamera : MonoBehaviour
{
	private Transform t;

	private float movementSpeed = 25f;

	private float rotationSpeed = 15f;

	private float targetHeight;

	private Vector2 heightRange = new Vector2(3f, 50f);

	/// <summary>
	/// Pitch by normalized height: 1 degree at the bottom, rising to 29 degrees at 30% of the range
	/// and flat above that.
	/// </summary>
	private AnimationCurve targetXRotation = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.3f, 29f), new Keyframe(1f, 29f));

	private Vector3 rotatePoint;

	private static RTSCamera instance;

	private InputField selectedInputField;

	public static RTSCamera Instance => instance;

	private void Awake()
	{
		instance = this;
		base.gameObject.GetComponent<UnityEngine.Camera>().fieldOfView = Settings.defaultFov;
	}

	private void Start()
	{
		t = base.gameObject.transform;
		targetHeight = t.position.y;
	}

	private void LateUpdate()
	{
		if (PauseMenu.Instance != null && PauseMenu.Instance.isActive)
		{
			return;
		}
		// A focused input field takes the keys, so typing does not also pan the camera.
		if (EventSystem.current.currentSelectedGameObject != null)
		{
			selectedInputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
			if (selectedInputField != null)
			{
				if (selectedInputField.isFocused)
				{
					return;
				}
				selectedInputField = null;
			}
		}
		float horizontal = Input.GetAxis("Horizontal");
		float vertical = Input.GetAxis("Vertical");
		Vector3 forward = t.forward;
		forward.y = 0f;
		forward.Normalize();
		Vector3 right = t.right;
		right.y = 0f;
		right.Normalize();
		// The per-frame step is fixed at 25 × 0.0166666675 ≈ 0.42 units rather than scaled by
		// frame time; sprint doubles it and crouch halves it.
		Vector3 forwardMove = forward * vertical * 0.0166666675f * movementSpeed;
		Vector3 sideMove = right * horizontal * 0.0166666675f * movementSpeed;
		if (Input.GetKey(InputControls.Current.sprintKey.code))
		{
			forwardMove *= 2f;
			sideMove *= 2f;
		}
		if (Input.GetKey(InputControls.Current.crouchKey.code))
		{
			forwardMove *= 0.5f;
			sideMove *= 0.5f;
		}
		t.position += forwardMove;
		t.position += sideMove;
		bool canRotate = false;
		if (horizontal == 0f && vertical == 0f)
		{
			canRotate = true;
		}
		else
		{
			// Zero doubles as "no pivot", so any panning cancels orbiting until the button is
			// pressed again while standing still.
			rotatePoint = Vector3.zero;
		}
		if (Input.GetKeyDown(KeyCode.Mouse2))
		{
			if (canRotate)
			{
				// A ray through the screen's horizontal centre at the mouse height is cast onto
				// the ground plane y = 0 to find the pivot.
				Plane plane = new Plane(Vector3.zero, new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 1f));
				Ray ray = UnityEngine.Camera.main.ScreenPointToRay(new Vector3((float)Screen.width * 0.5f, Input.mousePosition.y, 0f));
				float enter = 0f;
				if (plane.Raycast(ray, out enter))
				{
					rotatePoint = ray.GetPoint(enter);
				}
			}
		}
		if (Input.GetKey(KeyCode.Mouse2) && canRotate && rotatePoint != Vector3.zero)
		{
			t.RotateAround(rotatePoint, Vector3.up, Input.GetAxis("Mouse X") * Settings.mouseSensitivity * 0.0166666675f * rotationSpeed);
		}
		float scroll = -Input.GetAxis("Mouse ScrollWheel");
		if (scroll != 0f)
		{
			float currentHeight = t.position.y;
			// Scroll is negated so scrolling up lowers the camera: from height 20, an axis value
			// of 0.1 gives a target of 15, clamped to 3..50.
			targetHeight = currentHeight + scroll * 50f;
			targetHeight = Mathp.Clamp(targetHeight, heightRange.x, heightRange.y);
		}
		// Both height and pitch ease toward their targets by a fraction of deltaTime × 5 each
		// frame.
		t.position = new Vector3(t.position.x, Mathf.Lerp(t.position.y, targetHeight, Time.deltaTime * 5f), t.position.z);
		t.rotation = Quaternion.Lerp(t.rotation, Quaternion.Euler(targetXRotation.Evaluate(Mathp.Map(targetHeight, heightRange.x, heightRange.y, 0f, 1f, true)), t.eulerAngles.y, t.eulerAngles.z), Time.deltaTime * 5f);
		// Each axis is then clamped independently to the range −50..650.
		if (t.position.x <= -50f)
		{
			t.position = new Vector3(-50f, t.position.y, t.position.z);
		}
		if (t.position.z <= -50f)
		{
			t.position = new Vector3(t.position.x, t.position.y, -50f);
		}
		if (t.position.x >= 650f)
		{
			t.position = new Vector3(650f, t.position.y, t.position.z);
		}
		if (t.position.z >= 650f)
		{
			t.position = new Vector3(t.position.x, t.position.y, 650f);
		}
	}

	/// <summary>
	/// True while the middle mouse button is held.
	/// </summary>
	public bool LockCursor()
	{
		return Input.GetKey(KeyCode.Mouse2);
	}
}

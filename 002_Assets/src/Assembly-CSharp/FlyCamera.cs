/*
 * Free-flight camera driven by mouse and keyboard, paused while AsyncLoadingProcess is set.
 * Holding the right mouse button changes yaw and pitch, which are rebuilt into the rotation every
 * frame. The Vertical and Horizontal axes, plus Y and X, move it along its own axes.
 */
using System;
using UnityEngine;

public class FlyCamera : MonoBehaviour
{
	public bool AsyncLoadingProcess
	{
		get
		{
			return this.asyncLoadingProcess;
		}
		set
		{
			this.asyncLoadingProcess = value;
		}
	}

	private void Start()
	{
		base.gameObject.GetComponent<Camera>().farClipPlane = 1600f;
	}

	private void Update()
	{
		if (!this.asyncLoadingProcess)
		{
			if (Input.GetKey(KeyCode.Mouse1))
			{
				// Steps use a fixed 1/60 instead of Time.deltaTime, so movement per frame is
				// constant and real speed follows the frame rate.
				this.rotX += Input.GetAxis("Mouse X") * (18f * Settings.mouseSensitivity) * 0.016666668f;
				this.rotY += Input.GetAxis("Mouse Y") * (18f * Settings.mouseSensitivity) * 0.016666668f;
				// Pitch is clamped to straight up or straight down so the view cannot flip over.
				this.rotY = Mathf.Clamp(this.rotY, -90f, 90f);
			}
			base.gameObject.transform.localRotation = Quaternion.AngleAxis(this.rotX, Vector3.up);
			// Yaw is applied first around world up, then pitch around the local left axis.
			base.gameObject.transform.localRotation *= Quaternion.AngleAxis(this.rotY, Vector3.left);
			float num = 10f;
			// Shift takes precedence over Ctrl: at 60 fps the speed is 10 units per second, 50
			// with Shift and 5 with Ctrl.
			if (Input.GetKey(KeyCode.LeftShift))
			{
				num *= 5f;
			}
			else if (Input.GetKey(KeyCode.LeftControl))
			{
				num *= 0.5f;
			}
			base.gameObject.transform.position += base.gameObject.transform.forward * num * Input.GetAxisRaw("Vertical") * 0.016666668f;
			base.gameObject.transform.position += base.gameObject.transform.right * num * Input.GetAxisRaw("Horizontal") * 0.016666668f;
			if (Input.GetKey(KeyCode.Y))
			{
				// Y and X climb or sink at half the move speed.
				base.gameObject.transform.position += base.gameObject.transform.up * (num * 0.5f) * 0.016666668f;
			}
			if (Input.GetKey(KeyCode.X))
			{
				base.gameObject.transform.position -= base.gameObject.transform.up * (num * 0.5f) * 0.016666668f;
			}
		}
	}

	private const float cameraSensitivity = 18f;

	private const float climSpeed = 4f;

	private const float normalMoveSpeed = 10f;

	private const float slowMoveFactor = 0.5f;

	private const float fastMoveFactor = 5f;

	private const float targetDeltaTime = 0.016666668f;

	[NonSerialized]
	public float rotX;

	[NonSerialized]
	public float rotY;

	private bool asyncLoadingProcess;
}

using UnityEngine;

/// <summary>
/// Camera rig for a vehicle. Vehicle enables it only when the vehicle is player controlled.
/// </summary>
public class VehicleCameraTarget : MonoBehaviour
{
	public Transform rotationTransform;
	public Vector3 targetPos;
	public Vector3 targetRot;

	public Transform firstPersonTransform;
	public Vector3 firstPersonRot = new Vector3(0, -1, 0);
	private Camera cam;

	private void Start()
	{
		cam = Camera.main;
		ViewChangeSetup();
	}

	/// <summary>
	/// LateUpdate runs after all Update calls, so the first-person camera follows this frame's
	/// final pose.
	/// </summary>
	private void LateUpdate()
	{
		if (GameManager.IsCustomBattleEditor)
			return;
		
		//if aiming key is pressed, change FOV to zoomed in FOV 
		//otherwise change it to normal
		if (Input.GetKey(InputControls.Current.aimKey.code) && CameraTarget.Instance.FirstPerson)
		{
			// The field of view eases toward 30 while aiming in first person and toward 60
			// otherwise, at a rate of 15 × deltaTime.
			cam.fieldOfView = Mathp.Lerp(cam.fieldOfView, 30, Time.deltaTime * 15f);
		}
		else
		{
			cam.fieldOfView = Mathp.Lerp(cam.fieldOfView, 60, Time.deltaTime * 15f);
		}

		//if key to switch view is pressed, switch view
		if (Input.GetKeyDown(InputControls.Current.changeViewKey.code))
		{
			ChangeView();
		}

		//if no main camera target, return
		if (CameraTarget.Instance == null)
			return;

		//if player has switched to first person, follow first person transform
		if(CameraTarget.Instance.FirstPerson)
		{
			cam.transform.position = firstPersonTransform.position;
			cam.transform.rotation = Quaternion.LookRotation(firstPersonTransform.TransformDirection(firstPersonRot));
		}
	}

	public void ChangeView()
	{
		//boolean for first person and update camera setup
		CameraTarget.Instance.FirstPerson = !CameraTarget.Instance.FirstPerson;
		ViewChangeSetup();
	}

	public void ViewChangeSetup()
	{
		//if main camera doesn't exist, return
		if (CameraTarget.Instance == null)
			return;

		//if local camera doesn't exist, set it to the main camera
		if (cam == null)
			cam = Camera.main;

		//if player is in 3rd person mode, change settings to 3rd person else 1st person settings
		if (!CameraTarget.Instance.FirstPerson)
		{
			// In third person the camera is parented so it follows the vehicle. In first person it
			// is unparented and placed by LateUpdate.
			cam.transform.SetParent(rotationTransform);
			cam.transform.localPosition = targetPos;
			cam.transform.localRotation = Quaternion.Euler(targetRot);
		}
		else
		{
			cam.transform.SetParent(null);
		}

	}

	private void OnDestroy()
	{
		//if local camera exists and camera has a parent, unset camera's parent
		if (cam != null && cam.transform.parent != null)
			cam.transform.SetParent(null);
	}

	/// <summary>
	/// Unparents the camera so it is not left attached to a disabled vehicle.
	/// </summary>
	private void OnDisable()
	{
		//if local camera exists and camera has a parent, unset camera's parent
		if (cam != null && cam.transform.parent != null)
			cam.transform.SetParent(null);
	}
}

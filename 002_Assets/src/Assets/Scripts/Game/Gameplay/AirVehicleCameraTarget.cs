/*
 * Drives the main camera for an air vehicle. Each LateUpdate, third-person view places it at an
 * offset in the vehicle's local frame, and the change-view key toggles first person through
 * CameraTarget. When this component is disabled or destroyed, the camera is unparented.
 */
using UnityEngine;

public class AirVehicleCameraTarget : MonoBehaviour
{
	[Header("First Person")]
	public Transform firstPersonTransform;
	public Vector3 firstPersonDirection = new Vector3(0, 0, 1);

	[Header("Third Person")]
	public Vector3 positionOffset;
	public Vector3 rotationOffset;
    /// <summary>
    /// When true, height comes from the unrotated offset plus half the rotated one: an offset y of
    /// 5 whose rotated y is 3 gives 6.5.
    /// </summary>
    public bool ignoreYAxis;
	private Transform cameraTransform;

    private void Start()
    {
        cameraTransform = Camera.main.transform;
    }

    private void LateUpdate()
	{
		if (GameManager.IsCustomBattleEditor)
		{
			return;
		}

		if (CameraTarget.Instance == null)
		{
			return;
		}

		if (Input.GetKeyDown(InputControls.Current.changeViewKey.code))
		{
			ChangeView();
		}

		if (!CameraTarget.Instance.FirstPerson)
		{
            if (!ignoreYAxis)
            {
				cameraTransform.position = transform.position + transform.TransformDirection(positionOffset);
				cameraTransform.rotation = Quaternion.LookRotation(transform.forward, transform.up);
				cameraTransform.rotation *= Quaternion.Euler(rotationOffset);
			}
            else
            {
                var position = transform.TransformDirection(positionOffset);
                var yOffset = position.y;
                position.y = 0;

                position.y += positionOffset.y;
                cameraTransform.position = transform.position + position;
                cameraTransform.rotation = Quaternion.LookRotation(transform.forward, transform.up);
                cameraTransform.rotation *= Quaternion.Euler(rotationOffset);

                cameraTransform.position += Vector3.up * yOffset * 0.5f;
            }
        }
	}

	public void ChangeView()
	{
		CameraTarget.Instance.FirstPerson = !CameraTarget.Instance.FirstPerson;
		ViewChangeSetup();
	}

	private void ViewChangeSetup()
	{
		if(CameraTarget.Instance == null)
		{
			return;
		}

		if (CameraTarget.Instance.FirstPerson)
		{		
			CameraTarget.Instance.SetCameraToFirstPerson();
		}
		else
		{
			// Third person moves the camera by hand, so it is detached from any parent first.
			cameraTransform.transform.SetParent(null);

			cameraTransform.position = transform.position + transform.TransformDirection(positionOffset);
			cameraTransform.rotation = Quaternion.LookRotation(transform.forward, transform.up);
		}
	}

	private void OnDestroy()
	{
		ReleaseCamera();
	}

	private void OnDisable()
	{
		ReleaseCamera();
	}

	/// <summary>
	/// Unparenting keeps the camera alive when the vehicle object is destroyed, since Unity
	/// destroys children with their parent.
	/// </summary>
	private void ReleaseCamera()
	{
		if (cameraTransform != null)
		{
			cameraTransform.SetParent(null);
		}
	}
}

/*
 * Each frame, keeps the rain effect at a fixed rotation and at a fixed offset from the main
 * camera.
 */
using UnityEngine;

public class RainEffectController : MonoBehaviour
{
	public Vector3 targetRot;

	public Vector3 localPos;

	private Quaternion rot;

	private UnityEngine.Camera mainCamera;

	private void Awake()
	{
		rot = Quaternion.Euler(targetRot);
	}

	private void Update()
	{
		if (mainCamera == null)
		{
			mainCamera = UnityEngine.Camera.main;
		}
		base.transform.rotation = rot;
		base.transform.position = mainCamera.transform.position + localPos;
	}
}

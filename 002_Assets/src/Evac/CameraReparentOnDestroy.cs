/*
 * On destroy, moves the first active Camera found here or below to the scene root.
 */
using UnityEngine;

public class CameraReparentOnDestroy : MonoBehaviour
{
    private void OnDestroy()
    {
        Camera mainCamera = gameObject.GetComponentInChildren<Camera>();
        if (mainCamera != null) { mainCamera.transform.SetParent(null); }
    }
}

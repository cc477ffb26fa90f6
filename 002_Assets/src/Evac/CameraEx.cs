using UnityEngine;

public static class CameraEx
{
    //Set camera on object bounds
	public static void FocusOnObject(this Camera cam, GameObject obj, Vector3 lookDir, float distance = 1)
    {
        if (obj == null) { return; }

        //Set camera rotation to identity before calculation
        cam.transform.rotation = Quaternion.identity;

        //Preset bounds values
        Bounds bounds = new Bounds(obj.transform.position, new Vector3(0.01f, 0.01f, 0.01f));
        // The first counted renderer replaces the 0.01 seed box, so the pivot is not forced inside
        // the bounds. If no renderer qualifies, the seed box at the pivot is framed.
        bool hasBounds = false;

        //Get stats of all renderers
        foreach (var rend in obj.GetComponentsInChildren<Renderer>())
        {
            //Skip disabled renderer
            if (!rend.enabled || !rend.gameObject.activeInHierarchy || rend is LineRenderer || rend is TrailRenderer || rend is ParticleSystemRenderer) { continue; }

            bool originalState = false;

            //Force Update SkinnedMeshRenderer
            if (rend is SkinnedMeshRenderer) {
                // The value is forced on only while the bounds are read, then restored, so the
                // renderer's own setting is unchanged after the call.
                originalState = ((SkinnedMeshRenderer)rend).updateWhenOffscreen;
                ((SkinnedMeshRenderer)rend).updateWhenOffscreen = true;
            }

            if (!hasBounds) {
                bounds = rend.bounds;
                hasBounds = true;

            } else {
                bounds.Encapsulate(rend.bounds);
            }

            //Restore SkinnedMeshRenderer
            if (rend is SkinnedMeshRenderer) {
                ((SkinnedMeshRenderer)rend).updateWhenOffscreen = originalState;
            }
        }

        //Get final size and final distance
        Vector3 size = bounds.size;
        // Half the bounds diagonal divided by the tangent of half the vertical FOV. For a diagonal
        // of 2 and an FOV of 60, that is 1 / 0.577 ≈ 1.73, then scaled by distance.
        float offset = size.magnitude * 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;

        //Set camera position and adjust
        cam.transform.position = bounds.center + (cam.transform.TransformVector(lookDir).normalized * offset);
        cam.transform.LookAt(bounds.center);
    }
}

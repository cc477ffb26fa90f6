/*
 * Pushes any rigidbody that stays inside this trigger upward with a force built from
 * liquidDensity, the collider's bounding-box size and a depth value, and sets that body's drag and
 * angular drag.
 */
using UnityEngine;

public class LegacyWater : MonoBehaviour
{
    Vector3 up;
    public float liquidDensity = 2;

    void Awake()
    {
        up = new Vector3(0, 1, 0);

    }

    void OnTriggerStay(Collider col)
    {
        if(col.attachedRigidbody == null)
        {
            return;
        }

        // calculate how far the object is immersed in the liquid
        float depth = Mathp.Clamp(col.attachedRigidbody.position.y - -0.2f, -100f, 0f);
        col.attachedRigidbody.AddForce(calcForce(depth, col.bounds.size));

        col.attachedRigidbody.drag = 1;
        col.attachedRigidbody.angularDrag = 0.3f;
    }

    /// <summary>
    /// Gravity 9.81 times density times the product of the three bound sizes and the depth, along
    /// the up vector set in Awake.
    /// </summary>
    Vector3 calcForce(float depth, Vector3 size)
    {
        float volume = size.x * size.y * size.z * Mathp.Abs(depth);
        return Mathp.MultiplyVector3(up, 9.81f * liquidDensity * volume);
    }
}

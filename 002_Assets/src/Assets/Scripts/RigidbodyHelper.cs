using UnityEngine;

/// <summary>
/// Wraps the Rigidbody on this object so that switching gravity or kinematic state keeps a
/// supported collision mode.
/// </summary>
public class RigidbodyHelper : MonoBehaviour
{
    private Rigidbody rb;

    [SerializeField]
    private CollisionDetectionMode originalCollisionDetectionMode;

    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();

        // Read only from a non-kinematic body. For a kinematic one, the serialized value stays.
        if(!rb.isKinematic)
            originalCollisionDetectionMode = rb.collisionDetectionMode;
    }

    public bool UseGravity
    {
        get
        {
            return rb.useGravity;
        }
        set
        {
            rb.useGravity = value;

            //If usegravity is being enabled, then reset the collisiondetection mode back because units cannot use continous collisiondetection mode
            if (value && rb.collisionDetectionMode != originalCollisionDetectionMode)
            {
                rb.collisionDetectionMode = originalCollisionDetectionMode;
            }
        }
    }

    public bool IsKinematic
    {
        get
        {
            return rb.isKinematic;
        }

        set
        {
            //Because kinematic rigidbodies cannot have continous collision, we set it to discrete when kinematic is being enabled.
            //Continous collision is being restored when kinematic is being disabled.
            if (value)
            {
                // Kinematic bodies support only Discrete and ContinuousSpeculative, so any
                // continuous original mode maps to ContinuousSpeculative.
                if(originalCollisionDetectionMode == CollisionDetectionMode.Discrete)
                    rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                else
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            }

            // The mode changes before isKinematic is set, so the body never becomes kinematic with
            // an unsupported mode.
            rb.isKinematic = value;
        }
    }
}

/*
 * Turns an object to face along its Rigidbody's velocity every frame and then calls the OnUpdate
 * hook for subclasses. If no Rigidbody is found, the component removes itself.
 */
using UnityEngine;

public class LookAtVelocity : MonoBehaviour
{
    protected Rigidbody rb;
    protected Transform thisTransform;

    private void Awake()
    {
        thisTransform = gameObject.transform;
        rb = gameObject.GetComponent<Rigidbody>();

        if (rb == null)
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        thisTransform.rotation = Quaternion.LookRotation(rb.velocity);

        OnUpdate();
    }

    /// <summary>
    /// Runs after the velocity rotation, so an override can add to it or replace it.
    /// </summary>
    protected virtual void OnUpdate()
    {
        
    }
}

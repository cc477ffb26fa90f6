/*
 * Pauses a particle system while its culling sphere is out of the main camera's view. When the
 * sphere comes back into view, it fast-forwards the system by the time since it last became
 * visible, at least 3 seconds. Start builds a CullingGroup with one sphere placed at the object's
 * position at that moment, and the sphere is not moved afterwards. Update counts runtime and keeps
 * the distance reference point at the object.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemCulling : MonoBehaviour
{
    public float cullingRadius = 10f;

    private ParticleSystem target;

    private CullingGroup cullingGroup;

    private Transform thisTransform;

    private float runtime;

    private void Start()
    {
        target = base.gameObject.GetComponent<ParticleSystem>();
        thisTransform = base.gameObject.transform;
        cullingGroup = new CullingGroup();
        cullingGroup.targetCamera = Camera.main;
        cullingGroup.SetBoundingSpheres(new BoundingSphere[1]
        {
            new BoundingSphere(thisTransform.position, cullingRadius)
        });
        cullingGroup.SetBoundingSphereCount(1);
        CullingGroup group = cullingGroup;
        group.onStateChanged = (CullingGroup.StateChanged)System.Delegate.Combine(group.onStateChanged, new CullingGroup.StateChanged(StateChanged));
    }

    private void Update()
    {
        cullingGroup.SetDistanceReferencePoint(thisTransform.position);
        runtime += Time.deltaTime;
    }

    private void StateChanged(CullingGroupEvent sphere)
    {
        if (sphere.isVisible)
        {
            // Runtime also counts while the system is visible: visible for 10 seconds and then
            // hidden for 5 simulates 15 seconds; a gap of 1 second still simulates 3.
            target.Simulate(Mathf.Max(runtime, 3f));
            runtime = 0f;
            target.Play();
        }
        else
        {
            target.Pause();
        }
    }

    /// <summary>
    /// Disposes the culling group when the component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (cullingGroup != null)
        {
            cullingGroup.Dispose();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(base.transform.position, cullingRadius);
    }
}

/*
 * Flies a projectile toward a target once one is given, turning it gradually with a slerp and
 * speeding it up over time. Until a SetTarget overload is called, Update does nothing.
 */
using UnityEngine;

public class StingerAARocket : MonoBehaviour
{
    private float speed = 20;
    private float rotationSpeed = 5;

    public ParticleSystem trail;
    private Transform t;
    private bool hasTarget;
    private Transform target;
    private Vector3 targetPos;

    private void Awake()
    {
        t = gameObject.transform;
    }

    /// <summary>
    /// A tracked transform is followed every frame: Update aims one unit above its position.
    /// </summary>
    public void SetTarget(Transform target)
    {
        hasTarget = true;
        this.target = target;
        trail.Play();
    }

    public void SetTarget(Vector3 position)
    {
        hasTarget = true;
        targetPos = position;
        trail.Play();
    }

    private void Update()
    {
        if (!hasTarget)
        {
            return;
        }

        // Once the tracked transform is gone, targetPos keeps the last point computed, and the
        // rocket keeps flying at that point.
        if (target != null)
        {
            targetPos = target.position + Vector3.up;
        }

        // The slerp fraction is deltaTime times rotationSpeed. Because rotationSpeed grows by 5
        // per second, turning tightens over time: it is 5 at launch and 15 after 2 seconds.
        t.rotation = Quaternion.Slerp(t.rotation, Quaternion.LookRotation(targetPos - t.position), Time.deltaTime * rotationSpeed);
        t.position += t.forward * Time.deltaTime * speed;
        // Speed grows by 15 per second, for example from 20 at launch to 50 after 2 seconds.
        speed += Time.deltaTime * 15;
        rotationSpeed += Time.deltaTime * 5;
    }
}

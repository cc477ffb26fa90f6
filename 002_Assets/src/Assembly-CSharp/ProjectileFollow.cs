/*
 * Each physics step lerps the velocity's direction towards the target by fixedDeltaTime ×
 * turnSpeed and keeps its speed; at 0.02 s and 2, that is a 0.04 lerp per step.
 */
using UnityEngine;

// Turns a flying projectile's velocity towards its target (FlakCannon).
public class ProjectileFollow : MonoBehaviour
{
	public float turnSpeed = 2f;

	[HideInInspector]
	public Transform TargetTransform;

	private Rigidbody rb;

	private void Awake()
	{
		this.rb = base.GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		if (this.TargetTransform == null || this.rb == null)
		{
			return;
		}
		Vector3 velocity = this.rb.velocity;
		Vector3 direction = (this.TargetTransform.position - base.transform.position).normalized;
		this.rb.velocity = Vector3.Lerp(velocity.normalized, direction, Time.fixedDeltaTime * this.turnSpeed).normalized * velocity.magnitude;
	}
}

/*
 * Shoot arms the shot, and until then nothing happens. Each frame it casts a ray as long as that
 * frame's travel, damages each new body along it, and at the first other surface either reflects
 * off it or, with no bounces left, destroys itself. With no such hit it moves the whole step and
 * dies once past maxDistance.
 */
using System.Collections.Generic;
using UnityEngine;

// A ray shot that flies through the bodies it hits, damaging each once, and bounces off other surfaces.
public class BouncyPenetrationRayProjectile : MonoBehaviour
{
	public float projectileSpeed = 150f;

	public int bounces = 3;

	public float maxDistance = 1000f;

	[HideInInspector]
	public Transform owner;

	private float shotDamage;

	private Vector3 shotDirection;

	private float travelled;

	private bool isShot;

	private HashSet<HealthComponent> damaged = new HashSet<HealthComponent>();

	public virtual void Shoot(float damage, Vector3 direction)
	{
		this.shotDamage = damage;
		this.shotDirection = direction.normalized;
		this.isShot = true;
	}

	private void Update()
	{
		this.OnUpdate();
	}

	protected virtual void OnUpdate()
	{
		if (!this.isShot)
		{
			return;
		}
		float step = this.projectileSpeed * Time.deltaTime;
		Vector3 position = base.transform.position;
		RaycastHit[] hits = Physics.RaycastAll(position, this.shotDirection, step);
		// RaycastAll returns hits in no set order, so sorting nearest first makes the first
		// surface met the one that stops this step.
		System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		for (int i = 0; i < hits.Length; i++)
		{
			Transform root = hits[i].transform.root;
			if (root == this.owner)
			{
				continue;
			}
			HealthComponent hc = root.GetComponent<HealthComponent>();
			if (hc != null)
			{
				if (this.damaged.Add(hc))
				{
					hc.AddDamage(this.shotDamage);
				}
				continue;
			}
			if (this.bounces-- <= 0)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			Vector3 normal = hits[i].normal;
			// Reflection about the normal: a direction of (0.71, -0.71, 0) hitting a floor with
			// normal (0, 1, 0) turns to (0.71, 0.71, 0).
			this.shotDirection = (this.shotDirection - 2f * Vector3.Dot(this.shotDirection, normal) * normal).normalized;
			base.transform.position = hits[i].point + normal * 0.01f;
			this.travelled += hits[i].distance;
			return;
		}
		base.transform.position = position + this.shotDirection * step;
		this.travelled += step;
		if (this.travelled > this.maxDistance)
		{
			Object.Destroy(base.gameObject);
		}
	}
}

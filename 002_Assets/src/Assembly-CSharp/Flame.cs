/*
 * Particle-collision damage: each hit on a unit other than the owner adds damage scaled by frame
 * time, so damagePerSecond is per second, and adds flame.
 */
using UnityEngine;

public class Flame : MonoBehaviour
{
	private void OnParticleCollision(GameObject other)
	{
		this.hc = other.transform.root.GetComponent<HealthComponent>();
		if (this.hc != null && this.hc != this.ownUnitHc)
		{
			this.hc.AddDamage(this.damagePerSecond * Time.deltaTime);
			this.hc.AddFlame(this.flame);
		}
	}

	public float damagePerSecond;

	public float flame;

	[HideInInspector]
	public HealthComponent ownUnitHc;

	private HealthComponent hc;
}

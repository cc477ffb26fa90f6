/*
 * When the attached Grenade explodes, this damages and ignites every health component found on
 * character movement colliders within flameRadius.
 */
using UnityEngine;

public class Molotov : MonoBehaviour
{
	private void Awake()
	{
		this.grenade = base.gameObject.GetComponent<Grenade>();
		this.grenade.onExplode += delegate()
		{
			this.Explode();
		};
	}

	private void Explode()
	{
		Vector3 position = base.transform.position;
		LayerMask characterMovementColliderMask = LayerMask.GetMask(new string[]
		{
			"Character_MovementCollider"
		});
		Collider[] array = Physics.OverlapSphere(position, this.flameRadius, characterMovementColliderMask);
		HealthComponent healthComponent = null;
		foreach (Collider collider in array)
		{
			if ((healthComponent = collider.GetComponent<HealthComponent>()) != null)
			{
				// Damage falls linearly with distance: flameDamage 50, radius 5 and distance 2
				// give 50 × 0.6 = 30. The flame added is always 80% of flameDamage, whatever the
				// distance.
				float num = this.flameDamage * (1f - Vector3.Distance(position, collider.transform.position) / this.flameRadius);
				healthComponent.AddFlame(this.flameDamage * 0.8f);
				healthComponent.AddDamage(num);
			}
		}
	}

	private Grenade grenade;

	public float flameRadius;

	public float flameDamage;
}

/*
 * Pooled projectile that a HealStickWeapon arms through Init. It does nothing on contact until
 * armed. When it hits anything not under the shooter's root, it returns to the pool. On a shield
 * field it triggers a hit effect and deals the heal amount as damage. On other objects it heals a
 * HealthComponent on the hit object's root.
 */
using FXV;
using UnityEngine;

public class HealStickProjectile : MonoBehaviour {
	private bool deactivated = true;
	private float healAmount;
	private ObjectPoolEx pool;
	private Transform lastOwner;
	private HealthComponent hc;

	public void Init(float healAmount, ObjectPoolEx pool, Transform lastOwner) {
		this.healAmount = healAmount;
		this.pool = pool;
		this.lastOwner = lastOwner;
		deactivated = false;
	}

	private void OnCollisionEnter(Collision col) {
		if (deactivated) {
			return;
		}
		Transform root = col.transform.root;
		// Hits on colliders under the shooter's own root are ignored, and the projectile is not
		// returned to the pool.
		if (!(root == lastOwner)) {
			if (col.collider.tag == "Weapon") {
				pool.Add(base.gameObject);
			} else if (col.collider.tag == "WeaponHelpCollider") {
				pool.Add(base.gameObject);
			} else if (col.collider.tag == "Shield") {
				pool.Add(base.gameObject);
			} else if (col.collider.tag == "ShieldField") {
				FXVShield component = col.collider.GetComponent<FXVShield>();
				component.OnHit(col.contacts[0].point);
				// Shield fields take the heal amount as damage rather than healing.
				hc = component.GetComponent<HealthComponent>();
				if (hc != null) {
					hc.AddDamage(healAmount);
				}
				pool.Add(base.gameObject);
			} else {
				// Health is looked up on the root of the hit object, not on the collider itself.
				hc = root.GetComponent<HealthComponent>();
				if (hc != null) {
					hc.Heal(healAmount);
				}
				pool.Add(base.gameObject);
			}
		}
	}
}

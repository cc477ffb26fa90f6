/*
 * Heals colliders in its trigger that are below full health, spending a healing budget set by
 * Init, which must be called first. When the budget runs out, it switches the shield effect off,
 * plays the deactivation sound and removes itself. The shield object is destroyed 1 s later and
 * the audio object 3 s later.
 */
using FXV;
using UnityEngine;

public class HealField : MonoBehaviour {
	private float healthPerSecond;
	private float healthToHeal;
	private GameObject shield;
	private AudioSource a;
	private AudioClip deactivationSound;
	private HealthComponent hc;

	public void Init(float healthPerSecond, float healthToHeal, GameObject shield, AudioSource a, AudioClip deactivationSound) {
		this.healthPerSecond = healthPerSecond;
		this.healthToHeal = healthToHeal;
		this.shield = shield;
		this.a = a;
		this.deactivationSound = deactivationSound;
	}

	private void OnTriggerStay(Collider col) {
		if (!GameManager.IsCustomBattleRuntime) {
			return;
		}
		hc = col.GetComponent<HealthComponent>();
		if (!(hc != null)) {
			return;
		}
		float num = healthPerSecond * Time.deltaTime;
		// Targets at full health are skipped and use none of the budget.
		if (!(hc.NormalizedHealth < 1f)) {
			return;
		}
		hc.Heal(num);
		healthToHeal -= num;
		hc = null;
		// With a budget of 100 at 50 per second, one target runs it out after about 2 s.
		if (!(healthToHeal <= 0f)) {
			return;
		}
		this.SuperInvoke(delegate {
			if (shield != null) {
				Object.Destroy(shield);
			}
		}, 1f);
		shield.GetComponent<FXVShield>().SetShieldActive(false);
		a.PlayOneShot(deactivationSound, 1f);
		Object.Destroy(a.gameObject, 3f);
		Object.Destroy(this);
	}
}

/*
 * In custom battle runtime, adds a child sphere trigger of the given radius that heals anything
 * with a HealthComponent inside it.
 */
using UnityEngine;

public class HealCrate : MonoBehaviour {
	public float radius = 5f;
	public float healthPerSecond = 50f;
	private HealthComponent hc;

	public void Awake() {
		if (!GameManager.IsCustomBattleRuntime) {
			return;
		}
		GameObject gameObject = new GameObject("Trigger");
		gameObject.transform.SetParent(base.gameObject.transform);
		gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
		SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
		sphereCollider.isTrigger = true;
		sphereCollider.center = new Vector3(0f, 0f, 0f);
		// The radius is read once in Awake, so later changes to the field do not resize the
		// trigger.
		sphereCollider.radius = radius;
		sphereCollider.gameObject.layer = LayerMask.NameToLayer("MovementColliderDetectionOnly");
		gameObject.layer = LayerMask.NameToLayer("SupportEquipment");
	}

	private void OnTriggerStay(Collider col) {
		hc = col.GetComponent<HealthComponent>();
		if (hc != null) {
			// Healing is spread across frames: at 50 per second and 0.02 s steps, each collider in
			// the trigger gains 1 per step.
			float amount = healthPerSecond * Time.deltaTime;
			hc.Heal(amount);
		}
	}
}

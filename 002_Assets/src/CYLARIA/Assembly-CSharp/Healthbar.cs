/*
 * World-space health bar for a HealthComponent given through Init. Each frame it eases the
 * displayed fill toward normalized health through the material property "_Fill" and turns to face
 * away from the main camera. It destroys itself once the component is gone or health drops below
 * zero.
 */
using UnityEngine;

public class Healthbar : MonoBehaviour {
	private float fill = 1f;

	private MeshRenderer mr;

	private HealthComponent hc;

	private Transform thisTransform;

	private Transform mainCamera;

	private MaterialPropertyBlock mpb;

	private void Awake() {
		mr = base.gameObject.GetComponent<MeshRenderer>();
		thisTransform = base.transform;
		mainCamera = Camera.main.transform;
		mpb = new MaterialPropertyBlock();
	}

	public void Init(HealthComponent hc) {
		this.hc = hc;
		base.transform.localScale = new Vector3(2f, 0.1f, 1f);
	}

	private void Update() {
		if (hc == null) {
			Object.Destroy(base.gameObject);
			return;
		}
		// A property block sets the fill per renderer without creating a material copy.
		mr.GetPropertyBlock(mpb);
		// The blend factor of deltaTime × 7 is about 0.12 at 60 frames per second, so the bar
		// trails health changes rather than jumping.
		fill = Mathp.Lerp(fill, hc.NormalizedHealth, Time.deltaTime * 7f);
		mpb.SetFloat("_Fill", fill);
		mr.SetPropertyBlock(mpb);
		if (hc.Health < 0f) {
			Object.Destroy(base.gameObject);
		}
		Vector3 normalized = (thisTransform.position - mainCamera.position).normalized;
		thisTransform.rotation = Quaternion.LookRotation(normalized);
	}
}

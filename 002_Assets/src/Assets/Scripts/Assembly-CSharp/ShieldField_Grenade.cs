/*
 * Deploys a shield or healing field. When a Grenade is on the object it waits for the explosion;
 * otherwise it deploys at once as a placed object. Activate removes the rigidbody, turns a thrown
 * grenade upright over about a second and spawns shieldPrefab at this position. It then either
 * gives the shield a HealthComponent that shuts it down when killed, or hands it to HealField.
 * SetSettings rescales the spawned shield, so it has an effect only after Activate has run.
 */
using System;
using System.Collections;
using UnityEngine;

public class ShieldField_Grenade : MonoBehaviour
{
	private void Awake()
	{
		Grenade component = base.gameObject.GetComponent<Grenade>();
		if (component != null)
		{
			component.onExplode += delegate()
			{
				base.StartCoroutine(this.Activate(false));
			};
		}
		else
		{
			base.StartCoroutine(this.Activate(true));
		}
	}

	public void SetSettings(CustomBattleData.CustomBattleObject.ShieldFieldSettings settings)
	{
		if (this.shield != null)
		{
			float num = Mathp.Clamp(settings.size, 0.4f, 11f);
			// The prefab scale is divided by 100 and multiplied by the clamped size: a prefab
			// scale of 100 with size 2 gives 2, and a size of 20 is clamped to 11.
			this.shield.transform.localScale = this.shieldPrefab.transform.localScale / 100f * num;
		}
	}

	private IEnumerator Activate(bool isObject)
	{
		float time = 0f;
		Quaternion startRotation = base.transform.rotation;
		Quaternion endRotation = Quaternion.Euler(-90f, 0f, 0f);
		Rigidbody rb = base.gameObject.GetComponent<Rigidbody>();
		UnityEngine.Object.Destroy(rb);
		if (!isObject)
		{
			// Lerp clamps t at 1, and the loop exits on the first frame that time exceeds 1.
			while (time <= 1f)
			{
				time += Time.deltaTime;
				base.transform.rotation = Quaternion.Lerp(startRotation, endRotation, time);
				yield return null;
			}
		}
		GameObject temporalAudioSource = null;
		if (!isObject)
		{
			// Only thrown grenades get their own audio object; placed objects leave audioSource
			// unset, so the kill handler skips the sound for them.
			temporalAudioSource = new GameObject("AudioSource");
			this.audioSource = temporalAudioSource.AddComponent<AudioSource>();
			this.audioSource.spatialBlend = 1f;
			this.audioSource.volume = 1f;
			this.audioSource.minDistance = 5f;
			this.audioSource.maxDistance = 100f;
			this.audioSource.playOnAwake = false;
			this.audioSource.loop = false;
			this.audioSource.clip = this.activationSound;
			this.audioSource.Play();
		}
		this.shield = UnityEngine.Object.Instantiate<GameObject>(this.shieldPrefab, base.transform.position, Quaternion.identity);
		this.shield.GetComponent<global::FXV.FXVShield>().SetShieldActive(true, true);
		if (isObject)
		{
			// A placed object carries its shield with it, centred on itself.
			this.shield.transform.SetParent(base.transform);
			this.shield.transform.localPosition = Vector3.zero;
		}
		// isShieldField takes precedence when both flags are set.
		if (this.isShieldField)
		{
			HealthComponent healthComponent = this.shield.AddComponent<HealthComponent>();
			healthComponent.ForceHealthSet(this.health, false);
			healthComponent.onKill += delegate()
			{
				this.shield.GetComponent<global::FXV.FXVShield>().SetShieldActive(false, true);
				if (this.audioSource != null)
				{
					this.audioSource.PlayOneShot(this.deactivationSound, 1f);
				}
				// The shield is destroyed one second after deactivation and the temporary audio
				// object three seconds after it, so the deactivation sound keeps playing.
				this.SuperInvoke(delegate
				{
					if (this.shield != null)
					{
						UnityEngine.Object.Destroy(this.shield);
					}
				}, 1f, false);
				if (temporalAudioSource != null)
				{
					UnityEngine.Object.Destroy(temporalAudioSource, 3f);
				}
			};
		}
		else if (this.isHealField)
		{
			this.shield.GetComponent<HealField>().Init(this.healthPerSecond, this.healthToHeal, this.shield, this.audioSource, this.deactivationSound);
		}
		yield return null;
	}

	public bool isShieldField = true;

	[DrawIfTrue("isShieldField")]
	public float health = 12500f;

	public bool isHealField;

	[DrawIfTrue("isHealField")]
	public float healthPerSecond;

	[DrawIfTrue("isHealField")]
	public float healthToHeal;

	public GameObject shieldPrefab;

	public AudioClip activationSound;

	public AudioClip deactivationSound;

	private AudioSource audioSource;

	private GameObject shield;
}

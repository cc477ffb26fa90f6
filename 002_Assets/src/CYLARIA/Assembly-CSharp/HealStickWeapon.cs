/*
 * Weapon that fires pooled heal projectiles toward a target and plays an effect sound for each
 * shot. Awake builds a child 3D AudioSource from the inspector sound settings and fetches the
 * projectile pool, so both must be set before the object wakes. Use arms each projectile with the
 * heal amount, the pool and this weapon's root, so the projectile can ignore its own unit.
 */
using UnityEngine;

public class HealStickWeapon : AdvancedWeapon {
	[Header("Settings")]
	public ObjectPoolExSettings.ObjectPoolId projectileId;

	public Transform projectileSpawnPos;

	public float healAmount;

	private const float speed = 20f;

	[Header("Sound")]
	public AudioClip effectSound;

	public float effectSoundVolume;

	public float effectSoundRange;

	private AudioSource audioSource;

	private ObjectPoolEx objectPool;

	private void Awake() {
		audioSource = new GameObject("AudioSource").AddComponent<AudioSource>();
		audioSource.playOnAwake = false;
		audioSource.transform.SetParent(base.gameObject.transform);
		audioSource.transform.localPosition = new Vector3(0f, 0f, 0f);
		audioSource.loop = false;
		audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
		audioSource.minDistance = 2.5f;
		// Range, volume and clip are copied once here; later changes to these fields do not affect
		// the source.
		audioSource.maxDistance = effectSoundRange;
		audioSource.spatialBlend = 1f;
		audioSource.volume = effectSoundVolume;
		audioSource.clip = effectSound;
		objectPool = GameManager.GetObjectPool(projectileId);
	}

	[ContextMenu("Test")]
	public void Test() {
		// Context-menu shot at a random point 5–20 units away on x and z and 0–10 units up.
		Use(base.transform.position + new Vector3(Random.Range(5f, 20f), Random.Range(0f, 10f), Random.Range(5f, 20f)));
	}

	public override void Use(Vector3 target = default(Vector3)) {
		Vector3 position = projectileSpawnPos.position;
		GameObject gameObject = objectPool.Get();
		gameObject.transform.position = position;
		gameObject.GetComponent<HealStickProjectile>().Init(healAmount, objectPool, base.transform.root);
		// Aims 2 units above the target. The last argument is the distance divided by 20, matching
		// the speed constant, so a target 40 units away gives 2.
		gameObject.GetComponent<Rigidbody>().velocity = Math3D.TrajectoryVelocity(position, target + Vector3.up * 2f, Vector3.Distance(position, target) / 20f);
		audioSource.Play();
	}
}

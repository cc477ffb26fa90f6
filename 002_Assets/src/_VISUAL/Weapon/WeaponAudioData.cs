/*
 * ScriptableObject asset holding a weapon's sound clips, grouped into shot, handling and other
 * sounds, with a volume and range value for each kind of sound.
 */
using UnityEngine;

public class WeaponAudioData : ScriptableObject
{
	[Header("Shot sounds")]
	public bool isFullAuto;
	/// <summary>
	/// Shown only when the weapon is full auto.
	/// </summary>
	[DrawIfTrue("isFullAuto")]
	public AudioClip firstShotSound;
	public bool createTailSound;
	[DrawIfTrue("createTailSound")]
	public AudioClip shotTailSound;
	[Space]
	public AudioClip[] shotSounds;
	[Space]
	public AudioClip[] silencedShotSounds;
	[Space]
	public AudioClip[] emptyShotSounds;

	[Header("Handle Sounds")]
	public AudioClip dropMagazineSound;
	[Space]
	public AudioClip insertMagazineSound;
	[Space]
	public AudioClip repeatReloadSound;

	[Header("Other")]
	public AudioClip explosionSound;
	public AudioClip chargeSound;

	/// <summary>
	/// Shown only when a tail sound is created.
	/// </summary>
	[DrawIfTrue("createTailSound")]
	public float shotTailVolume = 1f;

	/// <summary>
	/// Default volumes are 1; ranges go from 25 for magazine and reload sounds to 250 for explosion
	/// and charge sounds.
	/// </summary>
	public float shotSoundsVolume = 1f;
	public float shotSoundRange = 200f;

	public float silencedShotSoundsVolume = 1f;
	public float silencedShotSoundRange = 200f;

	public float emptyShotSoundsVolume = 1f;
	public float emptyShotSoundRange = 50f;

	public float dropMagazineVolume = 1f;
	public float dropMagazineRange = 25f;

	public float insertMagazineVolume = 1f;
	public float insertMagazineRange = 25f;

	public float repeatReloadVolume = 1f;
	public float repeatReloadRange = 25f;

	public float explosionSoundVolume = 1f;
	public float explosionSoundRange = 250f;

	public float chargeSoundVolume = 1f;
	public float chargeSoundRange = 250;
}

using UnityEngine;

// Plays the short impact and effect sounds at a position, from a ring of reused 3D audio sources (GameManager adds it once)
public class AudioEffectManager : MonoBehaviour
{
	private const int sourceAmount = 30;

	private static AudioEffectManager instance;

	private AudioSource[] sources;

	private int index;

	private void Awake()
	{
		instance = this;
		sources = new AudioSource[sourceAmount];
		for (int i = 0; i < sourceAmount; i++)
		{
			GameObject source = new GameObject("AudioEffect");
			source.transform.SetParent(transform);
			sources[i] = source.AddComponent<AudioSource>();
			sources[i].playOnAwake = false;
			sources[i].spatialBlend = 1f;
		}
	}

	public static void Play(ref AudioClip clip, float volume, float range, Vector3 position)
	{
		if (instance == null || clip == null)
			return;

		AudioSource source = instance.sources[instance.index];
		instance.index = (instance.index + 1) % sourceAmount;
		source.transform.position = position;
		source.maxDistance = range;
		source.PlayOneShot(clip, volume * Settings.soundEffectVolume);
	}
}

using System;
using UnityEngine;

// A set of interchangeable sounds (e.g. the impacts on one material) played at one volume
[Serializable]
public class AudioEffectCollection
{
	public AudioClip[] effects;

	public float volume = 1f;

	public int RandomIndex
	{
		get
		{
			return UnityEngine.Random.Range(0, effects.Length);
		}
	}
}

/*
 * Static, obsolete holder of bullet impact clip resources, one per surface kind plus a default,
 * alongside a pool size of 30, arrays for audio sources and transforms, and a far-off rest
 * position. Init and Play have empty bodies, so calling either changes nothing and the fields are
 * only ever what other code assigns.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Obsolete("Removed functionality")]
public static class CustomAudioEffectManager
{
	public static AudioClipResource bullet_BodyImpactSounds;
	public static AudioClipResource bullet_MetalImpactSounds;
	public static AudioClipResource bullet_ShieldImpactSounds;
	public static AudioClipResource bullet_SoftArmorImpactSounds;
	public static AudioClipResource bullet_StoneImpactSounds;
	public static AudioClipResource bullet_WoodImpactSounds;
	public static AudioClipResource bullet_DefaultImpactSounds;

	private const int precreatedSourceAmount = 30;
	private static AudioSource[] sources;
	private static Transform[] transforms;
	private static readonly Vector3 restPosition = new Vector3(10000f, 10000f, 10000f);

	public static void Init()
	{
	}

	public static void Play(AudioClip clip, Vector3 position, float volume, float range, bool useDefaultEffectVolume = true)
	{
	}
}

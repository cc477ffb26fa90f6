/*
 * Detects when the camera is below water inside the generated terrain square and switches fog,
 * blur and ambient sound to match. Start adds a disabled blur effect and a looping 2D audio
 * source. Update recomputes the underwater flag every frame. UpdateVisuals acts only when that
 * flag changes.
 */
using System.Collections;
using UnityEngine;

public class CameraUnderwaterCaustics : MonoBehaviour
{
	private static bool[] isWater = null;

	private Transform t;

	[SerializeField]
	[Readonly]
	private bool isUnderWater = false;

	private UnityStandardAssets.ImageEffects.BlurOptimized blur;

	private AudioSource oceanAudioSource;

	private AudioClip oceanAudioClip;

	private bool lastUnderWater;

	private Coroutine coroutine;

	public static CameraUnderwaterCaustics Instance { get; private set; }

	public static bool[] IsWater
	{
		set
		{
			isWater = value;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		t = base.gameObject.transform;
		blur = base.gameObject.AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
		blur.blurSize = 3f;
		blur.enabled = false;
		oceanAudioClip = GameManager.ResourceReferences.underwaterAudioClip;
		oceanAudioSource = base.gameObject.AddComponent<AudioSource>();
		oceanAudioSource.spatialBlend = 0f;
		oceanAudioSource.playOnAwake = false;
		oceanAudioSource.loop = true;
		oceanAudioSource.clip = oceanAudioClip;
	}

	/// <summary>
	/// Like SetWaterSettings, this only prepares the fog colour and density and leaves fog off.
	/// UpdateVisuals turns fog on when the camera goes underwater.
	/// </summary>
	public void SetLavaSettings()
	{
		RenderSettings.fogDensity = 0.05f;
		RenderSettings.fogMode = FogMode.Exponential;
		RenderSettings.fogColor = new Color(0.5f, 0.32f, 0.3f, 0.7f);
		RenderSettings.fog = false;
	}

	public void SetWaterSettings()
	{
		RenderSettings.fogDensity = 0.05f;
		RenderSettings.fogMode = FogMode.Exponential;
		RenderSettings.fogColor = new Color(0.3f, 0.4f, 0.5f, 0.7f);
		RenderSettings.fog = false;
	}

	private void Update()
	{
		if (RandomEnvironmentGenerator.Instance != null)
		{
			// The water area is the square from 0 to terrain size × 3 on x and z, below y = -0.5.
			// For example, a size of 100 gives 0 to 300.
			int num = (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3;
			isUnderWater = t.position.y < -0.5f && t.position.x > 0f && t.position.z > 0f && t.position.x < (float)num && t.position.z < (float)num;
		}
		else
		{
			isUnderWater = false;
		}
		UpdateVisuals();
	}

	private void UpdateVisuals()
	{
		// Acts only on transitions. Because lastUnderWater starts false, nothing happens until the
		// camera first goes under.
		if (lastUnderWater == isUnderWater)
		{
			return;
		}
		lastUnderWater = isUnderWater;
		RenderSettings.fog = isUnderWater;
		if (isUnderWater)
		{
			blur.enabled = true;
			blur.blurSize = 3f;
			oceanAudioSource.Play();
			CustomTerrain.Instance.DeactivateAudioSources();
			// Stops a pending blur fade so it cannot disable the blur that was just turned on.
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
			}
		}
		else
		{
			oceanAudioSource.Stop();
			CustomTerrain.Instance.EnableAudioSources();
			// Stored so that going back under can stop the fade.
			coroutine = StartCoroutine(FadeOutBlur());
		}
	}

	private IEnumerator FadeOutBlur()
	{
		if (!(blur == null))
		{
			blur.blurSize = 0f;
			blur.enabled = false;
			yield return null;
		}
	}
}

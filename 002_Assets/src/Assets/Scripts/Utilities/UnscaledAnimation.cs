/*
 * Plays an AnimationClip by sampling it each frame with unscaled time, so it keeps moving when
 * Time.timeScale is zero. Play restarts a clip at zero, and Update advances it, clamps it to the
 * clip length and clears it after sampling the final frame.
 */
using UnityEngine;

public class UnscaledAnimation : MonoBehaviour
{
	public AnimationClip defaultClip;

	public AnimationClip[] clips;

	public bool playOnStart;

	public bool playOnEnable;

	private AnimationClip clip;

	private float progress;

	private void OnEnable()
	{
		if (playOnEnable)
		{
			Play(defaultClip);
		}
	}

	private void Start()
	{
		if (playOnStart)
		{
			Play(defaultClip);
		}
	}

	private void Update()
	{
		if (!(clip == null))
		{
			progress += Time.unscaledDeltaTime;
			progress = Mathf.Clamp(progress, 0f, clip.length);
			clip.SampleAnimation(base.gameObject, progress);
			if (progress >= clip.length)
			{
				clip = null;
				progress = 0f;
			}
		}
	}

	public void Play(int index)
	{
		Play(clips[index]);
	}

	private void Play(AnimationClip clip)
	{
		this.clip = clip;
		progress = 0f;
	}
}

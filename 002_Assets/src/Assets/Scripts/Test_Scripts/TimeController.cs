/*
 * The last instance to wake becomes Instance and resets the time scale to 1 on every active-scene
 * change. SetTimeScale applies a scale at once, and FadeOutTime lowers it toward 0 in a coroutine.
 * Each cancels any running fade first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

public class TimeController : MonoBehaviour
{
    static TimeController instance;
    public static TimeController Instance{ get { return instance; } }

    Coroutine fadeOutRoutine = null;

    void Awake()
    {
        instance = this;
        SceneManager.activeSceneChanged += delegate (Scene current, Scene next)
        {
            SetTimeScale(1f);
        };
    }

    public void SetTimeScale(float scale)
    {
        if (fadeOutRoutine != null)
        {
            StopCoroutine(fadeOutRoutine);
            fadeOutRoutine = null;
        }
        Time.timeScale = scale;
        // Keeps physics steps proportional to the scale: 0.5 gives 0.01.
        Time.fixedDeltaTime = scale * 0.02f;
    }

    public void FadeOutTime(float speed)
    {
        if (fadeOutRoutine != null)
        {
            StopCoroutine(fadeOutRoutine);
            fadeOutRoutine = null;
        }
        fadeOutRoutine = StartCoroutine(FadeOutTimeRoutine(speed));
    }

    IEnumerator FadeOutTimeRoutine(float speed)
    {
        float scale = Time.timeScale;
        while (scale > 0)
        {
            // Time.deltaTime is itself scaled, so the steps shrink as the scale falls. A starting
            // scale above 1 is clamped to 1 after the first step.
            scale -= Time.deltaTime * speed;
            scale = Mathf.Clamp(scale, 0, 1);
            Time.timeScale = scale;
            Time.fixedDeltaTime = scale * 0.02f;
            yield return null;
        }
        yield return null;
    }
}

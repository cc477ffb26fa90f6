/*
 * Flashes a screen vignette when the player is hit. Awake registers this component as the static
 * instance and adds a zeroed VignetteAndChromaticAberration. PlayDamage restarts one coroutine
 * that ramps the effect up, holds it and fades it out. OnDestroy removes the added effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class PlayerDamageEffect : MonoBehaviour
{
    private static PlayerDamageEffect instance;

    private VignetteAndChromaticAberration vignette;

    private Coroutine currentAnimation;

    public static PlayerDamageEffect Instance
    {
        get
        {
            return PlayerDamageEffect.instance;
        }
    }

    private void Awake()
    {
        // Each Awake overwrites the instance, so the latest one wins.
        PlayerDamageEffect.instance = this;
        this.vignette = base.gameObject.AddComponent<VignetteAndChromaticAberration>();
        this.vignette.intensity = 0f;
        this.vignette.blur = 0f;
        this.vignette.chromaticAberration = 0f;
    }

    /// <summary>
    /// Runs in three phases: 0.15 s from the current values to the peak (intensity 0.25, blur 0.4,
    /// blur distance 0.75, aberration 0.2), a 0.3 s hold, then 2 s down to zero. Starting from the
    /// current values means a hit during a fade rises from where it is, without a jump.
    /// </summary>
    private IEnumerator AnimateDamage(float health, float damage)
    {
        float startIntensity;
        float startBlur;
        float startBlurDistance;
        float startChromaticAberration;
        float targetIntensity;
        float targetBlur;
        float targetBlurDistance;
        float targetChromaticAberration;
        startIntensity = this.vignette.intensity;
        startBlur = this.vignette.blur;
        startBlurDistance = this.vignette.blurDistance;
        startChromaticAberration = this.vignette.chromaticAberration;
        targetIntensity = 0.25f;
        targetBlur = 0.4f;
        targetBlurDistance = 0.75f;
        targetChromaticAberration = 0.2f;
        float t = 0f;
        float time = 0.15f;
        while (t <= time)
        {
            t += Time.deltaTime;
            this.vignette.intensity = Mathp.Lerp(startIntensity, targetIntensity, t / time);
            this.vignette.blur = Mathp.Lerp(startBlur, targetBlur, t / time);
            this.vignette.blurDistance = Mathp.Lerp(startBlurDistance, targetBlurDistance, t / time);
            this.vignette.chromaticAberration = Mathp.Lerp(startChromaticAberration, targetChromaticAberration, t / time);
            yield return null;
        }
        float delayTime = 0.3f;
        t = 0f;
        while (t < delayTime)
        {
            t += Time.deltaTime;
            yield return null;
        }
        // Zeroing the start values and swapping them with the targets makes the fade run from the
        // fixed peak to zero, not from whatever the first phase actually reached.
        startIntensity = 0f;
        startBlur = 0f;
        startBlurDistance = 0f;
        startChromaticAberration = 0f;
        PlayerDamageEffect.SwapFloat(ref startIntensity, ref targetIntensity);
        PlayerDamageEffect.SwapFloat(ref startBlur, ref targetBlur);
        PlayerDamageEffect.SwapFloat(ref startBlurDistance, ref targetBlurDistance);
        PlayerDamageEffect.SwapFloat(ref startChromaticAberration, ref targetChromaticAberration);
        t = 0f;
        time = 2f;
        while (t <= time)
        {
            t += Time.deltaTime;
            this.vignette.intensity = Mathp.Lerp(startIntensity, targetIntensity, t / time);
            this.vignette.blur = Mathp.Lerp(startBlur, targetBlur, t / time);
            this.vignette.blurDistance = Mathp.Lerp(startBlurDistance, targetBlurDistance, t / time);
            this.vignette.chromaticAberration = Mathp.Lerp(startChromaticAberration, targetChromaticAberration, t / time);
            yield return null;
        }
        yield return null;
    }

    private void OnDestroy()
    {
        if (this.vignette != null)
        {
            UnityEngine.Object.Destroy(this.vignette);
        }
    }

    public void PlayDamage(float health, float damage)
    {
        // Stopping the running coroutine first keeps two animations from writing the vignette at
        // once.
        if (this.currentAnimation != null)
        {
            this.StopCoroutine(this.currentAnimation);
        }
        this.currentAnimation = this.StartCoroutine(this.AnimateDamage(health, damage));
    }

    private static void SwapFloat(ref float a, ref float b)
    {
        float single = a;
        a = b;
        b = single;
    }
}

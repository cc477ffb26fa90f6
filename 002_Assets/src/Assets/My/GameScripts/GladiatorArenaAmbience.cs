/*
 * Drives the arena crowd sound from enemy kills. Each kill raises mood by 0.2, up to 1, and adds 1
 * to the second chorus wet mix. Update moves all three wet mixes toward mood via Mathp.Lerp with a
 * floor of 0.5, and lets mood decay by 0.001 per second.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioChorusFilter))]
public class GladiatorArenaAmbience : MonoBehaviour
{
    private AudioSource source;
    private AudioChorusFilter filter;

    [Range(0f,1f)]
    public float mood = 0f;

    // Start is called before the first frame update
    void Start()
    {
        source = gameObject.GetComponent<AudioSource>();
        filter = gameObject.GetComponent<AudioChorusFilter>();

        GameManager.Instance.onUnitKilled += (Unit.UnitType type) =>
        {
            if (type != Settings.playerType)
            {
                OnEnemyKilled();
            }
        };
    }

    void OnEnemyKilled()
    {
        mood += 0.2f;
        if (mood > 1f)
            mood = 1f;

        addMoodSpike();
    }

    void addMoodSpike()
    {
        if(filter != null)
            filter.wetMix2 += 1f;
    }

    // Update is called once per frame
    void Update()
    {
        if (filter != null)
        {
            filter.wetMix1 = Mathp.Lerp(filter.wetMix1, mood, Time.deltaTime);
            filter.wetMix2 = Mathp.Lerp(filter.wetMix2, mood, Time.deltaTime);                        
            filter.wetMix3 = Mathp.Lerp(filter.wetMix3, mood, Time.deltaTime);
            if (filter.wetMix1 < 0.5f)
                filter.wetMix1 = 0.5f;
            if (filter.wetMix2 < 0.5f)
                filter.wetMix2 = 0.5f;
            if (filter.wetMix3 < 0.5f)
                filter.wetMix3 = 0.5f;
        }
        if (source != null) {
            // Example: after five kills mood is 1, so the volume is 1.1 times the setting; at mood
            // 0 it is 0.1 times.
            source.volume = (mood + 0.1f) * Settings.gladiatorArenaVolume;
        }
        if (mood > 0)
            mood -= Time.deltaTime * 0.001f;
    }
}

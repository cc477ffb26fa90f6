/*
 * Plays background music that persists across scene loads. When a clip ends it picks a random one,
 * unless the active scene has a fixed clip. Update applies the music volume every frame. It counts
 * the clip timer down in unscaled time, stops playback while the volume is zero and lets F5 skip
 * to the next track. A scene change switches tracks only when the new scene has a fixed clip that
 * differs from the current one.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class AmbientMusic : MonoBehaviour
{

    public AudioClip[] audioClips;
    public FixedSceneMusic[] fixedSceneMusic;

    private AudioSource source;
    private float timer;

    void Awake()
    {
        // Kept across scene loads so the music and the scene-change subscription survive loading.
        DontDestroyOnLoad(gameObject);
        source = gameObject.GetComponent<AudioSource>();
        SceneManager.activeSceneChanged += delegate (Scene a, Scene b)
        {
            SceneChanged();
        };
    }

    void Update()
    {
        source.volume = Settings.musicVolume;
        if(timer > 0)
        {
            // Unscaled time keeps the track timer running while the game's time scale is 0 or
            // slowed.
            timer -= Time.unscaledDeltaTime;
        }
        else
        {
            NextAudioClip();
        }
        if(Settings.musicVolume == 0)
        {
            if(source.isPlaying)
            {
                source.Stop();
                // While muted, the timer is held at 5 seconds so a new track is not chosen at
                // once.
                timer = 5;
            }
        }
        else
        {
            if(!source.isPlaying)
            {
                source.Play();
            }
        }
        if(Input.GetKeyDown(KeyCode.F5))
        {
            NextAudioClip();
        }
    }

    void NextAudioClip()
    {
        // No track is chosen in the loading scene; the timer stays expired, so Update retries
        // every frame until the scene changes.
        if(SceneManager.GetActiveScene().name == "LoadingScene")
        {
            return;
        }
        if (Settings.musicVolume == 0)
        {
            timer = 5;
        }
        try
        {
            AudioClip randomClip = audioClips[new System.Random().Next(0, audioClips.Length)];
            // A fixed entry for the active scene overrides the random pick.
            if (fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name) != null)
            {
                randomClip = fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name).clip;
                // A fixed entry with no clip means silence: playback stops and the choice is
                // checked again after 5 seconds.
                if (randomClip == null)
                {
                    timer = 5;
                    source.Stop();
                    return;
                }
            }
            source.clip = randomClip;
            timer = randomClip.length;
            source.Play();
        }
        catch
        {
            // Any exception, such as an index error from an empty audioClips array, is logged and
            // the choice is retried by name 30 seconds later.
            Debug.LogWarning("Ambient Music Error occured, try again to set clip in 30 seconds");
            base.Invoke("NextAudioClip", 30);
        }
    }

    void SceneChanged()
    {
        // Scenes without a fixed entry leave the current track playing.
        if(fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name) != null)
        {
            if(source.clip != fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name).clip)
            {
                NextAudioClip();
            }
        }
    }

    [Serializable]
    public class FixedSceneMusic
    {
        public string sceneName;
        public AudioClip clip;
    }

}

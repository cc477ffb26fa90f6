// Stand-in for the Unity engine (UnityEngine.Audio): plain mixer assets, mix nothing.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
    public class AudioMixerGroup : Object { }
}

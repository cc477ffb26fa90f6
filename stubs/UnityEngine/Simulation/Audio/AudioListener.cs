// Stand-in for the Unity engine (UnityEngine.AudioListener, AudioChorusFilter): plain, holds what is set, hears nothing.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioChorusFilter : Behaviour
    {
        public float wetMix1 { get; set; } = 0.5f;
        public float wetMix2 { get; set; } = 0.5f;
        public float wetMix3 { get; set; } = 0.5f;
    }
}

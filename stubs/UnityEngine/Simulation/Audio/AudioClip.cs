// Stand-in for the Unity engine (UnityEngine.AudioClip): a blank placeholder sound of no length.
namespace UnityEngine
{
    /// <summary>
    /// Always 0 here, where Unity gives the clip's length in seconds.
    /// </summary>
    public class AudioClip : Object
    {
        public float length => 0f;
    }
}

// Stand-in for the Unity engine (legacy UnityEngine.Animation, AnimationClip, PlayMode): plain, records the clip last played, moves nothing.
namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length => 0f;
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class Animation : Behaviour
    {
        string playing;

        // There is no default clip (art is blank), so there is nothing to play.
        public bool Play() => false;

        public bool Play(string animation)
        {
            playing = animation;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { playing = animation; }
        public bool IsPlaying(string name) => playing != null && playing == name;
    }
}

// Stand-in for the Unity engine (UnityEngine.Animations): plain constraint source data, constrains nothing.
namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }
}

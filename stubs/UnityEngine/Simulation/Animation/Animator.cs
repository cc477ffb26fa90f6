// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController): plain, holds parameters and the state last played on each layer, animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        readonly string name;
        internal AnimatorStateInfo(string name) { this.name = name; }

        // A state answers to its own name or to "Layer.Name".
        public bool IsName(string name) => this.name != null && (this.name == name || name.EndsWith("." + this.name));
        public bool IsTag(string tag) => false;
        public float length => 0f;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly Dictionary<int, string> states = new Dictionary<int, string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public int layerCount => 0;

        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) => parameters.TryGetValue(name, out float v) ? (int)v : 0;
        public void SetLayerWeight(int layerIndex, float weight) { }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // The state is current at once here. In Unity, GetCurrentAnimatorStateInfo still
            // reports the old state until the animator next updates.
            states[layer < 0 ? 0 : layer] = stateName;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            Play(stateName, layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            states.TryGetValue(layerIndex, out string name);
            return new AnimatorStateInfo(name);
        }
    }
}

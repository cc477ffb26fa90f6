// Stand-in for the Unity engine (UnityEngine.ScriptableObject): real; Awake/OnEnable on creation.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal Messages Msg => Messages.Of(GetType());

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => Create(type, true);

        internal static ScriptableObject Create(Type type, bool awake)
        {
            var so = (ScriptableObject)EngineLoop.New(type);
            EngineLoop.scriptables.Add(so);
            if (awake) so.RunAwake();
            return so;
        }

        internal void RunAwake()
        {
            EngineLoop.Call(this, Msg.awake);
            EngineLoop.Call(this, Msg.onEnable);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): real life cycle, coroutines and Invoke, run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        Action update, lateUpdate, fixedUpdate;

        Messages msg;
        internal Messages Msg => msg ??= Messages.Of(GetType());
        internal Action UpdateCall => update ??= Bind(Msg.update);
        internal Action LateUpdateCall => lateUpdate ??= Bind(Msg.lateUpdate);
        internal Action FixedUpdateCall => fixedUpdate ??= Bind(Msg.fixedUpdate);

        Action Bind(MethodInfo m)
        {
            if (m == null) return () => { };
            if (m.ReturnType == typeof(void)) return (Action)m.CreateDelegate(typeof(Action), this);
            return () => m.Invoke(this, null);
        }

        // Awake once, then OnEnable when enabled: on creation in an active object or on activation.
        internal void Activate()
        {
            if (destroyed || go == null || go.isAsset) return;
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Call(this, Msg.awake);
                if (!started) EngineLoop.pendingStart.Add(this);
            }
            if (enabledField && !onEnabled && go.activeH && !destroyed)
            {
                onEnabled = true;
                EngineLoop.Call(this, Msg.onEnable);
            }
        }

        internal void Deactivate()
        {
            if (!onEnabled) return;
            onEnabled = false;
            EngineLoop.Call(this, Msg.onDisable);
        }

        internal void StopRoutines()
        {
            foreach (var c in routines) c.done = true;
            routines.Clear();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            EngineLoop.routines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in routines) if (c.routine == routine) c.done = true;
        }

        public void StopAllCoroutines() => StopRoutines();

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        /// <summary>
        /// Unlike Unity's InvokeRepeating, nothing here checks repeatRate. Unity throws a
        /// UnityException for a rate that is at most 0.00001 but not 0, and its Invoke passes a
        /// rate of 0 where this Invoke passes -1.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var m = Messages.Find(GetType(), methodName, typeof(MonoBehaviour));
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            EngineLoop.invokes.Add(new Invocation { owner = this, name = methodName, method = m, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            foreach (var i in EngineLoop.invokes) if (ReferenceEquals(i.owner, this)) i.cancelled = true;
        }

        public void CancelInvoke(string methodName)
        {
            foreach (var i in EngineLoop.invokes) if (ReferenceEquals(i.owner, this) && i.name == methodName) i.cancelled = true;
        }

        public bool IsInvoking()
        {
            foreach (var i in EngineLoop.invokes) if (ReferenceEquals(i.owner, this) && !i.cancelled) return true;
            return false;
        }

        public bool IsInvoking(string methodName)
        {
            foreach (var i in EngineLoop.invokes) if (ReferenceEquals(i.owner, this) && !i.cancelled && i.name == methodName) return true;
            return false;
        }

        public static void print(object message) => Debug.Log(message);
    }

    internal sealed class Invocation
    {
        public MonoBehaviour owner;
        public string name;
        public MethodInfo method;
        public float due, rate;
        public bool cancelled;
    }

    // The Unity messages a script type declares (private or public, found up its class chain).
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        public MethodInfo awake, onEnable, start, update, lateUpdate, fixedUpdate, onDisable, onDestroy;

        public static Messages Of(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            var stop = typeof(ScriptableObject).IsAssignableFrom(t) ? typeof(ScriptableObject) : typeof(MonoBehaviour);
            m = new Messages
            {
                awake = Find(t, "Awake", stop), onEnable = Find(t, "OnEnable", stop), start = Find(t, "Start", stop),
                update = Find(t, "Update", stop), lateUpdate = Find(t, "LateUpdate", stop), fixedUpdate = Find(t, "FixedUpdate", stop),
                onDisable = Find(t, "OnDisable", stop), onDestroy = Find(t, "OnDestroy", stop)
            };
            cache[t] = m;
            return m;
        }

        public static MethodInfo Find(Type t, string name, Type stop)
        {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract) return m;
            }
            return null;
        }
    }
}

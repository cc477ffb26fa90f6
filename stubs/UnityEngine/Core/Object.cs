// Stand-in for the Unity engine (UnityEngine.Object, HideFlags): real; null when destroyed, Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        int id;
        internal bool destroyed;
        internal string m_Name = "";
        public HideFlags hideFlags;

        public string name
        {
            get { var c = this as Component; return c != null && c.go != null ? c.go.m_Name : m_Name; }
            set { var c = this as Component; if (c != null && c.go != null) c.go.m_Name = value; else m_Name = value; }
        }

        public int GetInstanceID()
        {
            if (id == 0) id = ++nextId;
            return id;
        }

        internal Object CloneMemberwise()
        {
            var o = (Object)MemberwiseClone();
            o.id = 0;
            o.destroyed = false;
            return o;
        }

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => this == other as Object && (other is Object || other == null);
        public override int GetHashCode() => base.GetHashCode();

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (t > 0f) EngineLoop.timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else EngineLoop.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (IsNull(go)) return;
            // Unity logs a warning and keeps nothing when the target is not a root or on a root;
            // this stub moves the root of the target's hierarchy into the DontDestroyOnLoad scene,
            // so the whole hierarchy is kept.
            go.transform.root.go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType(typeof(T)) as T;

        public static Object FindObjectOfType(Type type)
        {
            var all = Find(type, true);
            return all.Count > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var all = Find(typeof(T), false);
            var r = new T[all.Count];
            for (int i = 0; i < r.Length; i++) r[i] = (T)all[i];
            return r;
        }

        public static Object[] FindObjectsOfType(Type type) => Find(type, false).ToArray();

        // Live objects of the loaded scenes: active GameObjects, their components, and ScriptableObjects.
        static List<Object> Find(Type type, bool first)
        {
            var r = new List<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in EngineLoop.scriptables)
                    if (!so.destroyed && type.IsInstanceOfType(so)) { r.Add(so); if (first) break; }
                return r;
            }
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            bool wantComp = typeof(Component).IsAssignableFrom(type) || type == typeof(Object);
            foreach (var go in EngineLoop.objects)
            {
                if (go.destroyed || !go.activeH) continue;
                if (wantGo) { r.Add(go); if (first) break; }
                if (!wantComp) continue;
                foreach (var c in go.comps)
                    if (type.IsInstanceOfType(c)) { r.Add(c); if (first) return r; }
            }
            return r;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);
    }
}

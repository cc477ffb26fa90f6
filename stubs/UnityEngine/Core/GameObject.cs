// Stand-in for the Unity engine (UnityEngine.GameObject, PrimitiveType, SendMessageOptions): real object model.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list whose first entry is always its Transform. It
    /// registers non-asset objects and their scripts with EngineLoop, and leaves Awake/OnEnable or
    /// OnDisable to EngineLoop.RefreshActive when activation changes. Lookups walk the component
    /// list and the transform hierarchy directly.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool activeSelfField = true, activeH, isAsset;
        internal int sceneHandle;
        string m_Tag = "Untagged";
        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, typeof(Transform)) { EngineLoop.Register(this); }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        // Bare object for the cloner: a transform of the given type, not registered and not active yet.
        internal GameObject(string name, bool bare, Type transformType)
        {
            m_Name = name;
            isAsset = EngineLoop.buildingPrefab > 0;
            sceneHandle = SceneManager.TargetHandle;
            tr = (Transform)EngineLoop.New(transformType);
            tr.go = this;
            comps.Add(tr);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted and null becomes Untagged; Unity throws for a tag not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeH && !isAsset && !destroyed;
        public Scene scene => new Scene(tr.root.go.sceneHandle);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            EngineLoop.RefreshActive(this);
        }

        public T AddComponent<T>() where T : Component => AddComponent(typeof(T)) as T;

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            // DisallowMultipleComponent is not checked here; Unity refuses a second component of
            // such a type.
            var c = (Component)EngineLoop.New(type);
            c.go = this;
            Attach(c);
            if (c is MonoBehaviour mb && activeH && !isAsset) mb.Activate();
            return c;
        }

        internal void Attach(Component c)
        {
            comps.Add(c);
            if (!isAsset && c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
        }

        // A RectTransform (or other Transform subclass) takes the place of the plain Transform, keeping the hierarchy.
        Component ReplaceTransform(Type type)
        {
            if (type.IsInstanceOfType(tr)) return tr;
            var old = tr;
            var n = (Transform)EngineLoop.New(type);
            n.go = this;
            n.localPosition = old.localPosition;
            n.localRotation = old.localRotation;
            n.localScale = old.localScale;
            n.parentTr = old.parentTr;
            if (old.parentTr != null) old.parentTr.children[old.parentTr.children.IndexOf(old)] = n;
            n.children.AddRange(old.children);
            foreach (var ch in n.children) ch.parentTr = n;
            tr = n;
            comps[0] = n;
            old.destroyed = true;
            return n;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in comps) if (c is T t) r.Add(t);
            return r.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var r = new List<Component>();
            foreach (var c in comps) if (type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, includeInactive, r, true);
            return r.Count > 0 ? r[0] : default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var r = GetComponentsInChildren(type, includeInactive);
            return r.Length > 0 ? r[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, includeInactive, r, false);
            return r.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var r = new List<Component>();
            Collect(this, includeInactive, r, false);
            return r.FindAll(type.IsInstanceOfType).ToArray();
        }

        // The object called on is always searched (Unity documents this), below it the children active in themselves
        // (the game reads the parts of a copy it has not activated yet, as LoadingScene does with its markers).
        static bool Collect<T>(GameObject go, bool inactive, List<T> r, bool first, bool root = true)
        {
            if (!inactive && !root && !go.activeSelfField) return false;
            foreach (var c in go.comps)
                if (c is T t) { r.Add(t); if (first) return true; }
            foreach (var ch in go.tr.children)
                if (Collect(ch.go, inactive, r, first, false) && first) return true;
            return false;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = tr; t != null; t = t.parentTr)
                if (includeInactive || t.go.activeH)
                    foreach (var c in t.go.comps) if (c is T r) return r;
            return default;
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = tr; t != null; t = t.parentTr)
                if (includeInactive || t.go.activeH)
                {
                    var c = t.go.GetComponent(type);
                    if (c != null) return c;
                }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = tr; t != null; t = t.parentTr)
                if (includeInactive || t.go.activeH) r.AddRange(t.go.GetComponents<T>());
            return r.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        // Calls the named method (one parameter taking the value, or none) on every MonoBehaviour here.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // Activation is not checked, so methods on an inactive object are called too; Unity
            // sends no message to inactive objects.
            bool found = false;
            foreach (var c in comps.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = null;
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != methodName) continue;
                        var ps = mi.GetParameters();
                        if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { m = mi; break; }
                        if (ps.Length == 0 && m == null) m = mi;
                    }
                    if (m == null) continue;
                    found = true;
                    EngineLoop.Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                    break;
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            string col = type == PrimitiveType.Cube ? "BoxCollider" : type == PrimitiveType.Sphere ? "SphereCollider"
                : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider" : "MeshCollider";
            foreach (var n in new[] { "MeshFilter", "MeshRenderer", col })
            {
                // Only collider and mesh types this assembly defines are added, and no mesh or
                // material is assigned, unlike Unity.
                var t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null) go.AddComponent(t);
            }
            return go;
        }

        // By name among active objects, or by path ("a/b", "/root/child") from a root.
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string root = i < 0 ? path : path.Substring(0, i);
                foreach (var go in EngineLoop.objects)
                {
                    if (go.destroyed || !go.activeH || go.tr.parentTr != null || go.m_Name != root) continue;
                    var t = i < 0 ? go.tr : go.tr.Find(path.Substring(i + 1));
                    if (t != null && t.go.activeH) return t.go;
                }
                return null;
            }
            foreach (var go in EngineLoop.objects)
                if (!go.destroyed && go.activeH && go.m_Name == name) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag)
        {
            var r = FindGameObjectsWithTag(tag);
            return r.Length > 0 ? r[0] : null;
        }

        /// <summary>
        /// An undefined tag simply finds nothing here; Unity throws for a tag not defined in the
        /// tag manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var r = new List<GameObject>();
            foreach (var go in EngineLoop.objects)
                if (!go.destroyed && go.activeH && go.m_Tag == tag) r.Add(go);
            return r.ToArray();
        }
    }
}

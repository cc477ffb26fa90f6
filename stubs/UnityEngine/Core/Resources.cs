// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset): real, prefabs the host builds and data files under Root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public static class Resources
    {
        // The resource folder; the host may point it elsewhere.
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<string, Func<GameObject>> builders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<Object, string> paths = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };

        // For the host: the code that builds the prefab at this resource path, run once on its first Load.
        public static void RegisterPrefab(string path, Func<GameObject> build) => builders[Norm(path)] = build;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = Norm(path);
            var type = systemTypeInstance ?? typeof(Object);
            if (cache.TryGetValue((path, type), out var hit) && !(hit is null) && !hit.destroyed) return hit;
            var r = Find(path, type);
            if (r is null) return null;
            cache[(path, type)] = r;
            if (!paths.ContainsKey(r)) paths[r] = path;
            return r;
        }

        /// <summary>
        /// Nothing is unloaded here, unlike Unity, which frees assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        internal static string PathOf(Object o) => o is null ? null : paths.TryGetValue(o, out var p) ? p : null;

        static string Norm(string p) => p.Replace('\\', '/').Trim().Trim('/');

        static Object Find(string path, Type type)
        {
            bool prefabType = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (prefabType && builders.ContainsKey(path))
            {
                var go = Prefab(path);
                return go is null || !typeof(Component).IsAssignableFrom(type) ? go : go.GetComponent(type);
            }
            string file = Path.Combine(Root, path);
            string name = Path.GetFileName(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (!File.Exists(file + ".json")) return null;
                var so = ScriptableObject.Create(type, false);
                so.name = name;
                cache[(path, type)] = so;
                paths[so] = path;
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), so);
                so.RunAwake();
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in textExtensions)
                    if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = name };
                return null;
            }
            if (prefabType || typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            // Art: a blank instance where a placeholder file is there.
            string dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir) || Directory.GetFiles(dir, name + ".*").Length == 0) return null;
            if (type.IsAbstract) type = Concrete(type);
            if (type == null) return null;
            var art = (Object)EngineLoop.New(type);
            art.name = name;
            return art;
        }

        static Type Concrete(Type t)
        {
            foreach (var x in t.Assembly.GetTypes()) if (!x.IsAbstract && t.IsAssignableFrom(x)) return x;
            return null;
        }

        // Built once with the build flag on: the objects are assets, outside every scene, with no Awake or Update.
        static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out var go) && !(go is null) && !go.destroyed) return go;
            EngineLoop.buildingPrefab++;
            try { go = builders[path](); }
            finally { EngineLoop.buildingPrefab--; }
            if (go is null) return null;
            MarkAsset(go);
            prefabs[path] = go;
            paths[go] = path;
            return go;
        }

        static void MarkAsset(GameObject go)
        {
            if (!go.isAsset)
            {
                go.isAsset = true;
                EngineLoop.RemoveRef(EngineLoop.objects, go);
                foreach (var c in go.comps) if (c is MonoBehaviour mb) EngineLoop.RemoveRef(EngineLoop.behaviours, mb);
            }
            foreach (var ch in go.tr.children) MarkAsset(ch.go);
        }

        internal static void Clear()
        {
            foreach (var go in prefabs.Values) if (!(go is null)) EngineLoop.DestroyNow(go);
            builders.Clear();
            prefabs.Clear();
            cache.Clear();
            paths.Clear();
        }
    }
}

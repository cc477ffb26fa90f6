// Stand-in for the Unity engine (UnityEngine.SceneManagement): real; a scene is what the builder the host registered creates.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.Rec Rec => SceneManager.Get(m_Handle);
        public int handle => m_Handle;
        public string name => Rec?.name;
        public int buildIndex => Rec?.buildIndex ?? -1;
        public bool isLoaded => Rec != null && Rec.loaded;
        /// <summary>
        /// The path is built from a fixed Assets/Scenes folder and the scene name, while Unity
        /// gives the scene file's real project path.
        /// </summary>
        public string path => Rec == null || Rec.buildIndex < 0 ? "" : "Assets/Scenes/" + Rec.name + ".unity";
        public bool IsValid() => Rec != null;

        public GameObject[] GetRootGameObjects()
        {
            var r = new List<GameObject>();
            foreach (var go in EngineLoop.objects)
                if (!go.destroyed && go.tr.parentTr == null && go.sceneHandle == m_Handle) r.Add(go);
            return r.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class Rec { public int handle, buildIndex; public string name; public bool loaded; }

        sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public int frame; }

        static readonly Dictionary<int, Rec> records = new Dictionary<int, Rec>();
        static readonly List<Rec> loaded = new List<Rec>();
        static readonly List<string> order = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Pending> pending = new List<Pending>();
        static Rec active;
        static int nextHandle, building;
        internal const int DontDestroyHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() { Clear(); }

        internal static Rec Get(int handle) => records.TryGetValue(handle, out var r) ? r : null;

        // The scene new objects belong to: the one being built, else the active one.
        internal static int TargetHandle => building != 0 ? building : active.handle;

        // For the host: the code that builds this scene; build indices follow the order of registration.
        public static void RegisterScene(string name, Action build)
        {
            if (!builders.ContainsKey(name)) order.Add(name);
            builders[name] = build;
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(active.handle);
        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(NameOf(sceneBuildIndex), mode);

        // Inside a frame (or a scene build) the load happens at the frame's end, as Unity loads on the next frame; outside one, at once.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Known(sceneName)) return;
            if (EngineLoop.inFrame || building != 0) pending.Add(new Pending { name = sceneName, mode = mode });
            else Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation { done = false, prog = 0f };
            pending.Add(new Pending { name = sceneName, mode = mode, op = op, frame = Time.frameCount });
            return op;
        }

        static string NameOf(int index) => index >= 0 && index < order.Count ? order[index] : "#" + index;

        static bool Known(string name)
        {
            if (name != null && builders.ContainsKey(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
            return false;
        }

        // End of frame: plain loads, and async ones from an earlier frame once their activation is allowed.
        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null)
                {
                    if (Time.frameCount <= p.frame) continue;
                    p.op.prog = 0.9f;
                    if (!p.op.allowSceneActivation) continue;
                }
                pending.Remove(p);
                Load(p.name, p.mode);
                p.op?.Finish();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var old = new Scene(active.handle);
            var rec = new Rec { handle = ++nextHandle, name = name, buildIndex = order.IndexOf(name), loaded = true };
            records[rec.handle] = rec;
            if (mode == LoadSceneMode.Single)
            {
                // Roots not kept by DontDestroyOnLoad or HideFlags.DontSave go with the old scene.
                foreach (var go in EngineLoop.objects.ToArray())
                    if (!go.destroyed && go.tr.parentTr == null && go.sceneHandle != DontDestroyHandle && (go.hideFlags & HideFlags.DontSave) != HideFlags.DontSave)
                        EngineLoop.DestroyNow(go);
                var gone = loaded.ToArray();
                loaded.Clear();
                foreach (var r in gone)
                {
                    r.loaded = false;
                    Raise(() => sceneUnloaded?.Invoke(new Scene(r.handle)));
                }
                active = rec;
                Time.levelLoadTime = Time.time;
            }
            loaded.Add(rec);
            int before = building;
            building = rec.handle;
            try { builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = before; }
            var scene = new Scene(rec.handle);
            if (mode == LoadSceneMode.Single) Raise(() => activeSceneChanged?.Invoke(old, scene));
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        static void Raise(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Clear()
        {
            records.Clear(); loaded.Clear(); order.Clear(); builders.Clear(); pending.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            building = 0;
            records[DontDestroyHandle] = new Rec { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            active = new Rec { handle = nextHandle = 2, name = "", buildIndex = -1, loaded = true };
            records[active.handle] = active;
            loaded.Add(active);
        }
    }
}

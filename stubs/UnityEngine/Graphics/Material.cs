// Stand-in for the Unity engine (UnityEngine.Material, MaterialPropertyBlock, Shader): plain, hold the properties set, render nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        // No shader files exist here: every name finds one placeholder shader of that name.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name that no shader has; here it never gives
            // null.
            Shader s;
            if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { values[name] = value; }
    }

    public class Material : Object
    {
        // Lists rather than a dictionary, so that Object.Instantiate copies them.
        List<string> keys = new List<string>(), passesOff = new List<string>();
        List<object> values = new List<object>();
        internal Object owner; // the Renderer whose .material made this instance

        internal Material() : this(Shader.Find("Standard")) { } // for blank placeholder assets

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            keys = new List<string>(source.keys);
            values = new List<object>(source.values);
            passesOff = new List<string>(source.passesOff);
            renderQueue = source.renderQueue;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }

        public Color color { get { return Get("_Color", Color.white); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_Offset", Vector2.zero); } set { Set("_MainTex_Offset", value); } }

        T Get<T>(string name, T none)
        {
            int i = keys.IndexOf(name);
            return i >= 0 && values[i] is T t ? t : none;
        }

        void Set(string name, object value)
        {
            int i = keys.IndexOf(name);
            if (i >= 0) values[i] = value; else { keys.Add(name); values.Add(value); }
        }

        public void SetColor(string name, Color value) { Set(name, value); }
        public void SetFloat(string name, float value) { Set(name, value); }
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public void SetMatrix(string name, Matrix4x4 value) { Set(name, value); }

        public void SetShaderPassEnabled(string passName, bool enabled) { passesOff.Remove(passName); if (!enabled) passesOff.Add(passName); }
        /// <summary>
        /// Activates nothing and answers true for any index; in Unity, false means the pass should
        /// not be drawn.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}

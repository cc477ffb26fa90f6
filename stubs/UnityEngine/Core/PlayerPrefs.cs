// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): real, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Read on first use, and again when the persistent data path changes.
        static Dictionary<string, object> Prefs
        {
            get
            {
                string file = FilePath;
                if (prefs != null && file == loadedFrom) return prefs;
                prefs = new Dictionary<string, object>();
                loadedFrom = file;
                if (!File.Exists(file)) return prefs;
                try
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(file));
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var v = p.Value;
                        if (v.ValueKind == JsonValueKind.String) prefs[p.Name] = v.GetString();
                        else if (v.TryGetProperty("i", out var i)) prefs[p.Name] = i.GetInt32();
                        else if (v.TryGetProperty("f", out var f))
                            prefs[p.Name] = f.ValueKind == JsonValueKind.String ? float.Parse(f.GetString(), CultureInfo.InvariantCulture) : f.GetSingle();
                    }
                }
                catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: can't read " + file + ": " + e.Message); }
                return prefs;
            }
        }

        /// <summary>
        /// Each setter and delete rewrites the whole file at once, where Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Prefs[key] = value; Save(); }
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }

        public static void Save()
        {
            var p = Prefs;
            using var stream = File.Create(FilePath);
            using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
            w.WriteStartObject();
            foreach (var kv in p)
            {
                if (kv.Value is string s) { w.WriteString(kv.Key, s); continue; }
                w.WriteStartObject(kv.Key);
                if (kv.Value is int i) w.WriteNumber("i", i);
                else if (float.IsFinite((float)kv.Value)) w.WriteNumber("f", (float)kv.Value);
                else w.WriteString("f", ((float)kv.Value).ToString(CultureInfo.InvariantCulture));
                w.WriteEndObject();
            }
            w.WriteEndObject();
        }

        internal static void Clear()
        {
            prefs = null;
            loadedFrom = null;
        }
    }
}

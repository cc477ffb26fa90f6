// Stand-in for the Unity engine (UnityEngine.JsonUtility): real, Unity's field rules; an asset reference is its resource path.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Unity's FromJson refuses types derived from UnityEngine.Object, ScriptableObject
            // among them, and throws; this stub creates a ScriptableObject for such a type, fills
            // it and runs its Awake.
            object target = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.Create(type, false) : EngineLoop.New(type);
            FromJsonOverwrite(json, target);
            if (target is ScriptableObject so) so.RunAwake();
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            ReadObject(doc.RootElement, objectToOverwrite, 0);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Serial.Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (!double.IsFinite(d)) w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                else if (t == typeof(float)) w.WriteNumberValue((float)v);
                else w.WriteNumberValue(d);
            }
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t)) w.WriteStringValue(Resources.PathOf(v as Object) ?? "");
            else if (t.IsArray || Serial.IsList(t))
            {
                var et = Serial.ElementType(t);
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, et, e, depth + 1);
                w.WriteEndArray();
            }
            else if (depth > MaxDepth) { w.WriteStartObject(); w.WriteEndObject(); }
            else WriteObject(w, v ?? EngineLoop.New(t), depth);
        }

        static void ReadObject(JsonElement e, object target, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Serial.Fields(target.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out var v))
                {
                    bool found = false;
                    foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                        if (e.TryGetProperty(a.oldName, out v)) { found = true; break; }
                    if (!found) continue;
                }
                f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth + 1));
            }
        }

        static object ReadValue(JsonElement v, Type t, object existing, int depth)
        {
            var k = v.ValueKind;
            if (t == typeof(string)) return k == JsonValueKind.String ? v.GetString() : k == JsonValueKind.Null ? null : v.GetRawText();
            if (t == typeof(bool)) return k == JsonValueKind.True || (k == JsonValueKind.Number && v.GetDouble() != 0);
            if (t.IsEnum)
            {
                if (k == JsonValueKind.String) return Enum.Parse(t, v.GetString(), true);
                return k == JsonValueKind.Number ? Enum.ToObject(t, v.TryGetInt64(out var l) ? l : (long)v.GetDouble()) : existing;
            }
            if (t.IsPrimitive)
            {
                if (k == JsonValueKind.String) return Convert.ChangeType(double.Parse(v.GetString(), CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
                if (k != JsonValueKind.Number) return existing;
                if (t == typeof(ulong)) return v.GetUInt64();
                if (t != typeof(float) && t != typeof(double) && v.TryGetInt64(out var n)) return Convert.ChangeType(n, t);
                return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
                return k == JsonValueKind.String && v.GetString().Length > 0 ? Resources.Load(v.GetString(), t) : null;
            if (t.IsArray || Serial.IsList(t))
            {
                if (k != JsonValueKind.Array) return existing;
                var et = Serial.ElementType(t);
                int len = v.GetArrayLength(), i = 0;
                IList r = t.IsArray ? Array.CreateInstance(et, len) : (IList)Activator.CreateInstance(t);
                foreach (var item in v.EnumerateArray())
                {
                    var x = ReadValue(item, et, et.IsValueType ? Activator.CreateInstance(et) : null, depth + 1);
                    if (t.IsArray) r[i++] = x; else r.Add(x);
                }
                return r;
            }
            if (k != JsonValueKind.Object || depth > MaxDepth) return existing;
            var target = existing ?? EngineLoop.New(t);
            ReadObject(v, target, depth);
            return target;
        }
    }
}

// Stand-in for the Unity engine's serialization rules and Object.Instantiate's cloning (internal, not Unity types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Serial
    {
        static readonly Dictionary<Type, FieldInfo[]> unity = new Dictionary<Type, FieldInfo[]>(), all = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static bool IsEngine(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        static bool IsBase(Type t) => t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);

        static readonly Dictionary<Type, bool> noRefs = new Dictionary<Type, bool>();

        // A value with no references inside (a primitive, or a struct of those) is copied as it is.
        public static bool NoRefs(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (!t.IsValueType) return false;
            lock (noRefs)
            {
                if (noRefs.TryGetValue(t, out var r)) return r;
                noRefs[t] = r = true;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!NoRefs(f.FieldType)) { r = false; break; }
                return noRefs[t] = r;
            }
        }

        public static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        public static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        // Unity's serializable field types: primitives, enums, strings, Object references, [Serializable] classes and
        // structs, the engine's own structs and classes, and one-dimensional arrays or Lists of those.
        public static bool IsSerializable(Type t, bool collection = true)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return collection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (IsList(t)) return collection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return IsEngine(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool NotSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

        static bool UnityRule(FieldInfo f) => !f.IsInitOnly && !f.IsLiteral && !NotSerialized(f)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType);

        // Fields Unity serializes (base class first), as JsonUtility reads and writes them.
        public static FieldInfo[] Fields(Type t) => Get(t, unity, false);

        // As Unity's serializer leaves them on a new script: no null string, array, List or [Serializable] class.
        public static void FillNulls(object o, int depth = 0)
        {
            // Filling stops past nesting depth 7; Unity's serializer has a depth limit of 10
            // levels.
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t)) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
                if (v == null) continue;
                if (!t.IsArray && !IsList(t) && t != typeof(string)) FillNulls(v, depth + 1);
                f.SetValue(o, v);
            }
        }

        // Fields Instantiate copies: Unity's rule for scripts, every field but delegates for the engine's own types.
        public static FieldInfo[] CloneFields(Type t) => Get(t, all, true);

        static FieldInfo[] Get(Type t, Dictionary<Type, FieldInfo[]> cache, bool clone)
        {
            lock (cache)
            {
                if (cache.TryGetValue(t, out var r)) return r;
                var levels = new List<Type>();
                for (var b = t; !IsBase(b); b = b.BaseType) levels.Insert(0, b);
                var list = new List<FieldInfo>();
                foreach (var l in levels)
                    foreach (var f in l.GetFields(Declared))
                    {
                        if (clone && IsEngine(l) ? !f.IsLiteral && !NotSerialized(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType) : UnityRule(f))
                            list.Add(f);
                    }
                return cache[t] = list.ToArray();
            }
        }
    }

    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null) return CloneAsset(original, map);

            var pairs = new List<Component>();
            var created = new List<GameObject>();
            var root = Build(srcGo, map, pairs, created);
            foreach (var c in pairs) CopyComponent(c, (Component)map[c], map);
            root.m_Name = srcGo.m_Name + "(Clone)";
            Transform s = srcGo.tr, t = root.tr;
            if (parent != null)
            {
                t.parentTr = parent;
                parent.children.Add(t);
            }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldStays)
            {
                t.position = s.position;
                t.rotation = s.rotation;
                Vector3 ws = s.lossyScale, ps = parent != null ? parent.lossyScale : Vector3.one;
                t.localScale = new Vector3(ps.x == 0f ? 0f : ws.x / ps.x, ps.y == 0f ? 0f : ws.y / ps.y, ps.z == 0f ? 0f : ws.z / ps.z);
            }
            foreach (var g in created)
            {
                if (g.isAsset) continue;
                EngineLoop.objects.Add(g);
                foreach (var c in g.comps) if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            }
            EngineLoop.RefreshActive(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject Build(GameObject src, Dictionary<object, object> map, List<Component> pairs, List<GameObject> created)
        {
            var go = new GameObject(src.m_Name, true, src.tr.GetType());
            created.Add(go);
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            map[src.tr] = go.tr;
            pairs.Add(src.tr);
            go.tr.localPosition = src.tr.localPosition;
            go.tr.localRotation = src.tr.localRotation;
            go.tr.localScale = src.tr.localScale;
            for (int i = 1; i < src.comps.Count; i++)
            {
                var c = src.comps[i];
                var n = (Component)EngineLoop.New(c.GetType());
                n.go = go;
                go.comps.Add(n);
                map[c] = n;
                pairs.Add(c);
            }
            foreach (var ch in src.tr.children)
            {
                var cg = Build(ch.go, map, pairs, created);
                cg.tr.parentTr = go.tr;
                go.tr.children.Add(cg.tr);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledField = b.enabledField;
            dst.hideFlags = src.hideFlags;
            CopyFields(src, dst, map);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Serial.CloneFields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        // ScriptableObjects get a new instance with their serialized fields; other engine assets a memberwise copy.
        static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            Object r;
            if (original is ScriptableObject)
            {
                r = ScriptableObject.Create(original.GetType(), false);
                map[original] = r;
                CopyFields(original, r, map);
            }
            else
            {
                r = original.CloneMemberwise();
                map[original] = r;
                foreach (var f in Serial.CloneFields(original.GetType()))
                {
                    var v = f.GetValue(original);
                    if (v is Array || v is IList) f.SetValue(r, Copy(v, map));
                }
            }
            r.m_Name = original.m_Name + "(Clone)";
            if (r is ScriptableObject so) so.RunAwake();
            return r;
        }

        // References to objects cloned here point to their clones; others stay. Collections and plain objects are copied.
        internal static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                if (Serial.NoRefs(t.GetElementType())) return a.Clone();
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = r;
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
                return r;
            }
            if (Serial.IsList(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                map[v] = r;
                foreach (var e in (IList)v) if (!(e is Delegate)) r.Add(Copy(e, map));
                return r;
            }
            if (v is IDictionary && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return Activator.CreateInstance(t, v);
            if (t.IsValueType)
            {
                if (Serial.NoRefs(t)) return v;
                var r = RuntimeHelpers.GetObjectValue(v);
                foreach (var f in Serial.CloneFields(t)) f.SetValue(r, Copy(f.GetValue(v), map));
                return r;
            }
            if (!Serial.IsEngine(t) && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            var n = EngineLoop.New(t);
            map[v] = n;
            CopyFields(v, n, map);
            return n;
        }
    }
}

// Stand-in for the Unity engine's player loop (not a Unity type): the frames the host and the tests run.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
        internal static int buildingPrefab;
        internal static bool inFrame, inFixed;
        /// <summary>
        /// Every frame advances Time by exactly this step, whatever real time passed; Unity
        /// measures the real length of each frame.
        /// </summary>
        const float FrameStep = 1f / 60f;

        // One frame: time, Start, Destroy of what went between frames, what awaits posted, FixedUpdate, Update, coroutines and Invokes, LateUpdate, end of frame, Start of the scripts made in the frame, Destroy, scene loads.
        public static void RunFrame()
        {
            inFrame = true;
            Application.mainThread = Environment.CurrentManagedThreadId;
            if (SynchronizationContext.Current != UnitySynchronizationContext.instance)
                SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.instance);
            try
            {
                Time.Advance(FrameStep);
                RunStarts();
                // what a test or the host destroyed between frames goes as at the end of the frame before: it gets no Update
                DestroyPending();
                UnitySynchronizationContext.instance.Execute();
                int n = 0;
                // Catch-up is capped at eight fixed steps per frame; Unity bounds it by
                // Time.maximumDeltaTime instead.
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f && n++ < 8)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    inFixed = true;
                    foreach (var b in Snapshot()) if (Runs(b) && b.Msg.fixedUpdate != null) Call(b, b.FixedUpdateCall);
                    Resume(3);
                    inFixed = false;
                }
                foreach (var b in Snapshot()) if (Runs(b) && b.Msg.update != null) Call(b, b.UpdateCall);
                Resume(0);
                RunInvokes();
                foreach (var b in Snapshot()) if (Runs(b) && b.Msg.lateUpdate != null) Call(b, b.LateUpdateCall);
                Resume(2);
                // as Unity: a script made during the frame starts before the frame's Destroy calls are carried out
                RunStarts();
                RunDestroys();
                SceneManager.ProcessPending();
                behaviours.RemoveAll(b => b.destroyed);
                objects.RemoveAll(g => g.destroyed);
            }
            finally { inFrame = inFixed = false; }
        }

        // Frames until Application.Quit was called or the limit; returns the frames run.
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && !Application.quitRequested) { RunFrame(); n++; }
            return n;
        }

        // Destroys every object and forgets scenes, builders, prefabs, PlayerPrefs cache, Time and the quit flag.
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.tr.parentTr == null) DestroyNow(go);
            foreach (var so in scriptables) so.destroyed = true;
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); scriptables.Clear(); routines.Clear();
            invokes.Clear(); pendingDestroy.Clear(); timedDestroy.Clear();
            UnitySynchronizationContext.instance.Clear();
            buildingPrefab = 0;
            inFrame = inFixed = false;
            Resources.Clear();
            SceneManager.Clear();
            PlayerPrefs.Clear();
            Time.Clear();
            Application.Clear();
        }

        static MonoBehaviour[] Snapshot() => behaviours.ToArray();
        static bool Runs(MonoBehaviour b) => b.started && !b.destroyed && b.enabledField && b.go.activeH;

        static void RunStarts()
        {
            for (int pass = 0; pass < 8 && pendingStart.Count > 0; pass++)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in list)
                {
                    if (b.destroyed || b.started) continue;
                    if (!b.enabledField || !b.go.activeH) { pendingStart.Add(b); continue; }
                    b.started = true;
                    var m = b.Msg.start;
                    if (m == null) continue;
                    if (typeof(System.Collections.IEnumerator).IsAssignableFrom(m.ReturnType))
                    {
                        try { b.StartCoroutine((System.Collections.IEnumerator)m.Invoke(b, null)); }
                        catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e, b); }
                    }
                    else Call(b, m);
                }
                if (list.Length == pendingStart.Count) break;
            }
        }

        static void Resume(int phase)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeH) { c.done = true; continue; }
                if (c.Ready(phase)) c.Step();
            }
            routines.RemoveAll(c => c.done);
            foreach (var b in behaviours) if (b.routines.Count > 0) b.routines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.cancelled || i.due > Time.time) continue;
                if (i.owner.destroyed) { i.cancelled = true; continue; }
                if (i.rate > 0f) i.due += i.rate; else i.cancelled = true;
                Call(i.owner, i.method);
            }
            invokes.RemoveAll(i => i.cancelled);
        }

        static void RunDestroys()
        {
            float now = Time.time;
            for (int i = timedDestroy.Count - 1; i >= 0; i--)
                if (timedDestroy[i].Value <= now) { pendingDestroy.Add(timedDestroy[i].Key); timedDestroy.RemoveAt(i); }
            DestroyPending();
        }

        static void DestroyPending()
        {
            for (int guard = 0; guard < 8 && pendingDestroy.Count > 0; guard++)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) objects.Add(go);
            RefreshActive(go);
        }

        // Recomputes activeInHierarchy down from go, running Awake/OnEnable or OnDisable where it changes.
        // As Unity: the whole subtree takes its new active state first, then its scripts get Awake/OnEnable (or
        // OnDisable) in hierarchy order, so a parent's Awake finds its children active.
        internal static void RefreshActive(GameObject go)
        {
            var changed = new List<GameObject>();
            MarkActive(go, changed);
            if (changed.Count == 0) return;
            bool now = changed[0].activeH;
            foreach (var g in changed)
            {
                if (g.isAsset) continue;
                foreach (var c in g.comps.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || g.activeH != now) continue;
                    if (now) mb.Activate();
                    else { mb.Deactivate(); mb.StopRoutines(); }
                }
            }
        }

        static void MarkActive(GameObject go, List<GameObject> changed)
        {
            var p = go.tr.parentTr;
            bool now = go.activeSelfField && !go.destroyed && (p == null || p.go.activeH);
            if (now == go.activeH) return;
            go.activeH = now;
            changed.Add(go);
            foreach (var ch in go.tr.children.ToArray()) MarkActive(ch.go, changed);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                Gather(go, all);
                foreach (var g in all)
                    foreach (var c in g.comps.ToArray())
                        if (c is MonoBehaviour mb) { mb.Deactivate(); mb.StopRoutines(); }
                foreach (var g in all)
                    foreach (var c in g.comps.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !g.isAsset) Call(mb, mb.Msg.onDestroy);
                var p = go.tr.parentTr;
                if (p != null) RemoveRef(p.children, go.tr);
                go.tr.parentTr = null;
                foreach (var g in all)
                {
                    g.destroyed = true;
                    g.activeH = false;
                    foreach (var c in g.comps) c.destroyed = true;
                }
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is MonoBehaviour mb)
                {
                    mb.Deactivate();
                    mb.StopRoutines();
                    if (mb.awoken) Call(mb, mb.Msg.onDestroy);
                }
                if (c.go != null) RemoveRef(c.go.comps, c);
                c.destroyed = true;
            }
            else if (o is ScriptableObject so)
            {
                Call(so, so.Msg.onDisable);
                Call(so, so.Msg.onDestroy);
                so.destroyed = true;
                RemoveRef(scriptables, so);
            }
            else o.destroyed = true;
        }

        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var ch in go.tr.children) Gather(ch.go, all);
        }

        // A game script's callback; exceptions are logged as Unity does and the loop goes on.
        internal static void Call(Object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        internal static void Call(Object target, Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        // A new instance through its parameterless constructor (so field initialisers run), else a blank one.
        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                try
                {
                    var o = Activator.CreateInstance(t, true);
                    if (o is Object && !Serial.IsEngine(t)) Serial.FillNulls(o);
                    return o;
                }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}

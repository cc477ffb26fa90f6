// Stand-in for the Unity engine (Coroutine, yield instructions, AsyncOperation): real, resumed by EngineLoop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        int kind, lastFrame; // kind: 0 next frame, 1 seconds, 2 end of frame, 3 fixed update, 4 until 'wait' is over
        float until;
        object wait;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            lastFrame = Time.frameCount;
            object y;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
                y = routine.Current;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e, owner);
                return;
            }
            kind = 0;
            wait = null;
            if (y is WaitForSeconds ws) { kind = 1; until = Time.time + ws.m_Seconds; }
            else if (y is WaitForEndOfFrame) kind = 2;
            else if (y is WaitForFixedUpdate) kind = 3;
            else if (y is Coroutine || y is AsyncOperation || y is CustomYieldInstruction) { kind = 4; wait = y; }
            else if (y is IEnumerator e) { kind = 4; wait = owner.StartCoroutine(e); }
        }

        // phase: 0 after Update, 2 end of frame, 3 after FixedUpdate.
        internal bool Ready(int phase)
        {
            if (kind == 2 || kind == 3) return phase == kind;
            if (phase != 0 || lastFrame >= Time.frameCount) return false;
            if (kind == 1) return Time.time >= until;
            if (kind == 4)
            {
                if (wait is Coroutine c) return c.done;
                if (wait is AsyncOperation op) return op.isDone;
                if (wait is CustomYieldInstruction ci)
                {
                    try { return !ci.keepWaiting; }
                    catch (Exception ex) { Debug.LogException(ex); return true; }
                }
            }
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Unscaled time: the engine loop's fixed frame step, not the wall clock.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public float waitTime { get; set; }
        /// <summary>
        /// Unlike Unity, whose timer starts at the first keepWaiting check and restarts once it
        /// ends, the deadline here is fixed at construction, so setting waitTime later changes
        /// nothing.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // A plain new AsyncOperation is already done; scene loads finish theirs on a later frame.
    public class AsyncOperation : YieldInstruction
    {
        internal bool done = true;
        internal float prog = 1f;
        Action<AsyncOperation> handlers;

        public bool isDone => done;
        public float progress => prog;
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (done) value?.Invoke(this); else handlers += value; }
            remove { handlers -= value; }
        }

        internal void Finish()
        {
            done = true;
            prog = 1f;
            var h = handlers;
            handlers = null;
            h?.Invoke(this);
        }
    }
}

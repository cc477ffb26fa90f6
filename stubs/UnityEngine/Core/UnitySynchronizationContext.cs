// Stand-in for the Unity engine's UnitySynchronizationContext: what the game's awaits post from any thread runs on the
// player loop's thread in the next frame.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal static readonly UnitySynchronizationContext instance = new UnitySynchronizationContext();
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

        public override SynchronizationContext CreateCopy() => this;

        // What was posted before this call; what these post goes on in the next frame.
        internal void Execute()
        {
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var p); n--)
            {
                try { p.callback(p.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear() => posted.Clear();
    }
}

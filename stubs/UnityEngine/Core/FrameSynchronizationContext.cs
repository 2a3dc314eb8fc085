// Stand-in for Unity's UnitySynchronizationContext: continuations posted from any thread run on the main thread during a frame.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { d(s); done.Set(); }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this call; what those post runs next frame.</summary>
        internal void RunPending()
        {
            int count = m_Queue.Count;
            for (int i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
            {
                try
                {
                    item.callback(item.state);
                }
                catch (System.Exception e)
                {
                    EngineLoop.ReportException(e);
                }
            }
        }

        internal void Clear() => m_Queue.Clear();
    }
}

// Stands in for Android's main looper: the queue of work posted to the UI thread (RunOnUiThread from
// other threads, and the continuations of the game's awaits), run by the host between frames.
using System.Collections.Concurrent;
using System.Threading;

namespace Host
{
    sealed class UiLoop : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        readonly Thread thread = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>Takes the oldest posted item, if any.</summary>
        public bool TryTake(out SendOrPostCallback d, out object state)
        {
            if (queue.TryDequeue(out var item))
            {
                (d, state) = item;
                return true;
            }
            d = null;
            state = null;
            return false;
        }
    }
}

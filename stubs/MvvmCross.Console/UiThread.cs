/*
 * Part of the MvvmCross console platform (a stand-in for a phone's UI): the one UI thread. Work
 * posted to its synchronization context runs when the platform pumps, and it counts the async void
 * operations in flight, so that the platform can wait until the app has settled before it prints.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MvvmCross.Console
{
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> m_queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int m_operations;

        public Action<Exception> UnhandledException { get; set; }

        public int Operations => m_operations;

        public override void Post(SendOrPostCallback d, object state) => m_queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref m_operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref m_operations);

        /// <summary>Runs what is posted until <paramref name="until"/> holds, or the time is up.</summary>
        public void Pump(Func<bool> until, TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            while (!until() && DateTime.UtcNow < end)
            {
                if (m_queue.TryTake(out var item, 20))
                {
                    try
                    {
                        item.Callback(item.State);
                    }
                    catch (Exception e)
                    {
                        UnhandledException?.Invoke(e);
                    }
                }
            }
        }

        public bool IsIdle => m_queue.Count == 0;
    }
}

/*
 * Runs posted callbacks in order on one background thread and serves as its own
 * SynchronizationContext, so awaits started there resume there. pending counts callbacks queued or
 * running, and lastWork holds the time of the last enqueue or completion. IdleFor reads both. Send
 * enqueues and blocks until its callback ends, and Stop completes the queue, after which the loop
 * runs the remaining items and the thread exits.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Dashboards.Host
{
    /// <summary>The UI thread: one dedicated thread working through a queue, as the phone's main looper does.</summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        /// <summary>
        /// Raised before an item is queued and lowered after it runs, so it is not zero while work
        /// is waiting or running.
        /// </summary>
        int pending;
        /// <summary>
        /// Milliseconds from Environment.TickCount64.
        /// </summary>
        long lastWork = Environment.TickCount64;

        public UiThread()
        {
            // A background thread does not keep the process alive after Stop or exit.
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>True when nothing is queued or running and nothing has run for <paramref name="ms"/>.</summary>
        public bool IdleFor(int ms) => Volatile.Read(ref pending) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= ms;

        public override void Post(SendOrPostCallback d, object state)
        {
            // Counting and timestamping before Add keeps IdleFor from seeing an idle queue in the
            // gap between adding and counting.
            Interlocked.Increment(ref pending);
            Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            try
            {
                queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending); // stopped
            }
        }

        /// <summary>
        /// On the UI thread the callback runs inline, since waiting on its own queue would never
        /// finish. Otherwise an exception is carried back and rethrown wrapped.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Interlocked.Increment(ref pending);
                queue.Add((s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state)); // unlike Post, throws once stopped: nothing would set done
                done.Wait();
            }
            if (error != null)
                throw new InvalidOperationException("UI thread call failed", error);
        }

        /// <summary>
        /// Returns this instance, since there is only one thread and one queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public void Stop() => queue.CompleteAdding();

        void Loop()
        {
            // Installed on the loop thread so awaits inside callbacks post their continuations
            // back to this queue.
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    // An exception in a callback is logged and the loop goes on with the next
                    // item.
                    Console.Error.WriteLine("[ui] unhandled: " + e);
                }
                finally
                {
                    // Set after the callback, so IdleFor measures quiet time from the end of the
                    // last callback.
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }
}

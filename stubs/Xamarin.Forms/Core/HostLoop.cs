// Stand-in for the Xamarin.Forms main (UI) thread: a run loop the console host drives; await continuations come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    public static class HostLoop
    {
        private static readonly Queue<Action> _queue = new Queue<Action>();
        private static readonly object _lock = new object();
        private static readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private static int _threadId = -1;
        private static int _operations;
        public static readonly List<Func<bool>> BusyChecks = new List<Func<bool>>();

        public static bool IsInstalled => _threadId >= 0;
        /// <summary>Async void handlers (commands, event handlers) started on the loop and not finished yet.</summary>
        public static int PendingOperations => Volatile.Read(ref _operations);

        public static bool IsOnLoopThread => !IsInstalled || Thread.CurrentThread.ManagedThreadId == _threadId;

        public static void Install()
        {
            _threadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
        }

        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            if (!IsInstalled)
            {
                action();
                return;
            }
            lock (_lock)
            {
                _queue.Enqueue(action);
            }
            _signal.Set();
        }

        public static bool RunUntilIdle(int quietMs = 300, int maxMs = 20000)
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (true)
            {
                Action next = null;
                lock (_lock)
                {
                    if (_queue.Count > 0)
                    {
                        next = _queue.Dequeue();
                    }
                }
                if (next != null)
                {
                    Run(next);
                    quiet.Restart();
                    if (total.ElapsedMilliseconds > maxMs)
                    {
                        return false;
                    }
                    continue;
                }
                if (quiet.ElapsedMilliseconds >= quietMs && !AnyBusy())
                {
                    return true;
                }
                if (total.ElapsedMilliseconds > maxMs)
                {
                    return false;
                }
                _signal.WaitOne(20);
            }
        }

        private static bool AnyBusy()
        {
            Func<bool>[] checks;
            lock (BusyChecks)
            {
                checks = BusyChecks.ToArray();
            }
            foreach (var check in checks)
            {
                try
                {
                    if (check())
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("ERROR: " + ex);
                }
            }
            return false;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR: " + ex);
            }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => HostLoop.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref _operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
        }
    }
}

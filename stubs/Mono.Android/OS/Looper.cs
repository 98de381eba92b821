// Stand-in for the main Looper and its message queue (Android.OS.Looper, MessageQueue.IdleHandler): the phone's one
// main thread. Work posted from any thread runs here in order; idle handlers run each time the queue runs empty.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        Thread thread;

        public static Looper MainLooper { get; private set; }

        public static readonly List<Action> IdleHandlers = new List<Action>();

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        // Makes the calling thread the main thread.
        public static Looper Prepare()
        {
            MainLooper = new Looper { thread = Thread.CurrentThread };
            SetSynchronizationContext(MainLooper);
            Android.App.Application.SynchronizationContext = MainLooper;
            return MainLooper;
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        // Runs posted work until the queue has stayed empty for `quiet`, or `limit` has passed.
        public void RunUntilIdle(TimeSpan quiet, TimeSpan limit)
        {
            var watch = Stopwatch.StartNew();
            var idleSince = watch.Elapsed;
            while (watch.Elapsed < limit)
            {
                if (RunOne(TimeSpan.FromMilliseconds(20)))
                    idleSince = watch.Elapsed;
                else if (watch.Elapsed - idleSince >= quiet)
                    return;
            }
        }

        // Runs posted work for `time`.
        public void RunFor(TimeSpan time)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < time)
                RunOne(time - watch.Elapsed);
        }

        bool RunOne(TimeSpan wait)
        {
            if (!queue.TryTake(out var action, wait))
                return false;
            try
            {
                action();
            }
            catch (Exception e)
            {
                // On a phone an exception on the main thread ends the app; here it is shown and the phone goes on.
                Android.App.SystemUi.Show("app crashed: " + e);
            }
            if (queue.Count == 0)
                foreach (var idle in IdleHandlers.ToArray())
                    idle();
            return true;
        }
    }
}

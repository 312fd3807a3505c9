// Stand-in for Silverlight's UI thread dispatcher (not the real one): actions queued from any
// thread and timer ticks run on the application's thread while the host part runs the dispatcher.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly Thread thread = Thread.CurrentThread;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        internal readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        /// <summary>
        /// The host part: runs queued actions and due timers until the condition holds or the time
        /// is up, and returns the condition.
        /// </summary>
        public bool Run(TimeSpan timeout, Func<bool> until)
        {
            var end = clock.Elapsed + timeout;
            while (true)
            {
                Action action;
                while (queue.TryDequeue(out action))
                {
                    action();
                }
                foreach (var timer in timers.Where(t => t.due <= clock.Elapsed).ToList())
                {
                    timer.RaiseTick();
                }
                if (until() || clock.Elapsed >= end)
                {
                    return until();
                }
                Thread.Sleep(10);
            }
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            var timers = Deployment.Current.dispatcher.timers;
            due = Dispatcher.clock.Elapsed + Interval;
            timers.Remove(this);
            timers.Add(this);
        }

        public void Stop()
        {
            Deployment.Current.dispatcher.timers.Remove(this);
        }

        internal void RaiseTick()
        {
            due = Dispatcher.clock.Elapsed + Interval;
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}

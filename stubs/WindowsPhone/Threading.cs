/*
 * Stand-in for the phone's UI thread: one thread that runs BeginInvoke'd actions and timer ticks in
 * order, handing what they throw to Application.UnhandledException.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        internal Dispatcher()
        {
            thread = new Thread(Run) { Name = "UI", IsBackground = true };
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// Returns nothing here, where the phone's Dispatcher.BeginInvoke returns a
        /// DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        internal void Invoke(Action a)
        {
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try
                    {
                        a();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        private void Run()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Application.Current.OnUnhandledException(e);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        // Running timers stay referenced here, as the phone's dispatcher holds them.
        private static readonly HashSet<DispatcherTimer> running = new HashSet<DispatcherTimer>();
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            lock (running)
                running.Add(this);
            timer = new Timer(_ => dispatcher.BeginInvoke(() =>
            {
                if (timer != null && Tick != null)
                    Tick(this, EventArgs.Empty);
            }), null, Interval, Interval);
        }

        public void Stop()
        {
            lock (running)
                running.Remove(this);
            // Stop before any Start throws here because timer is still null, whereas the phone's
            // DispatcherTimer.Stop on a timer that isn't running does nothing.
            timer.Dispose();
            timer = null;
        }
    }
}

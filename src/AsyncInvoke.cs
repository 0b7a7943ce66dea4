/*
 * Runs actions off the calling thread in three ways. Invoke starts a new thread per action or runs
 * it inline. InvokeInGui posts to the UI dispatcher and can block until the action has run.
 * EnqueueInvoke adds to a shared queue that a single background loop thread drains; that thread is
 * started by the static constructor on first use of the class. The loop hands each dequeued action
 * to Invoke, so queued actions start in order but may then run at the same time. Locking the event
 * object guards the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using HandsfreeSms.ViewModel;

namespace HandsfreeSms
{
    public static class AsyncInvoke
    {
        private static bool _running = true;
        private static Thread queueThread;
        private static Queue<Action> actionQueue;
        private static AutoResetEvent are;

        static AsyncInvoke()
        {
            queueThread = new Thread(queueThreadLoop);
            actionQueue = new Queue<Action>();
            are = new AutoResetEvent(false);
            queueThread.Name = "AsyncInvoke.QueueThread";
            queueThread.Start();
        }

        public static void Invoke(Action action, bool async = true)
        {
            if (async)
                new Thread(() => {
                    action();
                }) { Name = "AsyncInvoke => " + action.Method.Name }.Start();
            else
                action();
        }

        public static void InvokeInGui(Action action, bool async = true)
        {
            if (async)
                Deployment.Current.Dispatcher.BeginInvoke(action);
            else
            {
                ManualResetEvent mrv = new ManualResetEvent(false);
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    action();
                    mrv.Set();
                });
                // With async false this blocks until the dispatcher has run the action, so it must
                // not be called that way from the UI thread, which could then never run it.
                mrv.WaitOne();
            }
        }

        public static void EnqueueInvoke(Action action, bool async = true)
        {
            if (async)
            {
                lock (are)
                {
                    actionQueue.Enqueue(action);
                }
                // Several Sets before the loop wakes collapse into one signal, but no action is
                // lost because the loop empties the whole queue on each wake.
                are.Set();
            }
            else
            {
                ManualResetEvent mrv = new ManualResetEvent(false);
                lock (are)
                {
                    actionQueue.Enqueue(() =>
                    {
                        action();
                        mrv.Set();
                    });
                }
                are.Set();
                // The caller waits until its action has finished on the worker thread the loop
                // starts for it.
                mrv.WaitOne();
            }
        }

        private static void queueThreadLoop()
        {
            while (_running)
            {
                are.WaitOne();
                lock (are)
                {
                    while (actionQueue.Count > 0)
                    {
                        Action action = actionQueue.Dequeue();
                        // Each action gets its own thread, so a long action does not hold the lock
                        // or delay later queue items.
                        AsyncInvoke.Invoke(action, true);
                    }
                }
            }
        }

        /// <summary>
        /// A callback that does nothing, with the AsyncCallback signature.
        /// </summary>
        public static void EmptyCallback(IAsyncResult ar)
        {
        }
    }
}

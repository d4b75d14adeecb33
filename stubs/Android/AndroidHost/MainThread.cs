// Stands in for the phone's main (UI) thread, Android's main Looper: one thread running posted
// actions in order, with a SynchronizationContext that brings awaits back to it. After each
// action the screen tracker (Xamarin.Forms' Android backend part) looks at what is shown.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class MainThread
    {
        private static readonly object gate = new object();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static Thread thread;

        public static bool IsMainThread
        {
            get { return thread != null && Thread.CurrentThread == thread; }
        }

        /// <summary>
        /// The page the screen tracker last showed (null before the app shows one).
        /// </summary>
        public static Page ShownPage
        {
            get { return ScreenTracker.Shown; }
        }

        public static void Post(Action action)
        {
            Start();
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is rethrown here.
        /// </summary>
        public static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Keeps the app alive: blocks the calling thread for as long as the main thread runs.
        /// </summary>
        public static void Run()
        {
            Start();
            thread.Join();
        }

        private static void Start()
        {
            lock (gate)
            {
                if (thread != null)
                    return;
                thread = new Thread(Loop) { Name = "main", IsBackground = true };
                thread.Start();
            }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(gate);
                    action = queue.Dequeue();
                }
                Run(action);
                if (ScreenTracker.Started)
                    Run(ScreenTracker.Track);
            }
        }

        /// <summary>
        /// A real app would crash on an exception here; the host prints it and goes on.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Screen.Print("CRASH " + e);
            }
        }

        private class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainThread.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                MainThread.Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}

// Stands in for Android's activity start: the system creates the app's activity and calls its
// OnCreate on the main thread.
using System;
using Android.App;

namespace AndroidHost
{
    public static class Launcher
    {
        /// <summary>
        /// The activity on the screen: the one started last.
        /// </summary>
        public static Activity Activity { get; private set; }

        /// <summary>
        /// Creates the activity and runs its OnCreate on the main thread; an exception from
        /// OnCreate is rethrown here.
        /// </summary>
        public static void Start<T>() where T : Activity, new()
        {
            MainThread.Invoke(() =>
            {
                Activity = new T();
                Activity.PerformCreate(null);
            });
        }
    }
}

// Stands in for Android's activity start: the system creates the app's activity and calls its
// OnCreate on the main thread.
using System;
using Android.App;

namespace AndroidHost
{
    public static class Launcher
    {
        /// <summary>
        /// Creates the activity and runs its OnCreate on the main thread; an exception from
        /// OnCreate is rethrown here.
        /// </summary>
        public static void Start<T>() where T : Activity, new()
        {
            MainThread.Invoke(() => new T().PerformCreate(null));
        }
    }
}

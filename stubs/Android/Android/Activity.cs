// Stands in for Android.App.Activity: the screen the host creates; the host calls OnCreate on
// the main thread through AndroidHost.Launcher.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            // The host keeps no window state for an activity to restore.
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}

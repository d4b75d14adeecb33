// Stands in for Android.App.Activity: the screen the host creates; the host calls OnCreate on
// the main thread through AndroidHost.Launcher, and OnBackPressed when the user presses back.
using Android.Content;
using Android.OS;
using AndroidHost;

namespace Android.App
{
    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            // The host keeps no window state for an activity to restore.
        }

        /// <summary>
        /// Android's default: the activity finishes and the phone shows its home screen; the
        /// host's process, as Android's, keeps running.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Screen.Print("FINISH " + GetType().Name + ": back closed the app");
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}

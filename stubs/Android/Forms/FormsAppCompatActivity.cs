// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity, the activity that shows
// a Xamarin.Forms application: it makes the application current, sends its start and starts
// the screen tracker that does the renderers' part (appearing pages, list rows).
using Android.App;
using AndroidHost;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            MainThread.Invoke(() =>
            {
                if (Application.Current != application)
                    Application.SetCurrentApplication(application);
                application.SendStart();
                ScreenTracker.Start();
            });
        }
    }
}

// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity, the activity that shows
// a Xamarin.Forms application: it makes the application current, sends its start and starts
// the screen tracker that does the renderers' part (appearing pages, list rows); the back key
// goes to the app's pages.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// Called from OnCreate, on the main thread.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.SendStart();
            ScreenTracker.Start();
        }

        /// <summary>
        /// The top modal page, else the main page, gets the back key; a page that does not
        /// handle it lets the activity finish.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!ScreenTracker.TopPage().SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}

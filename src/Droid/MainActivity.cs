using Android.Content;
using Android.OS;
using it.dratefen.calibrator.IOC;
using Xamarin.Forms;

namespace it.dratefen.calibrator.Droid
{
    /// <summary>
    /// The app's Android start: the host creates it and calls OnCreate.
    /// </summary>
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Read by SQLite_Android and SVersion for the app's resources and package.
        /// </summary>
        public static Context context;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            context = this;

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            DependencyService.Register<ISQLite, SQLite_Android>();
            DependencyService.Register<ISFileSystem, SFileSystem>();
            DependencyService.Register<ISVersion, SVersion>();

            LoadApplication(new App());
        }
    }
}

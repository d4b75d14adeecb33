// Stands in for Android.OS.Build.VERSION.SdkInt and Android.OS.BuildVersionCodes: the API level
// of the phone the app runs on. The host's caller sets it (default Q, API 29).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
        }
    }
}

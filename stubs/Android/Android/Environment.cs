// Stands in for Android.OS.Environment: the shared external storage, here the real folder
// "sdcard" under the phone's data folder (AndroidHost.Phone.DataDirectory), always mounted.
namespace Android.OS
{
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string MediaMountedReadOnly = "mounted_ro";

        public static string ExternalStorageState
        {
            get { return MediaMounted; }
        }

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(AndroidHost.Phone.DataDirectory + "/sdcard"); }
        }
    }
}

// Stands in for Android.Content.PM.PackageManager and PackageInfo: the phone knows the one
// installed package, the app, with the version name of its manifest.
namespace Android.Content.PM
{
    public class PackageManager
    {
        private readonly string versionName;

        internal PackageManager(string versionName)
        {
            this.versionName = versionName;
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = versionName };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }
}

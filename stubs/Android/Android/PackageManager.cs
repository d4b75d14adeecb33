// Stands in for Android.Content.PM.PackageManager and PackageInfo: the phone knows the one
// installed package, the app, with the version name of its manifest.
using System;

namespace Android.Content.PM
{
    public class PackageManager
    {
        private readonly string packageName;
        private readonly string versionName;

        internal PackageManager(string packageName, string versionName)
        {
            this.packageName = packageName;
            this.versionName = versionName;
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != this.packageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = versionName };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }
}

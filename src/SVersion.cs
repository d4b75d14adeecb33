/*
 * Returns the app's version name as reported by the Android package manager for this package.
 */
using it.dratefen.calibrator.IOC;

namespace it.dratefen.calibrator {
    public class SVersion : ISVersion {
        public string GetVersion() {
            var context = Droid.MainActivity.context;
            var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            return packageInfo.VersionName;
        }
    }
}

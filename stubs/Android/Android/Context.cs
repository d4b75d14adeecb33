// Stands in for Android.Content.Context: the app's resources and package, read from the app's
// AndroidManifest.xml and Resources/raw files that the app project copies to its output folder.
using System;
using System.IO;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context
    {
        private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private Resources resources;
        private PackageManager packageManager;
        private XElement manifest;

        public Resources Resources
        {
            get { return resources ?? (resources = new Resources(GetType().Assembly)); }
        }

        public PackageManager PackageManager
        {
            get
            {
                return packageManager ?? (packageManager = new PackageManager(
                    (string)Manifest.Attribute(XName.Get("versionName", AndroidNamespace))));
            }
        }

        public string PackageName
        {
            get { return (string)Manifest.Attribute("package"); }
        }

        private XElement Manifest
        {
            get
            {
                return manifest ?? (manifest = XDocument.Load(
                    Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);
            }
        }
    }
}

/*
 * Tests for the platform services the app reaches through its navigation object and
 * DependencyService: typed settings, writing text files under the emulated external storage, and
 * the version string.
 */
using System.IO;
using AndroidHost;
using it.dratefen.calibrator.IOC;
using Xamarin.Forms;
using Xunit;
using static Tests.AppUi;
using Navigation = it.dratefen.calibrator.ui.Navigation;

namespace Tests
{
    public class PlatformTests
    {
        /// <summary>
        /// The generic overloads hand the value to the typed one of its type, a null default too.
        /// </summary>
        [Fact]
        public void TheNavigatorKeepsTypedSettings()
        {
            _ = Session;
            ISSettings settings = Navigation.Istance;
            // SaveSetting<int> and LoadSetting<int> reach the int-typed store. A missing key
            // returns the supplied default, here null.
            settings.SaveSetting<int>("nav_count", 7);
            Assert.Equal(7, settings.LoadSetting<int>("nav_count", 0));
            Assert.Null(settings.LoadSetting<string>("nav_missing", null));
        }

        [Fact]
        public void TheFileSystemWritesUnderExternalStorageAndTheVersionIsTheManifests()
        {
            _ = Session;
            ISFileSystem files = DependencyService.Get<ISFileSystem>();
            Assert.True(files.HasPermission());
            Assert.True(files.isExternalStorageReadable());
            // External storage maps to the "sdcard" folder under the phone's data directory, so
            // the written file can be read back with File.
            string sdcard = Path.Combine(Phone.DataDirectory, "sdcard");

            Assert.True(files.WriteTextFile("SMC", "logs", "log.csv", "time;value\n1;4.5\n"));
            Assert.Equal("time;value\n1;4.5\n", File.ReadAllText(Path.Combine(sdcard, "SMC", "logs", "log.csv")));

            // The version string is expected to be "1.0".
            Assert.Equal("1.0", DependencyService.Get<ISVersion>().GetVersion());
        }
    }
}

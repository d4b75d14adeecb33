using System;
using System.IO;
using System.Linq;
using AndroidHost;
using it.dratefen.calibrator.IOC;
using Plugin.Settings;
using Xamarin.Forms;
using Xunit;
using static Tests.AppUi;
using Navigation = it.dratefen.calibrator.ui.Navigation;

namespace Tests
{
    public class PlatformTests
    {
        [Fact]
        public void TheNavigatorShowsWaiterAndToastAndKeepsTypedSettings()
        {
            _ = Session;
            var nav = Navigation.Istance;
            OnMain(() => nav.Show("Saved", TOAST_LENGHT.SHORT));
            Assert.Equal("Saved", Session.Toast.Shown.Last());
            OnMain(() => nav.Show("Download", "Waiting"));
            OnMain(() => nav.Message("Half done"));
            Assert.True(nav.isShowed());
            Assert.Equal("Half done", Session.Waiter.Text);
            OnMain(() => nav.Hide());
            Assert.False(nav.isShowed());

            ISSettings settings = nav;
            settings.SaveSetting<int>("nav_count", 7);
            settings.SaveSetting<string>("nav_name", "SMC");
            settings.SaveSetting<double>("nav_level", 2.5);
            Assert.Equal(7, CrossSettings.Current.GetValueOrDefault("nav_count", 0));
            Assert.Equal("SMC", CrossSettings.Current.GetValueOrDefault("nav_name", null));
            Assert.Equal(7, settings.LoadSetting<int>("nav_count", 0));
            Assert.Equal(2.5, settings.LoadSetting<double>("nav_level", 0));
            Assert.Equal("SMC", settings.LoadSetting<string>("nav_name", null));
            Assert.Null(settings.LoadSetting<string>("nav_missing", null));
            Assert.Equal(3L, settings.LoadSetting<long>("nav_missing", 3L));
        }

        [Fact]
        public void TheFileSystemWritesUnderExternalStorageAndTheVersionIsTheManifests()
        {
            _ = Session;
            ISFileSystem files = DependencyService.Get<ISFileSystem>();
            Assert.True(files.HasPermission());
            Assert.True(files.isExternalStorageReadable());
            string sdcard = Path.Combine(Phone.DataDirectory, "sdcard");

            Assert.True(files.WriteTextFile("SMC", "logs", "log.csv", "time;value\n1;4.5\n"));
            Assert.Equal("time;value\n1;4.5\n", File.ReadAllText(Path.Combine(sdcard, "SMC", "logs", "log.csv")));
            Assert.True(files.WriteTextFile("SMC", "logs", "log.csv", "2;5"));
            Assert.Equal("2;5", File.ReadAllText(Path.Combine(sdcard, "SMC", "logs", "log.csv")));
            Assert.True(files.WriteTextFile("SMC", "", "top.txt", "x"));
            Assert.Equal("x", File.ReadAllText(Path.Combine(sdcard, "SMC", "top.txt")));

            Assert.Equal("1.0", DependencyService.Get<ISVersion>().GetVersion());
        }
    }
}

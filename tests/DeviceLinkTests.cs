/*
 * User-level tests of the calibrator link, run against the shared simulated calibrator, radio,
 * location and waiter of AppUi's session. Each test first brings the app to a known page through
 * ConnectToDevicePage, StoppedHome or FreshHome, acts by tapping, and checks what the calibrator
 * received, what the screen logged and which page is shown. Whatever a test changes on the shared
 * state is put back in a finally block so later tests find the defaults. This covers the
 * calibrator switched off, never connecting, status, battery level, stored label and SDK level.
 * The private helpers below read the side menu and lists on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AndroidHost;
using it.dratefen.calibrator;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Models.UI;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Generazioni;
using it.dratefen.calibrator.Pages.Measures;
using Xamarin.Forms;
using Xunit;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    /// <summary>
    /// The device link as a user meets it: scan, connect, the device page, rename, disconnect and
    /// the side menu.
    /// </summary>
    public class DeviceLinkTests
    {
        /// <summary>
        /// Settings key holding the address of the last connected calibrator. Tests clear it or set
        /// it to steer the automatic reconnect from the search page.
        /// </summary>
        private const string LAST_DEVICE = "lastDEVICE_";

        [Fact]
        public void ConnectingShowsTheDevicePage()
        {
            int sent = Calibrator.ReceivedLines().Length;
            // At 3.72 V the battery icon must be the 80 one and its toast must read "3.72 V"; the
            // finally block puts back 3.9.
            Calibrator.SetFloat(RegisterMap.BatteryLevel.Register, 3.72f);
            try
            {
                HomeDevice page = ConnectToDevicePage();
                Assert.Equal("2.1.0.5", Text(page, "lbVerFirmware"));
                Assert.Equal("03", Text(page, "lbVerHardware"));
                Assert.Equal("00019_0001", Text(page, "lbSerialNumber"));

                // The phone's clock is written with SET_TIME (seconds since 1970, local time, low
                // word first), then the 7 status registers are read.
                string[] lines = Calibrator.ReceivedLines().Skip(sent).ToArray();
                string setTime = lines.First(l => l.StartsWith("W16 reg=108 "));
                // The numbers after "values=" in the W16 line at register 108. values[0] must be
                // 4; values[1] is the low 16-bit word of the seconds and values[2] the high word.
                int[] values = setTime.Substring(setTime.IndexOf("values=") + 7).Split(',').Select(int.Parse).ToArray();
                Assert.Equal(4, values[0]);
                // Joins the two words. For example, values 20480 and 25000 give 20480 + 25000 *
                // 65536 = 1638420480 seconds.
                long seconds = values[1] + ((long)values[2] << 16);
                // Counted from 1970 in local time, the written clock must lie between 60 s before
                // now and now, since it was written before this check.
                Assert.InRange(seconds - (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds, -60, 0);
                // The 7 status registers at 101 must be read only after the clock was set.
                Assert.True(Array.IndexOf(lines, "R3 reg=101 count=7") > Array.IndexOf(lines, setTime));

                // The device clock now runs on the phone's time.
                Assert.True(WaitUntil(() => !string.IsNullOrEmpty(page.FindByName<Label>("lbRTC").Text)));
                // The clock label is parsed in the current culture, the same one the page formats
                // it with.
                DateTime clock = DateTime.Parse(Text(page, "lbRTC"), CultureInfo.CurrentCulture);
                Assert.InRange((clock - DateTime.Now).TotalSeconds, -60, 60);

                // The battery icon follows the level; tapping it shows the voltage.
                ToolbarItem battery = OnMain(() => page.ToolbarItems.Single());
                // Waits for the icon that matches 3.72 V; tapping then must give exactly one new
                // toast.
                Assert.True(WaitUntil(() => battery.IconImageSource is FileImageSource icon && icon.File == "ic_battery_80_white.png"));
                int toasts = Session.Toast.Shown.Count;
                Tap(battery);
                Assert.Equal("3.72 V", Session.Toast.Shown.Skip(toasts).Single());
            }
            finally
            {
                Calibrator.SetFloat(RegisterMap.BatteryLevel.Register, 3.9f);
            }
        }

        [Fact]
        public void AFunctionRunningOnTheCalibratorOpensItsPageAtOnce()
        {
            Home home = StoppedHome();
            // Status 1 makes connecting open the measure page straight away instead of the device
            // page; the finally block puts back 0 and disconnects.
            Calibrator.SetRegister(RegisterMap.Status.Register, 1);
            try
            {
                Tap(Find<Button>(home, "buttonScan"));
                Assert.True(WaitUntil(() => Session.Radio.Devices.Count > 0));
                TapRow(Find<ListView>(home, "list"), 0);
                WaitForPage<Misurazione>(15000);
            }
            finally
            {
                Calibrator.SetRegister(RegisterMap.Status.Register, 0);
                Disconnect();
            }
        }

        [Fact]
        public void ScanListsTheCalibratorsAndTellsHowItEnded()
        {
            Home home = StoppedHome();
            Button scan = Find<Button>(home, "buttonScan");

            // Ended by the button.
            Tap(scan);
            Assert.True(WaitUntil(() => scan.Text == "Stop" && home.FindByName<Label>("lbScanning").IsVisible));
            // The simulated radio finds exactly one calibrator, listed as SMC-0001.
            Assert.True(WaitUntil(() => RowTexts(Find<ListView>(home, "list")).SequenceEqual(new[] { "SMC-0001" })));
            Tap(scan);
            Assert.True(WaitUntil(() => scan.Text == "Scan" && home.FindByName<Label>("lbDeviceFound").IsVisible));
            // Stopped by the button, the found label shows, the not-found label stays hidden and
            // the radio is no longer scanning.
            Assert.False(OnMain(() => home.FindByName<Label>("lbDeviceNotFound").IsVisible || Session.Radio.IsScanning));

            // Ended by the radio, nothing found.
            Calibrator.SwitchOff();
            try
            {
                Tap(scan);
                Assert.True(WaitUntil(() => scan.Text == "Stop"));
                Assert.True(WaitUntil(() => scan.Text == "Scan" && home.FindByName<Label>("lbDeviceNotFound").IsVisible, 10000));
                Assert.False(OnMain(() => home.FindByName<Label>("lbDeviceFound").IsVisible));
            }
            finally
            {
                Calibrator.SwitchOn();
            }
        }

        [Fact]
        public void WithLocationOffAboveApi28TheWarningBlocksTheScan()
        {
            // Kept so the finally block can put back the real SDK level.
            var sdk = Android.OS.Build.VERSION.SdkInt;
            try
            {
                // Q is API 29, the first level where switched-off location blocks the scan.
                Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Q;
                StoppedHome();
                OnMain(() => Session.Location.SetGpsDisable(true));
                int warnings = Session.Location.WarningsShown;
                // A new search page is needed to check location again; creating it must show the
                // warning once.
                Home home = FreshHome();
                Button warning = Find<Button>(home, "btLocationWarning");
                Assert.True(OnMain(() => warning.IsVisible));
                Assert.Equal(warnings + 1, Session.Location.WarningsShown);

                Tap(Find<Button>(home, "buttonScan"));
                // The scan button does nothing while the warning is up, and tapping the warning
                // opens the location settings once.
                Assert.False(OnMain(() => Session.Radio.IsScanning));
                int opened = Session.Location.SettingsOpened;
                Tap(warning);
                Assert.Equal(opened + 1, Session.Location.SettingsOpened);

                // Location switched on: the warning goes and the scan runs.
                OnMain(() => Session.Location.SetGpsDisable(false));
                Assert.False(OnMain(() => warning.IsVisible));
                Tap(Find<Button>(home, "buttonScan"));
                Assert.True(OnMain(() => Session.Radio.IsScanning));

                // Up to API 28 location does not gate the scan.
                Tap(Find<Button>(home, "buttonScan"));
                Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)28;
                OnMain(() => Session.Location.SetGpsDisable(true));
                // At API 28, a new page with location off shows no warning and scans normally.
                home = FreshHome();
                Assert.False(OnMain(() => home.FindByName<Button>("btLocationWarning").IsVisible));
                Tap(Find<Button>(home, "buttonScan"));
                Assert.True(OnMain(() => Session.Radio.IsScanning));
                Tap(Find<Button>(home, "buttonScan"));
            }
            finally
            {
                Android.OS.Build.VERSION.SdkInt = sdk;
                OnMain(() => Session.Location.SetGpsDisable(false));
            }
        }

        [Fact]
        public void TappingTheCalibratorConnectsAndRemembersIt()
        {
            // With nothing remembered, a connection made here is the only one that can store an
            // address.
            Settings.SetString(LAST_DEVICE, null);
            Home home = StoppedHome();
            // Status 0, so connecting leads to the device page rather than a measure page.
            Calibrator.SetRegister(RegisterMap.Status.Register, 0);
            Tap(Find<Button>(home, "buttonScan"));
            Assert.True(WaitUntil(() => Session.Radio.Devices.Count > 0));
            // Screen lines logged from here on must include the connecting waiter.
            int shown = Screen.Lines.Length;
            TapRow(Find<ListView>(home, "list"), 0);
            WaitForPage<HomeDevice>();
            Assert.Contains("WAITER Connection: Connecting to the device...", Screen.Lines.Skip(shown));
            // The tapped calibrator's address becomes the remembered one.
            Assert.Equal(Calibrator.Address, Settings.GetString(LAST_DEVICE));
            Assert.Same(Calibrator, Session.Radio.Connected);
        }

        [Fact]
        public void TheRememberedCalibratorIsReconnectedWhenAScanFindsIt()
        {
            StoppedHome();
            // As on a phone where the app connected to it before.
            Settings.SetString(LAST_DEVICE, Calibrator.Address);
            // Info, then back: the search page comes again and scans by itself.
            TapMenu("Info");
            About about = WaitForPage<About>();
            Back();
            // The automatic scan finds the remembered calibrator and connects within 15 s without
            // a tap.
            WaitForPage<HomeDevice>(15000);
            Assert.Same(Calibrator, Session.Radio.Connected);
        }

        /// <summary>
        /// Takes the waiter's 15 s timeout.
        /// </summary>
        [Fact]
        public void AConnectionThatNeverComesTimesOutAndClearsTheList()
        {
            Home home = StoppedHome();
            // The calibrator is listed but never accepts the link, until the finally block clears
            // the flag.
            Calibrator.NeverConnect = true;
            try
            {
                Tap(Find<Button>(home, "buttonScan"));
                Assert.True(WaitUntil(() => Session.Radio.Devices.Count > 0));
                TapRow(Find<ListView>(home, "list"), 0);
                Assert.True(WaitUntil(() => Session.Waiter.IsShown));
                // Waits past the waiter's 15 s. It must then be hidden, with the device list
                // emptied and the search page still shown.
                Assert.True(WaitUntil(() => !Session.Waiter.IsShown && Session.Radio.Devices.Count == 0, 20000));
                Assert.Same(home, MainThread.ShownPage);
                Assert.Empty(RowTexts(Find<ListView>(home, "list")));
            }
            finally
            {
                Calibrator.NeverConnect = false;
            }
        }

        [Fact]
        public void RenamingStoresTheLabelForTheCalibrator()
        {
            HomeDevice page = ConnectToDevicePage();
            try
            {
                Rename(page, "Bench A");
                Assert.Equal("Connected to Bench A", Text(page, "lbDevice"));
                // The label is stored in the database under the calibrator's address, read through
                // StoredLabel.
                Assert.Equal("Bench A", StoredLabel(Calibrator.Address));

                // The stored label comes back on the next connection.
                page = ConnectToDevicePage();
                Assert.Equal("Connected to Bench A", Text(page, "lbDevice"));
                // Reconnecting shows the stored label in both the title and the name entry.
                Assert.Equal("Bench A", OnMain(() => page.FindByName<Entry>("lbName").Text));
            }
            finally
            {
                // Renames back to the calibrator's own name so later tests see the default title.
                Rename(page, Calibrator.Name);
            }
        }

        [Fact]
        public void TheButtonTheBackKeyAndALostLinkAllDisconnect()
        {
            // Three ways out, each ending on the search page with the short menu: the Disconnect
            // button, the back key, and the calibrator switching off.
            HomeDevice page = ConnectToDevicePage();
            TapButton(page, "Disconnect");
            AssertDisconnected();

            page = ConnectToDevicePage();
            Back();
            AssertDisconnected();

            ConnectToDevicePage();
            Calibrator.SwitchOff();
            try
            {
                AssertDisconnected();
            }
            finally
            {
                Calibrator.SwitchOn();
            }
        }

        [Fact]
        public void TheConnectedMenuOpensEachPage()
        {
            ConnectToDevicePage();
            // Connected, the menu has these six items, against the two of AssertDisconnected.
            Assert.Equal(new[] { "Device", "Measure", "Generation", "Datalogger", "Options", "Info" }, MenuTitles());
            TapMenu("Measure");
            WaitForPage<Misurazioni>();
            TapMenu("Generation");
            WaitForPage<Generazioni>();
            TapMenu("Datalogger");
            WaitForPage<it.dratefen.calibrator.Pages.Datalogger.Datalogger>();
            TapMenu("Options");
            WaitForPage<Options>();
            TapMenu("Info");
            WaitForPage<About>();
            TapMenu("Device");
            HomeDevice page = WaitForPage<HomeDevice>();
            // Coming back to the device page, it reads the serial number again.
            Assert.True(WaitUntil(() => !string.IsNullOrEmpty(page.FindByName<Label>("lbSerialNumber").Text)));
        }

        /// <summary>
        /// The search page, not connected and not scanning.
        /// </summary>
        private static Home StoppedHome()
        {
            // Disconnect returns the search page. The scan button toggles, so it is tapped only
            // when a scan runs, and the method then waits until scanning has stopped.
            Home home = Disconnect();
            if (OnMain(() => Session.Radio.IsScanning))
                Tap(Find<Button>(home, "buttonScan"));
            Assert.True(WaitUntil(() => !Session.Radio.IsScanning));
            return home;
        }

        /// <summary>
        /// From the search page, a new one through the menu (Info, then Search device); it does
        /// not scan.
        /// </summary>
        private static Home FreshHome()
        {
            Home old = WaitForPage<Home>();
            TapMenu("Info");
            WaitForPage<About>();
            TapMenu("Search device");
            // Waits for a new Home instance, not the one shown before Info.
            Assert.True(WaitUntil(() => MainThread.ShownPage is Home h && h != old));
            return (Home)MainThread.ShownPage;
        }

        private static void AssertDisconnected()
        {
            // Disconnected means the search page is shown, RootPage no longer connected and the
            // radio has no connected calibrator.
            Assert.True(WaitUntil(() => MainThread.ShownPage is Home && !RootPage.Istance.Connected && Session.Radio.Connected == null));
            Assert.Equal(new[] { "Search device", "Info" }, MenuTitles());
        }

        private static void Rename(HomeDevice page, string label)
        {
            OnMain(() => page.FindByName<Entry>("lbName").Text = label);
            TapButton(page, "Rename");
        }

        private static string StoredLabel(string address)
        {
            // Opens its own Database and disposes it even when the address is not found.
            var db = new Database();
            try
            {
                return db.Devices[address].Label;
            }
            finally
            {
                db.Dispose();
            }
        }

        private static ListView MenuList()
        {
            return Find<ListView>(RootPage.Istance.Master, "list");
        }

        private static string[] MenuTitles()
        {
            return OnMain(() => ((IEnumerable)MenuList().ItemsSource).Cast<MasterDetail.MenuItem>().Select(m => m.Title).ToArray());
        }

        private static void TapMenu(string title)
        {
            // Taps the row at the title's position in the current menu.
            TapRow(MenuList(), Array.IndexOf(MenuTitles(), title));
        }

        private static string[] RowTexts(ListView list)
        {
            return OnMain(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<TextCell>().Select(c => c.Text).ToArray());
        }

        private static void TapButton(Page page, string text)
        {
            // Single throws unless exactly one button on the page shows this text.
            OnMain(() => Screen.Things(page).Single(thing => thing.Element is Button && thing.Text == text).Tap());
        }

        /// <summary>
        /// The device page hides the connecting waiter and at once shows its own, as here: the
        /// new one still hides itself at its timeout and reports it.
        /// </summary>
        [Fact]
        public void AWaiterShownRightAfterAHideStillTimesOut()
        {
            StoppedHome();
            int expired = 0;
            // Counted with Interlocked, since the timeout event may be raised off the test thread.
            EventHandler<EventArgs> count = (sender, e) => System.Threading.Interlocked.Increment(ref expired);
            MyWaiter.Istance.TimeoutExpired += count;
            try
            {
                // A first waiter with a 10 s timeout.
                MyWaiter.Istance.Show("Connection", "first", 10000);
                Assert.True(WaitUntil(() => Session.Waiter.IsShown));
                OnMain(() =>
                {
                    // Hide and the new Show run in the same main-thread call, so nothing can run
                    // between them.
                    MyWaiter.Istance.Hide();
                    MyWaiter.Istance.Show("Connection", "second", 1000);
                });
                Assert.True(WaitUntil(() => Session.Waiter.Text == "second"));
                // The 1 s timeout of the second waiter must hide it and raise TimeoutExpired
                // exactly once.
                Assert.True(WaitUntil(() => !Session.Waiter.IsShown && expired == 1));
            }
            finally
            {
                MyWaiter.Istance.TimeoutExpired -= count;
            }
        }

        [Fact]
        public void TheDevicePageShownAgainPollsTheCalibratorOnce()
        {
            HomeDevice page = ConnectToDevicePage();
            // Info, then back: the same device page comes again.
            TapMenu("Info");
            WaitForPage<About>();
            Back();
            Assert.Same(page, WaitForPage<HomeDevice>());

            // Once the pass that the leaving cut short has ended, one polling loop reads the clock
            // and the battery in turn; two would read one of them twice in a row.
            int sent = Calibrator.ReceivedLines().Length;
            // Read requests for the two registers at 145 and 175, sent after this point.
            string[] Polled() => Calibrator.ReceivedLines().Skip(sent).Where(l => l == "R3 reg=145 count=2" || l == "R3 reg=175 count=2").ToArray();
            Assert.True(WaitUntil(() => Polled().Length >= 20));
            // Skips the first 8 reads, which can still come from the pass cut short by leaving.
            // After that, no register may be read twice in a row.
            string[] polled = Polled().Skip(8).ToArray();
            for (int i = 1; i < polled.Length; i++)
                Assert.NotEqual(polled[i - 1], polled[i]);
        }

        [Fact]
        public void TheRememberedCalibratorIsConnectedOnceAfterTheSearchPageCameBackWithoutIt()
        {
            ConnectToDevicePage();
            Home home = StoppedHome();
            Calibrator.SwitchOff();
            try
            {
                Tap(Find<Button>(home, "buttonScan"));
                // With the calibrator off, the scan ends having found nothing.
                Assert.True(WaitUntil(() => !Session.Radio.IsScanning && Session.Radio.Devices.Count == 0));
                // Remembered only now, after the failed scan.
                Settings.SetString(LAST_DEVICE, Calibrator.Address);
                // Info, then back, twice: the search page comes again and scans, finding nothing.
                for (int i = 0; i < 2; i++)
                {
                    TapMenu("Info");
                    WaitForPage<About>();
                    Back();
                    Assert.Same(home, WaitForPage<Home>());
                }
                // The scans started by the two returns must have ended before the calibrator is
                // switched on.
                Assert.True(WaitUntil(() => !Session.Radio.IsScanning));
            }
            finally
            {
                Calibrator.SwitchOn();
            }
            int shown = Screen.Lines.Length;
            Tap(Find<Button>(home, "buttonScan"));
            WaitForPage<HomeDevice>(15000);
            // Exactly one connecting waiter is logged: the returns without the calibrator must not
            // leave a second connection waiting.
            Assert.Single(Screen.Lines.Skip(shown), l => l == "WAITER Connection: Connecting to the device...");
        }
    }
}

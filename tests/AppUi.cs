using System;
using System.Linq;
using System.Threading;
using AndroidHost;
using Host;
using Xamarin.Forms;
using it.dratefen.calibrator;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Acts on the app as a user would: the app is started once for the whole test run through
    /// the host stand-in (MainActivity.OnCreate), and every action runs on its main thread.
    /// </summary>
    public static class AppUi
    {
        private static readonly Lazy<HostSession> session = new Lazy<HostSession>(() => HostSession.Start(new HostOptions { Calibrators = 1 }));

        public static HostSession Session { get { return session.Value; } }

        public static Calibrator Calibrator { get { return Session.Calibrators[0]; } }

        public static T OnMain<T>(Func<T> func)
        {
            return MainThread.Invoke(func);
        }

        public static void OnMain(Action action)
        {
            MainThread.Invoke(action);
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (OnMain(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Waits until a page of the type is on the screen and returns it.
        /// </summary>
        public static T WaitForPage<T>(int timeoutMs = 10000) where T : Page
        {
            _ = Session;
            if (!WaitUntil(() => MainThread.ShownPage is T, timeoutMs))
                throw new TimeoutException("expected page " + typeof(T).Name + ", shown: " + MainThread.ShownPage?.GetType().Name);
            return (T)MainThread.ShownPage;
        }

        public static T Find<T>(Element page, string name) where T : Element
        {
            return OnMain(() => page.FindByName<T>(name));
        }

        public static string Text(Element page, string name)
        {
            return OnMain(() => page.FindByName<Label>(name).Text);
        }

        /// <summary>
        /// Ends the link as a calibrator switched off would, and waits for the search page.
        /// </summary>
        public static Home Disconnect()
        {
            _ = Session;
            OnMain(() =>
            {
                // A dialog left open by an earlier test is closed first, as a user would.
                INavigation navigation = Application.Current.MainPage.Navigation;
                while (navigation.ModalStack.Count > 0)
                    navigation.PopModalAsync(false);
            });
            Calibrator connected = Session.Radio.Connected;
            if (connected != null)
            {
                connected.SwitchOff();
                WaitUntil(() => Session.Radio.Connected == null && !RootPage.Istance.Connected);
                connected.SwitchOn();
            }
            return WaitForPage<Home>();
        }

        /// <summary>
        /// From any state: disconnects, scans, taps the calibrator and waits for the device page
        /// to show the calibrator's serial number.
        /// </summary>
        public static HomeDevice ConnectToDevicePage()
        {
            Home home = Disconnect();
            Calibrator.SetRegister(RegisterMap.Status.Register, 0);
            ListView list = Find<ListView>(home, "list");
            if (!OnMain(() => Session.Radio.IsScanning))
                Touch.Tap(Find<Button>(home, "buttonScan"));
            WaitUntil(() => Session.Radio.Devices.Count > 0);
            if (!(MainThread.ShownPage is HomeDevice))
                Touch.TapRow(list, 0);
            HomeDevice device = WaitForPage<HomeDevice>();
            WaitUntil(() => !string.IsNullOrEmpty(device.FindByName<Label>("lbSerialNumber").Text));
            return device;
        }

        /// <summary>
        /// The calibrator goes silent: the link drops, and the radio tells of it only after 20 s.
        /// The calibrator is on again at once, out of the link.
        /// </summary>
        public static void SilenceLink()
        {
            Session.Radio.DisconnectDelay = 20000;
            Calibrator.SwitchOff();
            Session.Radio.DisconnectDelay = 100;
            Calibrator.SwitchOn();
        }

        public static bool ScreenShows(string text, int timeoutMs = 10000)
        {
            return Screen.WaitFor(line => line.Contains(text), timeoutMs);
        }
    }
}

// Stands in for the phone starting the app: Android gives the app's process its data folder and
// API level, the phone's services (the Android head's IOC implementations and the Bluetooth radio
// with the calibrators in reach, and the renderer of the app's own list view) are registered, and
// the system creates MainActivity and calls its OnCreate on the main thread. The host program and
// the tests start the app through here.
using System;
using System.Collections.Generic;
using System.IO;
using AndroidHost;
using it.dratefen.calibrator.Droid;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models;
using Xamarin.Forms;

namespace Host
{
    public class HostOptions
    {
        /// <summary>
        /// Simulated calibrators in reach of the radio, named SMC-0001, SMC-0002, ...
        /// </summary>
        public int Calibrators { get; set; } = 1;
        /// <summary>
        /// Android API level; null keeps the stand-in's default.
        /// </summary>
        public int? Sdk { get; set; }
        public bool GpsOff { get; set; }
        /// <summary>
        /// The phone's data folder; null: a fresh temp folder.
        /// </summary>
        public string DataDirectory { get; set; }
    }

    public class HostSession
    {
        public BluetoothRadio Radio { get; private set; }
        public List<Calibrator> Calibrators { get { return Radio.Calibrators; } }
        public Toast Toast { get; private set; }
        public Waiter Waiter { get; private set; }
        public LocationManager Location { get; private set; }
        public MailSender Mail { get; private set; }
        public Vibrator Vibrator { get; private set; }

        /// <summary>
        /// Starts the app as the phone does, once per process: Xamarin.Forms, the app's statics
        /// and the main thread live as long as the process. It returns when OnCreate has run; the
        /// main thread keeps running on its own (the host program then blocks in MainThread.Run).
        /// </summary>
        public static HostSession Start(HostOptions options)
        {
            if (options.DataDirectory != null)
                AndroidHost.Phone.DataDirectory = Path.GetFullPath(options.DataDirectory);
            // An Android app's process has its files folder as SpecialFolder.Personal, and it
            // exists; here .NET takes Personal from HOME (HOME/Documents).
            Environment.SetEnvironmentVariable("HOME", AndroidHost.Phone.DataDirectory);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            if (options.Sdk.HasValue)
                Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)options.Sdk.Value;

            var session = new HostSession
            {
                Toast = new Toast(),
                Waiter = new Waiter(),
                Location = new LocationManager(options.GpsOff),
                Mail = new MailSender(),
                Vibrator = new Vibrator(),
                Radio = new BluetoothRadio(options.Calibrators)
            };
            DependencyService.RegisterSingleton<ISToast>(session.Toast);
            DependencyService.RegisterSingleton<ISWaiter>(session.Waiter);
            DependencyService.RegisterSingleton<IPreventSleep>(new PreventSleep());
            DependencyService.RegisterSingleton<ILocationManager>(session.Location);
            DependencyService.RegisterSingleton<ISMSendMail>(session.Mail);
            DependencyService.RegisterSingleton<IScreenSize>(new ScreenSize());
            DependencyService.RegisterSingleton<IVibrate>(session.Vibrator);
            DependencyService.RegisterSingleton<IBLEDevices>(session.Radio);

            // The Android head's renderer of its own view.
            Screen.Render<ExtendedListView>(ExtendedListViewRenderer.Draw);
            Launcher.Start<MainActivity>();
            return session;
        }
    }
}

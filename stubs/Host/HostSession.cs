// Stands in for the phone starting the app: Android gives the app's process its data folder and
// API level, the phone's services (the Android head's IOC implementations and the Bluetooth radio
// with the calibrators in reach) are registered, and the system creates MainActivity and calls its
// OnCreate on the main thread. The host program and the tests start the app through here.
using System;
using System.Collections.Generic;
using System.IO;
using AndroidHost;
using it.dratefen.calibrator.Droid;
using it.dratefen.calibrator.IOC;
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
        private static readonly object gate = new object();

        /// <summary>
        /// The started session, null before Start.
        /// </summary>
        public static HostSession Current { get; private set; }

        public HostOptions Options { get; private set; }
        public BluetoothRadio Radio { get; private set; }
        public List<Calibrator> Calibrators { get { return Radio.Calibrators; } }
        public Toast Toast { get; private set; }
        public Waiter Waiter { get; private set; }
        public PreventSleep PreventSleep { get; private set; }
        public LocationManager Location { get; private set; }
        public MailSender Mail { get; private set; }
        public ScreenSize ScreenSize { get; private set; }
        public Vibrator Vibrator { get; private set; }
        public MainActivity Activity { get; private set; }

        private HostSession()
        {
        }

        /// <summary>
        /// Starts the app as the phone does, once per process: Xamarin.Forms, the app's statics
        /// and the main thread live as long as the process, so a second call throws. It returns
        /// when OnCreate has run; the main thread keeps running on its own (the host program then
        /// blocks in MainThread.Run).
        /// </summary>
        public static HostSession Start(HostOptions options)
        {
            lock (gate)
            {
                if (Current != null)
                    throw new InvalidOperationException("The app is started once per process.");
                Current = new HostSession { Options = options };
            }
            return Current.Boot();
        }

        private HostSession Boot()
        {
            if (Options.DataDirectory != null)
            {
                Directory.CreateDirectory(Options.DataDirectory);
                AndroidHost.Phone.DataDirectory = Path.GetFullPath(Options.DataDirectory);
            }
            // An Android app's process has its files folder as SpecialFolder.Personal, and it
            // exists; here .NET takes Personal from HOME (HOME/Documents).
            Environment.SetEnvironmentVariable("HOME", AndroidHost.Phone.DataDirectory);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            if (Options.Sdk.HasValue)
                Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)Options.Sdk.Value;

            Toast = new Toast();
            Waiter = new Waiter();
            PreventSleep = new PreventSleep();
            Location = new LocationManager(Options.GpsOff);
            Mail = new MailSender();
            ScreenSize = new ScreenSize();
            Vibrator = new Vibrator();
            Radio = new BluetoothRadio(Options.Calibrators);

            DependencyService.RegisterSingleton<ISToast>(Toast);
            DependencyService.RegisterSingleton<ISWaiter>(Waiter);
            DependencyService.RegisterSingleton<IPreventSleep>(PreventSleep);
            DependencyService.RegisterSingleton<ILocationManager>(Location);
            DependencyService.RegisterSingleton<ISMSendMail>(Mail);
            DependencyService.RegisterSingleton<IScreenSize>(ScreenSize);
            DependencyService.RegisterSingleton<IVibrate>(Vibrator);
            DependencyService.RegisterSingleton<IBLEDevices>(Radio);

            Activity = Launcher.Start<MainActivity>();
            return this;
        }
    }
}

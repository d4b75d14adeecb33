// Stands in for the phone's services behind the app's IOC interfaces (the Android head's own
// implementations): toast, progress dialog, keep-awake, location state, mail, screen size and
// vibration. What they would show goes to the stand-in screen; what happened stays readable.
using System;
using System.Collections.Generic;
using AndroidHost;
using it.dratefen.calibrator.IOC;

namespace Host
{
    public class Toast : ISToast
    {
        public List<string> Shown { get; } = new List<string>();

        public void Show(string message, TOAST_LENGHT duration = TOAST_LENGHT.LONG)
        {
            lock (Shown)
                Shown.Add(message);
            Screen.Print("TOAST " + message);
        }
    }

    public class Waiter : ISWaiter
    {
        public bool IsShown { get; private set; }
        public string Text { get; private set; }

        public void Show(string title, string message)
        {
            IsShown = true;
            Text = message;
            Screen.Print(string.Format("WAITER {0}: {1}", title, message));
        }

        public void Message(string message)
        {
            Text = message;
            Screen.Print("WAITER " + message);
        }

        /// <summary>
        /// Hiding a waiter that is not shown changes nothing on the screen.
        /// </summary>
        public void Hide()
        {
            if (!IsShown)
                return;
            IsShown = false;
            Screen.Print("WAITER hidden");
        }

        public bool isShowed()
        {
            return IsShown;
        }
    }

    public class PreventSleep : IPreventSleep
    {
        public void EnableSleepScreen(bool enable)
        {
            // The host's printed screen never goes dark: there is nothing to keep awake.
        }
    }

    public class LocationManager : ILocationManager
    {
        public bool IsGpsDisable { get; private set; }
        public int WarningsShown { get; private set; }
        public int SettingsOpened { get; private set; }

        public event EventHandler<bool> IsGpsDisabled;

        public LocationManager(bool gpsOff)
        {
            IsGpsDisable = gpsOff;
        }

        /// <summary>
        /// The user switches location on or off in the phone's settings.
        /// </summary>
        public void SetGpsDisable(bool disable)
        {
            IsGpsDisable = disable;
            IsGpsDisabled?.Invoke(this, disable);
        }

        public void ShowWarning()
        {
            WarningsShown++;
            Screen.Print("LOCATION location services are off");
        }

        public void GoToSetting()
        {
            SettingsOpened++;
            Screen.Print("OPEN location settings");
        }
    }

    public class MailSender : ISMSendMail
    {
        public List<string> Addresses { get; } = new List<string>();

        public void SendMail(string address)
        {
            Addresses.Add(address);
            Screen.Print("MAIL " + address);
        }
    }

    public class ScreenSize : IScreenSize
    {
        public double Width { get { return 360; } }
    }

    public class Vibrator : IVibrate
    {
        public int Count { get; private set; }

        public void Vibrate(int milliseconds)
        {
            Count++;
            Screen.Print("VIBRATE " + milliseconds);
        }
    }
}

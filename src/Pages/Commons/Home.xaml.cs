/*
 * Scans for Bluetooth LE devices, lists them and connects to the one the user taps, or on its own
 * to the last connected device when that device shows up during a fresh scan. A tap stops the
 * scan, shows the shared waiter with a timeout, replaces any earlier ModbusComunication and calls
 * Connect. The connect event saves the device address in Settings and hands the link to RootPage,
 * and a later disconnect disposes the link and tells RootPage. Handlers are attached in
 * OnAppearing and detached in OnDisappearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Models.UI;
using it.dratefen.calibrator.Modbus;
using Xamarin.Forms.Internals;
using it.dratefen.calibrator.UI;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Home : ContentPage
	{
        /// <summary>
        /// Passed to the waiter as its timeout; when it expires without a connection,
        /// Waiter_TimeoutExpired clears the list.
        /// </summary>
        private const int TIMEOUT_CONNECTION = 15000;
        /// <summary>
        /// Settings key holding the address of the last connected device, which List_ItemAppearing
        /// compares against each listed device.
        /// </summary>
        private const string LAST_DEVICE = "lastDEVICE_";

        /// <summary>
        /// Set only by the connect and disconnect handlers; the waiter timeout reads it to decide
        /// whether to clear the list.
        /// </summary>
        private bool Connected;
        private bool startScan;

        private readonly IBLEDevices iblDevices;
        private ModbusComunication comunication;

        public Home(bool startScan = true)
        {
			InitializeComponent();

            Title = I18n.get("app_name");
            IconImageSource = null;

            this.startScan = startScan;
            iblDevices = RootPage.Get_IBLDevices_class();
        }
            
        protected override void OnAppearing()
        {

            base.OnAppearing();

            var preventSleep = DependencyService.Get<IPreventSleep>();
            preventSleep.EnableSleepScreen(false);

            list.ItemTapped += List_ItemTapped;
            iblDevices.TimeoutScanning += IblDevices_TimeoutScanning;
            list.ItemsSource = iblDevices.Devices;

            // The GPS check runs only on Android API levels above 28. There, a disabled location
            // service shows the warning button, and a visible warning button makes StartScan
            // return without scanning.
            if (Device.RuntimePlatform == Device.Android && (int)Android.OS.Build.VERSION.SdkInt > 28) 
            {
                var locationManager = DependencyService.Get<ILocationManager>();

                locationManager.IsGpsDisabled += LocationManager_IsGpsDisabled;

                btLocationWarning.IsVisible = locationManager.IsGpsDisable;

                if (locationManager.IsGpsDisable)
                    locationManager.ShowWarning();
            }


            // startScan is false only when the page was built with false and has not yet
            // disappeared; OnDisappearing sets it back to true.
            if (startScan)
            {
                // Auto-reconnect only runs on a fresh scan; the handler detaches itself once the
                // last device appears, or when the page goes.
                list.ItemAppearing += List_ItemAppearing;
                ButtonScanClick(this, new EventArgs());
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            list.ItemTapped -= List_ItemTapped;
            list.ItemAppearing -= List_ItemAppearing;
            iblDevices.TimeoutScanning -= IblDevices_TimeoutScanning;
            MyWaiter.Istance.TimeoutExpired -= Waiter_TimeoutExpired;
            if (Device.RuntimePlatform == Device.Android && (int)Android.OS.Build.VERSION.SdkInt > 28)
                DependencyService.Get<ILocationManager>().IsGpsDisabled -= LocationManager_IsGpsDisabled;

            startScan = true;

        }

        /// <summary>
        /// As rows come into view, compares each row's address with the saved one. On a match it
        /// selects the row and detaches itself, so the device is not connected twice, then runs the
        /// same path as a user tap.
        /// </summary>
        private void List_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            var lastDevice = Settings.GetString(LAST_DEVICE);
            var device = (IBLEDevice)e.Item;

            if (lastDevice != null && lastDevice == device.Address)
            {
                list.SelectedItem = e.Item;
                list.ItemAppearing -= List_ItemAppearing;
                List_ItemTapped(list, new ItemTappedEventArgs(null, e.Item, e.ItemIndex));
            }

        }

		private void List_ItemTapped (object sender, ItemTappedEventArgs e)
		{

            StopScan();

            var item = (IBLEDevice)e.Item;

            // A waiter already on screen is reused rather than shown a second time.
            if (!MyWaiter.Istance.IsShowed())
                MyWaiter.Istance.Show(I18n.get("Connection_Title"), I18n.get("Connection_Message"), TIMEOUT_CONNECTION);


            // One handler, whatever the taps; it goes with the page.
            MyWaiter.Istance.TimeoutExpired -= Waiter_TimeoutExpired;
            MyWaiter.Istance.TimeoutExpired += Waiter_TimeoutExpired;


            // An earlier attempt that failed or is still pending lets go of the radio first.
            comunication?.Dispose();
            comunication = new ModbusComunication();
            // The handler is attached before Connect, so a connect event raised during Connect is
            // not missed.
            comunication.OnDeviceConnected += IblDevices_DeviceConnected;
            comunication.Connect(item);

        }

        /// <summary>
        /// Runs on the main thread because it changes the list. If the device connected in time it
        /// does nothing; otherwise it clears the selection and every scanned device.
        /// </summary>
        private void Waiter_TimeoutExpired(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
            
                if (!Connected)
                {
                    list.SelectedItem = null;
                    iblDevices.Devices.Clear();
                }
            });
        }

        private void LocationManager_IsGpsDisabled(object sender, bool isGpsDisable)
        {
            btLocationWarning.IsVisible = isGpsDisable;
        }

        /// <summary>
        /// Swaps the one-shot connect handler for a disconnect handler, so later connect events
        /// from the same object are ignored. The address is saved only when ConnectedDevice is set.
        /// </summary>
        private void IblDevices_DeviceConnected(object sender, EventArgs e)
        {
            if (comunication != null)
            {
                comunication.OnDeviceConnected -= IblDevices_DeviceConnected;
                comunication.OnDeviceDisconnected += IblDevices_DeviceDisconnected;
                Connected = true;

                if (comunication.ConnectedDevice != null)
                {
                    it.dratefen.calibrator.Models.Settings.SetString(LAST_DEVICE, comunication.ConnectedDevice.Address);
                }
                RootPage.Istance.Connect(comunication ,true);
            }
        }

        /// <summary>
        /// Disposes the link and hides the waiter if it is still showing; comunication keeps
        /// pointing at the disposed object until the next tap replaces it.
        /// </summary>
        private void IblDevices_DeviceDisconnected(object sender, EventArgs e)
        {
            comunication.OnDeviceDisconnected -= IblDevices_DeviceDisconnected;
            comunication.Dispose();
            Connected = false;
            RootPage.Istance.Disconnect();
            
            if(MyWaiter.Istance.IsShowed())
                MyWaiter.Istance.Hide();
        }
         
       

        private void IblDevices_TimeoutScanning(object sender, EventArgs e)
        {
            StopScan();
        }

        private void ButtonScanClick(object sender, EventArgs e)
        {
            if (iblDevices.IsScanning)
                StopScan();
            else StartScan();
        }

        private void ButtonWarningClick(object sender, EventArgs e)
        {
            var locationManager = DependencyService.Get<ILocationManager>();
            locationManager.GoToSetting();
        }

        private void StartScan()
        {

            if (btLocationWarning.IsVisible)
                return;

            iblDevices.Scan();

            Device.BeginInvokeOnMainThread(() => {
                buttonScan.Text = I18n.get("stop");
                payoff_first.IsVisible = false;
                payoff_second.IsVisible = true;
                lbScanning.IsVisible = true;
                lbDeviceNotFound.IsVisible = false;
                lbDeviceFound.IsVisible = false;
            });

        }

        /// <summary>
        /// The found and not-found labels follow the device count at the moment the main thread
        /// runs the update, so an empty list shows the not-found label.
        /// </summary>
        private void StopScan()
        {

            iblDevices.CancelScan();

            Device.BeginInvokeOnMainThread(() => {
                buttonScan.Text = I18n.get("Home_Scan");
                lbScanning.IsVisible = false;
                lbDeviceFound.IsVisible = iblDevices.Devices.Count > 0;
                lbDeviceNotFound.IsVisible = !lbDeviceFound.IsVisible;
            });

        }


    }

}

/*
 * Shows the measurement menu, which lists the measurement models and puts the last used model
 * first when one is saved; choosing an item navigates to that model's page. While the page is
 * visible, a ServicePolling instance feeds battery level, alarm codes and communication loss into
 * the toolbar, with handlers attached in OnAppearing and removed in OnDisappearing. A
 * communication loss shows a toast, stops polling and disconnects, and the device's disconnect
 * event then hands control to RootPage.Disconnect.
 */
using System;
using System.Globalization;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator.Pages.Measures

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Misurazioni : ContentPage
    {
        /// <summary>
        /// Allows one navigation per appearance: OnAppearing sets it and the first selection clears
        /// it, so further taps while the next page opens are ignored.
        /// </summary>
        private bool listTapEnable;
        private ServicePolling polling;
        private ModbusComunication comunication;
        private AlarmManager alarmManager;

        /// <summary>
        /// Toolbar item whose icon follows BatteryLevelConverter.Level; tapping it shows the stored
        /// level as a toast, with two decimals in the invariant culture.
        /// </summary>
        private ToolbarItem Battery = new ToolbarItem
        {
            Text = I18n.get("batteryLevel"),
            IconImageSource = BatteryLevelConverter.GetIcon()
        };


        public Misurazioni(ModbusComunication comunication)
        {
            InitializeComponent();
            Title = I18n.get("misure");
            this.comunication = comunication;
            if (comunication.ConnectedDevice != null)
            {
                lbDevice.Text = $"{I18n.get("connected_decive")} {comunication.ConnectedDevice.Label}";
            }

            var last = Settings.Last_CalibrateModel(true);

            var items = new System.Collections.ObjectModel.ObservableCollection<CalibrateModelGroup>(CalibrateModels.MeasureList);
            if (last != null)
            {
                // The previous-measure entry goes first and carries the saved model in Direct.
                items.Insert(0, new CalibrateModelGroup
                {
                    ImageSRC = "precedente.png",
                    Category = I18n.get("previous_meas"),
                    SubText = I18n.get(last.ID),
                    Direct = last
                });
            }

            eList.Items = items;


            eList.ItemSelected += (sender, e) =>
            {
                if (listTapEnable)
                {
                    listTapEnable = false;
                    var mod = (CalibrateModel)e.SelectedItem;
                    RootPage.Istance.NavigateTo(mod.Page(comunication), mod.ID, Constants.ColorBackgroundMeasure);
                }
            };

            Battery.Clicked += (sender, e) =>
            {
                var t = DependencyService.Get<ISToast>();
                t.Show(string.Format(CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level), TOAST_LENGHT.LONG);
            };
            ToolbarItems.Add(Battery);

            alarmManager = new AlarmManager(ToolbarItems);
        }


        protected override void OnAppearing()
        {

            base.OnAppearing();
            listTapEnable = true;
            // The ServicePolling is created once and reused; its handlers are attached on every
            // appearance and removed by Unregist on disappearance, so each event keeps one
            // subscription from this page.
            if (polling == null)
            {
                polling = new ServicePolling(comunication);
            }

            polling.OnAllarm += Polling_OnAlarm;
            polling.OnReadBatteryLevel += OnReadBatteryLevel;
            polling.OnComunicationInterupt += Polling_OnComunicationInterupt;




            polling.Start();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (polling != null)
            {
                Unregist();
            }
        }

        /// <summary>
        /// Returning true suppresses the default back navigation and sends the user to the device
        /// page instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            RootPage.Istance.NavigateTo(comunication, "device", false);
            return true;
        }


        /// <summary>
        /// Removes the three handlers added in OnAppearing, then stops the polling service.
        /// </summary>
        private void Unregist()
        {

            polling.OnAllarm -= Polling_OnAlarm;
            polling.OnComunicationInterupt -= Polling_OnComunicationInterupt;
            polling.OnReadBatteryLevel -= OnReadBatteryLevel;
            polling.Stop();
        }



        /// <summary>
        /// The LED blinks on every reading, but the icon is rebuilt only when the level differs
        /// from the stored one; the toolbar change goes through Device.BeginInvokeOnMainThread,
        /// whatever thread raised the event.
        /// </summary>
        void OnReadBatteryLevel(object sender, float level)
        {
            led.Blink();
            if (BatteryLevelConverter.Level != null)
                if (BatteryLevelConverter.Level.Value == level)
                    return;

            BatteryLevelConverter.Level = level;

            var image = BatteryLevelConverter.GetIcon();

            Device.BeginInvokeOnMainThread(() =>
            {
                Battery.IconImageSource = image;
            });

        }

        private void Polling_OnAlarm(object sender, int errorCode)
        {
            alarmManager.SetErrorCode(errorCode);
        }

        /// <summary>
        /// The disconnect handler is attached, once, before Disconnect is called, so a notification
        /// raised during the call still takes the app to the search page.
        /// </summary>
        private void Polling_OnComunicationInterupt(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {


                var t = DependencyService.Get<ISToast>();
                t?.Show($"{I18n.get("ComunicationErrorTitle")}\n{I18n.get("ComunicationError")}",
                     TOAST_LENGHT.LONG);

                // Any exception from unsubscribing or disconnecting is swallowed, which leaves the
                // toast above as the only feedback.
                try
                {
                    if (polling != null)
                    {
                        Unregist();
                    }

                    comunication.OnDeviceDisconnected -= Comunication_OnDeviceDisconnected;
                    comunication.OnDeviceDisconnected += Comunication_OnDeviceDisconnected;
                    comunication.Disconnect();
                }
                catch (Exception)
                {

                }


            });
        }

        /// <summary>
        /// Subscribed at most once even across repeated interrupts, since the interrupt handler
        /// removes it before adding it again.
        /// </summary>
        private void Comunication_OnDeviceDisconnected(object sender, EventArgs e)
        {
            RootPage.Istance.Disconnect();
        }
    }
}

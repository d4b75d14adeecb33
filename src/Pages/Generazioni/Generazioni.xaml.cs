/*
 * Shows the generation menu for the connected device and navigates to the page of the selected
 * model. The list also offers the last model stored in Settings. While the page is visible, a
 * ServicePolling reports alarms, battery level and communication failures. OnAppearing attaches
 * those handlers and OnDisappearing detaches them and stops polling. A failure disconnects and
 * hands control to RootPage.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Modbus;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.UI;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.Pages.Commons;
using System.Globalization;

namespace it.dratefen.calibrator.Pages.Generazioni
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Generazioni : ContentPage
	{

		public Generazioni (ModbusComunication comunication)
		{
			Battery = new ToolbarItem { IconImageSource = BatteryLevelConverter.GetIcon (), Text = I18n.get ("batteryLevel") };
			this.comunication = comunication;
			InitializeComponent ();
			Title = I18n.get ("generation");
			if (comunication.ConnectedDevice != null) {
				lbDevice.Text = $"{I18n.get ("connected_decive")} {comunication.ConnectedDevice.Label}";
			}

			// The last model is prepended at index 0 and carried in Direct, with its ID translated
			// as the subtitle.
			var last = Settings.Last_CalibrateModel (false);
			var items = new ObservableCollection<CalibrateModelGroup> (CalibrateModels.GenerateList);
			if (last != null) {
				items.Insert (0, new CalibrateModelGroup () { ImageSRC = "precedente.png", Category = I18n.get ("previous_gen"), SubText = I18n.get (last.ID), Direct = last });
			}

			eList.Items = items;

			eList.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
				// Only one selection navigates per appearance, and OnAppearing re-enables it when
				// the page returns.
				if (listTapEnable) {
					listTapEnable = false;
					var item = e.SelectedItem as CalibrateModel;
					RootPage.Istance.NavigateTo (item.Page (comunication), item.ID, Constants.ColorBackgroundGeneration);
				}
			};
			Battery.Clicked += (object sender, EventArgs e) => {
				var toast = DependencyService.Get<IOC.ISToast> ();
				toast.Show (String.Format (CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level), IOC.TOAST_LENGHT.LONG);
			};

			ToolbarItems.Add (Battery);



			alarmManager = new AlarmManager (ToolbarItems);
		}

		private bool listTapEnable;

		public static CalibrateModel Item { get; internal set; }

		private ServicePolling polling;
		private ModbusComunication comunication;


		private AlarmManager alarmManager;

		private ToolbarItem Battery;

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			listTapEnable = true;
			// The poller is reused across appearances, and each subscription here is balanced by
			// Unregist in OnDisappearing.
			if (polling == null) {
				polling = new ServicePolling (comunication);
			}
			polling.OnAllarm += Polling_OnAlarm;
			polling.OnReadBatteryLevel += OnReadBatteryLevel;
			polling.OnComunicationInterupt += Polling_OnComunicationInterupt;
			polling.Start ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			if (polling != null) {
				Unregist ();
			}
		}

		protected override bool OnBackButtonPressed ()
		{
			RootPage.Istance.NavigateTo (comunication, "device", false);
			return true;
		}
		/// <summary>
		/// Unlike the pulse page's version, this one also stops polling, so leaving the page always
		/// halts it.
		/// </summary>
		private void Unregist ()
		{
			polling.OnAllarm -= Polling_OnAlarm;
			polling.OnReadBatteryLevel -= OnReadBatteryLevel;
			polling.OnComunicationInterupt -= Polling_OnComunicationInterupt;
			polling.Stop ();
		}

		private void OnReadBatteryLevel (object sender, float level)
		{
			led.Blink ();
			// The LED blinks on every read, but the icon is rebuilt only when the voltage differs
			// from the stored one.
			if (BatteryLevelConverter.Level.HasValue && BatteryLevelConverter.Level == level)
				return;

			BatteryLevelConverter.Level = level;
			var icon = BatteryLevelConverter.GetIcon ();

			Device.BeginInvokeOnMainThread (() => {
				Battery.IconImageSource = icon;
			});
		}

		private void Polling_OnAlarm (object sender, int errorCode)
		{
			alarmManager.SetErrorCode (errorCode);
		}

		private void Polling_OnComunicationInterupt (object sender, EventArgs e)
		{
			// Poller events may come from another thread, so the toast and teardown are marshalled
			// to the UI thread. Teardown errors are ignored.
			Device.BeginInvokeOnMainThread (() => {
				var toast = DependencyService.Get<IOC.ISToast> ();
				if (toast != null) {
					toast.Show (I18n.get ("ComunicationErrorTitle") + "\n" + I18n.get ("ComunicationError"), IOC.TOAST_LENGHT.LONG);
				}
				try {
					if (polling != null) {
						Unregist ();
					}
					// The handler is attached, once, before Disconnect is called, so it also sees a
					// disconnect event that fires during the call.
					comunication.OnDeviceDisconnected -= Comunication_OnDeviceDisconnected;
					comunication.OnDeviceDisconnected += Comunication_OnDeviceDisconnected;
					comunication.Disconnect ();
				} catch (Exception ) { }
			});
		}

		private void Comunication_OnDeviceDisconnected (object sender, EventArgs e)
		{
			// When the device drops, navigation returns to RootPage's disconnected state.
			RootPage.Istance.Disconnect ();
		}
	}
}

/*
 * Drives a pulse-train generation on a connected device over Modbus and mirrors the device's state
 * on this page. The constructor links a numeric keyboard and a swipe control to a pulse count
 * stored per item ID in Settings. The on/off tick times and levels are stored the same way and
 * edited in a modal dialog. OnAppearing finds the generation for the item and starts a
 * GenerationPolling whose events update the remaining counter, power-off timer, battery icon and
 * alarms on the main thread. Start, pause and stop write registers through that poller, and a
 * communication failure unsubscribes, disconnects and hands control to RootPage.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Modbus;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.UI;
using it.dratefen.calibrator.Converters;

namespace it.dratefen.calibrator.Pages.Generazioni
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GenerazionePulses : ContentPage
	{
		/// <summary>
		/// These are the second word written with CMD_List.PULSE to GenCMD. StartPulses picks
		/// AUX_START_LOW for the "PulseTrainNeg" item and AUX_START_HI otherwise, and PausePulses
		/// and StopPulses send AUX_PAUSE.
		/// </summary>
		private const int AUX_START_LOW = 2;
		private const int AUX_START_HI = 3;
		private const int AUX_PAUSE = 4;
		private const int AUX_STOP = 0;

		public GenerazionePulses ()
		{
			InitializeComponent ();
			// Battery comes from its field initializer, which runs before this body, so it is
			// already set here.
			ToolbarItems.Add (Battery);

		}

		/// <summary>
		/// Chains to the parameterless constructor for the XAML and battery item. It then stores
		/// the item and link that the Settings-backed properties and the poller depend on.
		/// </summary>
		public GenerazionePulses (ModbusComunication comunication, CalibrateModel item) : this ()
		{
			Item = item;
			this.comunication = comunication;
			suspendPoolingInBackground = true;
			// Generazioni builds its "previous" entry from Settings.Last_CalibrateModel(false).
			Settings.Last_CalibrateModel (item);
			if (comunication.ConnectedDevice != null) {
				Title = comunication.ConnectedDevice.Label;
			}
			Battery.Clicked += (object sender, EventArgs e) => {
				var toast = DependencyService.Get<IOC.ISToast> ();
				toast.Show (String.Format (System.Globalization.CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level), IOC.TOAST_LENGHT.LONG);
			};
			alarmManager = new AlarmManager (ToolbarItems);
			// The keyboard's decimal count is pushed into the swipe so both show the value with
			// the same precision.
			nKeyboard.NumDecimalChanged += (sender, e) => {
				swipe.NumDecimal = e.NumDecimal;
			};
			nKeyboard.NumDecimal = item.NumDecimal1;
			// The range is set before the handler is attached, so clamping the initial 0 does not
			// overwrite the stored pulse count.
			swipe.Min = item.Min1;
			swipe.Max = item.Max1;
			swipe.OnValueChanged += Swipe_OnValueChanged;
			// The swipe clamps the typed value to its range.
			nKeyboard.ValueChanged += (sender, e) => {
				swipe.Value = e.Value;
			};
			// Loads the persisted count, which is 10 when Settings holds none for this item ID.
			swipe.Value = NumPulses;
		}

		public CalibrateModel Item { get; set; }

		/// <summary>
		/// Null whenever the page is not polling; OnDisappearing clears it and StartPooling
		/// recreates it.
		/// </summary>
		public GenerationPolling polling;

		private Models.Generation generation;
		private AlarmManager alarmManager;
		private ModbusComunication comunication;


		/// <summary>
		/// False only while a parameter dialog is open, so OnDisappearing keeps polling alive.
		/// </summary>
		private bool suspendPoolingInBackground;
		/// <summary>
		/// Blocks a second tap from opening another dialog until the "FrequencySet" message
		/// arrives.
		/// </summary>
		private bool justTapped;
		/// <summary>
		/// The page's view of whether the device is generating. PausePulses flips it ahead of the
		/// device, and OnReadCounterRemaining replaces it with the reported state.
		/// </summary>
		private bool isGenerating;

		private ToolbarItem Battery = new ToolbarItem { IconImageSource = BatteryLevelConverter.GetIcon (), Text = I18n.get ("batteryLevel") };


		/// <summary>
		/// Each of these properties reads and writes Settings on every access, keyed by Item.ID.
		/// The defaults are 10 pulses, 2000 ticks on and off, and levels of 0.5 and 0.
		/// </summary>
		private long NumPulses {
			get { return Settings.Num_Pulses (10L, Item.ID); }
			set { Settings.Num_Pulses (Item.ID, value); }
		}

		private long TickON {
			get { return Settings.Tick_ON (2000L, Item.ID); }
			set { Settings.Tick_ON (Item.ID, value); }
		}

		private long TickOFF {
			get { return Settings.Tick_OFF (2000L, Item.ID); }
			set { Settings.Tick_OFF (Item.ID, value); }
		}

		private float ValueON {
			get { return Settings.Value_ON (0.5f, Item.ID); }
			set { Settings.Value_ON (Item.ID, value); }
		}

		private float ValueOFF {
			get { return Settings.Value_OFF (0f, Item.ID); }
			set { Settings.Value_OFF (Item.ID, value); }
		}


		void MenuOptionClick (object sender, EventArgs e)
		{
			// btStart is disabled while the remaining counter is above zero, so parameters cannot
			// change during a train.
			if (!btStart.IsEnabled) {
				var toast = DependencyService.Get<IOC.ISToast> ();
				toast.Show (I18n.get ("option_not_available"), IOC.TOAST_LENGHT.LONG);
				return;
			}
			if (justTapped) {
				return;
			}

			justTapped = true;

			// Pushing the modal triggers OnDisappearing, and this flag keeps the poller and its
			// handlers alive meanwhile.
			suspendPoolingInBackground = false;

			var callback = new SetFreqPulseParams.SFPP_Callback () {
				TickOn = TickON,
				TickOff = TickOFF,
				ValueOn = ValueON,
				ValueOff = ValueOFF
			};

			Navigation.PushModalAsync (new SetFreqPulseParams (Item, callback));
			// The handler unsubscribes itself first, so each dialog is answered once. It also
			// restores both flags even when the dialog was cancelled.
			MessagingCenter.Subscribe<SetFreqPulseParams.SFPP_Callback> (this, "FrequencySet", (sfpp) => {
				MessagingCenter.Unsubscribe<SetFreqPulseParams.SFPP_Callback> (this, "FrequencySet");
				justTapped = false;
				suspendPoolingInBackground = true;
				if (sfpp.Cancelled) {
					return;
				}
				TickON = sfpp.TickOn;
				TickOFF = sfpp.TickOff;
				ValueON = sfpp.ValueOn;
				ValueOFF = sfpp.ValueOff;

			});
		}


		#region Listener delle interfacce



		private void OnComunicationInterupt (object sender, EventArgs e)
		{
			// Poller events can arrive off the UI thread, so the toast and teardown run on the
			// main thread; any teardown exception is swallowed.
			Device.BeginInvokeOnMainThread (() => {
				var toast = DependencyService.Get<IOC.ISToast> ();
				if (toast != null) {
					toast.Show (I18n.get ("ComunicationErrorTitle") + "\n" + I18n.get ("ComunicationError"), IOC.TOAST_LENGHT.LONG);
				}
				try {
					if (polling != null) {
						Unregist ();
					}
					// Removing before adding leaves exactly one subscription even if this runs
					// several times.
					comunication.OnDeviceDisconnected -= Comunication_OnDeviceDisconnected;
					comunication.OnDeviceDisconnected += Comunication_OnDeviceDisconnected;
					comunication.Disconnect ();
				} catch (Exception ) { }
			});
		}

		private void Comunication_OnDeviceDisconnected (object sender, EventArgs e)
		{
			RootPage.Istance.Disconnect ();
		}

		private void OnAllarmSet (object sender, int errorCode)
		{
			alarmManager.SetErrorCode (errorCode);
		}

		private void OnReadValues (object sender, GenerationPolling.OnReadValuesArgs arg)
		{
			Device.BeginInvokeOnMainThread (() => {

				if (arg.PowerOffTimeLeft == 0) {
					lbPoff.Text = "";
				} else {
					// Only minutes and seconds are formatted: 125 s shows "OFF in 02:05", and 3725
					// s also shows "02:05".
					var ts = new System.TimeSpan (0, 0, arg.PowerOffTimeLeft);

					lbPoff.Text = string.Format ("OFF in {0:mm\\:ss}", ts);
				}
			});
		}

		private void OnReadCounterRemaining (object sender, GenerationPolling.OnReadCounterRemainingArgs args)
		{
			Device.BeginInvokeOnMainThread (() => {
				// True when the reported state matches isGenerating, meaning the last pause toggle
				// was confirmed. For example, after PausePulses flips true to false, this stays
				// false until the device also reports false.
				var swapped = args.IsGenerating == isGenerating;

				btPause.IsEnabled = swapped;
				if (swapped) {
					btPause.Text = isGenerating ? "PAUSE" : "RESUME";
				}
				isGenerating = args.IsGenerating;

				// A counter above zero means a train is active: start and editing are locked,
				// stop is enabled, and pause once its last toggle is confirmed.
				var remaining = args.Counter > 0;
				btStart.IsEnabled = !remaining;
				btPause.IsEnabled = remaining && swapped;
				btStop.IsEnabled = remaining;
				swipe.IsEnabled = !remaining;
				nKeyboard.IsEnabled = !remaining;

				// StartPulses loads the counter with NumPulses * 2, so halving shows pulses: 20
				// written for 10 pulses displays 10.
				lbRemaining.Text = remaining ? $"{args.Counter / 2L}" : "-----";
			});
		}

		private void OnReadBatteryLevel (object sender, float level)
		{
			led.Blink ();
			// The LED blinks on every read, but the icon is rebuilt only when the level changes.
			if (BatteryLevelConverter.Level.HasValue && BatteryLevelConverter.Level == level)
				return;

			BatteryLevelConverter.Level = level;
			var icon = BatteryLevelConverter.GetIcon ();

			Device.BeginInvokeOnMainThread (() => {
				Battery.IconImageSource = icon;
			});
		}

		private void Swipe_OnValueChanged (object sender, SwipeNumbers.OnValueChangedArgs e)
		{
			NumPulses = (long)e.Value;
		}

		private void StopPulses (object sender, EventArgs e)
		{
			btPause.Text = "PAUSE";
			if (polling != null) {
				// A running train is paused before the remaining-counter register is zeroed.
				if (isGenerating)
					polling.SendData (
						new ModbusRegister [] { RegisterMap.GenCMD },
						new GenerationPolling.IntFloatValue [] { new GenerationPolling.IntFloatValue { IntsVal = new int [] { CMD_List.PULSE, AUX_PAUSE } } });
				polling.SendData (RegisterMap.GenPulseCounterRemaining, new int [] { 0, 0 }, false);
			} else {
				OnComunicationInterupt (sender, e);
			}
		}

		private void PausePulses (object sender, EventArgs e)
		{
			btPause.IsEnabled = false;

			// The toggle is optimistic, and the button stays disabled until OnReadCounterRemaining
			// sees the device agree.
			isGenerating = !isGenerating;
			btPause.Text = isGenerating ? "PAUSE" : "RESUME";
			if (polling != null) {
				polling.SendData (
					new ModbusRegister [] { RegisterMap.GenCMD },
					new GenerationPolling.IntFloatValue [] { new GenerationPolling.IntFloatValue { IntsVal = new int [] { CMD_List.PULSE, AUX_PAUSE } } });
			} else {
				OnComunicationInterupt (sender, e);
			}
		}

		private void StartPulses (object sender, EventArgs e)
		{
			if (polling != null) {

				var StartMess = Item.ID == "PulseTrainNeg" ? AUX_START_LOW : AUX_START_HI;

				// Registers and values pair by index: count, on/off ticks, on/off levels, then the
				// start command last.
				var registers = new ModbusRegister [] { RegisterMap.GenPulseCount, RegisterMap.GenPulseTimeON, RegisterMap.GenPulseHi, RegisterMap.GenCMD };
				var values = new GenerationPolling.IntFloatValue []
				{
					new GenerationPolling.IntFloatValue { LngVal = NumPulses * 2L },
					new GenerationPolling.IntFloatValue { LngsVal = new long [] { TickON, TickOFF } },
					new GenerationPolling.IntFloatValue { FloatsVal = new float [] { ValueON, ValueOFF } },
					new GenerationPolling.IntFloatValue { IntsVal = new int [] { CMD_List.PULSE, StartMess} },
				};
				polling.SendData (registers, values);
			} else {
				OnComunicationInterupt (sender, e);
			}
		}
		#endregion

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			var list = Models.Generation.ListGenerations.Where (m => m.Key == Item.ID).ToArray ();
			// An item ID with no matching generation closes the page instead of polling.
			if (list.Length == 0) {
				Navigation.PopAsync ();
				return;
			}

			generation = list [0];

			StartPooling ();
		}


		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// While a parameter dialog is open, the flag is false, so the poller survives with its
			// handlers attached and StartPooling reuses it.
			if (polling != null & suspendPoolingInBackground) {
				Unregist ();
				polling.Stop ();
				polling = null;
			}
		}

		protected override bool OnBackButtonPressed ()
		{
			RootPage.Istance.NavigateTo (comunication, "generation", false);
			return true;
		}

		/// <summary>
		/// Reuses an existing poller (kept while the parameter dialog was open) but subscribes each
		/// time, so Unregist runs first or handlers fire twice.
		/// </summary>
		private void StartPooling ()
		{
			// A poller is created only when none survived OnDisappearing.
			if (polling == null) {
				polling = new GenerationPolling (comunication, generation);
			}
			Unregist ();
			polling.OnAllarm += OnAllarmSet;
			polling.OnComunicationInterupt += OnComunicationInterupt;
			polling.OnReadCounterRemaining += OnReadCounterRemaining;
			polling.OnReadValues += OnReadValues;
			polling.OnReadBatteryLevel += OnReadBatteryLevel;
			polling.Start ();
		}

		private void Unregist ()
		{
			polling.OnAllarm -= OnAllarmSet;
			polling.OnComunicationInterupt -= OnComunicationInterupt;
			polling.OnReadCounterRemaining -= OnReadCounterRemaining;
			polling.OnReadBatteryLevel -= OnReadBatteryLevel;
			polling.OnReadValues -= OnReadValues;
		}

		/// <summary>
		/// Builds a format pattern with five digits and numDec decimals. For numDec 2, "{0:00000"
		/// gets "." inserted at index 6, giving "{0:000.00}". For 0, the result is "{0:00000.}",
		/// and a negative value gives "{0}".
		/// </summary>
		private String PatternFromDecimal (int numDec)
		{
			if (numDec < 0) {
				return "{0}";
			}
			string patt = "{0:";
			patt += new String ('0', 5);
			patt = patt.Insert (patt.Length - numDec, ".");
			patt += "}";
			return patt;
		}
	}
}

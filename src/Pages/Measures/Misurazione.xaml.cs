/*
 * Runs the live measurement page for one calibration channel. On appearing it finds the matching
 * Measure definition, creates a MeasurePolling over the shared Modbus connection if none exists,
 * attaches its value, alarm, battery and interruption handlers, and starts it. On disappearing it
 * detaches and stops polling, unless the filter dialog is open. Each read is turned into display
 * text in the handler: load-cell scaling, min/max/avg, datalogger memory or erase progress, and
 * elapsed time. The text is then applied to the labels through BeginInvokeOnMainThread. Button
 * handlers send command arrays through polling.SendData and rely on later reads to confirm the
 * device state, which the local flags isMeasuring, dataLoggerIsRunning and dataLoggerIsErasing
 * then follow.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Modbus;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.UI;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator.Pages.Measures
{
	// está classe abre a página de medição.
	public partial class Misurazione : ContentPage
	{
		/// <summary>
		/// The channel ID decides which controls are shown and which conversions apply; the Is*
		/// properties compare it against fixed IDs.
		/// </summary>
		public string Key { get { return item.ID; } }
		public bool IsFreq { get { return Key == "Frequency"; } }
		public bool IsLoadCell { get { return Key == "LoadCell"; } }
		public bool IsPulseTrain { get { return Key == "PulseTrainPos" || Key == "PulseTrainNeg"; } }

		public MeasurePolling polling;
		private readonly CalibrateModel item;
		private readonly ModbusComunication comunication;
		private readonly AlarmManager alarmManager;

		private Measure measure;
		/// <summary>
		/// Blocks a second filter dialog from opening before the first one's callback has arrived.
		/// </summary>
		private bool justTapped = false;
		/// <summary>
		/// Set to false while the filter modal covers the page, so the OnDisappearing that the
		/// modal triggers leaves polling running.
		/// </summary>
		private bool suspendPoolingInBackground = true;
		private bool switchDisplayMeasures = false;
		/// <summary>
		/// Stays null until the first read; both datalogger buttons do nothing while it is null,
		/// and the first read forces a refresh of the button state.
		/// </summary>
		private bool? dataLoggerIsRunning = null;
		private bool readCJ = false; // informação para o PIC: se deve realizar a leitura do cold Junction

		private double fltRead1 = 0;
		private double fltRead3 = 0; // informação do cold Junction para o PC
		private float triggerLevel = 6F;
		private int avgFilter = 1;
		private int posPulseDiv = 1;
		private int negPulseDiv = 1;
		/// <summary>
		/// Erase state: null means not erasing; 0 means the erase command was sent but the device
		/// still reports Aux2 = 0; 1 means the device has reported progress. It goes back to null
		/// when Aux2 returns to 0 while in state 1.
		/// </summary>
		private int? dataLoggerIsErasing = null;
		private long RecLen;
		/// <summary>
		/// Tick values; timeMeasure accumulates the gaps between reads, and a lastTime of 0 means
		/// the next read only sets a new baseline.
		/// </summary>
		private long lastTime = 0; // hora da última leitura
		private long timeMeasure = 0;
		private bool isMeasuring = true;
		/// <summary>
		/// Load-cell conversion: net = raw * LC_es / LC_m - LC_q. With the defaults, a raw value of
		/// 1.0 gives 1.0 * 10 / 2 - 0 = 5.
		/// </summary>
		private double LC_m = 2f;
		private double LC_q = 0;
		private double LC_es = 10;
		private string txtRange;

		private readonly string imgDLRec = "baseline_fiber_manual_record_white.png";
		private readonly string imgDLStop = "ic_stop_white.png";
		private readonly string imgEmpty = "empty_icon.png";
		private readonly string imgDLErase = "baseline_delete_white.png";
		/// <summary>
		/// Sub-command values sent after CMD_List.DATALOGGER.
		/// </summary>
		private readonly int DL_STOP = 0;
		private readonly int DL_START = 1;
		private readonly int DL_ERASE_ALL = 10;

		private readonly ToolbarItem Battery = new ToolbarItem { IconImageSource = BatteryLevelConverter.GetIcon(), Text = I18n.get("batteryLevel") };
		
		public CalibrateModel GetCalibrationModel() { return item; }

		public Misurazione(ModbusComunication comunication, CalibrateModel item)
        {
			this.item = item;
			this.comunication = comunication;

			InitializeComponent();

			if (comunication.ConnectedDevice != null)
				Title = comunication.ConnectedDevice.Label;

			txtRange = string.Format(
				CultureInfo.InvariantCulture,
				Constants.RangePattern(item.ID),
				item.Name,
				item.InUnitOfTemp(item.Min1),
				item.InUnitOfTemp(item.Max1),
				item.UM1
			);


			if (IsLoadCell)
			{
				// Per-channel load-cell constants are read from Settings, with the current field
				// values passed in; the range label is then rebuilt as 0 to the end-scale value.
				LC_m = Settings.LoadCell_M(LC_m, item.ID);
				LC_q = Settings.LoadCell_Q(LC_q, item.ID);
				LC_es = Settings.LoadCell_EndScale(LC_es, item.ID);
				txtRange = string.Format(
					CultureInfo.InvariantCulture,
					Constants.RangePattern(item.ID),
					item.Name,
					0,
					LC_es,
					item.UM1
				);
			}

			lbRange.Text = txtRange;
			btTare.IsVisible = IsLoadCell;

			// Pulse-train and frequency channels hide the datalogger, the second display and the
			// unit switch.
			lbDataLogger.IsVisible =  
			btDataLogger.IsVisible = slDisp2.IsVisible = btChangeUM.IsVisible = !IsPulseTrain && !IsFreq;

			Settings.Last_CalibrateModel(item);

			// MENU
			Battery.Clicked += delegate
			{
				var toast = DependencyService.Get<ISToast>();
				toast.Show(
					string.Format(CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level),
					TOAST_LENGHT.LONG
				);
			};

			ToolbarItems.Add(Battery);

			alarmManager = new AlarmManager(ToolbarItems);

			if(IsPulseTrain || IsFreq)
				frmMinMaxAvg.IsVisible = false;
		}

		/// <summary>
		/// Swaps the primary and secondary displays. The unit labels read the flag before it flips.
		/// disp2 takes disp1's plain text, and disp1 is rebuilt from the old disp2 text with the
		/// decimal split. Pooling_OnReadValue later uses the flipped flag to route Read1 and Read2.
		/// </summary>
		void Measure_Tapped(object sender, EventArgs e)
		{
			dispUM1.Text = string.Format(
				CultureInfo.InvariantCulture,
				"{0} ({1})",
				I18n.get(switchDisplayMeasures ? item.Lb_UM_1 : item.Lb_UM_2),
				switchDisplayMeasures ? item.UM1 : item.UM2
			);
			dispUM2.Text = switchDisplayMeasures ? item.UM2 : item.UM1;
			dispLbUM2.Text = I18n.get(switchDisplayMeasures ? item.Lb_UM_2 : item.Lb_UM_1);

			string auxMeasureText = disp2.Text;
			disp2.Text = disp1.FormattedText.ToString();
			disp1.FormattedText = GetFormatted(disp1, auxMeasureText);
			

			switchDisplayMeasures = !switchDisplayMeasures;
		}

		/// <summary>
		/// Opens the SetAVGFilter modal with the last known device values, then waits for a single
		/// "avgFilterSet" message carrying the edited values.
		/// </summary>
		void DisplayWindowForAVGFilter()
		{
			if (justTapped) { return; }
			justTapped = true;
			suspendPoolingInBackground = false;

			var filterArgs = new SetAVGFilter.SetFilter_Callback
			{
				AvgFilterValue = avgFilter,
				PulseDivisorValue = item.ID == "PulseTrainPos" ? posPulseDiv : negPulseDiv,
				TriggerLevelValue = triggerLevel,
				LastRead_Celsius_CJ = (float)fltRead3,
				Must_Read_CJ = readCJ
			};

			// The push is not awaited, so the subscription below is registered right after the
			// modal is requested.
			Navigation.PushModalAsync(new SetAVGFilter(filterArgs, item));


			MessagingCenter.Subscribe<SetAVGFilter.SetFilter_Callback>(this, "avgFilterSet", avgF =>
			{
				// The subscription removes itself first, so each dialog is answered once; the
				// flags are restored even on cancel or when polling is gone.
				MessagingCenter.Unsubscribe<SetAVGFilter.SetFilter_Callback>(this, "avgFilterSet");

				justTapped = false;
				suspendPoolingInBackground = true;

				if (avgF.Cancelled) { return; }
				if (polling == null) { return; } // não estamos conectados
				if (avgF.PulseDivisorValue.HasValue)
				{
					switch (item.ID)
					{
						case "PulseTrainPos":
							polling.SendData(RegisterMap.DigitalPositiveDivisor, avgF.PulseDivisorValue.Value);
							break;
						case "PulseTrainNeg":
							polling.SendData(RegisterMap.DigitalNegativeDivisor, avgF.PulseDivisorValue.Value);
							break;
					}
				}

				if (avgF.AvgFilterValue.HasValue)
					polling.SendData(RegisterMap.AnalogAvgFilter, avgF.AvgFilterValue.Value);

				if (avgF.TriggerLevelValue.HasValue)
				{
					// The trigger value is written to Aux3 before SET_TRIGGER_LEVEL is issued, so
					// the command finds the value already in place.
					polling.SendData(RegisterMap.Aux3, avgF.TriggerLevelValue.Value);
					polling.SendData(RegisterMap.Cmd, CMD_List.SET_TRIGGER_LEVEL);
				}

				//habilita/desabilita  a leitura do cold junction pelo dispositivo
				if (avgF.Must_Read_CJ.HasValue)
				{
					if (avgF.LastRead_mvCJ.HasValue)
					{
						//caso a última leitura do cold junction seja válida, envia esse valor
						polling.SendData(RegisterMap.SetCJ, avgF.LastRead_mvCJ.Value);
					}
					// The optional cold-junction value goes to SetCJ first. SET_MAIN_FLAG is then
					// sent with FUNCTION_AND when Must_Read_CJ is true, otherwise FUNCTION_OR,
					// together with MASK_MEAS_CJ.
					polling.SendData(RegisterMap.Cmd, new int[]
					{
						CMD_List.SET_MAIN_FLAG,
						avgF.Must_Read_CJ.Value ? FLAGS_List.FUNCTION_AND : FLAGS_List.FUNCTION_OR,
						FLAGS_List.MASK_MEAS_CJ
					});
				}

				if (IsLoadCell)
				{
					// The load-cell constants are reloaded with hard defaults 2, 0 and 10 rather
					// than the current fields, and the range label is refreshed on the main
					// thread.
					LC_m = Settings.LoadCell_M(2d, item.ID);
					LC_q = Settings.LoadCell_Q(0d, item.ID);
					LC_es = Settings.LoadCell_EndScale(10d, item.ID);
					txtRange = string.Format(
						CultureInfo.InvariantCulture,
						Constants.RangePattern(item.ID),
						item.Name,
						0,
						LC_es,
						item.UM1
					);

					Device.BeginInvokeOnMainThread(
						() => { lbRange.Text = txtRange; }
					);
				}
			});
		}

		void Pooling_OnComunicationInterupt(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				ISToast toast = DependencyService.Get<ISToast>();
				if (toast != null)
				{
					toast.Show(I18n.get("ComunicationErrorTitle") + "\n" + I18n.get("ComunicationError"), TOAST_LENGHT.LONG);
				}

				try
				{
					// Handlers are detached so no more reads reach this page; exceptions from
					// detaching or disconnecting are swallowed.
					if (polling != null)
						Unregist();

					// The handler is attached, once, before Disconnect is called, so a notification
					// raised during the call is not missed.
					comunication.OnDeviceDisconnected -= Comunication_OnDeviceDisconnected;
					comunication.OnDeviceDisconnected += Comunication_OnDeviceDisconnected;
					comunication.Disconnect();
				}
				catch (Exception) { }
			});
		}

		void Comunication_OnDeviceDisconnected(object sender, EventArgs e)
		{
			// The device-disconnected notification hands control to RootPage's own disconnect.
			RootPage.Istance.Disconnect();
		}

        void Pooling_OnAlarm(object sender, int errorCode)
        {
			alarmManager.SetErrorCode(errorCode);
        }

		/// <summary>
		/// Per-read handler. It copies the values needed by other handlers (tare, filter dialog,
		/// pause) into fields and builds every label string. It then applies them in one
		/// main-thread block, where the live values are skipped while measuring is paused.
		/// </summary>
		void Pooling_OnReadValue(object sender, MeasurePolling.OnReadValueArgs arg)
		{
			// Reads can arrive before the page's controls exist; in that case the read is ignored.
			if (disp1 == null) { return; }

			string strTime = I18n.get("EditorPoint_Time");

			// infos de estado de medida e mínimos/máximos/médio
			fltRead1 = arg.FltRead1; // leitura é guardada para ser usada no "zerar"
			fltRead3 = arg.FltRead3; // infos do cold junction
			triggerLevel = arg.TriggerLevel;
			
			string lbCJtitle = lbCJTitle.Text;

			//disp1, disp2 e disp3 = leituras atuais (disp3 = cold junction em mV (pode ser em °C)
			if (IsLoadCell)
			{
				// Example with es 10, m 2, q 0.5 and raw 1.2: 1.2 * 10 / 2 - 0.5 = 5.5. Min, max
				// and avg use the same formula.
				double res = fltRead1 * LC_es / LC_m - LC_q;
				double min = arg.FltMin * LC_es / LC_m - LC_q;
				double max = arg.FltMax * LC_es / LC_m - LC_q;
				double avg = arg.FltAvg * LC_es / LC_m - LC_q;

				string read2 = string.Format(CultureInfo.InvariantCulture, GetDecimalFormat(item.NumDecimal2), arg.FltRead1);
				string pattern = GetDecimalFormat(item.NumDecimal1);

				// The markers "HI" and "LOW" are left as they are; only numeric readings are
				// replaced with converted values.
				if (arg.Read1 != "HI" && arg.Read1 != "LOW")
					arg.Read1 = string.Format(CultureInfo.InvariantCulture, pattern, res);
				if (arg.Min != "HI" && arg.Min != "LOW")
					arg.Min = string.Format(CultureInfo.InvariantCulture, pattern, min);
				if (arg.Avg != "HI" && arg.Avg != "LOW")
					arg.Avg = string.Format(CultureInfo.InvariantCulture, pattern, avg);
				if (arg.Max != "HI" && arg.Max != "LOW")
					arg.Max = string.Format(CultureInfo.InvariantCulture, pattern, max);
				arg.Read2 = read2;
				// Gross weight is res + LC_q, which is the value before tare: raw * es / m, or 6.0
				// in the example above.
				arg.Read3 = string.Format(CultureInfo.InvariantCulture, GetDecimalFormat(item.NumDecimal1), res + LC_q);
			}
			else
			{
				// For other channels, the cold-junction flag is kept for the filter dialog and
				// chooses the title shown.
				readCJ = arg.ReadCJ; //menu
				lbCJtitle = I18n.get(arg.ReadCJ ? "Measure_ColdJunction" : "Set_ColdJunction");
			}

			FormattedString strDisp1 = GetFormatted(disp1, switchDisplayMeasures ? arg.Read2 : arg.Read1);
			string strDisp2 = (switchDisplayMeasures ? arg.Read1 : arg.Read2);

			string pattern2 = GetDecimalFormat(item.NumDecimal1);
			//dispAvg, dispMax, dispMin: valores de medição Mínimo, Máximo e Médio
			string strDispMin = string.Format(CultureInfo.InvariantCulture, pattern2 + " {1}", arg.Min, item.UM1);
			string strDispMax = string.Format(CultureInfo.InvariantCulture, pattern2 + " {1}", arg.Max, item.UM1);
			string strDispAvg = string.Format(CultureInfo.InvariantCulture, pattern2 + " {1}", arg.Avg, item.UM1);
		
			// menu
			avgFilter = arg.AvgFilter;
			// Divisors are accepted only in the range 1 to 999998; otherwise the previous value is
			// kept.
			if (arg.PosPulseDivisor > 0 && arg.PosPulseDivisor < 999999)
				posPulseDiv = arg.PosPulseDivisor;
			if (arg.NegPulseDivisor > 0 && arg.NegPulseDivisor < 999999)
				negPulseDiv = arg.NegPulseDivisor;

			// label de poweroff
			TimeSpan tsOff = new TimeSpan(0, 0, arg.PowerOffTimeLeft);
			// The remaining seconds are shown as minutes and seconds; for example, 125 gives "OFF
			// in 02:05".
			string lbPoffText = String.Format("OFF in {0:mm\\:ss}", tsOff);

			// calcular o datalogger
			RecLen = arg.RecLen;
			// A negative length is treated as the whole memory. usedMemory is the used share as a
			// percentage; for example, a RecLen of a quarter of TotalMemory gives 75.
			if (RecLen < 0)
				RecLen = Constants.TotalMemory;
			long usedMemory = 100 * (Constants.TotalMemory - RecLen) / Constants.TotalMemory;
			// With rotation on, the time covers the whole memory; otherwise it covers TotalMemory
			// - RecLen samples. For example, 1000 samples at a rate of 1000 give 1000 s, shown as
			// 0 day(s) 00:16:40.
			TimeSpan totalTime = TimeSpan.FromMilliseconds((Constants.TotalMemory - (arg.DataloggerRotateOn ? 0 : RecLen)) * arg.DataloggerSampleRate);
			string lbDLMemory = String.Format(
				"{0}{1}",
				I18n.get("datalogger"),
				"\r\n"
			);

			if (dataLoggerIsErasing.HasValue)
			{
				// While erasing, the datalogger is treated as stopped.
				dataLoggerIsRunning = false;

				int value = 0;

				if (dataLoggerIsErasing.Value > 0)
				{
					// Aux2 counts down from 255 during the erase; an Aux2 of 128 gives (255 - 128)
					// * 100 / 255 = 49%. State 0 shows 0% until Aux2 first rises above zero.
					value = (255 - arg.Aux2) * 100 / 255;
				}
				else if (arg.Aux2 > 0)
				{
					dataLoggerIsErasing = 1;
				}

				if (value < 0) { value = 0; }

                lbDLMemory += String.Format(
					"{0} ({1}%)",
					I18n.get("clear_memory"),
					value
				);

				if (arg.Aux2 == 0 && dataLoggerIsErasing.Value == 1)
					dataLoggerIsErasing = null;
			}
			else
			{
                lbDLMemory += (arg.DataloggerRotateOn ? I18n.get("total_memory") : I18n.get("free_memory"));

				lbDLMemory += String.Format(
					" {0} day(s) {1:hh\\:mm\\:ss}",
					totalTime.Days,
					totalTime
				);

				if(!arg.DataloggerRotateOn)
					lbDLMemory += String.Format(" ({0}%)", usedMemory);
			}

			//label de hora da medição
			long now = DateTime.Now.Ticks;

			// The first read after a reset only records the baseline, so the time label carries no
			// value on that read.
			if (lastTime > 0)
			{
				timeMeasure += (now - lastTime);
				lastTime = now;

				if (timeMeasure > 0)
				{
					strTime += String.Format(" {0:hh\\:mm\\:ss}", new TimeSpan(timeMeasure));
				}
				else
				{
					strTime += " --:--";
				}
			}
			else
				lastTime = now;

			// datalogger state
			bool dlStatusChange = (dataLoggerIsRunning != arg.DataloggerRunning) || !dataLoggerIsRunning.HasValue;
			dataLoggerIsRunning = arg.DataloggerRunning;

			string lbDataLoggeText = dataLoggerIsRunning.Value ? "startDatalogger" : "stopDatalogger";

			Device.BeginInvokeOnMainThread(delegate
			{
				// The device's measuring flag is taken unless a toggle waits for it. Pause re-enables
				// only when the flag matches the local one, so it stays disabled until the device
				// confirms the toggle.
				if (btMeasurePause.IsEnabled)
					isMeasuring = arg.IsMeasuring;
				btMeasurePause.IsEnabled = isMeasuring == arg.IsMeasuring;

				// While paused, the measured values are frozen, but the power-off and datalogger
				// labels keep updating.
				if (isMeasuring)
				{
					disp1.FormattedText = strDisp1;
					disp2.Text = strDisp2;
					disp3.Text = arg.Read3;
					dispMin.Text = strDispMin;
					dispMax.Text = strDispMax;
					dispAvg.Text = strDispAvg;
					lbTime.Text = strTime;
					lbCJTitle.Text = lbCJtitle;
				}

				if (arg.PowerOffTimeLeft == 0)
					lbPoff.Text = "";
				else
					lbPoff.Text = lbPoffText;

                // The clear button is shown only when RecLen is positive.
                btDataLoggerClear.IsVisible = RecLen > 0;

				lbDataLogger.Text = lbDLMemory;

				if (dlStatusChange)
				{
					btDataLogger.IsEnabled = true;
					btDataLogger.ImageSource = (dataLoggerIsRunning.Value) ? imgDLStop : imgDLRec;
					btDataLoggerClear.IsEnabled = !dataLoggerIsRunning.Value;
					btDataLoggerClear.ImageSource = dataLoggerIsErasing.HasValue ? imgEmpty : imgDLErase;
				}
			});
		}

		// led de atividade e bateria
		void OnReadBatteryLevel(object sender, float level)
        {
			// The LED blinks on every battery read; the toolbar icon is updated only when the
			// level has changed.
			led.Blink();

			if (BatteryLevelConverter.Level.HasValue)
            {
				if (BatteryLevelConverter.Level.Value == level) { return; }
            }
			BatteryLevelConverter.Level = level;

			string icon = BatteryLevelConverter.GetIcon();
			Device.BeginInvokeOnMainThread(delegate
			{
				Battery.IconImageSource = icon;
			});
		}

        // ao abrir registra para receber os eventos de pooling 
        protected override void OnAppearing()
        {
            base.OnAppearing();

			// Uses the first Measure whose Key matches the channel; with no match the page pops
			// itself.
			Measure[] measures = Models.Measure.ListMeasures.Where(m => m.Key == item.ID).ToArray();
			if (measures.Length > 0)
            {
				measure = measures[0];

				// The cold-junction row is shown when the measure has more than two entries, or
				// for a load cell.
				slColdJunction.IsVisible = measure.Measures.Count > 2 || IsLoadCell;

				StartPooling();
            }
            else
            {
				Navigation.PopAsync();// go back
            }
		}

		// ao fechar remove o registro dos eventos do pooling
		protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Polling is kept alive while the filter modal is open; otherwise handlers are
            // detached before the polling is stopped and discarded.
            if (polling != null && suspendPoolingInBackground)
            {
                Unregist();

                polling.Stop();
                polling = null;
            }
        }

		// voltar
		protected override bool OnBackButtonPressed()
		{
			// Navigates through RootPage instead; returning true stops the default back
			// navigation.
			RootPage.Istance.NavigateTo(comunication, "misure", false);

			return true;
		}

		void StartPooling()
        {
			// An existing polling object is reused, which happens when it survived the modal;
			// otherwise a new one is built for the current measure.
			if (polling == null)
				polling = new MeasurePolling(comunication, measure);

			dispUM1.Text = string.Format("{0} ({1})", I18n.get(item.Lb_UM_1), item.UM1);
			dispLbUM2.Text = I18n.get(item.Lb_UM_2);
			dispUM2.Text = polling.UM2;
			dispUM3.Text = polling.UM3;

			if (IsLoadCell)
            {
				dispUM3.Text = item.UM1;
				lbCJTitle.Text = I18n.get("gross_weight");
			}
			

			// Handlers are attached before Start, so the first events are not missed; Unregist
			// must mirror this list.
			polling.OnReadValue += Pooling_OnReadValue;
			polling.OnAllarm += Pooling_OnAlarm;
			polling.OnReadBatteryLevel += OnReadBatteryLevel;
			polling.OnComunicationInterupt += Pooling_OnComunicationInterupt;

			polling.Start();
		}

		void Unregist()
        {
			polling.OnReadValue -= Pooling_OnReadValue;
			polling.OnAllarm -= Pooling_OnAlarm;
			polling.OnReadBatteryLevel -= OnReadBatteryLevel;
			polling.OnComunicationInterupt -= Pooling_OnComunicationInterupt;
		}

		//zerar a bsc
		public void Tare_Click(object sender, EventArgs e)
        {
			// Tare stores the current gross value as the offset, rounded to NumDecimal1 (a
			// negative value counts as 0), and persists it. With raw 0.4, es 10 and m 2, q = 2.0,
			// so the next net reading is 0.
			LC_q = Math.Round(fltRead1 * LC_es / LC_m, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1);
			Settings.LoadCell_Q(item.ID, LC_q);
		}

		//pausa
		public void Pause_Click(object sender, EventArgs e)
		{
			// Pause flips the local state and disables the button until a read reports the same
			// state. Resetting lastTime keeps the paused gap out of the elapsed time. The same
			// command is sent for both pause and resume.
			isMeasuring = !isMeasuring;

			btMeasurePause.ImageSource = isMeasuring ? "ic_pause_white.png" : "ic_play_arrow_white.png";
			btMeasurePause.IsEnabled = false;
			lastTime = 0;

			int[] cfg = { CMD_List.PAUSE_GENERATION_AVG };
			if (polling != null)
				polling.SendData(RegisterMap.Cmd, cfg);
		}

		public void MinMaxReset_Click(object sender, EventArgs e)
		{
			// The device min/max/avg are cleared, the elapsed time restarts from zero, and the
			// pause button is re-enabled.
			int[] cfg = { CMD_List.CLEAR_MIN_MAX_AVG };
			if (polling != null)
				polling.SendData(RegisterMap.Cmd, cfg);
			btMeasurePause.ImageSource = "ic_pause_white.png";
			btMeasurePause.IsEnabled = true;
			lastTime = 0;
			timeMeasure = 0;
		}

		public void Share_Click(object sender, EventArgs e)
		{
			if (!CrossShare.IsSupported)
				return;

			// The primary reading is taken from whichever display currently holds Read1.
			string tempDispMisura = switchDisplayMeasures ? disp2.Text : disp1.FormattedText.ToString();

			StringBuilder share = new StringBuilder();//data, tempo, misura, ponto, cj e min/med/max

			share.AppendLine(String.Format("{0:d/M/yyyy HH:mm:ss}", DateTime.Now));

			share.AppendLine(String.Format("{1} = {0:hh\\:mm\\:ss}", new TimeSpan(timeMeasure), I18n.get("EditorPoint_Time")));

			share.AppendLine(
				string.Format(CultureInfo.InvariantCulture, "{0} = {1} {2}",
					I18n.get(item.Lb_UM_1),
					tempDispMisura,
					item.UM1
				)
			);

			if(!IsPulseTrain)
			{
				string tempDispLabel = switchDisplayMeasures ? disp1.FormattedText.ToString() : disp2.Text;

				share.AppendLine(
					string.Format(CultureInfo.InvariantCulture, "{0} = {1} {2}",
						I18n.get(item.Lb_UM_2),
						tempDispLabel,
						item.UM2
					)
				);
			}

			if (IsLoadCell)
			{
				share.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1} {2}", I18n.get("gross_weight"), disp3.Text, item.UM1));
			}

			if (item.HasCJ)
				share.AppendLine(
					string.Format(CultureInfo.InvariantCulture, "{0} = {1} {2}",
						I18n.get("Coldjunction"),
						disp3.Text,
						polling.UM3
					)
				);

			if(!IsPulseTrain && !IsFreq)
			{
				// The min/avg/max labels already end with the unit, so the format places only the
				// label text.
				share.AppendLine(
					string.Format(CultureInfo.InvariantCulture, "{0} = {1}",
						I18n.get("min"), 
						dispMin.Text,
						item.UM1
					)
				);

				share.AppendLine(
					string.Format(CultureInfo.InvariantCulture, "{0} = {1}",
						I18n.get("avg"), 
						dispAvg.Text,
						item.UM1
					)
				);

				share.AppendLine(
					string.Format(CultureInfo.InvariantCulture, "{0} = {1}",
						I18n.get("max"), 
						dispMax.Text,
						item.UM1
					)
				);
			}

			CrossShare.Current.Share(new ShareMessage() { Text = share.ToString(), Title = I18n.get("app_name") });
		}

		public async void DataLogger_Clean_Click(object sender, EventArgs e)
		{
			// Erasing is allowed only once the state is known and the datalogger is stopped.
			if (!dataLoggerIsRunning.HasValue) { return; }
			if (dataLoggerIsRunning.Value) { return; }

			bool answer = await DisplayAlert(I18n.get("attention"), I18n.get("wantEraseRecord"), I18n.get("Yes"), I18n.get("No"));

			if (answer)
			{
				Device.BeginInvokeOnMainThread(delegate
				{
					btDataLoggerClear.IsEnabled = false;
					btDataLoggerClear.ImageSource = imgEmpty;
				});

				int[] cfg = { CMD_List.DATALOGGER, DL_ERASE_ALL, 255 };
				if (polling != null)
                {
					polling.SendData(RegisterMap.Cmd, cfg);
					// State 0 lets Pooling_OnReadValue follow the erase progress until Aux2
					// returns to 0.
					dataLoggerIsErasing = 0;

					Device.BeginInvokeOnMainThread(delegate
					{
						lbDataLogger.Text = String.Format(
							"{0}{1}{2} ({3}%)",
							I18n.get("datalogger"),
							"\r\n",
							I18n.get("clear_memory"),
							0
						);
					});
				}
			}
		}
		
		/// <summary>
		/// Sends STOP or START based on the last reported state; the button stays disabled until a
		/// read shows that state changed.
		/// </summary>
		public void DataLogger_Reg_Click(object sender, EventArgs e)
		{
			if (!dataLoggerIsRunning.HasValue) { return; }

			Device.BeginInvokeOnMainThread(delegate
			{
				btDataLogger.IsEnabled = false;
				btDataLogger.ImageSource = imgEmpty;
			});

			int[] cfg = { CMD_List.DATALOGGER, dataLoggerIsRunning.Value ? DL_STOP : DL_START };
			if (polling != null)
				polling.SendData(RegisterMap.Cmd, cfg);
		}

		void OpenMenuPopUp(object sender, EventArgs e)
		{  
			DisplayWindowForAVGFilter();
		}

		/// <summary>
		/// Splits on '.', so "12.345" becomes "12." at full size and "345" at half size; text with
		/// no dot, or more than one, becomes a single span.
		/// </summary>
		FormattedString GetFormatted(Label label, string strDisp1)
		{
			var ret = new FormattedString();

			//split decimal values
			var temp = strDisp1.Split('.');
			if (temp.Length == 2)
			{
				ret.Spans.Add(new Span
				{
					Text = temp[0] + ".",
					FontSize = label.FontSize,
					FontFamily = Constants.MeasureFontFamily
				});

				ret.Spans.Add(new Span
				{
					Text = temp[1],
					FontSize = label.FontSize / 2,
					FontFamily = Constants.MeasureFontFamily
				});
			}
			else
			{
				ret.Spans.Add(new Span
				{
					Text = temp[0],
					FontSize = label.FontSize,
					FontFamily = Constants.MeasureFontFamily
				});
			}

			return ret;
		}

		/// <summary>
		/// For example, 3 gives "{0:0.000}"; 0 or a negative value gives "{0:N0}", which adds group
		/// separators, such as 1,234.
		/// </summary>
		string GetDecimalFormat(int numDecimal)
        {
			if(numDecimal <= 0)
            {
				return "{0:N0}";
            }

			string ret = "{0:0.";
			ret += new string('0', numDecimal);
			ret += "}";

			return ret;
		}
    }
}

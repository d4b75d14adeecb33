/*
 * A Xamarin.Forms page that drives one generator function of a Modbus device for a single
 * calibration item. The user sets a value with a swipe control, a numeric keyboard or five preset
 * percentage buttons. Each change becomes a primary value (Val1) and a secondary value (Val2), and
 * the value is sent through a GenerationPolling object. On appearing, the page looks up the
 * matching generation by item ID, checks the device status and ramp flags to decide whether inputs
 * stay enabled, attaches the polling handlers and starts polling; on disappearing it stops polling
 * unless a modal dialog is open. Option dialogs report back through MessagingCenter, and
 * justTapped keeps a second dialog from opening before the first has replied.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Models.ScaleRtd;
using it.dratefen.calibrator.Models.UI;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Rampe;
using it.dratefen.calibrator.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace it.dratefen.calibrator.Pages.Generazioni
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Generazione: ContentPage
    {
        /// <summary>
        /// Milliseconds awaited after each register read in CheckRampIsRunning.
        /// </summary>
        private readonly int POLLING_DELAY = 55;
        public string Key => item.ID;
        public bool IsFreq => Key == "Frequency";
        /// <summary>
        /// Both comparisons are evaluated because the operator is the non-short-circuit or; the
        /// result is the same as a logical or.
        /// </summary>
        public bool IsCurrent420 => Key == "GenerationActiveCurrent420" | Key == "GenerationPassiveCurrent420";
        public bool IsLoadCell => Key == "LoadCell";
        /// <summary>
        /// The constructor replaces this; until then the model has an empty ID, so Key compares as
        /// an empty string.
        /// </summary>
        public CalibrateModel item = new CalibrateModel { ID = "" };
        /// <summary>
        /// True while the swipe and keyboard edit Val1 and disp2 shows Val2; ChangeUM_Click flips
        /// it.
        /// </summary>
        public bool IsShowGen1 { get; set; }
        public GenerationPolling polling;
        AlarmManager alarmManager;
        Models.Generation generation;
        ModbusComunication comunication;
        /// <summary>
        /// Null while an ON/OFF change is pending. OnReadValues copies the device state only while
        /// this is null, and ON_OFF_Click ignores taps while it is null.
        /// </summary>
        bool? outIsON;
        /// <summary>
        /// Null until a cold-junction read or a dialog result sets it; it selects which way the
        /// cold-junction millivolts are taken and which label text is shown.
        /// </summary>
        bool? readCJ;
        /// <summary>
        /// Set together in Swipe_OnValueChanged: Val1 belongs to the first unit (UM1) and Val2 to
        /// the second, and disp2 shows whichever one is not being edited.
        /// </summary>
        public float Val1{ get; set; }
        public float Val2{ get; set; }
        /// <summary>
        /// Set to false while a modal dialog is open, so that an OnDisappearing raised while the
        /// dialog covers the page does not stop polling.
        /// </summary>
        bool suspendPoolingInBackground = true;
        /// <summary>
        /// Set when a dialog opens and cleared in its MessagingCenter reply; while set, further
        /// option taps return at once.
        /// </summary>
        bool justTapped;
        /// <summary>
        /// False until the first ConvertFrequency call, which also sends the start-pulse command;
        /// after that it stays true for the life of the page.
        /// </summary>
        bool justStarted=false;
        /// <summary>
        /// Cold-junction millivolts passed to every GetScaledMeasure conversion, so a change here
        /// shifts Val2 for the same Val1.
        /// </summary>
        float mVCJ;
        float mVRTD;
        float celsiusCJ;
        /// <summary>
        /// Pulse levels sent with every frequency write; the SetFreqPulseParams dialog replaces
        /// them.
        /// </summary>
        float valueON = .5f;
        float valueOFF;
        readonly ToolbarItem Battery = new ToolbarItem()
        {
            IconImageSource = BatteryLevelConverter.GetIcon(),
            Text = I18n.get("batteryLevel")
        };
        /// <summary>
        /// Load-cell factors, overwritten from Settings. LoadCell_mV_to_Kg computes val * LC_es /
        /// LC_m, so with the defaults 2 and 10, an input of 1 gives 5.
        /// </summary>
        double LC_m = 2;
        double LC_q;
        double LC_es = 10;

        /// <summary>
        /// Stores the item and the link, builds the labels and the swipe limits, and wires the
        /// input events; polling starts later, in OnAppearing.
        /// </summary>
        public Generazione(ModbusComunication comunication, CalibrateModel item)
        {
            this.item = item;
            this.comunication = comunication;
            Settings.Last_CalibrateModel(item);
            IsShowGen1 = true;
            // Because OnReadValues copies the device state only while this is null, starting at
            // true keeps the button as it is until the first toggle.
            outIsON = true;
            InitializeComponent();
            if (comunication.ConnectedDevice != null)
            {
                this.Title = comunication.ConnectedDevice.Label;
            }

            // The range label uses the item's own limits in its temperature unit; for a load cell
            // it is replaced by 0 to the stored end scale.
            string rg = string.Format(Constants.RangePattern(item.ID), item.Name, item.InUnitOfTemp(item.Min1), item.InUnitOfTemp(item.Max1), item.UM1);
            if (IsLoadCell)
            {
                // Each setting is read with the same default as the field initializer, keyed by
                // item ID.
                LC_m = Settings.LoadCell_M(2, item.ID);
                LC_q = Settings.LoadCell_Q(0, item.ID);
                LC_es = Settings.LoadCell_EndScale(10, item.ID);
                rg = string.Format(Constants.RangePattern(""), item.Name, 0, LC_es, item.UM1);
            }
            lbRange.Text = rg;
            btChangeUM.IsVisible = !IsFreq;
            this.Battery.Clicked += (sender, e) => {
                ISToast t = DependencyService.Get<ISToast>();
                t.Show(string.Format(CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level), TOAST_LENGHT.LONG);
            };
            this.ToolbarItems.Add(Battery);
            alarmManager =  new AlarmManager(this.ToolbarItems);
            dispUM2.Text = (item.UM2);
            lbUM.Text=string.Format("{0} ({1})",I18n.get(item.Lb_UM_1),(item.UM1));
            dispLbUM2.Text=(I18n.get(item.Lb_UM_2));
            nKeyboard.NumDecimalChanged += (sender, e) => {
                swipe.NumDecimal = e.NumDecimal;
            };
            nKeyboard.NumDecimal = item.NumDecimal1;
            // For a load cell the limits are converted with LoadCell_mV_to_Kg; with the defaults,
            // limits of 0 and 2 become 0 and 10.
            swipe.Min = IsLoadCell ? LoadCell_mV_to_Kg(item.Min1) : item.InUnitOfTemp(item.Min1);
            swipe.Max = IsLoadCell ? LoadCell_mV_to_Kg(item.Max1) : item.InUnitOfTemp(item.Max1);
            swipe.OnValueChanged += Swipe_OnValueChanged;
            nKeyboard.ValueChanged += NKeyboard_OnValueChange;
            nKeyboard.ButtonSizeChange += NKeyboard_ButtonSizeChange;
            // Start values: 50 for frequency (its preset buttons are hidden), 4 for the 4-20
            // items, and 0 for everything else.
            if (IsFreq)
            {
                swipe.Value = 50;
                grd5Keys.IsVisible = false;
            } else if(IsCurrent420)
            {
                swipe.Value = 4;
            } else {
                swipe.Value = 0;
            }
        }

        /// <summary>
        /// Sizes the preset buttons to match the keyboard and labels each one with its stored
        /// fraction as a percentage; bt3 with its default of 0.5 shows "50%". It then picks the
        /// generation whose key matches the item ID, pops the page if none matches, and otherwise
        /// starts polling.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Button[] buttons = new Button[]{ bt1, bt2, bt3, bt4, bt5 };
            foreach(Button b in buttons)
            {
                b.HeightRequest = nKeyboard.ButtonHeight;
                b.FontSize = nKeyboard.ButtonFontSize;
                b.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.##}%", Settings.BtLevel(GetBtDefaultLevel(b), item.ID, b.ClassId) * 100);
            }
            var generations = Models.Generation.ListGenerations.Where(m => m.Key == item.ID).ToArray();
            if (generations.Length == 0)
            {
                Navigation.PopAsync();
            } else
            {
                generation = generations[0];
                slColdJunction.IsVisible = item.HasCJ;
                StartPooling();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Polling is stopped only when no dialog holds the page; a dialog's reply restores the
            // flag.
            if (polling != null & suspendPoolingInBackground)
            {
                Unregist();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so navigation goes only through RootPage to
            // the generation list.
            RootPage.Istance.NavigateTo(comunication, "generation", false);
            return true;
        }
        /// <summary>
        /// Opens the pulse-parameter dialog with the current levels. The reply handler unsubscribes
        /// first, so it runs for a single message; a cancel leaves the levels unchanged, and new
        /// levels take effect on the next ConvertFrequency call.
        /// </summary>
        void SetFreqParamsTapped(object sender, EventArgs e)
        {
            if (justTapped) return;
               justTapped = true;
               suspendPoolingInBackground = false;
               SetFreqPulseParams.SFPP_Callback callback = new SetFreqPulseParams.SFPP_Callback()
               {
                    ValueOn = valueON,
                    ValueOff = valueOFF,
               };
               Navigation.PushModalAsync(new SetFreqPulseParams(item, callback));
               MessagingCenter.Subscribe<SetFreqPulseParams.SFPP_Callback>(this, "FrequencySet", (sfpp)=> {
                   MessagingCenter.Unsubscribe<SetFreqPulseParams.SFPP_Callback>(this, "FrequencySet");
                   justTapped = false;
                   suspendPoolingInBackground = true;
                   if (sfpp.Cancelled) return;
                   valueOFF = sfpp.ValueOff;
                   valueON = sfpp.ValueOn;
               });
        }

        /// <summary>
        /// Opens the cold-junction dialog with the last Celsius reading and mode. On a reply that
        /// is not cancelled, it stores the mode and millivolts, writes the cold-junction value and
        /// a main-flag command to the device, and refreshes the labels.
        /// </summary>
        void CJTapped(object sender, EventArgs e)
        {
            if (justTapped) return;
            justTapped = true;
            suspendPoolingInBackground = false;
            var callback = new SetAVGFilter.SetFilter_Callback()
            {
                LastRead_Celsius_CJ = celsiusCJ,
                Must_Read_CJ = readCJ
            };
            Navigation.PushModalAsync(new SetAVGFilter(callback, item));
            MessagingCenter.Subscribe<SetAVGFilter.SetFilter_Callback>(this, "avgFilterSet", (scj) =>
            {
                MessagingCenter.Unsubscribe<SetAVGFilter.SetFilter_Callback>(this, "avgFilterSet");
                justTapped = false;
                slColdJunction.IsVisible = true;
                suspendPoolingInBackground = true;
                if (scj.Cancelled) return;
                if (scj.Must_Read_CJ.HasValue)
                {
                    readCJ = scj.Must_Read_CJ.Value;
                }
                if (scj.LastRead_mvCJ.HasValue)
                {
                    // readCJ must hold a value here, either from the dialog or from an earlier
                    // cold-junction read. In measure mode the returned millivolts go through
                    // MV_to_Gradi.MyTcRtd_m_mV_CJ; in set mode they are used directly.
                    if (readCJ.Value)
                    {
                        mVRTD = scj.LastRead_mvCJ.Value;
                        mVCJ = MV_to_Gradi.MyTcRtd_m_mV_CJ(item.ID,mVRTD);
                    }
                    else
                    {
                        mVCJ = scj.LastRead_mvCJ.Value;
                    }
                }
                if (polling != null)
                {
                    // The two values pair with the two registers by position: the float goes to
                    // GenSetCJ, and the int triple goes to GenCMD, which sets or clears the
                    // MASK_GEN_CJ bit with an AND or an OR.
                    GenerationPolling.IntFloatValue[] values =
                    {
                        new GenerationPolling.IntFloatValue { FloatVal = mVCJ },
                        new GenerationPolling.IntFloatValue { IntsVal = new int[] {CMD_List.SET_MAIN_FLAG, readCJ.Value ? FLAGS_List.FUNCTION_AND : FLAGS_List.FUNCTION_OR, FLAGS_List.MASK_GEN_CJ } }
                    };
                    ModbusRegister[] register =
                    {
                        RegisterMap.GenSetCJ,
                        RegisterMap.GenCMD
                    };
                    if (polling != null)
                    {
                        polling.SendData(register, values);
                    }
                }
                coldJunctionLabel.Text = I18n.get(readCJ.Value ? "Measure_ColdJunction" : "Set_ColdJunction");
                UpdateDisplaySecondaryGeneration();
            });
        }

        /// <summary>
        /// Opens the options dialog without a callback. LC_q is reloaded on every reply; the other
        /// load-cell factors, the decimals and the range label are reloaded only when the dialog
        /// was not cancelled. UpdateSwipeGeneration then reapplies the limits and resends the
        /// value.
        /// </summary>
        void DisplayWindowForOptions()
        {
            if (justTapped) return;
            justTapped = true;
            suspendPoolingInBackground = false;
            Navigation.PushModalAsync(new SetAVGFilter(null,item));
            MessagingCenter.Subscribe<SetAVGFilter.SetFilter_Callback>(this, "avgFilterSet", (goc) =>
            {
                MessagingCenter.Unsubscribe<SetAVGFilter.SetFilter_Callback>(this, "avgFilterSet");
                justTapped = false;
                slColdJunction.IsVisible = item.HasCJ;
                suspendPoolingInBackground = true;
                LC_q = Settings.LoadCell_Q(0, item.ID);
                if (!goc.Cancelled)
                {
                    LC_m = Settings.LoadCell_M(2, item.ID);
                    LC_es = Settings.LoadCell_EndScale(10, item.ID);
                    nKeyboard.NumDecimal = IsShowGen1 ? item.NumDecimal1 : item.NumDecimal2;
                    if (IsLoadCell) lbRange.Text = string.Format(Constants.RangePattern(item.ID), item.Name, 0,LC_es, item.UM1);
                    UpdateSwipeGeneration();
                }
            });
        }

        /// <summary>
        /// Can be raised by polling, by the waiter timeout or by CheckRampIsRunning, possibly off
        /// the UI thread, so all the work is marshalled to the main thread. Any exception thrown
        /// while stopping polling or disconnecting is swallowed.
        /// </summary>
        void OnComunicationInterupt(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ISToast t = DependencyService.Get<ISToast>();
                if (t != null) t.Show(I18n.get("ComunicationErrorTitle") + "\n" + I18n.get("ComunicationError"), TOAST_LENGHT.LONG);
                try
                {
                    if (polling != null) Unregist();
                    // The disconnect handler is attached, once, before Disconnect is called, so it
                    // also runs if the event fires during the call.
                    comunication.OnDeviceDisconnected -= Comunication_OnDeviceDisconnected;
                    comunication.OnDeviceDisconnected += Comunication_OnDeviceDisconnected;
                    comunication.Disconnect();
                }
                catch (Exception) { }
            });

        }

        void Comunication_OnDeviceDisconnected(object sender, EventArgs e)
        {
            RootPage.Istance.Disconnect();
        }

        void OnAllarmSet(object sender, int errorCode)
        {
            alarmManager.SetErrorCode(errorCode);
        }

        /// <summary>
        /// Runs on the polling side: it updates the cold-junction fields at once and defers the UI
        /// work to the main thread. oldCJ is captured first, so Val2 is recomputed from Val1 only
        /// when mVCJ has really changed.
        /// </summary>
        void OnReadColdJunction(object sender, GenerationPolling.EventArgOnReadColdJunction arg)
        {
            float oldCJ = mVCJ;
            string val = "";
            readCJ = arg.ReadValue;
            if (readCJ.Value)
            {
                mVRTD = arg.NTCmV;
                mVCJ = arg.CJ;
                celsiusCJ = ColdJunctionConvert.MilliVoltToCelsius(mVRTD);
            }
            else
            {
                mVCJ = arg.NTCSet;
                celsiusCJ = ColdJunctionConvert.MilliVoltToCelsius(item.ID, arg.NTCSet);
            }
            // Two lines: Celsius with one decimal, then millivolts with three.
            val = string.Format(CultureInfo.InvariantCulture, "{0:0.0} {1}", celsiusCJ, UnitOfMeasure.TEMPERATURE);
            val += "\n";
            val += string.Format(CultureInfo.InvariantCulture, "{0:0.000} mV", mVCJ);
            Device.BeginInvokeOnMainThread(() =>
            {
                if(oldCJ!=mVCJ)
                {
                    Val2 = GetScaledMeasure(Val1, true);
                    UpdateDisplaySecondaryGeneration();
                }
                coldJunctionLabel.Text = I18n.get(readCJ.Value ? "Measure_ColdJunction" : "Set_ColdJunction");
                lbColdJunctionValue.Text = val;
            });

        }

        /// <summary>
        /// Updates the power-off countdown; for example, 125 seconds shows "OFF in 02:05" and 0
        /// clears the label. The output state is taken from the read only after a toggle has
        /// cleared outIsON; the button then gets its colours and text and is enabled again.
        /// </summary>
        void OnReadValues(object sender, GenerationPolling.OnReadValuesArgs arg)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                if (arg.PowerOffTimeLeft == 0)
                {
                    lbPoff.Text = "";
                }
                else
                {
                    TimeSpan s = new TimeSpan(0, 0, arg.PowerOffTimeLeft);
                    lbPoff.Text = string.Format("OFF in {0:mm\\:ss}", s);

                }
                if(!outIsON.HasValue & arg.OutIsOn.HasValue)
                {
                    outIsON = arg.OutIsOn;
                    btOnOff.BackgroundColor = outIsON.Value ? Constants.OUTPUT_ON : Constants.OUTPUT_OFF;
                    btOnOff.TextColor = outIsON.Value ? Constants.ColorTextDark : Constants.ColorText;
                    btOnOff.Text = outIsON.Value ? "ON" : "OFF";
                    btOnOff.IsEnabled = true;

                }
            });
        }

        /// <summary>
        /// The led blinks on every read, but the icon changes only when the level differs from the
        /// shared BatteryLevelConverter.Level, which the toolbar toast also shows.
        /// </summary>
        void OnReadBatteryLevel(object sender, float level)
        {
            led.Blink();
            if (BatteryLevelConverter.Level.HasValue)
            {
                if (BatteryLevelConverter.Level.Value == level)
                {
                    return;
                }
            }
            BatteryLevelConverter.Level = level;
            var icon = BatteryLevelConverter.GetIcon();
            Device.BeginInvokeOnMainThread(() =>
            {
                Battery.IconImageSource = icon;
            });
            
        }

        /// <summary>
        /// Picks one dialog: frequency items get the pulse parameters, items with a cold junction
        /// get the cold-junction dialog, and all others get the general options.
        /// </summary>
        void MenuOptionClick(object sender, EventArgs e)
        {
            if (IsFreq)
            {
                SetFreqParamsTapped(sender, e);
            }
            else if (item.HasCJ)
            {
                CJTapped(sender, e);
            }
            else
            {
                DisplayWindowForOptions();
            }
        }

        /// <summary>
        /// Shows a waiter, checks the ramp state off the UI thread, then on the main thread enables
        /// or dims the inputs, attaches the handlers and starts polling.
        /// </summary>
        void StartPooling()
        {
            // The waiter times out after 10000 ms and the timeout is treated as a lost link. The
            // handler is removed once the check below is done.
            MyWaiter.Istance.Show(I18n.get("reading"), I18n.get("plsWait"), 10000);
            MyWaiter.Istance.TimeoutExpired += OnComunicationInterupt;
            Task.Run(async delegate()
            {
                bool rampIsRunning = await CheckRampIsRunning();
                bool enable = !rampIsRunning;
                // When a ramp of this generation is running, every input is disabled and drawn at
                // 0.4 opacity.
                double opacity = enable ? 1 : 0.4;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (MyWaiter.Istance.IsShowed()) MyWaiter.Istance.Hide();
                    MyWaiter.Istance.TimeoutExpired -= OnComunicationInterupt;
                    nKeyboard.IsEnabled =
                    btChangeUM.IsEnabled =
                    swipe.IsEnabled =
                    bt5.IsEnabled =
                    bt4.IsEnabled =
                    bt3.IsEnabled =
                    bt2.IsEnabled =
                    bt1.IsEnabled = enable;
                    nKeyboard.Opacity =
                    btChangeUM.Opacity =
                    swipe.Opacity =
                    bt5.Opacity =
                    bt4.Opacity =
                    bt3.Opacity =
                    bt2.Opacity =
                    bt1.Opacity = opacity;

                    // The polling object is reused across appearances. Handlers are attached again
                    // each time; each is detached first, because a page back from its own dialog
                    // kept them attached.
                    if (polling == null)
                    {
                        polling = new GenerationPolling(comunication, generation);
                    }
                    polling.OnAllarm -= OnAllarmSet;
                    polling.OnAllarm += OnAllarmSet;
                    polling.OnReadBatteryLevel -= OnReadBatteryLevel;
                    polling.OnReadBatteryLevel += OnReadBatteryLevel;
                    if (item.HasCJ)
                    {
                        polling.OnReadColdJunction -= OnReadColdJunction;
                        polling.OnReadColdJunction += OnReadColdJunction;
                    }
                    polling.OnReadValues -= OnReadValues;
                    polling.OnReadValues += OnReadValues;
                    polling.OnComunicationInterupt -= OnComunicationInterupt;
                    polling.OnComunicationInterupt += OnComunicationInterupt;
                    // Called directly so Val1, Val2 and the display match the current swipe value
                    // and the value is passed to polling before it starts.
                    Swipe_OnValueChanged(swipe, new SwipeNumbers.OnValueChangedArgs { Value = swipe.Value });
                    polling.Start();
                });
            });
        }

        /// <summary>
        /// Stops polling and detaches each handler that StartPooling attached; polling must not be
        /// null.
        /// </summary>
        void Unregist()
        {
            polling.Stop();
            polling.OnAllarm -= OnAllarmSet;
            polling.OnReadBatteryLevel -= OnReadBatteryLevel;
            polling.OnComunicationInterupt -= OnComunicationInterupt;
            if (item.HasCJ)
            {
                polling.OnReadColdJunction -= OnReadColdJunction;
            }
            polling.OnReadValues -= OnReadValues;
        }

        /// <summary>
        /// Builds a format string for disp2: 3 gives "{0:0.000}", while 0 or less gives "{0}" with
        /// no fixed decimals.
        /// </summary>
        string PatternFromDecimal(int numDec)
        {
            if (numDec <= 0) return "{0}";
            string ret = "{0:0.";
            ret += new string('0', numDec);
            ret += "}";
            return ret;
        }

        double LoadCell_mV_to_Kg(double val)
        {
            return val * LC_es / LC_m;
        }

        /// <summary>
        /// Inverse of LoadCell_mV_to_Kg: with the defaults, 5 gives 5 * 2 / 10 = 1.
        /// </summary>
        double LoadCell_Kg_to_mV(double val)
        {
            return val * LC_m / LC_es;
        }

        /// <summary>
        /// Default fraction of the range for each preset button, chosen by ClassId; an unknown id
        /// gives 1. Settings.BtLevel may replace it with a stored value.
        /// </summary>
        public static double GetBtDefaultLevel(View bt)
        {
            string id = bt.ClassId;
            double lv = 1;
            switch (id)
            {
                case "bt1":
                    {
                        lv = 0;
                        break;
                    }
                case "bt2":
                    {
                        lv = .25;
                        break;
                    }
                case "bt3":
                    {
                        lv = 0.5;
                        break;
                    }
                case "bt4":
                    {
                        lv = 0.75;
                        break;
                    }
                case "bt5":
                    {
                        lv = 1;
                        break;
                    }
            }
            return lv;
        }

        /// <summary>
        /// Range that the preset fractions map onto. Both current kinds are fixed at 0-20 (or 4-20
        /// for 4-20 items) on the first unit and at 0-100 on the second; the load cell uses 0 to
        /// LC_es or 0 to LC_m.
        /// </summary>
        void GetLevelRange(out double min, out double max)
        {
            min = IsShowGen1 ? item.InUnitOfTemp(item.Min1) : item.Min2;
            max = IsShowGen1 ? item.InUnitOfTemp(item.Max1) : item.Max2;
            switch (item.ID)
            {
                
                case "GenerationActiveCurrent":
                case "GenerationPassiveCurrent":
                    {
                        min = 0;
                        max = IsShowGen1 ? 20 : 100;
                        break;
                    }
                case "GenerationActiveCurrent420":
                case "GenerationPassiveCurrent420":
                    {
                        min = IsShowGen1 ? 4 : 0;
                        max = IsShowGen1 ? 20 : 100;
                        break;
                    }
                case "LoadCell":
                    {
                        min = 0;
                        max = IsShowGen1 ? LC_es : LC_m;
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns false at once if polling is already running. Otherwise it reads the Status
        /// register once to see whether the device is on this generation, then reads Ramp_Flags.
        /// With a failing link, missingData starts at 1 and the status read gives up on its fifth
        /// failure; after a good status read the counter restarts at 0 and the flags read gives up
        /// on its sixth. It returns true only when this generation's ramp is running; when another
        /// generation's ramp is running, it tries up to four times to write the PULSE command and
        /// reports a lost link if all four writes fail.
        /// </summary>
        async Task<bool> CheckRampIsRunning()
        {
            if (polling != null && polling.IsPolling)
            {
                return false;
            }
            bool readStatus = false;
            bool sameGeneration = false;
            bool rampRunning = false;
            if (comunication == null)
            {
                return false;
            }
            int missingData = 1;
            while (missingData > 0)
            {
                int[] status;
                if (!readStatus)
                {
                    status = comunication.ReadRegister(RegisterMap.Status.Register, 1);
                    await Task.Delay(POLLING_DELAY);
                    // A reply that is not exactly one register counts as a failed read; the loop
                    // repeats the same read after the delay.
                    if (status.Length != 1)
                    {
                        if (missingData++ > 4)
                        {
                            OnComunicationInterupt(this, new EventArgs());
                            return false;
                        }
                        
                    }
                    else
                    {
                        missingData = 0;
                        readStatus = true;
                        sameGeneration = generation.Code == status[0];
                    }
                }
                if (readStatus)
                {
                    status = comunication.ReadRegister(RegisterMap.Ramp_Flags.Register, 1);
                    await Task.Delay(POLLING_DELAY);
                    if (status.Length != 1)
                    {
                        if (missingData++ > 4)
                        {
                            OnComunicationInterupt(this, new EventArgs());
                            return false;
                        }
                    }
                    else
                    {
                        missingData = 0;
                        rampRunning = ((status[0] & FLAGS_List.MASK_RAMP_NEXT_CONTINOUS) != 0);
                    }
                }
            }
            if (sameGeneration & rampRunning)
            {
                return true;
            }
            if (!sameGeneration & rampRunning)
            {
                for (int jj = 0; jj < 4; jj++)
                {
                    if (comunication.WriteMultipleRegister(RegisterMap.GenCMD.Register, new int[] { CMD_List.PULSE, 13 }))
                    {
                        return false;
                    }
                }
                OnComunicationInterupt(this, new EventArgs());
            }
            return false;
        }

        /// <summary>
        /// Maps the stored fraction onto the current range: bt2 at 0.25 on the 4-20 first unit
        /// gives 0.25 * 16 + 4 = 8, which is applied through swipe.Value.
        /// </summary>
        public void BtLevel_Click(object sender, EventArgs e) {
            double lv = GetBtDefaultLevel((Button)sender);
            lv = Settings.BtLevel(lv, item.ID, ((Button)sender).ClassId);
            GetLevelRange(out double min, out double max);
            lv *= (max - min);
            lv += min;
            swipe.Value = lv;
        }

        /// <summary>
        /// Sends a status change: the OFF code when the output is on, or this generation's code
        /// when it is off. The button is blanked and disabled, and outIsON is cleared so the next
        /// read sets the button state again.
        /// </summary>
        public void ON_OFF_Click(object sender, EventArgs e) {
            if (!outIsON.HasValue) return;
            if (polling != null & generation != null)
            {
                btOnOff.Text = "";
                btOnOff.IsEnabled = false;
                bool onOff = outIsON.Value;
                polling.SendData(RegisterMap.GenCMD, new int[] { CMD_List.CHANGE_STATUS, onOff?RegisterMap.GENERATION_CODE_OFF:generation.Code }, true);
                outIsON = null;
            }
        }

        void ChangeUM_Click(object sender, EventArgs e) {
            IsShowGen1 = !IsShowGen1;
            UpdateSwipeGeneration();
        }

        /// <summary>
        /// The value handler is detached while the limits change, so limit adjustments send
        /// nothing; it is attached again before the stored value of the newly edited side is
        /// assigned, so that assignment is processed.
        /// </summary>
        void UpdateSwipeGeneration()
        {
            swipe.OnValueChanged -= Swipe_OnValueChanged;
            float val = IsShowGen1 ? Val1 : Val2;
            bool swIsLoad = IsLoadCell ? !IsShowGen1 : IsShowGen1;
            if (IsLoadCell)
            {
                if (IsShowGen1)
                {
                    swipe.Min = LoadCell_mV_to_Kg(item.Min1);
                    swipe.Max = LoadCell_mV_to_Kg(item.Max1);
                    // On both load-cell sides the maximum is capped at 120% of the end scale: with
                    // LC_es 10 the cap is 12, or LoadCell_Kg_to_mV(12) = 2.4 on the other side
                    // with the defaults.
                    var max_scala = LC_es * 1.2;
                    if (swipe.Max > max_scala)
                    {
                        swipe.Max = max_scala;
                    }
                }
                else
                {
                    swipe.Min = item.Min2;
                    swipe.Max = item.Max2;
                    var max_scala = LoadCell_Kg_to_mV(LC_es * 1.2);
                    if (swipe.Max > max_scala)
                    {
                        swipe.Max = max_scala;
                    }
                }
            } else
            {
                swipe.Min = IsShowGen1 ? item.InUnitOfTemp(item.Min1) : item.Min2;
                swipe.Max = IsShowGen1 ? item.InUnitOfTemp(item.Max1) : item.Max2;
            }
            // For a load cell swIsLoad is the inverse of IsShowGen1, so the pair of labels swaps
            // relative to the other items.
            string lb = I18n.get(swIsLoad ? item.Lb_UM_2 : item.Lb_UM_1);
            if (IsLoadCell)
            {
                lbUM.Text = string.Format("{0} ({1})", I18n.get(swIsLoad ? item.Lb_UM_2 : item.Lb_UM_1), (swIsLoad ? item.UM2 : item.UM1));
                lb = I18n.get(swIsLoad ? item.Lb_UM_1 : item.Lb_UM_2);
            }
            else
            {
                lbUM.Text = string.Format("{0} ({1})", I18n.get(IsShowGen1 ? item.Lb_UM_1 : item.Lb_UM_2), (IsShowGen1 ? item.UM1 : item.UM2));
            }
            dispLbUM2.Text = lb;
            nKeyboard.NumDecimal = IsShowGen1 ? item.NumDecimal1 : item.NumDecimal2;
            swipe.OnValueChanged += Swipe_OnValueChanged;
            swipe.Value = val;
        }

        /// <summary>
        /// Polling is stopped before the Ramp page replaces this one; polling must already exist
        /// here.
        /// </summary>
        public void Ramp_Click(object sender, EventArgs e) {
            Unregist();
            Page p = new Ramp(comunication, item);
            RootPage.Istance.NavigateTo(p, item.ID, Constants.ColorBackgroundGeneration);
        }

        /// <summary>
        /// secondary selects Gradi_to_mV, which is used to get Val2 from Val1; otherwise
        /// MV_to_Gradi goes the other way. Both use the current mVCJ.
        /// </summary>
        float GetScaledMeasure(float value, bool secondary)
        {
            float ret = 0f;
            if (secondary)
            {
                ret = Gradi_to_mV.GetScaledMeasure(item.ID, value, mVCJ);
            }
            else
            {
                ret = MV_to_Gradi.GetScaledMeasure(item.ID, value, mVCJ);
            }
            return ret;
        }

        /// <summary>
        /// Shows the value that is not being edited, with that side's number of decimals and unit.
        /// </summary>
        void UpdateDisplaySecondaryGeneration()
        {
            int numdec = IsShowGen1 ? item.NumDecimal2 : item.NumDecimal1;
            disp2.Text = string.Format(CultureInfo.InvariantCulture,PatternFromDecimal(numdec), IsShowGen1 ? Val2:Val1);
            dispUM2.Text = IsShowGen1 ? item.UM2 : item.UM1;
        }

        /// <summary>
        /// Derives both values from the swipe value, then sends one of them. For frequency, Val2 is
        /// the frequency that the rounded tick count yields: 3000 gives 7 ticks (3 + 4) and Val2 =
        /// 1 / (7 * 0.00005) ≈ 2857.14. A load cell sends Val2, and every other item sends Val1 to
        /// the first register of the generation.
        /// </summary>
        void Swipe_OnValueChanged(object sender, SwipeNumbers.OnValueChangedArgs e)
        {
            if (IsLoadCell)
            {
                Val1 = (float)(IsShowGen1 ? e.Value : LoadCell_mV_to_Kg(e.Value));
                Val2 = (float)(IsShowGen1 ? LoadCell_Kg_to_mV(e.Value) : e.Value);
            }
            else if (IsFreq)
            {
                Val1 = (float)e.Value;
                GetNumTick(Val1, out long n1, out long n2);
                Val2 = (float)(1 / ((n1 + n2) * 0.00005));
            } else
            {
                Val1 = (float)(IsShowGen1 ? e.Value : GetScaledMeasure((float)e.Value, false));
                Val2 = (float)(!IsShowGen1 ? e.Value : GetScaledMeasure((float)e.Value, true));
            }
            
            UpdateDisplaySecondaryGeneration();
            if (polling != null & generation != null)
            {
                if (IsFreq)
                {
                    ModbusRegister[] register;
                    GenerationPolling.IntFloatValue[] values;
                    ConvertFrequency(Val1, out register, out values);
                    polling.SendData(register, values);
                }
                else
                {
                    polling.SendData(generation.Generations[0], (IsLoadCell)?Val2:Val1);
                }
            }
        }

        /// <summary>
        /// Clamps typed values into the swipe limits; 25 with a maximum of 20 becomes 20.
        /// </summary>
        void NKeyboard_OnValueChange(object sender, NumKeyboard.NumKeyboardEventArgs e)
        {
            double val = e.Value;
            if (val < swipe.Min)
            {
                val = swipe.Min;
            }
            if (val > swipe.Max)
            {
                val = swipe.Max;
            }
            swipe.Value = val;
        }

        /// <summary>
        /// Same sizing as OnAppearing, except that here the font is 2 smaller than the keyboard's.
        /// </summary>
        void NKeyboard_ButtonSizeChange(object sender, EventArgs e)
        {
            Button[] buttons = new Button[] { bt1, bt2, bt3, bt4, bt5 };
            foreach (Button b in buttons)
            {
                b.HeightRequest = nKeyboard.ButtonHeight;
                b.FontSize = nKeyboard.ButtonFontSize - 2;
            }
        }

        /// <summary>
        /// Rounds the period to whole 0.00005 s ticks and splits it in two, with the odd tick going
        /// to tick2; 50 gives 400 ticks split 200/200. A value of 0 gives an infinite count, and
        /// Convert.ToInt64 then throws OverflowException.
        /// </summary>
        void GetNumTick(float value, out long tick1, out long tick2)
        {
            double num = Math.Round(1 / value / 0.00005,0);
            tick1 = Convert.ToInt64(Math.Floor(num / 2));
            tick2 = Convert.ToInt64(num) - tick1;
        }

        void NKeyboard_NumDecimalChanged(object sender, NumKeyboard.NumDecimalChangedEventArgs e) {
            swipe.NumDecimal = e.NumDecimal;
        }

        /// <summary>
        /// Builds the registers and values for a frequency write, paired by position: the tick pair
        /// goes to GenPulseTimeON and the pulse levels go to GenPulseHi. Only the first call adds
        /// the PULSE command to GenCMD.
        /// </summary>
        void ConvertFrequency(float value, out ModbusRegister[] mrs, out GenerationPolling.IntFloatValue[] ifv)
        {
            GetNumTick(value, out long n1, out long n2);
            if (justStarted)
            {
                mrs = new ModbusRegister[]
                {
                  RegisterMap.GenPulseTimeON,
                  RegisterMap.GenPulseHi
                };
                ifv = new GenerationPolling.IntFloatValue[]
                {
                    new GenerationPolling.IntFloatValue()
                    {
                        LngsVal= new long[]
                        {
                            n1, n2
                        }
                    },
                    new GenerationPolling.IntFloatValue()
                    {
                        FloatsVal = new float[]
                        {
                            valueON, valueOFF
                        }
                    }
                };
            }
            else
            {
                justStarted = true;
                mrs = new ModbusRegister[]
                {
                    RegisterMap.GenPulseTimeON,
                    RegisterMap.GenPulseHi,
                    RegisterMap.GenCMD
                };
                ifv = new GenerationPolling.IntFloatValue[]
                {
                    new GenerationPolling.IntFloatValue()
                    {
                        LngsVal= new long[]
                        {
                            n1, n2
                        }
                    },
                    new GenerationPolling.IntFloatValue()
                    {
                        FloatsVal = new float[]
                        {
                            valueON, valueOFF
                        }
                    },

                    new GenerationPolling.IntFloatValue()
                    {
                         IntsVal = new int[] { CMD_List.PULSE, 1 }
                    }
                };
            }
        }
    }
}

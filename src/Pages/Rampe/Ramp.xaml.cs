/*
 * A Xamarin.Forms page that edits, stores and runs a ten-point ramp on the connected device. On
 * appearing it picks the Generation whose Key matches Item.ID, creates a RampPolling, subscribes
 * to its events, starts it and asks the device for its current ramp. Leaving the page unsubscribes
 * and stops it. Polling events are turned into UI updates through Device.BeginInvokeOnMainThread.
 * Levels are shown in engineering units but exchanged with the device as percentages through
 * GetValueFromPercent and GetPercentFromValue, and load cells add a mV-to-Kg scale taken from LC_m
 * and LC_es. Ramps can also be saved to and loaded from five named slots in Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.IOC;
using System.Timers;
using it.dratefen.calibrator.UI;
using it.dratefen.calibrator.Models.UI;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Converters;

namespace it.dratefen.calibrator.Pages.Rampe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ramp : ContentPage
    {
        /// <summary>
        /// Chosen in OnAppearing from Generation.ListGenerations by Item.ID and handed to
        /// RampPolling when it is created.
        /// </summary>
        private Generation generation;
        private ModbusComunication comunication;
        /// <summary>
        /// Null until the first successful OnAppearing. It is created once and reused on later
        /// appearances, and the null checks in the handlers rely on that.
        /// </summary>
        private RampPolling polling;
        private AlarmManager alarmManager;
        private ToolbarItem battery;

        /// <summary>
        /// Index i of each array is grid row i+1 of grdTable, with time in column 0 and value in
        /// column 1.
        /// </summary>
        private MyEntry[] timeEntry, valueEntry;
        /// <summary>
        /// Slot names shown in the load and save action sheets, and used together with Item.ID as
        /// keys in Settings.
        /// </summary>
        private string[] namesFile;
        private string outputPattern;

        /// <summary>
        /// Bounds that entered values are clamped to. They are also the ends of the linear percent
        /// mapping for devices that are not load cells.
        /// </summary>
        private float min;
        private float max;

        public CalibrateModel Item { get; set; }
        private bool IsLoadCell { get { return Item.ID == "LoadCell"; } }

        /// <summary>
        /// Null until a read reports IsRunning. While it is null, the play and repeat handlers send
        /// no command.
        /// </summary>
        public bool? RampIsRunning { get; private set; }

        /// <summary>
        /// Stays true until StartPooling has finished, so the back button is ignored while the page
        /// is still starting up.
        /// </summary>
        private bool waitToExit = true;

        /// <summary>
        /// Defaults for LC_m and LC_es. For load cells both are replaced from Settings, with the
        /// same defaults. Kg is mV * LC_es / LC_m, so with 2 and 10 a reading of 1 mV shows as 5
        /// Kg.
        /// </summary>
        private double LC_m = 2;
        private double LC_es = 10;

        public Ramp(ModbusComunication comunication, CalibrateModel Item)
        {
            InitializeComponent();

            this.Item = Item;
            this.comunication = comunication;

            if (comunication.ConnectedDevice != null)
            {
                this.Title = comunication.ConnectedDevice.Label;
            }

            // Load-cell scale values are stored per Item.ID.
            if (IsLoadCell)
            {
                LC_es = Settings.LoadCell_EndScale(10, Item.ID);
                LC_m = Settings.LoadCell_M(2, Item.ID);
            }

            // Load cells run from 0 to the end scale in Kg. Other items take Min1 and Max1
            // converted by InUnitOfTemp.
            min = (float)(IsLoadCell ? 0 : Item.InUnitOfTemp(Item.Min1));
            max = (float)(IsLoadCell ? LC_es : Item.InUnitOfTemp(Item.Max1));
            string range = string.Format(Constants.RangePattern(Item.ID), Item.Name, min, max, Item.UM1);
            lbRange.Text = range;

            battery = new ToolbarItem()
            {
                IconImageSource = BatteryLevelConverter.GetIcon(),
                Text = I18n.get("batteryLevel")
            };
            battery.Clicked += (sender, e) => {
                ISToast toast = DependencyService.Get<ISToast>();
                toast.Show(string.Format(CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level), TOAST_LENGHT.LONG);
            };

            ToolbarItems.Add(battery);

            alarmManager = new AlarmManager(ToolbarItems);

            lbActualOutput.Text = string.Format("{1} ({0})", Item.UM1, I18n.get("actual_output"));
            lbTime1.Text = string.Format("{0} (s)", I18n.get("EditorPoint_Time"));
            lbValue1.Text = string.Format("{0} ({1})", I18n.get("EditorPoint_Value"), Item.UM1);

            IScreenSize screenService = DependencyService.Get<IScreenSize>();
            // The output font is sized from 90% of the screen width times a constant factor.
            lbOut.FontSize = Constants.MainFontFactor * (screenService.Width * 0.9f);
            outputPattern = GetPattern(Item.NumDecimal1);

            InitGrdTable(grdTable);

            // No state is known yet, so OnPlayClick will not send anything until the first read
            // reports IsRunning.
            RampIsRunning = null;

            namesFile = new string[5];
            for (int i = 0; i < namesFile.Length; i++)
                namesFile[i] = string.Format("{0} {1}", I18n.get("ramp_on_cell"), (i + 1));
        }

        /// <summary>
        /// If no generation matches Item.ID the page pops itself without polling, and waitToExit
        /// stays true.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Generation[] generations = Generation.ListGenerations.Where(m => m.Key == Item.ID).ToArray();
            if (generations.Length > 0)
            {
                generation = generations[0];
                StartPooling();
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Only runs Unregist when polling exists. The RampPolling object is kept, so the next
        /// OnAppearing resubscribes and restarts that same instance.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (polling != null)
                Unregist();
        }

        /// <summary>
        /// Always returns true, so the platform's default back never runs. Navigation happens
        /// through RootPage only once startup is done and no play command is waiting for a state
        /// change, which shows as a disabled play button while the state is known.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (waitToExit)
                return true;
            if (!btPlay.IsEnabled && RampIsRunning.HasValue)
                return true;
            RootPage.Istance.NavigateBack(false);
            return true;
        }

        /// <summary>
        /// Reached from the polling event and from a waiter timeout. It shows a toast, stops
        /// polling and disconnects, and RootPage.Disconnect then runs from OnDeviceDisconnected.
        /// Any exception from this sequence is swallowed.
        /// </summary>
        private void OnComunicationInterupt(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                ISToast toast = DependencyService.Get<ISToast>();
                if (toast != null)
                    toast.Show(I18n.get("ComunicationErrorTitle") + "\n" + I18n.get("ComunicationError"), TOAST_LENGHT.LONG);
                try
                {
                    if (polling != null)
                        Unregist();
                    // The handler is attached, once, before Disconnect is called, so it also fires
                    // if the disconnected event is raised during the call.
                    comunication.OnDeviceDisconnected -= Comunication_OnDeviceDisconnected;
                    comunication.OnDeviceDisconnected += Comunication_OnDeviceDisconnected;
                    comunication.Disconnect();
                }
                catch (Exception) { }
            });
        }

        private void Comunication_OnDeviceDisconnected(object sender, EventArgs e)
        {
            RootPage.Istance.Disconnect();
        }

        /// <summary>
        /// Builds every string before switching threads and applies them on the main thread. The
        /// battery level changes only when a reading carries one, and the icon follows the last
        /// known level. A reading without an output value clears the label.
        /// </summary>
        private void OnReadValue(object sender, OnReadValueArgs e)
        {
            if (e.BatteryLevel.HasValue) BatteryLevelConverter.Level = e.BatteryLevel;
            string iconBattery = BatteryLevelConverter.GetIcon();

            string output = "";
            if (e.OutputValue.HasValue) 
            {
                float value = e.OutputValue.Value;
                // Load-cell output comes in mV and is shown in Kg.
                if (IsLoadCell) value = LoadCell_mV_to_Kg(value);
                output = string.Format(CultureInfo.InvariantCulture, outputPattern, value);
            }

            bool changeStatus = false;
            string image = "";
            if (e.IsRunning.HasValue)
            {
                // Also true on the first report, when RampIsRunning goes from null to a value.
                changeStatus = RampIsRunning != e.IsRunning;
                RampIsRunning = e.IsRunning;
                // The icon shows the action the button will take: pause while running, play while
                // stopped.
                image = RampIsRunning.Value ? "ic_pause_white.png" : "ic_play_arrow_white.png";
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                led.Blink();
                battery.IconImageSource = iconBattery;
                lbOut.Text = output;
                if (changeStatus)
                {
                    // The button comes back only on a state change, so after a click it stays
                    // disabled until the device reports the new state.
                    btPlay.IsEnabled = true;
                    btPlay.ImageSource = image;
                }
            });
        }

        private void OnAllarmSet(object sender,int errorCode)
        {
            alarmManager.SetErrorCode(errorCode);
        }

        /// <summary>
        /// Device levels arrive as percentages and are converted to display units before the table
        /// is filled. A null argument only hides the waiter and leaves the table as it was.
        /// </summary>
        private void OnGetRamp(object sender, OnReadRampValueArgs e)
        {
            List<RampPoint> points = new List<RampPoint>();
            if (e != null)
            {
                for (int i = 0; i < e.RampPoints.Count; i++)
                    points.Add(new RampPoint()
                    {
                        Time = e.RampPoints[i].Time,
                        Level = GetValueFromPercent(e.RampPoints[i].Level)
                    });
            }
            Device.BeginInvokeOnMainThread(() => {
                if (MyWaiter.Istance != null && MyWaiter.Istance.IsShowed())
                    MyWaiter.Istance.Hide();

                if (e != null)
                {
                    // The handler is detached while the switch is set, so a value coming from the
                    // device does not fire RepeatMode_Change and send a command back.
                    swRepeat.Toggled -= RepeatMode_Change;
                    swRepeat.IsToggled = e.Repeat;
                    swRepeat.Toggled += RepeatMode_Change;
                    PopulateTable(points);
                }
            });
        }

        /// <summary>
        /// Hides the waiter whatever the value of sended.
        /// </summary>
        private void OnSetRamp(object sender, bool sended)
        {
            Device.BeginInvokeOnMainThread(() => {
                if (MyWaiter.Istance != null && MyWaiter.Istance.IsShowed())
                    MyWaiter.Istance.Hide();
            });
        }

        /// <summary>
        /// Every call adds the handlers again, so it depends on Unregist having removed them when
        /// the page went away. Otherwise each event would be handled twice.
        /// </summary>
        private void StartPooling()
        {
            if (polling == null)
                polling = new RampPolling(comunication, generation);
            polling.OnReadValue += OnReadValue;
            polling.OnComunicationInterupt += OnComunicationInterupt;
            polling.OnAllarm += OnAllarmSet;
            polling.OnGetRamp += OnGetRamp;
            polling.OnSetRamp += OnSetRamp;

            polling.Start();
            LoadFromDeviceClick(this, new EventArgs());
            waitToExit = false;
        }

        private void Unregist()
        {
            polling.OnReadValue -= OnReadValue;
            polling.OnComunicationInterupt -= OnComunicationInterupt;
            polling.OnAllarm -= OnAllarmSet;
            polling.OnGetRamp -= OnGetRamp;
            polling.OnSetRamp -= OnSetRamp;
            // Also detaches the timeout handler added by the read and send clicks.
            MyWaiter.Istance.TimeoutExpired -= Waiter_TimeoutExpired;

            polling.Stop();
        }

        /// <summary>
        /// Blanks and disables the button first, and OnReadValue restores it on the next state
        /// change. The command is 13 when running, otherwise 11 with repeat on or 10 without it.
        /// </summary>
        private void OnPlayClick(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                btPlay.IsEnabled = false;
                btPlay.ImageSource = "empty_icon.png";
            });
            if (RampIsRunning.HasValue & polling != null)
            {
                int CMD = RampIsRunning.Value ? 13 : swRepeat.IsToggled ? 11 : 10;
                polling.SendData(RegisterMap.GenCMD, new int[] { CMD_List.PULSE, CMD });
            }
        }

        private void LoadFromDeviceClick(object sender, EventArgs e)
        {
            if (polling != null)
            {
                // If the read gets no answer within 10000, the timeout is treated like a
                // communication interruption.
                MyWaiter.Istance.Show(I18n.get("reading"), I18n.get("plsWait"), 10000);
                // The handler is attached once however many reads or sends, and Unregist removes
                // it when the page goes.
                MyWaiter.Istance.TimeoutExpired -= Waiter_TimeoutExpired;
                MyWaiter.Istance.TimeoutExpired += Waiter_TimeoutExpired;
                polling.ReadRamp();
            }
        }

        private void Waiter_TimeoutExpired(object sender, EventArgs e)
        {
            OnComunicationInterupt(sender, e);
        }

        /// <summary>
        /// The action sheet returns the Cancel text or null when nothing is picked, and the
        /// Contains check ignores both.
        /// </summary>
        private async void LoadFromFileClick(object sender, EventArgs e)
        {
            var result = await DisplayActionSheet(I18n.get("choose_file"), I18n.get("Cancel"), null, namesFile);
            if (namesFile.Contains(result))
            {
                LoadFromSelectedFile(result);
            }
        }

        private async void SaveClick(object sender, EventArgs e)
        {
            var result = await DisplayActionSheet(I18n.get("choose_file"), I18n.get("Cancel"), null, namesFile);
            if (namesFile.Contains(result))
            {
                SaveToSelectedFile(result);
            }
        }

        /// <summary>
        /// Sends the table rows as percentages. The waiter is hidden by OnSetRamp or, on timeout,
        /// handled as a communication interruption.
        /// </summary>
        private void SendClick(object sender, EventArgs e)
        {
            OnReadRampValueArgs data = RampFromDisplay();
            if (polling != null)
            {
                MyWaiter.Istance.Show(I18n.get("sending_configuration"), I18n.get("plsWait"), 10000);
                MyWaiter.Istance.TimeoutExpired -= Waiter_TimeoutExpired;
                MyWaiter.Istance.TimeoutExpired += Waiter_TimeoutExpired;
                SendMultiRamp(data.RampPoints);
            }
        }

        /// <summary>
        /// The repeat flag defaults to true when nothing is stored. PopulateTable ignores a null
        /// list, so an empty slot leaves the table unchanged.
        /// </summary>
        private void LoadFromSelectedFile(string rampName)
        {
            Device.BeginInvokeOnMainThread(() => {
                swRepeat.Toggled -= RepeatMode_Change;
                swRepeat.IsToggled = Settings.RampRunModeLoop(true, Item.ID, rampName);
                swRepeat.Toggled += RepeatMode_Change;
                PopulateTable(Settings.MultiRamp(Item.ID, rampName));
            });
        }

        private void SaveToSelectedFile(string rampName)
        {
            OnReadRampValueArgs data = RampFromDisplay();
            Settings.MultiRamp(Item.ID, rampName, data.RampPoints);
            Settings.RampRunModeLoop(Item.ID, rampName, data.Repeat);
        }

        /// <summary>
        /// Clamps to min and max and rewrites the text with the item's decimals. For example, with
        /// max 100 and one decimal, "150" becomes "100.0". Text that cannot be parsed is left as
        /// typed.
        /// </summary>
        private void TablePointValue_LostFocus(object sender, FocusEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;
            try
            {
                float value = float.Parse(entry.Text, CultureInfo.InvariantCulture);
                if (value < min)
                    value = min;
                if (value > max)
                    value = max;
                entry.Text = string.Format(CultureInfo.InvariantCulture, GetPattern(Item.NumDecimal1), value);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clamps to 0 to 3600 seconds. Text that cannot be parsed is left as typed.
        /// </summary>
        private void TablePointTime_LostFocus(object sender, FocusEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;
            int value = 0;
            if (int.TryParse(entry.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                if (value < 0)
                    value = 0;
                if (value > 3600)
                    value = 3600;
                entry.Text = string.Format("{0}", value);
            }
        }

        /// <summary>
        /// Removes separators so the time stays an integer, which turns "1.5" into "15".
        /// </summary>
        private void TPTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;
            if (entry.Text.Length > 0)
                entry.Text = entry.Text.Replace(",", "").Replace(".", "");
        }

        /// <summary>
        /// Turns a comma into a dot so the InvariantCulture parse in the value handlers accepts it.
        /// </summary>
        private void TPValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;
            if (entry.Text.Length > 0)
                entry.Text = entry.Text.Replace(",", ".");
        }

        /// <summary>
        /// Sends a command only while the ramp is running. When stopped, the switch position is
        /// read by the next OnPlayClick.
        /// </summary>
        private void RepeatMode_Change(object sender, ToggledEventArgs e)
        {
            if (RampIsRunning.HasValue)
            {
                if (RampIsRunning.Value && polling != null)
                    polling.SendData(RegisterMap.GenCMD, new int[] { CMD_List.PULSE, e.Value ? 11 : 10 });
            }
        }

        /// <summary>
        /// Adds the 10 rows of time and value entries below the column titles in row 0.
        /// </summary>
        private void InitGrdTable(Grid grid)
        {
            timeEntry = new MyEntry[10];
            valueEntry = new MyEntry[10];
            for (int i = 0; i < 10; i++)
            {
                // Each entry gets a numeric keyboard, a text filter and a clamping handler that
                // runs on focus loss.
                timeEntry[i] = new MyEntry() { Keyboard = Keyboard.Numeric };
                timeEntry[i].TextChanged += TPTime_TextChanged;
                timeEntry[i].Unfocused += TablePointTime_LostFocus;
                valueEntry[i] = new MyEntry() { Keyboard = Keyboard.Numeric };
                valueEntry[i].TextChanged += TPValue_TextChanged;
                valueEntry[i].Unfocused += TablePointValue_LostFocus;
                grid.Children.Add(timeEntry[i], 0, i + 1);
                grid.Children.Add(valueEntry[i], 1, i + 1);
            }
        }

        /// <summary>
        /// The first time is always "0", whatever the list holds, and rows beyond the list are
        /// blanked.
        /// </summary>
        private void PopulateTable(List<RampPoint> points)
        {
            if (points == null)
                return;
            string pattern = GetPattern(Item.NumDecimal1);

            for (int i = 0; i < 10; i++)
            {
                timeEntry[i].Text = i == 0 ? "0" : i < points.Count ? string.Format("{0}", points[i].Time) : string.Empty;
                valueEntry[i].Text = i < points.Count ? string.Format(CultureInfo.InvariantCulture, pattern, points[i].Level) : string.Empty;
            }
        }

        /// <summary>
        /// Reads rows from the top and stops at the first row with an empty or unparsable cell. If
        /// rows 0 to 2 are filled, row 3 has no time and row 4 is filled, only three points result.
        /// Values and times are clamped the same way as in the focus-loss handlers.
        /// </summary>
        private OnReadRampValueArgs RampFromDisplay()
        {
            List<RampPoint> points = new List<RampPoint>();
            for (int i = 0; i < 10; i++)
            {
                if (timeEntry[i].Text == null | valueEntry[i].Text == null || timeEntry[i].Text.Length == 0 | valueEntry[i].Text.Length == 0)
                    break;

                float value;
                int time;

                try
                {
                    value = float.Parse(valueEntry[i].Text, CultureInfo.InvariantCulture);
                    time = int.Parse(timeEntry[i].Text, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    break;
                }

                if (value < min)
                    value = min;
                if (time < 0)
                    time = 0;

                if (value > max)
                    value = max;
                if (time > 3600)
                    time = 3600;

                points.Add(new RampPoint() { Time = time, Level = value });
            }

            OnReadRampValueArgs result = new OnReadRampValueArgs()
            {
                RampPoints = points,
                Repeat = swRepeat.IsToggled
            };

            return result;
        }

        /// <summary>
        /// Copies each point with its level converted to a percentage. Times are sent unchanged.
        /// </summary>
        private void SendMultiRamp(List<RampPoint> points)
        {
            List<RampPoint> pointsPercent = new List<RampPoint>();
            for (int i = 0; i < points.Count; i++)
                pointsPercent.Add(new RampPoint()
                {
                    Time = points[i].Time,
                    Level = GetPercentFromValue(points[i].Level)
                });

            polling.SendData(pointsPercent);
        }

        /// <summary>
        /// Builds a composite format string. For example, 2 gives "{0:###0.00}" and 0 gives
        /// "{0:###0}".
        /// </summary>
        private string GetPattern(int numDecimal)
        {
            string pattern = "{0:###0";
            if (numDecimal > 0)
            {
                pattern += ".";
                for (int i = 0; i < numDecimal; i++)
                    pattern += "0";
            }
            pattern += "}";
            return pattern;
        }

        /// <summary>
        /// Other items map linearly, so with min 0 and max 200 a level of 25% gives 50. For load
        /// cells, 0 to 100% maps to -0.2 to 2.4 mV before conversion, so with the default scale 50%
        /// gives 1.1 mV, which is 5.5 Kg.
        /// </summary>
        private float GetValueFromPercent(float value)
        {
            if (IsLoadCell)
            {
                value = (value / 100 * 2.6f) - 0.2f;
                return LoadCell_mV_to_Kg(value);
            }
            else
            {
                return ((value / 100) * (max - min)) + min;
            }
        }

        /// <summary>
        /// The inverse of GetValueFromPercent. With the default scale, 5.5 Kg gives 1.1 mV, which
        /// is 50%.
        /// </summary>
        private float GetPercentFromValue(float value)
        {
            if (IsLoadCell)
            {
                value = LoadCell_Kg_to_mV(value);
                return ((value + 0.2f) * 100) / 2.6f;
            }
            else
            {
                return ((value - min) * 100 / (max - min));
            }
        }

        /// <summary>
        /// Scales by the end scale over LC_m. LoadCell_Kg_to_mV below is its exact inverse.
        /// </summary>
        private float LoadCell_mV_to_Kg(float val)
        {
            return (float)(val * LC_es / LC_m);
        }

        private float LoadCell_Kg_to_mV(float val)
        {
            return (float)(val * LC_m / LC_es);
        }
    }
}

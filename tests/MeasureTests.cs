/*
 * Drives the app's measure screens end to end through the shared AppUi harness. Each test writes
 * input values into the simulated calibrator's registers, then opens pages through the same list
 * selections, taps and entries a user would make. It then reads what the page shows and what the
 * calibrator logged as received. The helpers chain: OpenMeasure goes through OpenList, which
 * reuses the current page when the link is up and otherwise connects and taps the device page's
 * measures frame; OpenOptions opens the options dialog from a measure page. Screen and calibrator
 * logs grow across tests, so checks count matching lines before and after an action. Per-model and
 * temperature-unit settings changed by a test are put back in finally blocks or by
 * ResetModelSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using it.dratefen.calibrator;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Measures;
using it.dratefen.calibrator.UI;
using Xamarin.Forms;
using Xunit;
using static it.dratefen.calibrator.Models.Calibrations;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    /// <summary>
    /// The measure list, the measure pages and their options dialog, driven as a user would
    /// against the simulated calibrator: inputs are written into its registers, results read
    /// from the page's labels and from what the calibrator received.
    /// </summary>
    public class MeasureTests
    {
        /// <summary>
        /// Register the app writes its commands to; the tests match those writes as received lines
        /// such as "W16 reg=108 values=1,code".
        /// </summary>
        private const int REG_CMD = 108;
        /// <summary>
        /// FLAGS_List.MASK_MEAS_CJ: set while the cold junction is set by hand.
        /// </summary>
        private const int MASK_MEAS_CJ = 0x1000;

        [Fact]
        public void TheMeasureListOpensTheChosenMeasureOnceShowsBatteryAndAlarmAndReportsALostLink()
        {
            // Opening a measure first gives the list a last-used entry, which becomes the extra
            // first group checked below.
            OpenMeasure(MEAS_PASSIVE_CURRENT_420);
            Misurazioni list = OpenList();
            ExtendedListView eList = Find<ExtendedListView>(list, "eList");
            var groups = OnMain(() => eList.Items.ToList());
            Assert.Equal("Last measure", groups[0].Category);
            Assert.Equal("Passive current 4..20 mA", groups[0].SubText);
            // Every group after the first must match the model list in order, first by category
            // and then item by item by ID.
            Assert.Equal(CalibrateModels.MeasureList.Select(g => g.Category), groups.Skip(1).Select(g => g.Category));
            Assert.Equal(CalibrateModels.MeasureList.SelectMany(g => g).Select(m => m.ID), groups.Skip(1).SelectMany(g => g).Select(m => m.ID));

            // Battery and alarm come from the service polling, about once a second.
            int reads = Received("R3 reg=103 count=1");
            // Waiting for one more read of register 103 shows the polling is running before the
            // values below are changed.
            Assert.True(WaitUntil(() => Received("R3 reg=103 count=1") > reads, 5000));
            int toasts = Shown("TOAST 3.40 V");
            // A level of 3.4 is expected to show the 20% battery icon and a toast of "3.40 V"; the
            // measure error flag makes the Alarm item appear.
            AppUi.Calibrator.SetFloat(RegisterMap.BatteryLevel.Register, 3.4f);
            AppUi.Calibrator.SetRegister(RegisterMap.ErrorFlags.Register, ErrorCode.FLAG_MEASURE_ERROR);
            try
            {
                ToolbarItem battery = OnMain(() => list.ToolbarItems.First(t => t.Text == "Battery level"));
                Assert.True(WaitUntil(() => ((FileImageSource)battery.IconImageSource).File == "ic_battery_20_white.png"));
                Tap(battery);
                Assert.True(WaitUntil(() => Shown("TOAST 3.40 V") > toasts));
                Assert.True(WaitUntil(() => list.ToolbarItems.Any(t => t.Text == "Alarm")));
                toasts = Shown("TOAST Measure error");
                Tap(OnMain(() => list.ToolbarItems.First(t => t.Text == "Alarm")));
                Assert.True(WaitUntil(() => Shown("TOAST Measure error") > toasts));
            }
            finally
            {
                // Restores a healthy battery and clears the error flags even when an assertion
                // fails, so later tests see no alarm.
                AppUi.Calibrator.SetFloat(RegisterMap.BatteryLevel.Register, 3.9f);
                AppUi.Calibrator.SetRegister(RegisterMap.ErrorFlags.Register, 0);
            }
            Assert.True(WaitUntil(() => !list.ToolbarItems.Any(t => t.Text == "Alarm")));

            // Two selections before the page changes open the first one only.
            CalibrateModel other = groups.SelectMany(g => g).First(m => m.ID == THERMOCOUPLE_K);
            // Both selections are sent in one main-thread call, so the second arrives before the
            // first has navigated; the page that opens must be the last measure, not the
            // thermocouple.
            OnMain(() =>
            {
                eList.NotifyItemSelected(groups[0].Direct);
                eList.NotifyItemSelected(other);
            });
            Assert.Equal(MEAS_PASSIVE_CURRENT_420, WaitForPage<Misurazione>().Key);

            // The calibrator goes silent and the radio tells of the lost link only later: the
            // list reports the communication error, then goes home.
            OpenList();
            toasts = Shown("TOAST Communication error");
            // The long disconnect delay is in force only while switching off, so the radio reports
            // the loss late and the 20 s wait is met only by the list's own detection of the
            // silence; the short delay is back before switching on, for later tests.
            Session.Radio.DisconnectDelay = 20000;
            AppUi.Calibrator.SwitchOff();
            Session.Radio.DisconnectDelay = 100;
            AppUi.Calibrator.SwitchOn();
            Assert.True(WaitUntil(() => Shown("TOAST Communication error") > toasts, 20000));
            // After the error the app returns to Home, where the next connection starts from.
            WaitForPage<Home>(30000);
        }

        /// <summary>
        /// One row a kind of measure: the input goes to the filtered value (frequency and pulse
        /// trains to their own registers), min and max to theirs.
        /// </summary>
        [Theory]
        [InlineData(MEAS_PASSIVE_CURRENT_420, false, 12f, 3f, 25f, "Current (mA)", "12.000", "50.00", null, "LOW mA", "HI mA")]
        [InlineData(THERMOCOUPLE_J, true, 700f, 100f, 1250f, "Temperature (°F)", "1292.00", "39.132", "77.00", "212.00 °F", "HI °F")]
        [InlineData(PT100_3W, false, 100f, -250f, 850f, "Temperature (°C)", "100.00", "138.51", null, "LOW °C", "850.00 °C")]
        [InlineData(LOAD_CELL, false, 1f, 0.5f, 2.5f, "Weight (Kg)", "5.000", "1.0000", "5.000", "2.500 Kg", "HI Kg")]
        [InlineData(FREQUENCY, false, 50f, 0f, 0f, "Frequency (Hz)", "50.0000", null, null, null, null)]
        [InlineData(PULSE_TRAIN_POS, false, 1234f, 0f, 0f, "Pulses (num)", "1234", null, null, null, null)]
        public void AMeasurePageShowsTheReadingOfEachKind(string id, bool fahrenheit, float input, float min, float max,
            string um1, string disp1, string disp2, string disp3, string dispMin, string dispMax)
        {
            Host.Calibrator c = AppUi.Calibrator;
            // Clears this ID's stored scale settings and, for the load cell, sets the defaults the
            // expected texts rely on.
            ResetModelSettings(id);
            Settings.UnitOfTemp(fahrenheit ? 1 : 0);
            try
            {
                // With this bit set the readings keep updating; the pause test shows that tapping
                // Pause clears it and freezes the display.
                c.SetRegister(RegisterMap.Flags.Register, Host.Calibrator.MASK_MEASURE_PAUSE);
                // Each kind reads a different register, so all of them are written and every row
                // can share the same setup.
                c.SetFloat(RegisterMap.ValueIstantFiltred.Register, input);
                c.SetFloat(RegisterMap.Frequency.Register, input);
                c.SetLong(RegisterMap.PulseCounterPos.Register, (int)input);
                c.SetFloat(RegisterMap.TcMV.Register, 39.132f);
                c.SetFloat(RegisterMap.NTC.Register, 25f);
                c.SetFloat(RegisterMap.RtdOhm.Register, 138.51f);
                c.SetFloat(RegisterMap.Min.Register, min);
                c.SetFloat(RegisterMap.Max.Register, max);
                c.SetFloat(RegisterMap.AVG.Register, input);
                c.SetRegister(RegisterMap.PowerOffTimeLeft.Register, 125);

                Misurazione page = OpenMeasure(id);
                // Waits for the first display, as the page may show an earlier reading first. For
                // example, 12 mA shows 12.000 with 50.00 on disp2, matching (12−4)/16 of the 4..20
                // span; 700 °C in °F is 700×1.8+32 = 1292.00; the load cell gives 1/2×10 = 5.000
                // Kg.
                Assert.True(WaitUntil(() => Display(page, "disp1") == disp1), Display(page, "disp1"));
                Assert.Equal(um1, Display(page, "dispUM1"));
                // A power-off time of 125 seconds is shown as minutes and seconds, 02:05.
                Assert.Equal("OFF in 02:05", Display(page, "lbPoff"));
                Assert.Equal(disp2, Display(page, "disp2"));
                Assert.Equal(disp3, Display(page, "disp3"));
                // Values outside the range show LOW or HI with the unit: 3 and 25 mA against
                // 4..20, 1250 °C for the J thermocouple, and 2.5 mV/V giving 12.5 Kg against a 10
                // Kg end scale.
                Assert.Equal(dispMin, Display(page, "dispMin"));
                Assert.Equal(dispMax, Display(page, "dispMax"));
                if (id == THERMOCOUPLE_J)
                {
                    // The J thermocouple's third display is the cold junction from the NTC
                    // register: 25 °C shown as 77.00 °F.
                    Assert.Equal("°F", Display(page, "dispUM3"));
                    Assert.Equal("Cold junction (measured)", Display(page, "lbCJTitle"));
                }
                if (disp2 != null)
                    Assert.StartsWith("Datalogger\r\nFree memory: ", Display(page, "lbDataLogger"));
                // Opening the page writes 1 and the measure's code to the command register, the
                // code being looked up by key in Measure.ListMeasures.
                Assert.Contains(string.Format("W16 reg={0} values=1,{1}", REG_CMD, it.dratefen.calibrator.Models.Measure.ListMeasures.First(m => m.Key == id).Code), c.ReceivedLines());
            }
            finally
            {
                // The temperature unit is a shared setting, restored to °C whatever the outcome.
                Settings.UnitOfTemp(0);
            }
        }

        [Fact]
        public void TheMeasurePageSwapsPausesResetsTaresSharesAndRunsTheDatalogger()
        {
            Host.Calibrator c = AppUi.Calibrator;
            ResetModelSettings(LOAD_CELL);
            c.SetRegister(RegisterMap.Flags.Register, Host.Calibrator.MASK_MEASURE_PAUSE);
            c.SetFloat(RegisterMap.ValueIstantFiltred.Register, 1f);
            c.SetFloat(RegisterMap.Min.Register, 0.2f);
            c.SetFloat(RegisterMap.Max.Register, 2f);
            Misurazione page = OpenMeasure(LOAD_CELL);
            // With a signal of 1 mV/V the weight is 1/2×10 = 5.000 Kg, and a min of 0.2 gives
            // 1.000 Kg, from the defaults set by ResetModelSettings.
            Assert.True(WaitUntil(() => Display(page, "disp1") == "5.000" && Display(page, "dispMin") == "1.000 Kg"));

            // Tapping the secondary display swaps the readings, and back.
            StackLayout second = Find<StackLayout>(page, "slDisp2");
            // After the swap the signal is the main reading, with four decimals, and the weight
            // moves to the second display.
            Tap(second);
            Assert.True(WaitUntil(() => Display(page, "disp1") == "1.0000" && Display(page, "disp2") == "5.000"));
            Assert.Equal("Signal (mV/V)", Display(page, "dispUM1"));
            Tap(second);
            Assert.True(WaitUntil(() => Display(page, "disp1") == "5.000" && Display(page, "dispUM1") == "Weight (Kg)"));

            // Tare: the net weight starts from zero, the gross weight stays.
            Tap(Find<Button>(page, "btTare"));
            // Tare at 5 Kg: the net weight becomes 0.000 while the third display keeps the gross
            // 5.000.
            Assert.True(WaitUntil(() => Display(page, "disp1") == "0.000" && Display(page, "disp3") == "5.000"));

            // Reset of min/max/avg: the calibrator takes the present value.
            Tap(Find<Button>(page, "btMinMaxReset"));
            Assert.True(WaitUntil(() => Display(page, "dispMin") == "0.000 Kg" && Display(page, "dispMax") == "0.000 Kg"));
            // The reset goes out as the single value 5 on the command register.
            Assert.Contains("W16 reg=108 values=5", c.ReceivedLines());

            // Pause freezes the readings; resume brings the new one.
            Button pause = Find<Button>(page, "btMeasurePause");
            Tap(pause);
            // The tap clears the bit in the calibrator, and readings stop updating while it stays
            // clear.
            Assert.True(WaitUntil(() => (c.GetRegister(RegisterMap.Flags.Register) & Host.Calibrator.MASK_MEASURE_PAUSE) == 0));
            // A new signal and a new power-off time are written while paused: the power-off label
            // still follows, the weight stays at 0.000.
            c.SetFloat(RegisterMap.ValueIstantFiltred.Register, 2f);
            c.SetRegister(RegisterMap.PowerOffTimeLeft.Register, 100);
            Assert.True(WaitUntil(() => Display(page, "lbPoff") == "OFF in 01:40"));
            Assert.Equal("0.000", Display(page, "disp1"));
            // The second tap waits until the button is enabled again after the first one.
            Assert.True(WaitUntil(() => pause.IsEnabled));
            Tap(pause);
            // On resume, a signal of 2 gives a gross of 2/2×10 = 10 Kg, which is 5.000 net of the
            // 5 Kg tare.
            Assert.True(WaitUntil(() => Display(page, "disp1") == "5.000"));

            // Share hands the reading to the phone's share sheet.
            int shares = Shown("SHARE ");
            Tap(Find<Button>(page, "btShare"));
            Assert.True(WaitUntil(() => Shown("SHARE ") > shares));
            // The last share line holds all readings at once: net weight, signal and gross weight
            // from the numbers above.
            string share = Screen.Lines.Last(l => l.StartsWith("SHARE "));
            Assert.Contains("Weight = 5.000 Kg", share);
            Assert.Contains("Signal = 2.0000 mV/V", share);
            Assert.Contains("Gross weight = 10.000 Kg", share);

            // Datalogger start and stop.
            Button logger = Find<Button>(page, "btDataLogger");
            Tap(logger);
            // Logging running turns the icon to stop and sets the logger bit in the flags
            // register; the second tap reverses both.
            Assert.True(WaitUntil(() => logger.IsEnabled && ((FileImageSource)logger.ImageSource).File == "ic_stop_white.png"));
            Assert.NotEqual(0, c.GetRegister(RegisterMap.Flags.Register) & Host.Calibrator.MASK_DATA_LOGGER_STATE);
            Tap(logger);
            Assert.True(WaitUntil(() => logger.IsEnabled && ((FileImageSource)logger.ImageSource).File == "baseline_fiber_manual_record_white.png"));
            Assert.Equal(0, c.GetRegister(RegisterMap.Flags.Register) & Host.Calibrator.MASK_DATA_LOGGER_STATE);

            // Clearing the memory asks first: "no" keeps the records, "yes" erases them.
            c.AddRecord(1, 1f, 0f, 0);
            Button clear = Find<Button>(page, "btDataLoggerClear");
            Assert.True(WaitUntil(() => clear.IsVisible && clear.IsEnabled));
            // The erase command is counted before both taps, so the later count shows that only
            // the confirmed tap sent it.
            int erases = Received("W16 reg=108 values=3,10,255");
            int alerts = Shown("ALERT Attention: Erase all the recorded data? [Yes/No]");
            // Answers to the confirmation alert are queued for the simulated phone, under a lock
            // on the queue.
            lock (Phone.AlertAnswers)
                Phone.AlertAnswers.Enqueue(false);
            Tap(clear);
            Assert.True(WaitUntil(() => Shown("ALERT Attention: Erase all the recorded data? [Yes/No]") > alerts));
            // The label follows the erase from 0% up to its end, then shows the free memory again.
            Label memory = Find<Label>(page, "lbDataLogger");
            var shown = new List<string>();
            // The handler is added before the confirmed tap so every progress text is recorded in
            // order, on the main thread.
            OnMain(() => memory.PropertyChanged += (s, e) => { if (e.PropertyName == Label.TextProperty.PropertyName) shown.Add(memory.Text); });
            lock (Phone.AlertAnswers)
                Phone.AlertAnswers.Enqueue(true);
            Tap(clear);
            // A free-memory text after the 0% step means the erase has finished.
            Assert.True(WaitUntil(() => shown.SkipWhile(l => l != "Datalogger\r\nErasing memory (0%)").Any(l => l.StartsWith("Datalogger\r\nFree memory: "))));
            Assert.Equal(erases + 1, Received("W16 reg=108 values=3,10,255"));
            // The calibrator's record length must be zero after the erase.
            Assert.Equal(0, c.GetLong(RegisterMap.DataLoggerRecordLenght.Register));
            // Takes the percentages of the progress texts from 0% on: "Datalogger\r\nErasing
            // memory (40%)" splits on '(' and '%' into three parts, the middle one being 40. The
            // list is read on the main thread, where the handler adds to it.
            int[] progress = OnMain(() => shown.SkipWhile(l => l != "Datalogger\r\nErasing memory (0%)").TakeWhile(l => l.StartsWith("Datalogger\r\nErasing memory (")).Select(l => int.Parse(l.Split('(', '%')[1])).ToArray());
            // Progress must never go back, must show at least one step between 0 and 100, and must
            // end at 100.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void TheOptionsDialogSendsFilterColdJunctionPulseAndLoadCellSettingsOnOkOnly()
        {
            Host.Calibrator c = AppUi.Calibrator;
            ResetModelSettings(THERMOCOUPLE_K);
            ResetModelSettings(LOAD_CELL);
            c.SetRegister(RegisterMap.Flags.Register, Host.Calibrator.MASK_MEASURE_PAUSE);
            // A filter value of 3 shows as picker index 2, so the index is the value less one;
            // picking index 4 later stores 5.
            c.SetRegister(RegisterMap.AnalogAvgFilter.Register, 3);
            // An NTC of 25 °C with the unit in °F gives the 77.00 cold junction and the 77.0
            // placeholder.
            c.SetFloat(RegisterMap.NTC.Register, 25f);
            Settings.UnitOfTemp(1);
            try
            {
                // Thermocouple: filter and a cold junction set by hand, in °F.
                Misurazione page = OpenMeasure(THERMOCOUPLE_K);
                Assert.True(WaitUntil(() => Display(page, "disp3") == "77.00"));
                SetAVGFilter options = OpenOptions(page);
                Picker picker = Find<Picker>(options, "picker");
                Assert.Equal(2, OnMain(() => picker.SelectedIndex));
                // For a thermocouple the dialog shows the filter and cold junction rows and hides
                // the load cell one.
                Assert.True(OnMain(() => picker.IsVisible && Find<Grid>(options, "grdSetCJ").IsVisible && !Find<Grid>(options, "grdLoadCell").IsVisible));
                Switch sw = Find<Switch>(options, "swCJ");
                Entry cj = Find<Entry>(options, "eCJ");
                Assert.False(OnMain(() => sw.IsToggled));
                Assert.Equal("77.0", OnMain(() => cj.Placeholder));
                Pick(picker, 4);
                // Typing a cold junction turns its switch on by itself.
                Type(cj, "86");
                Assert.True(OnMain(() => sw.IsToggled));
                Tap(Find<Button>(options, "btOk"));
                WaitForPage<Misurazione>();
                // The hand-set 86 °F is read back within 0.05, and the title says the junction is
                // now set.
                Assert.True(WaitUntil(() => Display(page, "lbCJTitle") == "Cold junction (set)" && Near(Display(page, "disp3"), 86, 0.05)), Display(page, "disp3"));
                Assert.Equal(5, c.GetRegister(RegisterMap.AnalogAvgFilter.Register));
                // The calibrator receives SetCJ as 1.203 to three decimals rather than the 86
                // typed, plus the hand-set flag bit.
                Assert.Equal(1.203, c.GetFloat(RegisterMap.SetCJ.Register), 3);
                Assert.NotEqual(0, c.GetRegister(RegisterMap.Flags.Register) & MASK_MEAS_CJ);

                // Cancel sends nothing.
                int lines = c.ReceivedLines().Length;
                options = OpenOptions(page);
                Pick(Find<Picker>(options, "picker"), 0);
                Tap(Find<Button>(options, "btCancel"));
                WaitForPage<Misurazione>();
                // Three polls of register 101 after the dialog closes give any write time to
                // arrive; none of the new lines may be a write.
                Assert.True(WaitUntil(() => c.ReceivedLines().Skip(lines).Count(l => l.StartsWith("R3 reg=101 ")) >= 3));
                Assert.DoesNotContain(c.ReceivedLines().Skip(lines), l => l.StartsWith("W"));

                // Back to the measured cold junction.
                options = OpenOptions(page);
                Toggle(Find<Switch>(options, "swCJ"), false);
                Tap(Find<Button>(options, "btOk"));
                // Switching off the hand-set junction brings back the measured 77.00 and clears
                // the flag bit.
                Assert.True(WaitUntil(() => Display(page, "lbCJTitle") == "Cold junction (measured)" && Display(page, "disp3") == "77.00"));
                Assert.Equal(0, c.GetRegister(RegisterMap.Flags.Register) & MASK_MEAS_CJ);
            }
            finally
            {
                Settings.UnitOfTemp(0);
            }

            // Pulse train: divisor and trigger level, no filter.
            c.SetRegister(RegisterMap.DigitalPositiveDivisor.Register, 4);
            c.SetFloat(RegisterMap.TriggerLevel.Register, 2.5f);
            Misurazione pulses = OpenMeasure(PULSE_TRAIN_POS);
            Assert.True(WaitUntil(() => Display(pulses, "disp1") != ""));
            SetAVGFilter pulseOptions = OpenOptions(pulses);
            // Pulse train measures have neither a filter picker nor a cold junction row.
            Assert.False(OnMain(() => Find<Picker>(pulseOptions, "picker").IsVisible || Find<Grid>(pulseOptions, "grdSetCJ").IsVisible));
            Entry divisor = Find<Entry>(pulseOptions, "etPulseDivisor");
            Entry trigger = Find<Entry>(pulseOptions, "etTriggerLevel");
            Assert.Equal("4", OnMain(() => divisor.Text));
            Assert.Equal("2.5", OnMain(() => trigger.Text));
            Type(divisor, "10");
            // A comma is taken as the decimal separator: "3,5" reaches the register as 3.5.
            Type(trigger, "3,5");
            Tap(Find<Button>(pulseOptions, "btOk"));
            WaitForPage<Misurazione>();
            Assert.True(WaitUntil(() => c.GetRegister(RegisterMap.DigitalPositiveDivisor.Register) == 10 && c.GetFloat(RegisterMap.TriggerLevel.Register) == 3.5f));

            // Load cell: sensitivity, end scale and unit change the range and the reading.
            c.SetFloat(RegisterMap.ValueIstantFiltred.Register, 1f);
            Misurazione cell = OpenMeasure(LOAD_CELL);
            // The defaults give 1/2×10 = 5.000 again.
            Assert.True(WaitUntil(() => Display(cell, "disp1") == "5.000"));
            SetAVGFilter cellOptions = OpenOptions(cell);
            Assert.True(OnMain(() => Find<Grid>(cellOptions, "grdLoadCell").IsVisible));
            Assert.Equal("2", OnMain(() => Find<Entry>(cellOptions, "etLC_M").Text));
            Assert.Equal("10", OnMain(() => Find<Entry>(cellOptions, "etLC_ES").Text));
            Type(Find<Entry>(cellOptions, "etLC_M"), "1.5");
            Type(Find<Entry>(cellOptions, "etLC_ES"), "20");
            Type(Find<Entry>(cellOptions, "etLC_UM"), "g");
            try
            {
                Tap(Find<Button>(cellOptions, "btOk"));
                WaitForPage<Misurazione>();
                Assert.True(WaitUntil(() => Display(cell, "lbRange") == "Load cell 0..20 g"), Display(cell, "lbRange"));
                // Sensitivity 1.5 and end scale 20 give 1/1.5×20 = 13.333 in the new unit g, with
                // the range label 0..20 g.
                Assert.True(WaitUntil(() => Display(cell, "disp1") == "13.333"));
            }
            finally
            {
                // Stored load cell settings are put back, as other tests expect the 5.000 default.
                ResetModelSettings(LOAD_CELL);
            }
        }

        /// <summary>
        /// Generation options bring no callback: no filter, no cold junction, the button levels.
        /// </summary>
        [Fact]
        public void TheOptionsDialogOfAGenerationShowsTheButtonLevelsOnly()
        {
            _ = Session;
            CalibrateModel generation = CalibrateModels.GetModelItem(CalibrateModels.GenerateList, THERMOCOUPLE_J);
            // The dialog is built directly, with a null callback and a generation model, without
            // going through a page.
            SetAVGFilter options = OnMain(() => new SetAVGFilter(null, generation));
            Assert.False(OnMain(() => Find<Picker>(options, "picker").IsVisible || Find<Grid>(options, "grdSetCJ").IsVisible));
            // For a generation only the button level grid is visible.
            Assert.True(OnMain(() => Find<Grid>(options, "grdBTLevel").IsVisible));
        }

        #region helpers

        /// <summary>
        /// The measure list: from a measure page through its back button, else from the device
        /// page's measures frame (connecting first).
        /// </summary>
        private static Misurazioni OpenList()
        {
            _ = Session;
            Page shown = OnMain(() => MainThread.ShownPage);
            // The link counts as up only when the root page says connected and the radio has a
            // connected device.
            bool linked = OnMain(() => RootPage.Istance.Connected) && Session.Radio.Connected != null;
            if (linked && shown is Misurazione)
            {
                // From a measure page, Back returns to the list.
                Back();
                return WaitForPage<Misurazioni>();
            }
            if (linked && shown is Misurazioni)
                return (Misurazioni)shown;
            // Otherwise the app connects, reaches the device page and taps its measures frame.
            HomeDevice device = ConnectToDevicePage();
            Tap(Find<Frame>(device, "frmM"));
            return WaitForPage<Misurazioni>();
        }

        internal static Misurazione OpenMeasure(string id)
        {
            ExtendedListView eList = Find<ExtendedListView>(OpenList(), "eList");
            // Selects by ID among the list's own items, the same path a user tap takes.
            OnMain(() => eList.NotifyItemSelected(eList.Items.SelectMany(g => g).First(m => m.ID == id)));
            Misurazione page = WaitForPage<Misurazione>();
            // The opened page's key must be the chosen ID, so a wrong page fails here.
            Assert.Equal(id, page.Key);
            return page;
        }

        private static SetAVGFilter OpenOptions(Misurazione page)
        {
            Tap(Find<ToolbarItem>(page, "tbOptions"));
            return WaitForPage<SetAVGFilter>();
        }

        /// <summary>
        /// The text a label shows, or null when it or its row is hidden.
        /// </summary>
        private static string Display(Page page, string name)
        {
            return OnMain(() =>
            {
                Label label = page.FindByName<Label>(name);
                // Walks from the label up to the page: a hidden label or container means the user
                // sees nothing, so null; the page itself is not checked.
                for (Element e = label; e != null && e != page; e = e.Parent)
                    if (e is VisualElement v && !v.IsVisible)
                        return null;
                // A label filled with formatted text has a null Text, so the formatted text is
                // used instead.
                return label.Text ?? label.FormattedText?.ToString();
            });
        }

        private static bool Near(string text, double value, double tolerance)
        {
            // Parsed with the invariant culture, so "86.00" reads as 86 whatever the phone's
            // culture.
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double read) && Math.Abs(read - value) <= tolerance;
        }

        private static int Shown(string start)
        {
            // Screen lines build up over all tests and are matched by prefix; callers compare
            // counts before and after an action.
            return Screen.Lines.Count(l => l.StartsWith(start));
        }

        private static int Received(string line)
        {
            // Unlike Shown, a received line must match whole.
            return AppUi.Calibrator.ReceivedLines().Count(l => l == line);
        }

        /// <summary>
        /// Measure and generation models share their settings by ID: the defaults of the code.
        /// </summary>
        private static void ResetModelSettings(string id)
        {
            // Passing null clears the stored scale and decimals of both ends for this ID.
            Settings.GenerationScaleY1(id, null);
            Settings.GenerationScaleY2(id, null);
            Settings.GenerationScaleDecimal(id, 1, null);
            Settings.GenerationScaleDecimal(id, 2, null);
            if (id == LOAD_CELL)
            {
                // Load cell defaults: LoadCell_M 2, LoadCell_Q 0, end scale 10 and unit Kg, the
                // numbers the 5.000 readings rest on.
                Settings.LoadCell_M(id, 2);
                Settings.LoadCell_Q(id, 0);
                Settings.LoadCell_EndScale(id, 10);
                Settings.CustomUM("Kg", Settings.UM_TYPE.UM1, id);
            }
        }

        #endregion

        [Fact]
        public void AWriteThatCannotGoOutStillEndsInTheCommunicationError()
        {
            Misurazione page = OpenMeasure(MEAS_PASSIVE_CURRENT_420);
            Button pause = Find<Button>(page, "btMeasurePause");
            Assert.True(WaitUntil(() => pause.IsEnabled && Display(page, "disp1") != ""));

            // The calibrator goes silent as the pause is tapped, the radio tells of it only later:
            // the pause's write never goes out, and the page still reports the error.
            int toasts = Shown("TOAST Communication error");
            // The link is silenced right before the tap, so the pause's write meets no answer.
            SilenceLink();
            Tap(pause);
            // The toast must come within 18 s, whatever became of the write.
            Assert.True(WaitUntil(() => Shown("TOAST Communication error") > toasts, 18000));
            WaitForPage<Home>(30000);
        }

        [Fact]
        public void ALoadCellOfSixDigitFullScaleTares()
        {
            ResetModelSettings(LOAD_CELL);
            AppUi.Calibrator.SetRegister(RegisterMap.Flags.Register, Host.Calibrator.MASK_MEASURE_PAUSE);
            AppUi.Calibrator.SetFloat(RegisterMap.ValueIstantFiltred.Register, 1f);
            try
            {
                // A full scale of six digits stores -1 decimals for the weight.
                Misurazione page = OpenMeasure(LOAD_CELL);
                SetAVGFilter options = OpenOptions(page);
                // An end scale of 100000 gives 1/2×100000 = 50000, shown grouped as 50,000 with no
                // decimals.
                Type(Find<Entry>(options, "etLC_ES"), "100000");
                Tap(Find<Button>(options, "btOk"));
                WaitForPage<Misurazione>();
                Assert.True(WaitUntil(() => Display(page, "disp1") == "50,000"), Display(page, "disp1"));

                Tap(Find<Button>(page, "btTare"));
                // After tare the net shows a plain 0 while the gross keeps 50,000.
                Assert.True(WaitUntil(() => Display(page, "disp1") == "0" && Display(page, "disp3") == "50,000"));
            }
            finally
            {
                ResetModelSettings(LOAD_CELL);
            }
        }
    }
}

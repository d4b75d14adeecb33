/*
 * Drives the app's generation screens against the simulated calibrator and checks both what the
 * user sees and which Modbus lines reach the calibrator. The helpers at the top open the
 * generation list, pick a model and take a "mark", which is the count of lines the calibrator has
 * received so far. Every later check then looks only at lines after that mark, so traffic from
 * earlier tests never satisfies it. UI state is read and changed through OnMain, and changes made
 * to the shared Calibrator or Settings are undone in finally blocks so the next test starts clean.
 */
using System;
using System.Collections;
using System.Linq;
using AndroidHost;
using Xamarin.Forms;
using Xunit;
using it.dratefen.calibrator;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Generazioni;
using static AndroidHost.Touch;
using static Tests.AppUi;

#pragma warning disable CS0612 // ExtendedListView.NotifyItemSelected is for its renderer, as a tap here

namespace Tests
{
    /// <summary>
    /// The generation list, the generation pages (set-points, units, ON/OFF, cold junction, load
    /// cell, ramps, frequency) and the pulse-train page, against the simulated calibrator.
    /// </summary>
    public class GenerationTests
    {
        /// <summary>
        /// Bit of GenFLAGS that the pulse tests expect set while a train is paused and cleared
        /// after it resumes.
        /// </summary>
        private const int GenPauseMask = 0x0200;
        /// <summary>
        /// Bit of GenFLAGS that is set for a set cold junction and cleared for a measured one.
        /// </summary>
        private const int GenCjMask = 0x0001;
        /// <summary>
        /// Bit of Ramp_Flags that marks a ramp as running; OpenModel writes 0 to the whole register
        /// to clear it.
        /// </summary>
        private const int RampEnableMask = 0x0001;

        // ---- helpers ----

        /// <summary>
        /// The generation list, reached through the side menu (connecting first when needed).
        /// </summary>
        internal static Generazioni OpenGenerations()
        {
            // Reads Session and discards the value, so its getter runs before anything else here
            // is touched.
            _ = Session;
            // A dialog left open by a failed test would hide every page after it.
            OnMain(() =>
            {
                // Closes every modal page, without animation, so the menu and the list underneath
                // can be found and tapped.
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    Application.Current.MainPage.Navigation.PopModalAsync(false);
            });
            // Reconnects if any one of three things fails: the root page is not connected, the
            // radio has no connected device, or the calibrator is off. Otherwise the existing link
            // is reused.
            if (!(OnMain(() => RootPage.Istance.Connected) && Session.Radio.Connected != null && Calibrator.IsOn))
                ConnectToDevicePage();
            // When the list is already on screen, it is returned as it is, so calling this twice
            // in a row adds no navigation.
            if (MainThread.ShownPage is Generazioni shown)
                return shown;
            ListView menu = Find<ListView>(RootPage.Istance.Master, "list");
            // Looks up the menu entry by its key rather than its position, so reordering the side
            // menu does not break the tap that follows.
            int index = OnMain(() => ((IEnumerable)menu.ItemsSource).Cast<MasterDetail.MenuItem>().ToList().FindIndex(m => m.Key == MasterDetail.MenuListData.GENERATION));
            TapRow(menu, index);
            return WaitForPage<Generazioni>();
        }

        /// <summary>
        /// Selects the model in the generation list as its renderer would and waits until the page
        /// has started its generation on the calibrator.
        /// </summary>
        internal static T OpenModel<T>(string id, bool clearRamp = true) where T : Page
        {
            Generazioni list = OpenGenerations();
            // A ramp flag left set by an earlier test would disable the page's controls, so it is
            // cleared by default. The ramp test passes false to keep the flag it set itself.
            if (clearRamp)
                Calibrator.SetRegister(RegisterMap.Ramp_Flags.Register, 0);
            // The code looked up here is the value the page must write to register 208 when it
            // starts this model.
            int code = Generation.ListGenerations.First(g => g.Key == id).Code;
            ExtendedListView eList = Find<ExtendedListView>(list, "eList");
            var model = OnMain(() => eList.Items.SelectMany(g => g).First(m => m.ID == id));
            // The mark is taken before the selection, so only the traffic caused by opening this
            // model is checked.
            int mark = Calibrator.ReceivedLines().Length;
            // This calls the same notification the list's renderer raises on a tap, because the
            // test has no real touch on this list.
            OnMain(() => eList.NotifyItemSelected(model));
            T page = WaitForPage<T>();
            // SkipWhile drops every line before the write that starts the model. The 66-register
            // read from 201 must therefore come after that write, which shows the page has begun
            // polling the new generation.
            Assert.True(WaitUntil(() => Calibrator.ReceivedLines().Skip(mark).SkipWhile(l => l != "W16 reg=208 values=1," + code).Any(l => l == "R3 reg=201 count=66")));
            return page;
        }

        /// <summary>
        /// Returns every line the calibrator received after the given mark, in arrival order.
        /// </summary>
        internal static string[] LinesSince(int mark)
        {
            return Calibrator.ReceivedLines().Skip(mark).ToArray();
        }

        /// <summary>
        /// Polls until the line appears after the mark. It returns false if WaitUntil gives up
        /// first.
        /// </summary>
        internal static bool Received(int mark, string line)
        {
            return WaitUntil(() => LinesSince(mark).Contains(line));
        }

        /// <summary>
        /// Polls the float in the register until it is within the tolerance of the value. The
        /// default tolerance of 0.0005 suits the mA and mV/V checks; the temperature checks pass
        /// 0.01.
        /// </summary>
        internal static bool FloatIs(ModbusRegister reg, double value, double tolerance = 0.0005)
        {
            return WaitUntil(() => Math.Abs(Calibrator.GetFloat(reg.Register) - value) < tolerance);
        }

        /// <summary>
        /// Presses keypad keys, one character a key ("✓" is OK, "&lt;" clears).
        /// </summary>
        internal static void Keys(Page page, string keys)
        {
            // Each character must match a button's text exactly. First throws if a character has
            // no key, which fails the test at that point.
            Grid keypad = Find<Grid>(page, "nKeyboard");
            foreach (char key in keys)
                OnMain(() => ((IButtonController)keypad.Children.OfType<Button>().First(b => b.Text == key.ToString())).SendClicked());
        }

        /// <summary>
        /// Returns the text of the keypad's first Label child.
        /// </summary>
        internal static string KeypadText(Page page)
        {
            Grid keypad = Find<Grid>(page, "nKeyboard");
            return OnMain(() => keypad.Children.OfType<Label>().First().Text);
        }

        /// <summary>
        /// An upward swipe over the second digit of the page's swipe.
        /// </summary>
        internal static void SwipeUp(Page page)
        {
            SwipeNumbers swipe = Find<SwipeNumbers>(page, "swipe");
            // Takes the second Grid child of the swipe and pans its first Label by -40. The
            // negative offset makes it an upward swipe.
            Pan(OnMain(() => swipe.Children.OfType<Grid>().ElementAt(1).Children.OfType<Label>().First()), -40);
        }

        // ---- job 1: the generation list ----

        [Fact]
        public void TheListOpensTheSelectedModelAndThenOffersItFirstAsThePreviousGeneration()
        {
            // Starts from the device page and reaches the list through the tile that holds lbG
            // rather than through the side menu.
            HomeDevice device = ConnectToDevicePage();
            Label lbG = Find<Label>(device, "lbG");
            Tap(OnMain(() => (View)lbG.Parent));
            Generazioni list = WaitForPage<Generazioni>();
            ExtendedListView eList = Find<ExtendedListView>(list, "eList");
            string[] groups = CalibrateModels.GenerateList.Select(g => g.Category).ToArray();
            // A "Last generation" group may already lead the list because of an earlier test, so
            // it is skipped before the remaining groups are compared with the model categories.
            Assert.Equal(groups, OnMain(() => eList.Items.Select(g => g.Category).SkipWhile(c => c == "Last generation").ToArray()));

            int mark = Calibrator.ReceivedLines().Length;
            var voltage = OnMain(() => eList.Items.SelectMany(g => g).First(m => m.ID == "VoltageHi"));
            OnMain(() => eList.NotifyItemSelected(voltage));
            Generazione page = WaitForPage<Generazione>();
            Assert.Equal("Voltage 0..27 V", Text(page, "lbRange"));
            // Register 208 receives the write that starts the chosen model.
            Assert.True(Received(mark, "W16 reg=208 values=1,103"));

            Back();
            list = WaitForPage<Generazioni>();
            eList = Find<ExtendedListView>(list, "eList");
            // After going back, the list gains a "Last generation" group in front of the others,
            // which explains the count of groups.Length + 1 checked below.
            var first = OnMain(() => eList.Items[0]);
            Assert.Equal("Last generation", first.Category);
            Assert.Equal(voltage.Name, first.SubText);
            Assert.Equal(groups.Length + 1, OnMain(() => eList.Items.Count));

            mark = Calibrator.ReceivedLines().Length;
            // Selects the group's Direct model, and the test expects the same model to open and
            // the same start write to be sent.
            OnMain(() => eList.NotifyItemSelected(first.Direct));
            page = WaitForPage<Generazione>();
            Assert.Equal("VoltageHi", page.Key);
            Assert.True(Received(mark, "W16 reg=208 values=1,103"));
        }

        [Fact]
        public void TheListShowsBatteryAndAlarmAndLeavesOnALostLink()
        {
            Generazioni list = OpenGenerations();
            // The list's own poll has begun (it reads the error flags), so no read of the page
            // before it can still set the shared battery level.
            int mark = Calibrator.ReceivedLines().Length;
            // Waiting for this read makes the battery and flag values set below the first ones the
            // list can see.
            Assert.True(Received(mark, "R3 reg=103 count=1"));
            try
            {
                Calibrator.SetFloat(RegisterMap.BatteryLevel.Register, 3.4f);
                Calibrator.SetRegister(RegisterMap.ErrorFlags.Register, 0x8000);
                // The test expects a battery level of 3.4 to show the 20 battery icon. The check
                // waits for the list's poll to pick up the new value.
                Assert.True(WaitUntil(() => list.ToolbarItems.Any(t => t.Text == "Battery level" && t.IconImageSource is FileImageSource f && f.File == "ic_battery_20_white.png")));
                // Setting the error flags to 0x8000 must add an "Alarm" toolbar item, and clearing
                // them to 0 must remove it again.
                Assert.True(WaitUntil(() => list.ToolbarItems.Any(t => t.Text == "Alarm")));
                Calibrator.SetRegister(RegisterMap.ErrorFlags.Register, 0);
                Assert.True(WaitUntil(() => !list.ToolbarItems.Any(t => t.Text == "Alarm")));

                Calibrator.SwitchOff();
                // Switching the calibrator off must bring the app back to Home within 20 s.
                WaitForPage<Home>(20000);
            }
            finally
            {
                // The battery level, the flags and the power are restored even when an assertion
                // above fails, because the later tests share this calibrator.
                Calibrator.SetFloat(RegisterMap.BatteryLevel.Register, 3.9f);
                Calibrator.SetRegister(RegisterMap.ErrorFlags.Register, 0);
                Calibrator.SwitchOn();
            }
        }

        // ---- job 2: the generation page ----

        [Fact]
        public void TheSetPointFromSwipeKeypadAndLevelButtonsReachesTheCalibratorAndSurvivesAUnitSwitch()
        {
            Generazione page = OpenModel<Generazione>("GenerationActiveCurrent420");
            // The 4..20 mA model starts at 4 mA, which is 0 % of its span, so disp2 shows 0.00.
            Assert.True(FloatIs(RegisterMap.GenCurrent, 4));
            Assert.Equal("0.00", Text(page, "disp2"));

            SwipeUp(page);
            // Swiping up moves the value from 4 to 5 mA. That is (5 - 4) / 16 = 6.25 % of the 16
            // mA span, which disp2 then shows in %.
            Assert.True(FloatIs(RegisterMap.GenCurrent, 5));
            Assert.Equal("6.25", Text(page, "disp2"));
            Assert.Equal("%", Text(page, "dispUM2"));

            // The keypad's value is clamped to the range of the swipe (0..24 mA).
            Keys(page, "25✓");
            // Entering 25 gives 24 mA, because the keypad value is clamped to the swipe's 0..24 mA
            // range.
            Assert.True(FloatIs(RegisterMap.GenCurrent, 24));

            // bt2 is 25 % of 4..20 mA.
            Tap(Find<Button>(page, "bt2"));
            // 25 % of the span is 4 + 0.25 × 16 = 8 mA.
            Assert.True(FloatIs(RegisterMap.GenCurrent, 8));
            Assert.Equal("25.00", Text(page, "disp2"));

            // Switching the unit to % keeps the set-point: the swipe now holds 25 and disp2 shows
            // 8.000 mA.
            Tap(Find<Button>(page, "btChangeUM"));
            Assert.Equal("Scale (%)", Text(page, "lbUM"));
            Assert.Equal(25, OnMain(() => Find<SwipeNumbers>(page, "swipe").Value), 3);
            Assert.Equal("8.000", Text(page, "disp2"));
            Assert.Equal("mA", Text(page, "dispUM2"));
            SwipeUp(page);
            // In % the same swipe gives 9.6 mA, which is 35 % of the span, so the swipe raised the
            // value by 10 in these units.
            Assert.True(FloatIs(RegisterMap.GenCurrent, 9.6));
            Tap(Find<Button>(page, "btChangeUM"));
            Assert.Equal("Current (mA)", Text(page, "lbUM"));
            // Switching back to mA converts the swipe's value to 9.6, so neither unit switch loses
            // the set-point.
            Assert.Equal(9.6, OnMain(() => Find<SwipeNumbers>(page, "swipe").Value), 3);
        }

        [Fact]
        public void OnOffSendsChangeStatusAndTheButtonFollowsTheCalibrator()
        {
            Generazione page = OpenModel<Generazione>("VoltageLow");
            Button onOff = Find<Button>(page, "btOnOff");
            // The test expects the button to read "ON" when the page opens.
            Assert.Equal("ON", OnMain(() => onOff.Text));

            int mark = Calibrator.ReceivedLines().Length;
            Tap(onOff);
            // The test expects 100 to be written to register 208 on this tap, and the value stays
            // in GenStatus.
            Assert.True(Received(mark, "W16 reg=208 values=1,100"));
            // The wait covers both the new text and the button being enabled again after the
            // write.
            Assert.True(WaitUntil(() => onOff.Text == "OFF" && onOff.IsEnabled));
            Assert.Equal(100, Calibrator.GetRegister(RegisterMap.GenStatus.Register));

            mark = Calibrator.ReceivedLines().Length;
            Tap(onOff);
            // The second tap must write 104 instead, and the button must return to "ON".
            Assert.True(Received(mark, "W16 reg=208 values=1,104"));
            Assert.True(WaitUntil(() => onOff.Text == "ON" && onOff.IsEnabled));
            Assert.Equal(104, Calibrator.GetRegister(RegisterMap.GenStatus.Register));
        }

        [Fact]
        public void TemperaturesInFahrenheitReachTheCalibratorInCelsiusWithTheOtherUnitBeside()
        {
            // The unit is a shared setting, so the finally block always puts Celsius back.
            Settings.UnitOfTemp((int)Settings.UnitOfTemperature.FAHRENHEIT);
            try
            {
                Generazione page = OpenModel<Generazione>("Pt100_2W");
                // The range, and so the level buttons and the keypad's clamp, are in °F too.
                Assert.EndsWith(" -328..1578.2 °F", Text(page, "lbRange"));
                Tap(Find<Button>(page, "bt5"));
                // bt5 sends the top of the range. The register holds 859 in °C, not the 1578.2
                // shown in °F.
                Assert.True(FloatIs(RegisterMap.GenRtd, 859, 0.01));
                Keys(page, "-300✓");
                // Entering -300 °F writes (-300 - 32) × 5/9 = -184.44 °C.
                Assert.True(FloatIs(RegisterMap.GenRtd, -184.44, 0.01));
                Keys(page, "212✓");
                // Entering 212 °F writes 100 °C. For this Pt100, disp2 shows its resistance,
                // 138.51 Ohm.
                Assert.True(FloatIs(RegisterMap.GenRtd, 100, 0.01));
                Assert.Equal("138.51", Text(page, "disp2"));
                Assert.Equal("Ohm", Text(page, "dispUM2"));

                page = OpenModel<Generazione>("ThermocoupleK");
                // The thermocouple range -270..1372 °C appears as -454..2501.6 °F.
                Assert.EndsWith(" -454..2501.6 °F", Text(page, "lbRange"));
                Keys(page, "212✓");
                Assert.True(FloatIs(RegisterMap.GenTC, 100, 0.01));
                // With a measured cold junction of 0 mV, K at 100 °C gives 4.096 mV.
                Assert.True(WaitUntil(() => page.FindByName<Label>("disp2").Text == "4.096"));
                Assert.Equal("mV", Text(page, "dispUM2"));
            }
            finally
            {
                Settings.UnitOfTemp((int)Settings.UnitOfTemperature.CELSIUS);
            }
        }

        [Fact]
        public void TheColdJunctionDialogSwitchesBetweenASetJunctionInTheUsersUnitAndAMeasuredOne()
        {
            Settings.UnitOfTemp((int)Settings.UnitOfTemperature.FAHRENHEIT);
            try
            {
                Generazione page = OpenModel<Generazione>("ThermocoupleK");
                // Clearing GenFLAGS makes the calibrator report a measured junction, and the test
                // waits for the label to show it.
                Calibrator.SetRegister(RegisterMap.GenFLAGS.Register, 0);
                Assert.True(WaitUntil(() => page.FindByName<Label>("coldJunctionLabel").Text == "Cold junction (measured)"));

                StackLayout cj = Find<StackLayout>(page, "slColdJunction");
                Tap(cj);
                SetAVGFilter dialog = WaitForPage<SetAVGFilter>();
                Assert.False(OnMain(() => dialog.FindByName<Switch>("swCJ").IsToggled));
                int mark = Calibrator.ReceivedLines().Length;
                // Typing a value into eCJ must turn swCJ on by itself.
                OnMain(() => dialog.FindByName<Entry>("eCJ").Text = "77");
                Assert.True(OnMain(() => dialog.FindByName<Switch>("swCJ").IsToggled));
                Tap(Find<Button>(dialog, "btOk"));
                WaitForPage<Generazione>();

                // K at 77 °F (25 °C) is 1.000 mV; the set junction is flagged in GenFLAGS.
                Assert.True(FloatIs(RegisterMap.GenSetCJ, 1.000, 0.002));
                // The test expects the write "2,1,1" to register 208 when a set junction is
                // chosen.
                Assert.True(Received(mark, "W16 reg=208 values=2,1,1"));
                Assert.Equal(GenCjMask, Calibrator.GetRegister(RegisterMap.GenFLAGS.Register) & GenCjMask);
                Assert.True(WaitUntil(() => page.FindByName<Label>("coldJunctionLabel").Text == "Cold junction (set)"));
                // The label shows the junction both in °F and as the thermocouple's mV. The
                // message argument prints the label's actual text if the wait fails.
                Assert.True(WaitUntil(() => page.FindByName<Label>("lbColdJunctionValue").Text == "77.0 °F\n1.000 mV"), Text(page, "lbColdJunctionValue"));

                Tap(cj);
                dialog = WaitForPage<SetAVGFilter>();
                Assert.True(OnMain(() => dialog.FindByName<Switch>("swCJ").IsToggled));
                // Reopened, the dialog offers the stored junction as a placeholder in °F.
                Assert.Equal("77.0", OnMain(() => dialog.FindByName<Entry>("eCJ").Placeholder));
                mark = Calibrator.ReceivedLines().Length;
                Toggle(dialog.FindByName<Switch>("swCJ"), false);
                Tap(Find<Button>(dialog, "btOk"));
                WaitForPage<Generazione>();
                // Turning the switch off and confirming must send "2,2,1" and clear the
                // cold-junction bit.
                Assert.True(Received(mark, "W16 reg=208 values=2,2,1"));
                Assert.Equal(0, Calibrator.GetRegister(RegisterMap.GenFLAGS.Register) & GenCjMask);
                Assert.True(WaitUntil(() => page.FindByName<Label>("coldJunctionLabel").Text == "Cold junction (measured)"));
            }
            finally
            {
                Settings.UnitOfTemp((int)Settings.UnitOfTemperature.CELSIUS);
            }
        }

        [Fact]
        public void TheOptionsDialogStoresTheLevelsOfTheFiveButtons()
        {
            Generazione page = OpenModel<Generazione>("GenerationActiveCurrent420");
            try
            {
                Tap(Find<ToolbarItem>(page, "tbOptions"));
                SetAVGFilter dialog = WaitForPage<SetAVGFilter>();
                // The placeholder 25 is bt2's default level. The 40 set here is stored per model
                // and button, and the finally block resets it with null.
                Assert.Equal("25", OnMain(() => dialog.FindByName<Entry>("etBt2").Placeholder));
                OnMain(() => dialog.FindByName<Entry>("etBt2").Text = "40");
                Tap(Find<Button>(dialog, "btOk"));
                WaitForPage<Generazione>();

                Button bt2 = Find<Button>(page, "bt2");
                Assert.Equal("40%", OnMain(() => bt2.Text));
                Tap(bt2);
                // 40 % of 4..20 mA.
                Assert.True(FloatIs(RegisterMap.GenCurrent, 10.4));
            }
            finally
            {
                Settings.BtLevel("GenerationActiveCurrent420", "bt2", null);
            }
        }

        [Fact]
        public void TheLoadCellOptionsReloadTheScale()
        {
            // The cell's sensitivity and end scale are reset before the test, so it starts from
            // the default 2 mV/V and 10 kg.
            Settings.LoadCell_M("LoadCell", null);
            Settings.LoadCell_EndScale("LoadCell", null);
            try
            {
                Generazione page = OpenModel<Generazione>("LoadCell");
                Assert.Equal("Load cell 0..10 Kg", Text(page, "lbRange"));
                // 5 kg of a 10 kg cell of 2 mV/V is 1 mV/V.
                Keys(page, "5✓");
                Assert.True(FloatIs(RegisterMap.GenLoadCell, 1));
                Assert.Equal("1.0000", Text(page, "disp2"));

                Tap(Find<ToolbarItem>(page, "tbOptions"));
                SetAVGFilter dialog = WaitForPage<SetAVGFilter>();
                // The load-cell fields appear in the options dialog only for this model, and the
                // test expects them to be visible.
                Assert.True(OnMain(() => dialog.FindByName<Grid>("grdLoadCell").IsVisible));
                OnMain(() =>
                {
                    dialog.FindByName<Entry>("etLC_M").Text = "1";
                    dialog.FindByName<Entry>("etLC_ES").Text = "20";
                });
                Tap(Find<Button>(dialog, "btOk"));
                WaitForPage<Generazione>();

                Assert.Equal("Load cell 0..20 Kg", Text(page, "lbRange"));
                // The swipe keeps its 5 kg. With 1 mV/V over 20 kg, that becomes 5/20 × 1 = 0.25
                // mV/V, which is written again without any new keypad entry.
                Assert.True(FloatIs(RegisterMap.GenLoadCell, 0.25));
                Assert.Equal("0.2500", Text(page, "disp2"));
            }
            finally
            {
                Settings.LoadCell_M("LoadCell", null);
                Settings.LoadCell_EndScale("LoadCell", null);
            }
        }

        [Fact]
        public void ARampOfThisGenerationDisablesTheControlsAndOneOfAnotherIsStopped()
        {
            // The list is opened first so that the status and the ramp flag set below are in place
            // before the model is selected.
            OpenGenerations();
            Calibrator.SetRegister(RegisterMap.Status.Register, 102);
            Calibrator.SetRegister(RegisterMap.Ramp_Flags.Register, RampEnableMask);
            // The ramp flag is kept on purpose. With status 102 the page must lock the swipe, the
            // level buttons and the keypad, the keypad showing an opacity of 0.4, and it must
            // leave the flag untouched.
            Generazione page = OpenModel<Generazione>("GenerationActiveCurrent420", false);
            try
            {
                Assert.True(WaitUntil(() => !page.FindByName<SwipeNumbers>("swipe").IsEnabled));
                Assert.False(OnMain(() => page.FindByName<Button>("bt1").IsEnabled));
                Assert.Equal(0.4, OnMain(() => page.FindByName<View>("nKeyboard").Opacity));
                Assert.Equal(RampEnableMask, Calibrator.GetRegister(RegisterMap.Ramp_Flags.Register));

                OpenGenerations();
                Calibrator.SetRegister(RegisterMap.Status.Register, 103);
                int mark = Calibrator.ReceivedLines().Length;
                // With status 103 instead, opening the same model must write "9,13" and clear
                // Ramp_Flags, and the test expects the controls to be enabled again.
                page = OpenModel<Generazione>("GenerationActiveCurrent420", false);
                Assert.True(Received(mark, "W16 reg=208 values=9,13"));
                Assert.Equal(0, Calibrator.GetRegister(RegisterMap.Ramp_Flags.Register));
                Assert.True(WaitUntil(() => page.FindByName<SwipeNumbers>("swipe").IsEnabled && page.FindByName<Button>("bt1").IsEnabled));
            }
            finally
            {
                // Clears the flag even on failure, because OpenModel in later tests clears it only
                // when clearRamp is true.
                Calibrator.SetRegister(RegisterMap.Ramp_Flags.Register, 0);
            }
        }

        // ---- job 4: frequency ----

        [Fact]
        public void FrequencySendsTicksAndLevelsWithTheStartCommandOnlyTheFirstTime()
        {
            Generazioni list = OpenGenerations();
            int mark = Calibrator.ReceivedLines().Length;
            Generazione page = OpenModel<Generazione>("Frequency");
            // 50 Hz is 400 ticks of 50 µs, 200 on and 200 off; the levels are 0.5 and 0 of full scale.
            Assert.True(Received(mark, "W16 reg=255 values=200,0,200,0"));
            // These are the two levels written to register 263 before the start command.
            Assert.True(Received(mark, "W16 reg=263 values=0,16128,0,0"));
            // The start command "9,1" follows the timings and levels. The five level buttons are
            // hidden for frequency.
            Assert.True(Received(mark, "W16 reg=208 values=9,1"));
            Assert.False(OnMain(() => page.FindByName<Grid>("grd5Keys").IsVisible));

            mark = Calibrator.ReceivedLines().Length;
            Keys(page, "3✓");
            // 3 Hz is 1/3 s, or about 6666.67 ticks of 50 µs. It is split as 3333 on and 3334 off,
            // which adds up to 6667.
            Assert.True(Received(mark, "W16 reg=255 values=3333,0,3334,0"));
            Assert.Equal("3.0", Text(page, "disp2"));

            Tap(Find<ToolbarItem>(page, "tbOptions"));
            SetFreqPulseParams dialog = WaitForPage<SetFreqPulseParams>();
            Assert.False(OnMain(() => dialog.FindByName<StackLayout>("slTime").IsVisible));
            // The levels are shown in volts: 0.5 of a 27 V full scale is 13.5. The time fields are
            // hidden for frequency.
            Assert.Equal("13.500", OnMain(() => dialog.FindByName<Entry>("valueON").Text));
            Assert.Equal("0.000", OnMain(() => dialog.FindByName<Entry>("valueOFF").Text));
            Type(dialog.FindByName<Entry>("valueON"), "5.4");
            Type(dialog.FindByName<Entry>("valueOFF"), "2.7");
            Tap(Find<Button>(dialog, "btOk"));
            WaitForPage<Generazione>();

            // 5.4 / 27 = 0.2 and 2.7 / 27 = 0.1. The on time stays 3333 ticks, so new levels do
            // not reset the frequency.
            Assert.True(FloatIs(RegisterMap.GenPulseHi, 0.2));
            Assert.True(FloatIs(RegisterMap.GenPulseLow, 0.1));
            Assert.Equal(3333, Calibrator.GetLong(RegisterMap.GenPulseTimeON.Register));
            // After the first start, new parameters are written without sending the start command
            // again.
            Assert.DoesNotContain("W16 reg=208 values=9,1", LinesSince(mark));
        }

        // ---- job 5: pulse trains ----

        [Fact]
        public void APulseTrainStartsCountsDownPausesResumesAndStops()
        {
            // The remaining count is cleared first, so the page opens with no train running: Start
            // is enabled, and Pause and Stop are disabled.
            Calibrator.SetLong(RegisterMap.GenPulseCounterRemaining.Register, 0);
            GenerazionePulses page = OpenModel<GenerazionePulses>("PulseTrainPos");
            Button start = Find<Button>(page, "btStart"), pause = Find<Button>(page, "btPause"), stop = Find<Button>(page, "btStop");
            Assert.True(WaitUntil(() => start.IsEnabled && !pause.IsEnabled && !stop.IsEnabled));

            Keys(page, "200✓");
            Assert.Equal(200, OnMain(() => Find<SwipeNumbers>(page, "swipe").Value));
            int mark = Calibrator.ReceivedLines().Length;
            Tap(start);
            Assert.True(Received(mark, "W16 reg=208 values=9,3"));
            // The 200 pulses entered are written as a count of 400. The negative train below shows
            // the same ratio, 10 becoming 20.
            Assert.Equal(400, Calibrator.GetLong(RegisterMap.GenPulseCount.Register));
            Assert.True(WaitUntil(() => !start.IsEnabled && pause.IsEnabled && stop.IsEnabled));
            Label remaining = Find<Label>(page, "lbRemaining");
            // The remaining count shown must fall below 200 but not yet reach 0, which shows the
            // count is being polled while the train runs.
            Assert.True(WaitUntil(() => int.TryParse(remaining.Text, out int n) && n < 200 && n > 0));

            mark = Calibrator.ReceivedLines().Length;
            Tap(pause);
            // Pause writes "9,4", sets the pause bit and renames the button "RESUME".
            Assert.True(Received(mark, "W16 reg=208 values=9,4"));
            Assert.Equal(GenPauseMask, Calibrator.GetRegister(RegisterMap.GenFLAGS.Register) & GenPauseMask);
            Assert.True(WaitUntil(() => pause.Text == "RESUME" && pause.IsEnabled));
            // Once two reads followed the pause, the count shown stays.
            Assert.True(WaitUntil(() => LinesSince(mark).SkipWhile(l => l != "W16 reg=208 values=9,4").Count(l => l == "R3 reg=201 count=66") >= 2));
            string paused = OnMain(() => remaining.Text);
            mark = Calibrator.ReceivedLines().Length;
            // Three more full reads must leave the captured count unchanged while the train is
            // paused.
            Assert.True(WaitUntil(() => LinesSince(mark).Count(l => l == "R3 reg=201 count=66") >= 3));
            Assert.Equal(paused, OnMain(() => remaining.Text));

            mark = Calibrator.ReceivedLines().Length;
            // The same command "9,4" resumes the train. It clears the pause bit and renames the
            // button back to "PAUSE".
            Tap(pause);
            Assert.True(Received(mark, "W16 reg=208 values=9,4"));
            Assert.True(WaitUntil(() => pause.Text == "PAUSE" && pause.IsEnabled));
            Assert.Equal(0, Calibrator.GetRegister(RegisterMap.GenFLAGS.Register) & GenPauseMask);

            mark = Calibrator.ReceivedLines().Length;
            Tap(stop);
            // Stop writes "0,0" to register 251, resets the count shown to "-----", enables Start
            // and zeroes the remaining count.
            Assert.True(Received(mark, "W16 reg=251 values=0,0"));
            Assert.True(WaitUntil(() => remaining.Text == "-----" && start.IsEnabled && !stop.IsEnabled));
            Assert.Equal(0, Calibrator.GetLong(RegisterMap.GenPulseCounterRemaining.Register));
        }

        [Fact]
        public void ANegativePulseTrainStartsLowAndRunsToItsEnd()
        {
            Calibrator.SetLong(RegisterMap.GenPulseCounterRemaining.Register, 0);
            GenerazionePulses page = OpenModel<GenerazionePulses>("PulseTrainNeg");
            Keys(page, "10✓");
            int mark = Calibrator.ReceivedLines().Length;
            Tap(Find<Button>(page, "btStart"));
            // A negative train starts with "9,2", where a positive one starts with "9,3".
            Assert.True(Received(mark, "W16 reg=208 values=9,2"));
            Assert.Equal(20, Calibrator.GetLong(RegisterMap.GenPulseCount.Register));
            Assert.True(WaitUntil(() => !page.FindByName<Button>("btStart").IsEnabled));
            // The train of 10 pulses ends by itself: the page returns to "-----" and enables Start
            // again, with no tap on Stop.
            Assert.True(WaitUntil(() => page.FindByName<Label>("lbRemaining").Text == "-----" && page.FindByName<Button>("btStart").IsEnabled));
            Assert.Equal(0, Calibrator.GetLong(RegisterMap.GenPulseCounterRemaining.Register));
        }

        [Fact]
        public void ThePulseParametersDialogEditsTimesAndLevelsWithinTheirLimits()
        {
            Calibrator.SetLong(RegisterMap.GenPulseCounterRemaining.Register, 0);
            GenerazionePulses page = OpenModel<GenerazionePulses>("PulseTrainPos");
            try
            {
                Tap(Find<ToolbarItem>(page, "tbOptions"));
                SetFreqPulseParams dialog = WaitForPage<SetFreqPulseParams>();
                Assert.True(OnMain(() => dialog.FindByName<StackLayout>("slTime").IsVisible));
                // The pulse model shows the time fields, whose defaults are 2 and 2, next to the
                // 13.5 V on level.
                Assert.Equal("2", OnMain(() => dialog.FindByName<Entry>("timeON").Text));
                Assert.Equal("2", OnMain(() => dialog.FindByName<Entry>("timeOFF").Text));
                Assert.Equal("13.500", OnMain(() => dialog.FindByName<Entry>("valueON").Text));
                Type(dialog.FindByName<Entry>("timeON"), "600");
                Type(dialog.FindByName<Entry>("timeOFF"), "0,1");
                Type(dialog.FindByName<Entry>("valueON"), "30");
                Type(dialog.FindByName<Entry>("valueOFF"), "-1");
                // Each entry is clamped as it is typed: 600 becomes 500, "0,1" becomes 0.5, 30
                // becomes 27 and -1 becomes 0.
                Assert.Equal("500", OnMain(() => dialog.FindByName<Entry>("timeON").Text));
                Assert.Equal("0.5", OnMain(() => dialog.FindByName<Entry>("timeOFF").Text));
                Assert.Equal("27", OnMain(() => dialog.FindByName<Entry>("valueON").Text));
                Assert.Equal("0", OnMain(() => dialog.FindByName<Entry>("valueOFF").Text));
                Tap(Find<Button>(dialog, "btOk"));
                WaitForPage<GenerazionePulses>();

                Keys(page, "100✓");
                int mark = Calibrator.ReceivedLines().Length;
                Tap(Find<Button>(page, "btStart"));
                Assert.True(Received(mark, "W16 reg=208 values=9,3"));
                // The times are written scaled by 1000, so 500 becomes 500000 and 0.5 becomes 500.
                // The levels are fractions of 27, so 27 becomes 1 and 0 stays 0.
                Assert.Equal(500000, Calibrator.GetLong(RegisterMap.GenPulseTimeON.Register));
                Assert.Equal(500, Calibrator.GetLong(RegisterMap.GenPulseTimeOFF.Register));
                Assert.Equal(1f, Calibrator.GetFloat(RegisterMap.GenPulseHi.Register));
                Assert.Equal(0f, Calibrator.GetFloat(RegisterMap.GenPulseLow.Register));

                // While a train runs the parameters cannot change.
                Assert.True(WaitUntil(() => !page.FindByName<Button>("btStart").IsEnabled));
                // Only the toasts shown after this count are checked, so older toasts cannot
                // match.
                int toasts = Session.Toast.Shown.Count;
                Tap(Find<ToolbarItem>(page, "tbOptions"));
                Assert.True(WaitUntil(() => Session.Toast.Shown.Skip(toasts).Contains("Option not available now")));
                // The options dialog must not open while the train runs. The page stays on screen
                // after the toast.
                Assert.IsType<GenerazionePulses>(MainThread.ShownPage);
                Tap(Find<Button>(page, "btStop"));
                Assert.True(WaitUntil(() => page.FindByName<Button>("btStart").IsEnabled));
            }
            finally
            {
                // Null resets the four stored pulse parameters of this model for later tests.
                Settings.Tick_ON("PulseTrainPos", null);
                Settings.Tick_OFF("PulseTrainPos", null);
                Settings.Value_ON("PulseTrainPos", null);
                Settings.Value_OFF("PulseTrainPos", null);
            }
        }

        [Fact]
        public void LeavingThePulsePageEndsItsPolling()
        {
            GenerazionePulses page = OpenModel<GenerazionePulses>("PulseTrainPos");
            Back();
            WaitForPage<Generazioni>();
            // The pause gives any read already sent by the pulse page time to arrive before the
            // mark is taken.
            System.Threading.Thread.Sleep(1000);
            int mark = Calibrator.ReceivedLines().Length;
            // The list's own polling of registers 103 and 175 must go on, but the pulse page's
            // 66-register read must stop once the page is left.
            Assert.True(Received(mark, "R3 reg=103 count=1"));
            Assert.True(Received(mark, "R3 reg=175 count=2"));
            Assert.DoesNotContain("R3 reg=201 count=66", LinesSince(mark));
        }

        // ---- the link goes silent ----

        /// <summary>
        /// The calibrator goes silent while a write (ON/OFF, a pulse train's start) waits in the
        /// queue, after the options dialog was opened and closed twice; the radio tells of the
        /// lost link only after 20 s.
        /// </summary>
        [Theory]
        [InlineData("VoltageLow", "btOnOff")]
        [InlineData("PulseTrainPos", "btStart")]
        public void ASilentLinkWithAQueuedWriteIsReportedOnceAfterTheDialogs(string id, string button)
        {
            Calibrator.SetLong(RegisterMap.GenPulseCounterRemaining.Register, 0);
            Page page = id == "VoltageLow" ? OpenModel<Generazione>(id) : (Page)OpenModel<GenerazionePulses>(id);
            // The button must be enabled before the dialogs are opened and the link is cut.
            Assert.True(WaitUntil(() => page.FindByName<Button>(button).IsEnabled));
            for (int i = 0; i < 2; i++)
            {
                Tap(Find<ToolbarItem>(page, "tbOptions"));
                Assert.True(WaitUntil(() => MainThread.ShownPage != page));
                Tap(Find<Button>(MainThread.ShownPage, "btCancel"));
                // Each round waits until the page is shown again and the waiter has gone, so the
                // next tap reaches the page and not an overlay.
                Assert.True(WaitUntil(() => MainThread.ShownPage == page && !Session.Waiter.IsShown));
            }
            int toasts = Session.Toast.Shown.Count;
            SilenceLink();
            Tap(Find<Button>(page, button));
            // The communication-error toast must come within 18 s of the tap, which is sooner than
            // the radio's 20 s report of the lost link.
            Assert.True(WaitUntil(() => Session.Toast.Shown.Skip(toasts).Any(t => t.StartsWith("Communication error")), 18000));
            WaitForPage<Home>(30000);
            // Assert.Single accepts exactly one communication-error toast after the fall back to
            // Home.
            Assert.Single(Session.Toast.Shown.Skip(toasts), t => t.StartsWith("Communication error"));
        }

        /// <summary>
        /// A generation page used earlier leaves nothing on the waiter: a later connection that
        /// never comes times out (15 s) with no communication error.
        /// </summary>
        [Fact]
        public void ALaterWaitersTimeoutReachesNoGenerationPageLeftBefore()
        {
            OpenModel<Generazione>("VoltageLow");
            Home home = Disconnect();
            // A scan left running is stopped first, so the tap below starts a new one.
            if (OnMain(() => Session.Radio.IsScanning))
                Tap(Find<Button>(home, "buttonScan"));
            Assert.True(WaitUntil(() => !Session.Radio.IsScanning));
            // NeverConnect makes the chosen device never connect. The finally block turns it off
            // again for later tests.
            Calibrator.NeverConnect = true;
            try
            {
                int toasts = Session.Toast.Shown.Count;
                Tap(Find<Button>(home, "buttonScan"));
                Assert.True(WaitUntil(() => Session.Radio.Devices.Count > 0));
                TapRow(Find<ListView>(home, "list"), 0);
                Assert.True(WaitUntil(() => Session.Waiter.IsShown));
                // The waiter must close by itself, with the device list emptied, within 30 s.
                Assert.True(WaitUntil(() => !Session.Waiter.IsShown && Session.Radio.Devices.Count == 0, 30000));
                // The timeout must raise no communication error from the generation page left
                // before the disconnect.
                Assert.DoesNotContain(Session.Toast.Shown.Skip(toasts), t => t.StartsWith("Communication error"));
            }
            finally
            {
                Calibrator.NeverConnect = false;
            }
        }

        [Fact]
        public void ConfirmingTheOptionsOfAnRtdKeepsItsRange()
        {
            Generazione page = OpenModel<Generazione>("Pt100_2W");
            Tap(Find<ToolbarItem>(page, "tbOptions"));
            Tap(Find<Button>(WaitForPage<SetAVGFilter>(), "btOk"));
            WaitForPage<Generazione>();
            // Confirming the options unchanged must keep the Pt100 range in °C rather than
            // resetting it.
            Assert.Equal("Pt100 2 wires -200..859 °C", Text(page, "lbRange"));
            // As the user, the test goes on once the page's waiter is gone.
            Assert.True(WaitUntil(() => !Session.Waiter.IsShown));
        }
    }
}

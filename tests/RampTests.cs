/*
 * UI tests of the ramp page for a passive-current and a load-cell generation, run against a
 * simulated calibrator. StoreRamp writes the calibrator's ramp registers directly, OpenRamp walks
 * from the device page to the ramp page, and each test then acts on the page and checks the
 * register values and the command lines the calibrator received. Times are in seconds and levels
 * in percent of the range, so the table's units come from the range shown on the page. Tests that
 * leave a ramp running or an out-of-range last index reset those registers in finally.
 */
using System;
using System.Linq;
using AndroidHost;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Generazioni;
using it.dratefen.calibrator.Pages.Rampe;
using Xamarin.Forms;
using Xunit;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    public class RampTests
    {
        /// <summary>
        /// The ID of the generation whose ramp most tests edit; its range is 0..24 mA.
        /// </summary>
        private const string Current = "GenerationPassiveCurrent";
        /// <summary>
        /// The two images the play button shows; PlayShows compares the file name.
        /// </summary>
        private const string Play = "ic_play_arrow_white.png";
        private const string Pause = "ic_pause_white.png";

        [Fact]
        public void OpeningFromAGenerationPageShowsRangeOutputStateAndTheRampInTheCalibrator()
        {
            // A repeating ramp of this generation runs. Point 0 holds 5 s, which the table shows
            // as 0; point 3 lies beyond the last index.
            StoreRamp(new[] { 5, 30, 60, 90 }, new[] { 0f, 50f, 100f, 25f }, 2, 1);
            // The action runs while the device page is shown, before the generations list opens.
            Ramp ramp = OpenRamp(Current, () => Calibrator.SetRegister(RegisterMap.Status.Register, 101));
            Calibrator.SetFloat(RegisterMap.GenCurrent.Register, 12.5f);
            try
            {
                Assert.Equal("Passive current 0..24 mA", Text(ramp, "lbRange"));
                Assert.Equal("Output (mA)", Text(ramp, "lbActualOutput"));
                Assert.True(WaitUntil(() => ramp.FindByName<Label>("lbOut").Text == "12.500"));
                // With last index 2, only rows 0..2 are filled. The levels 0, 50 and 100 % of
                // 0..24 mA show as 0, 12 and 24.
                Assert.Equal(new[] { "0", "30", "60", "", "", "", "", "", "", "" }, Column(ramp, 0));
                Assert.Equal(new[] { "0.000", "12.000", "24.000", "", "", "", "", "", "", "" }, Column(ramp, 1));
                Assert.True(WaitUntil(() => PlayShows(ramp, Pause)));
                Assert.True(OnMain(() => ramp.FindByName<Switch>("swRepeat").IsToggled));
            }
            finally
            {
                // Clearing the flags stops the repeating ramp so it does not carry into other
                // tests.
                Calibrator.SetRegister(RegisterMap.Ramp_Flags.Register, 0);
            }
        }

        [Fact]
        public void TypedPointsAreCleanedAndClampedAndSendWritesTheRampThatReadsBackTheSame()
        {
            StoreRamp(new[] { 0, 10 }, new[] { 0f, 100f }, 1);
            Ramp ramp = OpenRamp(Current);
            MyEntry[] e = Entries(ramp);

            TypeInto(e[3], "3,5");
            // While the entry has focus, the comma becomes a dot and the text is not yet
            // formatted.
            Assert.Equal("3.5", EntryText(e[3]));
            Leave(e[3]);
            // Leaving the entry formats the level with three decimals.
            Assert.Equal("3.500", EntryText(e[3]));
            TypeInto(e[2], "1,5");
            // In a time entry the comma is dropped instead, because times are whole seconds.
            Assert.Equal("15", EntryText(e[2]));
            Type(e[1], "2");
            Type(e[4], "4000");
            Type(e[5], "30");
            Type(e[6], "-5");
            Type(e[7], "-1");
            // The times are clamped to 0..3600 (4000 becomes 3600, -5 becomes 0) and the levels to
            // 0..24 mA (30 becomes 24, -1 becomes 0).
            Assert.Equal(new[] { "0", "15", "3600", "0" }, Column(ramp, 0).Take(4));
            Assert.Equal(new[] { "2.000", "3.500", "24.000", "0.000" }, Column(ramp, 1).Take(4));
            // Row 4 stays empty, so row 5 is not part of the ramp.
            Type(e[10], "10");
            Type(e[11], "5");

            int mark = Calibrator.ReceivedLines().Length;
            Tap(Find<Button>(ramp, "btSend"));
            // The wait ends when the send's final write has arrived and the waiting indicator is
            // hidden.
            Assert.True(WaitUntil(() => Calibrator.ReceivedLines().Skip(mark).Any(l => l.StartsWith("W16 reg=323 ")) && !Session.Waiter.IsShown));
            Assert.Equal(0, Calibrator.GetRegister(RegisterMap.Ramp_Type.Register));
            Assert.Equal(1f, Calibrator.GetFloat(RegisterMap.Ramp_Amplitude.Register));
            // Last index 3 means rows 0..3. Row 5 is left out because row 4 is empty.
            Assert.Equal(3, Calibrator.GetRegister(RegisterMap.Ramp_LastPointId.Register));
            Assert.Equal(new[] { 0, 15, 3600, 0 }, Enumerable.Range(0, 4).Select(PointTime));
            // Levels are stored as percent of 24 mA: 2 mA is 8.33 % and 3.5 mA is 14.58 %.
            Assert.Equal(new[] { 2 / 24f * 100, 3.5f / 24 * 100, 100f, 0f }, Enumerable.Range(0, 4).Select(PointLevel), new Near());

            foreach (MyEntry entry in e)
                OnMain(() => entry.Text = "");
            // The entries were all emptied above, so the values shown after reading come from the
            // calibrator and not from the typed text.
            Tap(Find<Button>(ramp, "btLoadFromDevice"));
            Assert.True(WaitUntil(() => Column(ramp, 0)[0] == "0" && !Session.Waiter.IsShown));
            Assert.Equal(new[] { "0", "15", "3600", "0", "", "", "", "", "", "" }, Column(ramp, 0));
            Assert.Equal(new[] { "2.000", "3.500", "24.000", "0.000", "", "", "", "", "", "" }, Column(ramp, 1));
        }

        [Fact]
        public void SaveAndLoadKeepARampAndItsRepeatModeInAPhoneSlotAndCancelDoesNothing()
        {
            StoreRamp(new[] { 0, 10 }, new[] { 0f, 100f }, 1);
            Ramp ramp = OpenRamp(Current);
            MyEntry[] e = Entries(ramp);
            Switch repeat = Find<Switch>(ramp, "swRepeat");
            Type(e[1], "4");
            Type(e[2], "20");
            Type(e[3], "8");
            Type(e[4], "40");
            Type(e[5], "12");
            Toggle(repeat, true);

            ChooseSlot(ramp, "btSave", "Ramp on phone 4");
            // The slot keeps only the filled rows: three points.
            Assert.Equal(new[] { 0, 20, 40 }, Settings.MultiRamp(Current, "Ramp on phone 4").Select(p => p.Time));
            Assert.Equal(new[] { 4f, 8f, 12f }, Settings.MultiRamp(Current, "Ramp on phone 4").Select(p => p.Level));
            Assert.True(Settings.RampRunModeLoop(false, Current, "Ramp on phone 4"));

            Type(e[3], "16");
            Type(e[4], "");
            Toggle(repeat, false);
            // A null slot leaves the action sheet unanswered, so saving stores nothing and the
            // slot keeps a level of 8 at point 1.
            ChooseSlot(ramp, "btSave", null);
            // The cancelled load leaves the edited table as it is.
            ChooseSlot(ramp, "btLoadFromFile", null);
            Assert.Equal(new[] { 8f }, Settings.MultiRamp(Current, "Ramp on phone 4").Skip(1).Take(1).Select(p => p.Level));
            Assert.Equal(new[] { "0", "20", "", "" }, Column(ramp, 0).Take(4));
            Assert.Equal(new[] { "4.000", "16.000", "12.000", "" }, Column(ramp, 1).Take(4));

            ChooseSlot(ramp, "btLoadFromFile", "Ramp on phone 4");
            Assert.True(WaitUntil(() => Column(ramp, 1)[1] == "8.000"));
            Assert.Equal(new[] { "0", "20", "40", "", "", "", "", "", "", "" }, Column(ramp, 0));
            Assert.Equal(new[] { "4.000", "8.000", "12.000", "", "", "", "", "", "", "" }, Column(ramp, 1));
            // Loading the slot also restores its repeat mode.
            Assert.True(OnMain(() => repeat.IsToggled));
        }

        [Fact]
        public void PlayAndStopSendPulseCommandsTheButtonFollowsTheCalibratorAndRepeatIsSentWhileRunning()
        {
            StoreRamp(new[] { 0, 10 }, new[] { 0f, 100f }, 1);
            Ramp ramp = OpenRamp(Current);
            Button play = Find<Button>(ramp, "btPlay");
            Switch repeat = Find<Switch>(ramp, "swRepeat");
            Assert.True(WaitUntil(() => PlayShows(ramp, Play)));
            int mark = Calibrator.ReceivedLines().Length;
            try
            {
                Tap(play);
                // The button stays disabled until the calibrator's state has been read back.
                Assert.False(OnMain(() => play.IsEnabled));
                Assert.True(WaitUntil(() => PlayShows(ramp, Pause)));
                // The simulated calibrator sets the flags register in answer to the play pulse.
                Assert.Equal(1, Calibrator.GetRegister(RegisterMap.Ramp_Flags.Register));
                Toggle(repeat, true);
                // While running, each repeat toggle sends one more pulse.
                Assert.True(WaitUntil(() => PulsesSince(mark).Length == 2));
                Assert.True(ReadAfterLastPulse(mark));
                Toggle(repeat, false);
                Assert.True(WaitUntil(() => PulsesSince(mark).Length == 3));
                Assert.True(ReadAfterLastPulse(mark));
                Tap(play);
                Assert.True(WaitUntil(() => PlayShows(ramp, Play)));
                Assert.Equal(0, Calibrator.GetRegister(RegisterMap.Ramp_Flags.Register));
                // While stopped, toggling repeat sends no pulse, so only five pulses appear in
                // all.
                Toggle(repeat, true);
                Tap(play);
                Assert.True(WaitUntil(() => PlayShows(ramp, Pause)));
                Assert.Equal(new[] { "9,10", "9,11", "9,10", "9,13", "9,11" }, PulsesSince(mark));
            }
            finally
            {
                Calibrator.SetRegister(RegisterMap.Ramp_Flags.Register, 0);
            }
        }

        [Fact]
        public void ALoadCellRampIsEditedInKilogramsAndKeptInTheCalibratorThroughMilliVoltPerVolt()
        {
            // M 2 and end scale 10 map 0..2 mV/V onto 0..10 Kg.
            Settings.LoadCell_EndScale("LoadCell", 10);
            Settings.LoadCell_M("LoadCell", 2);
            // 0, 1 and 2 mV/V as % of -0.2..2.4 mV/V.
            StoreRamp(new[] { 0, 10, 20 }, new[] { 0.2f / 2.6f * 100, 1.2f / 2.6f * 100, 2.2f / 2.6f * 100 }, 2);
            Ramp ramp = OpenRamp("LoadCell");
            // An output of 1 mV/V shows as 1 / 2 × 10 = 5 Kg.
            Calibrator.SetFloat(RegisterMap.GenLoadCell.Register, 1f);
            Assert.Equal("Load cell 0..10 Kg", Text(ramp, "lbRange"));
            Assert.True(WaitUntil(() => ramp.FindByName<Label>("lbOut").Text == "5.000"));
            Assert.Equal(new[] { "0.000", "5.000", "10.000", "" }, Column(ramp, 1).Take(4));

            MyEntry[] e = Entries(ramp);
            Type(e[3], "2.5");
            // Row 2's 12 Kg is clamped to 10 Kg, that is 2 mV/V, which leaves its level unchanged.
            Type(e[5], "12");
            int mark = Calibrator.ReceivedLines().Length;
            Tap(Find<Button>(ramp, "btSend"));
            Assert.True(WaitUntil(() => Calibrator.ReceivedLines().Skip(mark).Any(l => l.StartsWith("W16 reg=319 ")) && !Session.Waiter.IsShown));
            // 2.5 Kg is 0.5 mV/V, stored as (0.5 + 0.2) / 2.6 × 100 %.
            Assert.Equal(new[] { 0.2f / 2.6f * 100, 0.7f / 2.6f * 100, 2.2f / 2.6f * 100 }, Enumerable.Range(0, 3).Select(PointLevel), new Near());
        }

        /// <summary>
        /// Writes a ramp into the calibrator as its firmware keeps it: last point index, flags,
        /// then each point as a time in s and a level in % of the range.
        /// </summary>
        private static void StoreRamp(int[] times, float[] levels, int lastIndex, ushort flags = 0)
        {
            // The index is cast to ushort because the register holds one 16-bit value.
            Calibrator.SetRegister(RegisterMap.Ramp_LastPointId.Register, (ushort)lastIndex);
            Calibrator.SetRegister(RegisterMap.Ramp_Flags.Register, flags);
            for (int i = 0; i < times.Length; i++)
            {
                // Each point takes four registers: the time as a long at the point's start, and
                // the level as a float two registers later.
                Calibrator.SetLong(RegisterMap.Ramp_FirstPoint.Register + i * 4, times[i]);
                Calibrator.SetFloat(RegisterMap.Ramp_FirstPoint.Register + i * 4 + 2, levels[i]);
            }
        }

        private static int PointTime(int i)
        {
            // Reads a point's time from the layout StoreRamp writes.
            return Calibrator.GetLong(RegisterMap.Ramp_FirstPoint.Register + i * 4);
        }

        private static float PointLevel(int i)
        {
            // Reads a point's level from the layout StoreRamp writes.
            return Calibrator.GetFloat(RegisterMap.Ramp_FirstPoint.Register + i * 4 + 2);
        }

        /// <summary>
        /// Device page, its generations frame, the item in the list, then the Ramp button of the
        /// running generation page; returns when the ramp page has read the calibrator's ramp.
        /// </summary>
        private static Ramp OpenRamp(string id, Action onDevicePage = null)
        {
            HomeDevice device = ConnectToDevicePage();
            onDevicePage?.Invoke();
            // The tap goes to the label's parent, the frame that opens the generations list.
            Tap(OnMain(() => (View)device.FindByName<Label>("lbG").Parent));
            Generazioni list = WaitForPage<Generazioni>();
            ExtendedListView eList = Find<ExtendedListView>(list, "eList");
#pragma warning disable CS0612
            // Groups are flattened to find the item by ID; First throws if no item has that ID.
            OnMain(() => eList.NotifyItemSelected(eList.Items.SelectMany(g => g).First(m => m.ID == id)));
#pragma warning restore CS0612
            Generazione generation = WaitForPage<Generazione>();
            // The ramp button is tapped only once the generation page is polling the calibrator.
            Assert.True(WaitUntil(() => generation.polling != null && generation.polling.IsPolling));
            int mark = Calibrator.ReceivedLines().Length;
            Tap(Find<Button>(generation, "btRamp"));
            Ramp ramp = WaitForPage<Ramp>();
            // The page has the calibrator's ramp once a read follows the points' read and the
            // main thread has run what that read posted.
            Assert.True(WaitUntil(() => Calibrator.ReceivedLines().Skip(mark).SkipWhile(l => l != "R3 reg=311 count=40").Count() > 1));
            // Every ramp stored by these tests starts at a point whose time shows as 0, so "0" in
            // the first row means the read has been shown.
            Assert.True(WaitUntil(() => Column(ramp, 0)[0] == "0" && !Session.Waiter.IsShown));
            return ramp;
        }

        /// <summary>
        /// Taps the button and answers the action sheet with the slot (null: cancel); returns
        /// once the page has had the answer.
        /// </summary>
        private static void ChooseSlot(Ramp ramp, string button, string slot)
        {
            int mark = Screen.Lines.Length;
            // Only a named slot is queued as an answer. With none queued, the sheet ends as
            // cancelled.
            if (slot != null)
                lock (Phone.ActionSheetAnswers)
                    Phone.ActionSheetAnswers.Enqueue(slot);
            Tap(Find<Button>(ramp, button));
            // The wait ends when a new action-sheet line appears on the screen log.
            Assert.True(WaitUntil(() => Screen.Lines.Skip(mark).Any(l => l.StartsWith("ACTIONSHEET Choose a ramp: Ramp on phone 1, "))));
            // The two empty main-thread calls let the page handle the answer, and anything that
            // handling posted, before the caller reads the table.
            OnMain(() => { });
            OnMain(() => { });
        }

        /// <summary>
        /// Waits until the page has read the calibrator after the last pulse command, as a user's
        /// next tap comes after the page has taken the answer.
        /// </summary>
        private static bool ReadAfterLastPulse(int mark)
        {
            return WaitUntil(() =>
            {
                string[] lines = Calibrator.ReceivedLines().Skip(mark).ToArray();
                // If no pulse is found, last is -1 and every line since the mark is searched.
                int last = Array.FindLastIndex(lines, l => l.StartsWith("W16 reg=208 values=9,"));
                return lines.Skip(last + 1).Contains("R3 reg=297 count=1");
            });
        }

        private static string[] PulsesSince(int mark)
        {
            // Only the values after the prefix are kept, such as "9,10".
            return Calibrator.ReceivedLines().Skip(mark).Where(l => l.StartsWith("W16 reg=208 values=9,")).Select(l => l.Substring("W16 reg=208 values=".Length)).ToArray();
        }

        private static bool PlayShows(Ramp ramp, string image)
        {
            Button play = ramp.FindByName<Button>("btPlay");
            // The button must be enabled. An image source that is not a file image gives null and
            // so false.
            return play.IsEnabled && (play.ImageSource as FileImageSource)?.File == image;
        }

        private static MyEntry[] Entries(Ramp ramp)
        {
            // The grid's entries come in row order, each time entry followed by its level entry.
            return OnMain(() => ramp.FindByName<Grid>("grdTable").Children.OfType<MyEntry>().ToArray());
        }

        /// <summary>
        /// Column 0: the times, column 1: the levels, as the table shows them.
        /// </summary>
        private static string[] Column(Ramp ramp, int column)
        {
            // Even positions are times and odd positions are levels, which gives ten values per
            // column.
            return Entries(ramp).Where((e, i) => i % 2 == column).Select(EntryText).ToArray();
        }

        private static string EntryText(Entry entry)
        {
            // An entry with no text reads as "" so columns compare as plain strings.
            return OnMain(() => entry.Text ?? "");
        }

        /// <summary>
        /// The user taps the entry and types the text.
        /// </summary>
        private static void TypeInto(Entry entry, string text)
        {
            OnMain(() =>
            {
                // Focus is set through the property key, as the platform does, so the page treats
                // the typing as still in progress.
                entry.SetValue(VisualElement.IsFocusedPropertyKey, true);
                entry.Text = text;
            });
        }

        /// <summary>
        /// The entry loses the focus, as the platform reports it.
        /// </summary>
        private static void Leave(Entry entry)
        {
            OnMain(() => entry.SetValue(VisualElement.IsFocusedPropertyKey, false));
        }

        /// <summary>
        /// Compares stored levels, which pass through float arithmetic, within 0.001.
        /// </summary>
        private class Near : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b)
            {
                return Math.Abs(a - b) < 0.001f;
            }

            public int GetHashCode(float f)
            {
                // A constant hash keeps values that compare equal from ever getting different
                // hashes.
                return 0;
            }
        }

        [Fact]
        public void ALastPointIndexBeyondTheTenPointsShowsTheTenAndTheOutputGoesOn()
        {
            // Ten points with times 0..90 and a last index of 12.
            StoreRamp(Enumerable.Range(0, 10).Select(i => i * 10).ToArray(), Enumerable.Range(0, 10).Select(i => i * 10f).ToArray(), 12);
            try
            {
                Ramp ramp = OpenRamp(Current);
                // Only ten rows are shown even though the last index is past them.
                Assert.Equal(Enumerable.Range(0, 10).Select(i => (i * 10).ToString()), Column(ramp, 0));
                Calibrator.SetFloat(RegisterMap.GenCurrent.Register, 6f);
                Assert.True(WaitUntil(() => ramp.FindByName<Label>("lbOut").Text == "6.000"));
            }
            finally
            {
                // Resetting the index keeps the out-of-range value from reaching other tests.
                Calibrator.SetRegister(RegisterMap.Ramp_LastPointId.Register, 0);
            }
        }
    }
}

/*
 * Builds a modal options page whose fields depend on the calibration item: an averaging filter, a
 * trigger level, a pulse divisor, a hand-set cold junction, load cell values and, for generations,
 * five level entries. The constructor fills the visible fields from the caller's
 * SetFilter_Callback and from Settings. Entry handlers turn commas into dots and clamp values, so
 * every number can be parsed in the invariant culture. OK saves the load cell, unit and level
 * values to Settings and sends a filled callback on "avgFilterSet". Cancel and the back button
 * send an empty one, and all three close the page.
 */
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Models.ScaleRtd;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetAVGFilter : ContentPage
    {
        /// <summary>
        /// Message for "avgFilterSet". A null value means the page did not set that field, and
        /// Cancelled defaults to true, so a bare instance reports a cancel.
        /// </summary>
        public class SetFilter_Callback
        {
            public int? PulseDivisorValue { get; set; } = null;
            public int? AvgFilterValue { get; set; } = null;
            public float? TriggerLevelValue { get; set; } = null;

            public bool? Must_Read_CJ { get; set; } = null;
            public float? LastRead_mvCJ { get; set; }
            public float? LastRead_Celsius_CJ { get; set; }

            public bool Cancelled { get; set; } = true;
        }

        /// <summary>
        /// Filter value is the label's index plus one, so "250ms" is 1 and "8s" is 6.
        /// </summary>
        public static string[] filterLabels = { "250ms", "500ms", "1s", "2s", "4s", "8s" };

        double m, q, es;
        CalibrateModel Item { get; set; }

        bool IsPulse { get; set; }
        bool IsLoadCell { get; set; }

        bool IsFreq { get; set; }
        string um;

        /// <summary>
        /// callback carries the values in use on the caller's page; it is null for the options of
        /// a generation, which has neither filter nor cold junction here.
        /// </summary>
        public SetAVGFilter(SetFilter_Callback callback, CalibrateModel item)
        {
            InitializeComponent();
            Item = item;
            IsPulse = item.ID == PULSE_TRAIN_POS || item.ID == PULSE_TRAIN_NEG;
            IsLoadCell = item.ID == LOAD_CELL;
            IsFreq = item.ID == FREQUENCY;
            um = item.UM1;
            m = Settings.LoadCell_M(2, item.ID);
            q = Settings.LoadCell_Q(0, item.ID);
            es = Settings.LoadCell_EndScale(10, item.ID);

            // Filter, trigger level and pulse divisor are measure settings: the averaging filter
            // for every measure but the pulse trains, the trigger level for the digital inputs.
            picker.ItemsSource = filterLabels;
            picker.IsVisible = item.IsMeasure && !IsPulse;
            slTriggerLevel.IsVisible = item.IsMeasure && (IsPulse || IsFreq);
            slPulseDivisor.IsVisible = item.IsMeasure && IsPulse;
            if (item.IsMeasure)
            {
                // Reverse of the mapping in BtOk_Click: a value of 3 selects index 2, "1s", and a
                // missing value selects "250ms".
                picker.SelectedIndex = callback.AvgFilterValue.HasValue ? callback.AvgFilterValue.Value - 1 : 0;
                // The entries of hidden fields stay empty, so OK sends nothing for them.
                if (slTriggerLevel.IsVisible && callback.TriggerLevelValue.HasValue)
                    etTriggerLevel.Text = string.Format(CultureInfo.InvariantCulture, "{0}", callback.TriggerLevelValue.Value);
                if (IsPulse && callback.PulseDivisorValue.HasValue)
                    etPulseDivisor.Text = string.Format(CultureInfo.InvariantCulture, "{0}", callback.PulseDivisorValue.Value);
            }

            // The switch on means a cold junction set by hand; the last reading, already in the
            // user's temperature unit, is the placeholder that OK falls back to.
            grdSetCJ.IsVisible = item.HasCJ && callback != null;
            if (grdSetCJ.IsVisible)
            {
                // Only an explicit false turns the switch on. Null or true leave it off.
                swCJ.IsToggled = callback.Must_Read_CJ == false;
                if (callback.LastRead_Celsius_CJ.HasValue)
                    eCJ.Placeholder = string.Format(CultureInfo.InvariantCulture, "{0:0.0}", callback.LastRead_Celsius_CJ.Value);
            }

            // The custom unit entry starts empty: OK keeps the stored unit unless one is typed.
            grdLoadCell.IsVisible = IsLoadCell;
            if (IsLoadCell)
            {
                lbLC_UM.Text = um;
                etLC_M.Text = string.Format(CultureInfo.InvariantCulture, "{0}", m);
                etLC_ES.Text = string.Format(CultureInfo.InvariantCulture, "{0}", es);
            }

            if (item.IsGenerate)
                InitBtLevel();
        }

        /// <summary>
        /// Each level entry shows its stored level as a percentage with up to two decimals, so
        /// 0.255 appears as 25.5. Generazione.GetBtDefaultLevel supplies the entry's default, and
        /// ClassId tells the entries apart. The texts stay empty, so OK saves only levels the user
        /// types.
        /// </summary>
        private void InitBtLevel()
        {
            grdBTLevel.IsVisible = true;
            foreach (MyEntry e in new MyEntry[] { etBt1, etBt2, etBt3, etBt4, etBt5 })
            {
                e.Placeholder = string.Format(CultureInfo.InvariantCulture, "{0:0.##}", Settings.BtLevel(Pages.Generazioni.Generazione.GetBtDefaultLevel(e), Item.ID, e.ClassId)*100 );
            }
        }

        /// <summary>
        /// Replacing the comma rewrites Text and runs this handler again, which then finds no
        /// comma. The value is held between 0 and 12, so "12,5" ends up as "12".
        /// </summary>
        private void EtTriggerLevel_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            if (entry.Text.Length > 0)
            {
                entry.Text = entry.Text.Replace(',', '.');
            }


            if (float.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
            {
                if (val < 0) etTriggerLevel.Text = "0";
                if (val > 12) etTriggerLevel.Text = "12";
            }
        }

        /// <summary>
        /// Same pattern for the divisor, held between 1 and 999999.
        /// </summary>
        private void EtPulseDivisor_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            if (entry.Text.Length > 0)
            {
                entry.Text = entry.Text.Replace(',', '.');
            }

            if (int.TryParse(entry.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out int val))
            {
                if (val < 1) etPulseDivisor.Text = "1";
                if (val > 999999) etPulseDivisor.Text = "999999";
            }

        }

        private void EtLC_UM_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (etLC_UM.Text.Length > 0)
            {
                lbLC_UM.Text = etLC_UM.Text;
            }
            else
            {
                lbLC_UM.Text = um;
            }
        }

        /// <summary>
        /// Keeps m and es in step with the entries after the comma swap. Only EtLC_M_Unfocused
        /// reads m, and OK saves the entry texts instead.
        /// </summary>
        private void EtLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;
            if (entry.Text.Length == 0) return;
            entry.Text = entry.Text.Replace(',', '.');

            if (!double.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
            {
                return;
            }

            if (sender == etLC_M)
            {
                if (val == 0) return;
                m = val;
            }

            if (sender == etLC_ES)
            {
                es = val;
            }
        }

        private void EtLC_M_Unfocused(object sender, FocusEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;

            // A value above 2.4 is cut to 2.4 in both m and the entry.
            if (m > 2.4)
            {
                m = 2.4;
                entry.Text = String.Format(CultureInfo.InvariantCulture, "{0}", 2.4);
            }

            if (m <= 0)
            {
                m = 1;
                entry.Text = String.Format(CultureInfo.InvariantCulture, "{0}", 0.1);
            }
        }

        /// <summary>
        /// Any non-empty text turns the manual cold junction switch on. Emptying the entry returns
        /// early and leaves the switch as it is.
        /// </summary>
        private void ECJ_TextChanged(object sender, TextChangedEventArgs e)
        {

            MyEntry entry = (MyEntry)sender;
            if (entry.Text.Length == 0) return;
            entry.Text = entry.Text.Replace(',', '.');

            swCJ.IsToggled = eCJ.Text.Length > 0;

        }

        /// <summary>
        /// Levels are percentages held between 0 and 100.
        /// </summary>
        private void EtBtLevel_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            if (entry.Text.Length > 0)
            {
                entry.Text = entry.Text.Replace(',', '.');
            }

            if (float.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
            {
                if (val > 100) entry.Text = "100";
                if (val < 0) entry.Text = "0";

            }
        }

        /// <summary>
        /// Hidden fields keep empty entries, so their parses fail and the matching callback values
        /// stay null.
        /// </summary>
        public void BtOk_Click(object sender, EventArgs e)
        {
            SetFilter_Callback callback = new SetFilter_Callback { Cancelled = false };

            if (int.TryParse(etPulseDivisor.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out int val))
            {
                callback.PulseDivisorValue = val;
            }

            if (float.TryParse(etTriggerLevel.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float valf))
            {
                callback.TriggerLevelValue = valf;
            }


            if (!IsPulse)
            {
                // Index plus one: "2s" at index 3 gives 4.
                callback.AvgFilterValue = (picker.SelectedIndex + 1);
            }

            // The load cell entries are filled only for a load cell item, so for other items these
            // parses find no text and nothing is saved.
            if (etLC_UM.Text != null && etLC_UM.Text.Length > 0)
            {
                Settings.CustomUM(etLC_UM.Text, Settings.UM_TYPE.UM1, Item.ID);
            }

            if (double.TryParse(etLC_M.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double valv))
            {
                Settings.LoadCell_M(Item.ID, valv);
            }

            if (double.TryParse(etLC_ES.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out valv))
            {
                Settings.LoadCell_EndScale(Item.ID, valv);
            }

            if (grdSetCJ.IsVisible)
            {
                // Switch off means the cold junction must be read. Switch on sends the manual
                // value.
                callback.Must_Read_CJ = !swCJ.IsToggled;
                if (swCJ.IsToggled)
                {
                    // The manual value comes from the typed text, then from the placeholder
                    // holding the last reading, then falls back to 0.
                    bool parse = float.TryParse(eCJ.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float CJ);
                    if (!parse) parse = float.TryParse(eCJ.Placeholder, NumberStyles.Float, CultureInfo.InvariantCulture, out CJ);
                    if (!parse) CJ = 0;
                             
                    float mvCJ = ColdJunctionConvert.CelsiusToMillivolt(Item.ID, CJ);

                    callback.LastRead_mvCJ = mvCJ;
                    // The entry is in the user's temperature unit, and only Celsius is passed
                    // through unchanged. For any other unit the value goes through
                    // TemperatureConverter.FromFahrenheit to get Celsius.
                    callback.LastRead_Celsius_CJ = Settings.UnitOfTemp() == Settings.UnitOfTemperature.CELSIUS ? CJ : TemperatureConverter.FromFahrenheit(CJ);
                }
            }

            foreach (MyEntry entry in new MyEntry[] { etBt1, etBt2, etBt3, etBt4, etBt5 })
            {
                if (float.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float level))
                {
                    // Percent to fraction, the inverse of InitBtLevel: 25 is stored as 0.25.
                    level /= 100;
                    Settings.BtLevel(Item.ID, entry.ClassId, level);
                }
            }

            MessagingCenter.Send(callback, "avgFilterSet");
            Navigation.PopModalAsync();
        }

        public void BtCancel_Click(object sender, EventArgs e)
        {
            // A new callback has Cancelled true and every value null.
            MessagingCenter.Send(new SetFilter_Callback(), "avgFilterSet");
            Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            BtCancel_Click(btCancel, new EventArgs());
            // Returning true stops the default back navigation, because the cancel handler pops
            // the page itself.
            return true;
        }
    }
}

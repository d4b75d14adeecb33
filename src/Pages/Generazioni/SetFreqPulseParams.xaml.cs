/*
 * Edits the on and off times and levels of a pulse output in a modal page. The constructor
 * converts the incoming SFPP_Callback values into seconds and volts for the entries, and the
 * entries clamp and normalize what the user types. OK converts the entries back and sends a new
 * SFPP_Callback through MessagingCenter under the key "FrequencySet" before closing the page.
 * Cancel and the back button send one with Cancelled set and the other fields left at zero.
 */
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Globalization;

namespace it.dratefen.calibrator.Pages.Generazioni
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetFreqPulseParams : ContentPage
    {

        /// <summary>
        /// Carries values both ways: the caller fills one to seed the editor, and the page sends a
        /// new one back.
        /// </summary>
        public class SFPP_Callback
        {
            public long TickOn { get; set; }
            public long TickOff { get; set; }
            public float ValueOn { get; set; }
            public float ValueOff { get; set; }
            public bool Cancelled { get; set; }
        }

        public CalibrateModel Item { get; set; }

        /// <summary>
        /// When true, the time entries are hidden but OK still reads them, so incoming times go
        /// back unchanged; for example, 1500 ticks becomes "1.5" and then 1500 again.
        /// </summary>
        public bool IsFreq => Item.ID == "Frequency";

        // The pulse-train time registers count milliseconds, and the levels are fractions of the
        // output's 27 V full scale.
        private float tickBySec = 1000f;
        private float outVolt = 27f;

        public SetFreqPulseParams(CalibrateModel item, SFPP_Callback callback)
        {
            InitializeComponent();
            Item = item;
            lbTimeON.Text = string.Format("{0} ON (s)", I18n.get("EditorPoint_Time"));
            lbTimeOFF.Text = string.Format("{0} OFF (s)", I18n.get("EditorPoint_Time"));
            lbValueON.Text = string.Format("{0} ON (V)", I18n.get("EditorPoint_Value"));
            lbValueOFF.Text = string.Format("{0} OFF (V)", I18n.get("EditorPoint_Value"));
            timeON.Text = GetStringNumTick(callback.TickOn);
            timeOFF.Text = GetStringNumTick(callback.TickOff);
            valueON.Text = GetStringVolt(callback.ValueOn);
            valueOFF.Text = GetStringVolt(callback.ValueOff);
            // The frequency sets its own times, so only the levels are edited.
            slTime.IsVisible = !IsFreq;
        }

        /// <summary>
        /// Clamps when an entry loses focus: levels to 0 through outVolt and times to 0.5 through
        /// 500 s. For example, "600" in a time entry becomes "500". Text that does not parse is
        /// left as it is.
        /// </summary>
        private void MyEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
                return;

            var myEntry = (Entry)sender;

            var isValue = sender == valueOFF || sender == valueON;

            var min = isValue ? 0f : 0.5f;
            var max = isValue ? outVolt : 500f;

            float val;
            if (float.TryParse(myEntry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                if (val > max)
                    myEntry.Text = string.Format(CultureInfo.InvariantCulture, "{0}", max);

                if (val < min)
                    myEntry.Text = string.Format(CultureInfo.InvariantCulture, "{0}", min);
            }
        }

        /// <summary>
        /// Turns a decimal comma into a point so the invariant-culture parsing elsewhere accepts
        /// input such as "1,5".
        /// </summary>
        private void MyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var myEntry = (Entry)sender;
            myEntry.Text = myEntry.Text.Replace(',', '.');
        }

        private void BtOk_Clicked(object sender, EventArgs e)
        {
            var callback = new SFPP_Callback() { Cancelled = false, TickOn = GetNumTick(timeON), TickOff = GetNumTick(timeOFF), ValueOn = GetVolt(valueON), ValueOff = GetVolt(valueOFF) };
            MessagingCenter.Send(callback, "FrequencySet");
            Navigation.PopModalAsync();
        }

        private void BtCancel_Clicked(object sender, EventArgs e)
        {
            var callback = new SFPP_Callback() { Cancelled = true };
            MessagingCenter.Send(callback, "FrequencySet");
            Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            BtCancel_Clicked(btCancel, new EventArgs());
            return true;
        }

        private string GetStringNumTick(float numTick)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", numTick / tickBySec);
        }

        /// <summary>
        /// Text that does not parse gives 1 tick; otherwise the seconds are rounded to whole ticks,
        /// so "2.25" gives 2250.
        /// </summary>
        private long GetNumTick(Entry entry)
        {
            long result = 1;

            float value;
            var areNumber = float.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if (areNumber)
                result = (long)Math.Round(value * tickBySec);

            return result;
        }

        /// <summary>
        /// Shown with three decimals, so a fraction of 0.5 reads "13.500" and anything finer than a
        /// millivolt is lost on the way back.
        /// </summary>
        private string GetStringVolt(float percentage)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", percentage * outVolt);
        }

        /// <summary>
        /// A failed parse leaves value at 0, so an empty entry sends a level of 0; "13.5" gives
        /// 0.5.
        /// </summary>
        private float GetVolt(Entry entry)
        {
            var result = float.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);

            if(result)
                value /= outVolt;

            return value;
        }

    }

}

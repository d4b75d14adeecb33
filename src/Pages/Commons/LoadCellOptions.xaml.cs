/*
 * Edits a calibration item's load cell values in a modal page: the divisor m, the end scale es and
 * a custom unit, loaded from Settings. Opened with a last reading, it also previews that reading
 * times es / m as a tare value, which the tare button stores at once as q. OK saves the entries to
 * Settings, and both OK and Cancel send a LoadCellOptionsCallback on "genOptions" before closing.
 */
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadCellOptions : ContentPage
    {
        /// <summary>
        /// Message object for "genOptions"; the receiver reads Cancel, true on cancel and back.
        /// </summary>
        public class LoadCellOptionsCallback
        {
            public bool Cancel = false;
        }

        CalibrateModel item;

        /// <summary>
        /// Starts true. Only the constructor without a reading clears it, and it must do so before
        /// Init, which reads it to show or hide the tare controls.
        /// </summary>
        bool IsMeasure = true;

        double lastRead;

        double m, q, es;

        public LoadCellOptions(CalibrateModel item)
        {
            this.item = item;
            IsMeasure = false;
            Init();
        }

        public LoadCellOptions(CalibrateModel item, double lastRead)
        {
            this.item = item;
            this.lastRead = lastRead;
            Init();
        }

        /// <summary>
        /// Builds the view and fills it with the stored sensitivity, end scale and unit; setting
        /// the entries runs their TextChanged handlers, which take m and es from them.
        /// </summary>
        private void Init()
        {
            InitializeComponent();
            m = Settings.LoadCell_M(2, item.ID);
            es = Settings.LoadCell_EndScale(10, item.ID);
            um = item.UM1;

            btTare.IsVisible = lbTare.IsVisible = IsMeasure;

            etLC_M.Text = String.Format("{0}", m);
            etLC_ES.Text = String.Format("{0}", es);
            etLC_UM.Text = item.UM1;
        }

        private void EtLC_M_Unfocused(object sender, FocusEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;

            // A value above 2.4, such as 3, is cut to 2.4 in both m and the entry. Writing the
            // entry runs EtLC_TextChanged again with the new text.
            if (m > 2.4)
            {
                m = 2.4;
                entry.Text = String.Format("{0}", 2.4);
            }
            
            if (m <= 0)
            {
                m = 1;
                entry.Text = String.Format("{0}", 0.1);
            }
        }
        
        /// <summary>
        /// Shared by the m and es entries. Empty or unparsable text, read in the current culture,
        /// leaves both values unchanged, and a zero for m is dropped.
        /// </summary>
        private void EtLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            MyEntry entry = (MyEntry)sender;
            if (entry.Text.Length == 0) return;

            if (!Double.TryParse(entry.Text, out double val)) return;

            if(sender == etLC_M)
            {
                if (val == 0) return;
                m = val;
            }

            if (sender == etLC_ES)
            {
                es = val;
            }

            // Any accepted edit re-enables the tare button and refreshes the preview. For example,
            // lastRead 1.234, es 10, m 2 and two decimals give 6.17. A negative decimal count
            // rounds to whole numbers.
            if (IsMeasure)
            {
                btTare.IsEnabled = true;

                lbTare.Text = String.Format("{0} ({1})", Math.Round(lastRead * es / m, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1), lbLC_UM.Text);
            }
        }

        /// <summary>
        /// Fallback unit shown when the custom-unit entry is empty: the stored unit, taken in Init.
        /// </summary>
        string um = "";
        /// <summary>
        /// The unit label follows the entry and falls back to the stored unit when the entry is
        /// emptied. The tare preview is rebuilt with the same unit.
        /// </summary>
        private void EtLC_UM_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(etLC_UM.Text.Length > 0)
            {
                lbLC_UM.Text = etLC_UM.Text;

                if (IsMeasure)
                {
                    lbTare.Text = String.Format("{0} ({1})", Math.Round(lastRead * es / m, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1), etLC_UM.Text);
                }
                
            } else
            {
                lbLC_UM.Text = um;

                if (IsMeasure)
                {
                    lbTare.Text = String.Format("{0} ({1})", Math.Round(lastRead * es / m, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1), um);
                }

            }

        }

        /// <summary>
        /// Saves the rounded value to Settings right away, so Cancel does not undo it. The button
        /// stays disabled until an entry edit enables it again.
        /// </summary>
        private void BtTare_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            q = Math.Round(lastRead * es / m, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1);
            Settings.LoadCell_Q(item.ID, q);
        }

        private void BtCancel_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(new LoadCellOptionsCallback { Cancel = true }, "genOptions");
            Navigation.PopModalAsync();
        }

        private void BtOK_Clicked(object sender, EventArgs e)
        {

            // Only a typed unit and entries that parse are saved. The fields m and es are not read
            // here.
            if (etLC_UM.Text != null && etLC_UM.Text.Length > 0)
            {
                Settings.CustomUM(etLC_UM.Text, Settings.UM_TYPE.UM1, item.ID);
            }

            if (double.TryParse(etLC_M.Text, out double val))
            {
                Settings.LoadCell_M(item.ID, val);
            }

            if (double.TryParse(etLC_ES.Text, out val))
            {
                Settings.LoadCell_EndScale(item.ID, val);
            }

            MessagingCenter.Send(new LoadCellOptionsCallback(), "genOptions");
            Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            BtCancel_Clicked(btCancel, new EventArgs());
            // Returning true stops the default back navigation, because the cancel handler already
            // pops the page.
            return true;
        }
    }
}

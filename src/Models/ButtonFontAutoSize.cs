/*
 * Rescales a button's font whenever its size changes, so the text roughly fills the button's area.
 */
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models
{
    public class ButtonFontAutoSize : Button
    {
        public ButtonFontAutoSize()
        {
            SizeChanged += ButtonFontAutoSize_SizeChanged;
        }

        private void ButtonFontAutoSize_SizeChanged(object sender, System.EventArgs e)
        {
            if (Width > 0 && Height > 0 && Text != null && Text.Length > 0)
            {
                SetFontSize();
            }
        }

        private void SetFontSize()
        {
            // A 120×48 button showing "OK": sqrt(5760 / 2.4) ≈ 49.
            FontSize = System.Math.Sqrt(Width * Height / (Text.Length * 1.2 * 1));
        }
    }
}

using System;
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models
{
    /// <summary>
    /// etichetta dimensione variabile
    /// </summary>
	public class LabelFontAutoSize :  Label
	{
        /// <summary>
        /// numero massimo di caratteri nella label
        /// </summary>
		public int NumMaxChar { get; set; } = 10;


        /// <summary>
        /// Inizializza un oggetto della classe LabelFontAutoSize
        /// </summary>
		public LabelFontAutoSize()
		{
            // The font is recomputed whenever the label is resized, so text keeps to its area.
            this.SizeChanged += LabelFontAutoSize_SizeChanged;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalTextAlignment = TextAlignment.Center;
		}

        void LabelFontAutoSize_SizeChanged(object sender, EventArgs e)
        {
            // This skips layout passes before the label has a real size, when Width and Height are
            // still 0 or -1.
            if (Width > 0 & Height > 0)
            {
                SetFontSize();
            }
        }
		/// <summary>
		/// Sets the size of the font.
		/// </summary>
		void SetFontSize()
		{
            // The size is about the square root of the area per character, assuming a character
            // takes 1.2 × 0.5 of the font size squared. For example, 200 × 50 with NumMaxChar 10
            // gives sqrt(10000 / 6), about 40.8.
            FontSize = Math.Sqrt(Width * Height / (NumMaxChar * 1.2 * 0.5));
		}
	}
}

/*
 * Shows a bounded double as a sign label followed by swipeable digits, with decimal-point labels
 * between them, and lets the user change it digit by digit. Each digit holds its place value in
 * Exponent. When a digit reports a swipe past its threshold, that place value is added or
 * subtracted, the result is clamped to Min..Max and OnValueChanged fires. UpdateDisplay clamps the
 * stored value, shows the sign and splits the absolute value into per-digit integers. Changing
 * NumCifre rebuilds every child and its event wiring.
 */
using System;
using Xamarin.Forms;
using static System.Math;

namespace it.dratefen.calibrator.Models {
    public class SwipeNumbers : StackLayout {
        // Number of digits
        private int numCifre = 5;
        public int NumCifre {
            get { return numCifre; }
            set {
                numCifre = value;
                // Rebuilding replaces the digit and dot arrays, so exponents and dot position are
                // set again and the value is spread over the new digit count.
                InitChildren();
                SetDecimalPoint();
                UpdateDisplay();
            }
        }

        // Number of decimal digit
        private int numDecimal = 2;
        public int NumDecimal {
            get { return numDecimal; }
            set {
                numDecimal = value;
                // Only moves the exponents and the visible dot; digit values are recomputed on the
                // next UpdateDisplay.
                SetDecimalPoint();
            }

        }

        // Current value
        private double value;
        public double Value {
            get { return value; }
            set {
                this.value = value;
                // An out-of-range value is clamped in UpdateDisplay, which raises the event for
                // the clamp, so listeners then get the clamped value twice.
                UpdateDisplay();
                RaiseEvent();

            }
        }

        // Minimum value
        private double min = -200;
        public double Min {
            get { return min; }
            set {
                min = value;
                // Narrowing the range clamps the current value at once and raises OnValueChanged
                // if it moved.
                UpdateDisplay();
            }
        }

        // Maximum value
        private double max = 200;
        public double Max {
            get { return max; }
            set {
                max = value;
                UpdateDisplay();
            }
        }

        // Foreground color
        private Color textColor = Color.Black;
        public Color TextColor {
            get { return textColor; }
            set {
                textColor = value;
                UpdateTextColor();
            }
        }

        // The digit elements
        private SwipeNumber[] cifre;

        // The decimal point elements
        private Label[] dots;

        // Sign
        private Label neg;

        public class OnValueChangedArgs : EventArgs {
            public double Value { get; set; }
        }
        /// <summary>
        /// The empty handler means the event starts non-null before anyone subscribes.
        /// </summary>
        public event EventHandler<OnValueChangedArgs> OnValueChanged = (c, d) => { };

        // Constructor
        public SwipeNumbers() {
            this.Orientation = StackOrientation.Horizontal;
            this.VerticalOptions = LayoutOptions.Center;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Padding = new Thickness(5, 5, 5, 5);
            this.Spacing = 1;
            InitChildren();
            SetDecimalPoint();
        }

        // Override OnSizeAllocated
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            // Keeps the height at 0.325 of the width, e.g. 200 wide requests 65; zero sizes are
            // skipped.
            if (width > 0.0 & height > 0.0) {
                this.HeightRequest = width * 0.325;
            }
        }

        // Initialize
        void InitChildren() {
            this.Children.Clear();
            // A throwaway SwipeNumber supplies the default font size.
            double fontSize = (new SwipeNumber()).FontSize;
            InitNegativeMark(fontSize);
            InitDigit(fontSize);
        }

        // Initialize negative sign
        void InitNegativeMark(double fontSize) {
            neg = new Label() {
                Text = "-",
                TextColor = textColor,
                FontFamily = it.dratefen.calibrator.UI.Constants.MeasureFontFamily,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.0,
                Margin = new Thickness(0, 0, 0, 10)
            };
            this.Children.Add(neg);
        }

        // Initialize digits
        void InitDigit(double fontSize) {
            // One dot label sits between each pair of digits, so children end up as sign, digit 0,
            // dot 0, digit 1, …, last digit.
            dots = new Label[this.numCifre - 1];
            cifre = new SwipeNumber[numCifre];
            for (int i = 0; i < NumCifre; i++) {
                cifre[i] = new SwipeNumber();
                cifre[i].ThresholdChange += Cifra_ThresholdChange;
                cifre[i].ColorHighlighted = it.dratefen.calibrator.UI.Constants.ColorBackground;
                // Place value of digit i: with 5 digits and 2 decimals, digit 0 is 10² = 100 and
                // digit 4 is 10⁻² = 0.01.
                cifre[i].Exponent = Math.Pow(10, NumCifre - 1 - numDecimal - i);
                cifre[i].LabelColor = textColor;
                this.Children.Add(cifre[i]);
                if (i < dots.Length) {
                    dots[i] = new Label() {
                        Text = ".",
                        TextColor = textColor,
                        FontSize = cifre[i].FontSize,
                        FontFamily = it.dratefen.calibrator.UI.Constants.MeasureFontFamily,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        IsVisible = false,
                        Margin = new Thickness(0, 0, 0, 10)
                    };
                    this.Children.Add(dots[i]);
                }

            }
            // catch cifra event when change dimension for change dots dimension
            cifre[0].FontSizeChange += SwipeNumbers_FontSizeChange;
        }


        /// <summary>
        /// Only digit 0 is subscribed, so the dots and sign follow its font size.
        /// </summary>
        private void SwipeNumbers_FontSizeChange(object sender, EventArgs e) {
            foreach (Label dot in dots) {
                dot.FontSize = cifre[0].FontSize;
            }
            neg.FontSize = cifre[0].FontSize;
        }

        // Set decimal position
        void SetDecimalPoint() {
            for (int i = 0; i < cifre.Length; ++i) {
                cifre[i].Exponent = Math.Pow(10, NumCifre - 1 - numDecimal - i);
            }
            for (int i = 0; i < dots.Length; ++i) {
                // Shows the one dot at index dots.Length − numDecimal: with 5 digits and 2
                // decimals that is dot 2, giving ddd.dd; with 0 decimals the index is past the
                // end, so no dot shows.
                dots[i].IsVisible = i == dots.Length - numDecimal;
            }
        }

        void Cifra_ThresholdChange(object sender, SwipeNumberEventArgs e) {
            // A swipe is ignored in a direction where the value already sits at that bound.
            // Otherwise the place value is applied and clamped, e.g. 199.5 swiped up on the tens
            // digit gives 209.5, clamped to 200. UpdateDisplay runs either way, so the digit shows
            // the real value again.
            if ((e.Down & this.value > min) || (e.Upper & this.value < max)) {
                double num = e.Exponent * (e.Down ? -1 : 1);
                value += num;
                value = OnRange(value);
                RaiseEvent();

            }
            UpdateDisplay();
        }

        void UpdateTextColor() {
            if (cifre != null) {
                neg.TextColor = textColor;
                foreach (SwipeNumber cif in cifre) {
                    cif.LabelColor = textColor;
                }
                foreach (Label dot in dots) {
                    dot.TextColor = textColor;
                }
            }
        }


        // Update display
        void UpdateDisplay() {
            double oldValue = value;

            // Clamping here covers values set directly and bounds changed after the value.
            if (value > max) {
                value = max;
            }
            if (value < min) {
                value = min;
            }


            neg.Opacity = value < 0 ? 1.0 : 0.0;

            if (oldValue != value) {
                RaiseEvent();
            }

            // Scales to an integer with NumDecimal fixed decimals and drops the sign, which neg
            // shows instead: −123.45 with 2 decimals becomes 12345.
            int temp = (int)Math.Round(value * Math.Pow(10, NumDecimal));
            temp = Math.Abs(temp);

            // Peels digits off from the highest divisor: 12345 over 10000, 1000, 100, 10 and 1
            // gives 1, 2, 3, 4, 5. A value needing more digits leaves the excess in digit 0, e.g.
            // 123456 puts 12 there.
            for (int indice = 0; indice < cifre.Length; indice++) {
                int elevazione = cifre.Length - 1 - indice;
                int divisore = (int)Math.Round(Math.Pow(10, elevazione));
                cifre[indice].Value = temp / divisore;
                temp -= cifre[indice].Value * divisore;
            }
        }

        void RaiseEvent() {
            OnValueChanged?.Invoke(this, new OnValueChangedArgs() {
                Value = value
            });

        }

        /// <summary>
        /// Clamps before the event is raised, so the event carries the bounded value.
        /// </summary>
        private double OnRange(double value) {
            if (value < Min) return Min;
            if (value > Max) return Max;
            return value;
        }
    }
}

/*
 * Draws an on-screen numeric keypad as a grid and turns key presses into a number. Each key edits
 * the text in the top label, and each edit that leaves parseable text parses it again into Value.
 * OK raises ValueChanged with that Value and clears the text. NumCifre caps the number of digits
 * and NumDecimal caps the decimals; setting NumDecimal to -1 switches to free decimals, where OK
 * first reports the typed decimal count through NumDecimalChanged. Font sizes are fitted to the
 * digit 0 key whenever it is resized, then copied to every key and the label, and ButtonSizeChange
 * fires.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace it.dratefen.calibrator.Models
{
    internal class NumKeyboard : Grid
    {
        /// <summary>
        /// Carries the decimal count, raised when NumDecimal is set and when OK is pressed in
        /// free-decimal mode.
        /// </summary>
        public class NumDecimalChangedEventArgs : EventArgs
        {
            public int NumDecimal { get; set; }
        }
        public class NumKeyboardEventArgs : EventArgs
        {
            public double Value { get; set; }
        }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event EventHandler<NumKeyboardEventArgs> ValueChanged =delegate { };
        public event EventHandler<NumDecimalChangedEventArgs> NumDecimalChanged = delegate { };
        public event EventHandler<EventArgs> ButtonSizeChange = delegate { };

        public double Value { get; set; }
        /// <summary>
        /// Height of the digit 0 key. The button array is assigned in the constructor, so after
        /// construction the -1 branch is not taken.
        /// </summary>
        public double ButtonHeight
        {
            get
            {
                if (button != null)
                    return button[0].Height;
                else
                    return -1;
            }
        }
        /// <summary>
        /// Font size of the digit 0 key, which UpdateFontsSize copies to every key.
        /// </summary>
        public double ButtonFontSize
        {
            get { return button[0].FontSize; }
        }

        /// <summary>
        /// Setting -1 turns on free-decimal mode and stores 0. Any other value fixes the decimal
        /// count and leaves free mode. Either way, NumDecimalChanged is raised.
        /// </summary>
        public int NumDecimal {
            get { return numDecimal; }
            set { SettingNumDecimal(value, false); }
        }
        /// <summary>
        /// Maximum number of digits in the entry, not counting the dot or the minus. While it is 0,
        /// no digit key is accepted.
        /// </summary>
        public int NumCifre { get; set; }

        private readonly Button[] button;
        /// <summary>
        /// True in free-decimal mode, that is, after NumDecimal was set to -1.
        /// </summary>
        private bool floatingPoint=false;
        private Label label;

        private readonly string KEY_OK = "✓";
        private readonly string KEY_DOT = ".";
        private readonly string KEY_DEL = "<";
        private readonly string KEY_NEG = "-";
        private readonly Color cFunction = Color.LightGray;
        private readonly Color cOk = Color.FromHex("#FF74D82E");
        private readonly Color cCanc = Color.FromHex("#FF79CEF9");
        private readonly Color cButton = Color.FromHex("#FF79CEF9");
        private readonly Color cButtonText= Color.Black;

        private int numDecimal;

        /// <summary>
        /// Four rows of five cells: the typed number across the top, the digits 1 to 5, the digits
        /// 6 to 9 and 0, then sign, dot, delete and a double-width OK.
        /// </summary>
        public NumKeyboard()
        {
            // Five equal columns and four equal rows.
            for (int i = 0; i < 5; i++)
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int i = 0; i < 4; i++)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            label = new Label
            {
                Text = "",
                TextColor = cButtonText,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The label spans all five columns of row 0.
            Children.Add(label, 0, 5, 0, 1);

            // button[i] is digit i for i < 10; button[0] gives its font size to every key.
            button = new Button[14];
            for (int i = 0; i < 10; i++)
                button[i] = new Button { Text = i.ToString(CultureInfo.InvariantCulture), BackgroundColor = cButton };
            button[10] = new Button { Text = KEY_DOT, BackgroundColor = cFunction };
            button[11] = new Button { Text = KEY_NEG, BackgroundColor = cFunction };
            button[12] = new Button { Text = KEY_DEL, BackgroundColor = cCanc };
            button[13] = new Button { Text = KEY_OK, BackgroundColor = cOk };
            foreach (Button bt in button)
            {
                bt.TextColor = cButtonText;
                bt.Clicked += NumKeyboard_Clicked;
            }
            // Only the size of the digit 0 key is watched; its fitted font size drives every other
            // key.
            button[0].SizeChanged += NumKeyboard_SizeChanged;

            // Digit i goes to column (i-1)%5 and row 1+(i-1)/5. For example, 7 lands at column 1,
            // row 2, and 0 then takes the last cell of row 2.
            for (int i = 1; i < 10; i++)
                Children.Add(button[i], (i - 1) % 5, 1 + (i - 1) / 5);
            Children.Add(button[0], 4, 2);
            Children.Add(button[11], 0, 3);
            Children.Add(button[10], 1, 3);
            Children.Add(button[12], 2, 3);
            // OK spans columns 3 and 4 of the last row.
            Children.Add(button[13], 3, 5, 3, 4);
        }

        /// <summary>
        /// Skips layout passes that give the key no size, since fitting a font against a zero
        /// height gives nothing useful.
        /// </summary>
        private void NumKeyboard_SizeChanged(object sender, EventArgs e)
        {
            Button bt=(Button)sender;
            if (bt.Width > 0 & bt.Height > 0)
            {
                MeasureButtonMaxFontSize(bt);
                UpdateFontsSize();
            }
        }
        /// <summary>
        /// Keeps the keypad at 0.6 of its width; for example, a width of 300 requests a height of
        /// 180. Setting HeightRequest can start another layout pass.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {

            base.OnSizeAllocated(width, height);
            if (width > 0)
            {
                height = width * 0.6D;
                HeightRequest = height;
            }
        }

        /// <summary>
        /// Copies the fitted size of the digit 0 key to the other 13 keys and the label, then tells
        /// listeners that the size changed.
        /// </summary>
        private void UpdateFontsSize()
        {
            var fontSize = button[0].FontSize;
            for (int i = 1; i < button.Length; i++)
            {
                button[i].FontSize = fontSize;
            }
            label.FontSize = fontSize;
            ButtonSizeChange(this, new EventArgs());
        }

        /// <summary>
        /// On Android the size starts at 6 and grows by 0.25 until the measured text height reaches
        /// the key's height, then steps back one increment. For example, if 12.25 is the first size
        /// that fills the key, the result is 12.0; a key too small for 6 ends at 5.75.
        /// </summary>
        private void MeasureButtonMaxFontSize(Button bt0)
        {
            if (Device.RuntimePlatform == "Android")
            {
                bt0.FontSize = 6.0D;
                var szm = bt0.Measure(double.PositiveInfinity, double.PositiveInfinity);
                while (szm.Request.Height < bt0.Height)
                {
                    bt0.FontSize = bt0.FontSize + 0.25D;
                    szm = bt0.Measure(double.PositiveInfinity, double.PositiveInfinity);
                }
                bt0.FontSize = bt0.FontSize - 0.25D;
                return;
            }
            // On other platforms the size scales linearly, 14 for a key 30 units high, so a key 45
            // units high gets 21.
            bt0.FontSize = 14.0D * (bt0.Height / 30D);
        }

        /// <summary>
        /// external is true only when OK stores the typed decimal count in free-decimal mode, so
        /// floatingPoint stays on. Otherwise, -1 turns free mode on and any other value turns it
        /// off.
        /// </summary>
        private void SettingNumDecimal(int value,bool external=false)
        {
            if (external)
                numDecimal = value;
            else
            {
                floatingPoint = value == -1;
                if (floatingPoint)
                    numDecimal = 0;
                else
                    numDecimal = value;
            }

            RaiseEventNumDecimal();
        }

        /// <summary>
        /// Dispatches on the key's text; any key that is not a function key is a digit.
        /// </summary>
        private void NumKeyboard_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            if (button.Text == KEY_DEL)
                KeyDELPressed();
            else if (button.Text == KEY_OK)
                KeyOKPressed();
            else if (button.Text == KEY_NEG)
                KeyNEGPressed();
            else if (button.Text == KEY_DOT)
                KeyDOTPressed();
            else
                KeyNUMPressed(button);
        }
        /// <summary>
        /// Clears the whole entry, not one character, and Value keeps its last parsed number.
        /// </summary>
        private void KeyDELPressed()
        {
            label.Text = "";
        }

        private void KeyOKPressed()
        {
            // OK on an empty entry or a lone minus does nothing. Otherwise it reports the Value
            // from the last parse and clears the entry.
            if (label.Text.Length > 0 && label.Text != KEY_NEG)
            {
                // In free-decimal mode, the decimals typed become NumDecimal before ValueChanged
                // is raised; for example, 3.25 reports 2. The mode stays on afterwards.
                if (floatingPoint) SettingNumDecimal(GetDecimal(), floatingPoint);
                RaiseEvent();
                label.Text = "";
            }
        }
        /// <summary>
        /// Toggles a leading minus; on an empty entry it types a lone minus.
        /// </summary>
        private void KeyNEGPressed()
        {
            if (label.Text.Length > 0)
            {
                if (label.Text[0] == '-')
                    label.Text = label.Text.Remove(0, 1);
                else
                    label.Text = "-" + label.Text;
            }
            else
                label.Text = "-" + label.Text;

            // Parses only when a digit follows the minus, because a lone minus would not parse.
            // Removing the minus from -5 leaves 5 and updates Value.
            if (label.Text.Length > (label.Text.Contains("-") ? 1 : 0))
                UpdateValue();
        }

        private void KeyDOTPressed()
        {
            // The dot is refused in fixed mode with no decimals, and a second dot is ignored.
            if (!floatingPoint & numDecimal==0) return;
            if (!label.Text.Contains(KEY_DOT))
            {
                // A leading dot gets a 0 before it, giving 0. or -0., so the text still parses.
                if (label.Text.Length == 0)
                    label.Text = "0" + KEY_DOT;
                else if (label.Text.Length == 1 & label.Text[0] == '-')
                    label.Text += "0" + KEY_DOT;
                else
                    label.Text += KEY_DOT;
                UpdateValue();
            }
        }

        private void KeyNUMPressed(Button button)
        {
            // A digit is accepted only while the digits typed, not counting the dot and minus, are
            // fewer than NumCifre. For example, -12.3 counts as 3 digits.
            if (label.Text.Length - (label.Text.Contains(KEY_DOT) ? 1 : 0) - (label.Text.Contains("-") ? 1 : 0) < NumCifre)
            {
                if (!floatingPoint)
                {
                    int nd = GetDecimal();
                    int ni = GetInteger();
                    // In fixed mode, a full decimal part blocks further digits.
                    if (nd == numDecimal & numDecimal > 0) return;
                    // Without a dot, the integer part stops at NumCifre minus NumDecimal digits.
                    // With NumCifre 6 and NumDecimal 2, 1234 refuses a fifth digit until the dot
                    // is typed.
                    if( ni== NumCifre- NumDecimal & !label.Text.Contains(KEY_DOT)) return;
                }
                label.Text += button.Text;
                UpdateValue();
            }
        }

        /// <summary>
        /// Integer digits are the text length minus the decimals, the dot and the minus: -12.34
        /// gives 6 - 2 - 1 - 1 = 2.
        /// </summary>
        private int GetInteger()
        {
            int n = GetDecimal();
            if (label.Text.Contains(KEY_DOT)) n++;
            if (label.Text.Contains("-")) n++;
            return label.Text.Length - n;
        }

        /// <summary>
        /// Counts the characters after the dot, or 0 when there is no dot: 12.340 gives 3.
        /// </summary>
        private int GetDecimal()
        {
            int n = 0;
            int n1 = label.Text.IndexOf(KEY_DOT);
            if (n1 != -1)  n = label.Text.Length - n1 - 1;
            return n;
        }
        private void UpdateValue()
        {
            // Parsed with the invariant culture because the dot key always types a period,
            // whatever the device's decimal separator is.
            Value = double.Parse(label.Text, CultureInfo.InvariantCulture);
        }

        private void RaiseEvent()
        {
            ValueChanged(this, new NumKeyboardEventArgs() { Value = Value });
        }

        private void RaiseEventNumDecimal()
        {
            NumDecimalChanged(this, new NumDecimalChangedEventArgs() { NumDecimal = numDecimal });

        }
    }
}

/*
 * Keeps an Entry to numbers within a range, in two stages. While the user types, the text-changed
 * handler drops any character other than digits, plus commas and dots when Decimal is set. When
 * the entry loses focus, the unfocus handler parses the text and rewrites it, clamped to
 * MinInt..MaxInt or MinFloat..MaxFloat. Decimal is read on each event and chooses the allowed
 * characters, the pair of bounds and the output format.
 */
using System.Linq;

namespace it.dratefen.calibrator.Models
{
    public class RangeValidationBehavior : Xamarin.Forms.Behavior<Xamarin.Forms.Entry>
    {
        /// <summary>
        /// Every bound defaults to 0, so an integer entry whose limits are never set always ends at
        /// 0: typing 42 gives 42 &gt; MaxInt 0, and the text becomes 0.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty MaxIntProperty =
        Xamarin.Forms.BindableProperty.Create("MaxInt", typeof(int), typeof(RangeValidationBehavior), 0, Xamarin.Forms.BindingMode.TwoWay);

        public static readonly Xamarin.Forms.BindableProperty MinIntProperty =
            Xamarin.Forms.BindableProperty.Create("MinInt", typeof(int), typeof(RangeValidationBehavior), 0, Xamarin.Forms.BindingMode.TwoWay);

        public static readonly Xamarin.Forms.BindableProperty DecimalProperty =
            Xamarin.Forms.BindableProperty.Create("Decimal", typeof(bool), typeof(RangeValidationBehavior), false, Xamarin.Forms.BindingMode.TwoWay);

        public static readonly Xamarin.Forms.BindableProperty MaxFloatProperty =
            Xamarin.Forms.BindableProperty.Create("MaxFloat", typeof(float), typeof(RangeValidationBehavior), 0f, Xamarin.Forms.BindingMode.TwoWay);

        public static readonly Xamarin.Forms.BindableProperty MinFloatProperty =
            Xamarin.Forms.BindableProperty.Create("MinFloat", typeof(float), typeof(RangeValidationBehavior), 0f, Xamarin.Forms.BindingMode.TwoWay);


        public int MaxInt
        {
            get => (int)GetValue(MaxIntProperty);
            set => SetValue(MaxIntProperty, value);
        }
        public int MinInt
        {
            get => (int)GetValue(MinIntProperty);
            set => SetValue(MinIntProperty, value);
        }
        public bool Decimal
        {
            get => (bool)GetValue(DecimalProperty);
            set => SetValue(DecimalProperty, value);
        }
        public float MaxFloat
        {
            get => (float)GetValue(MaxFloatProperty);
            set => SetValue(MaxFloatProperty, value);
        }
        public float MinFloat
        {
            get => (float)GetValue(MinFloatProperty);
            set => SetValue(MinFloatProperty, value);
        }


        private void Entry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Xamarin.Forms.Entry entry = (Xamarin.Forms.Entry)sender;
            if (Decimal)
            {
                // float.TryParse uses the current culture. A text such as 1.2.3, which IsDigit
                // lets through, fails here and falls back to MinFloat.
                bool isValid = float.TryParse(entry.Text, out float val);
                if (!isValid)
                {
                    entry.Text = string.Format("{0:N2}", MinFloat);
                    return;
                }

                // The text is first rewritten with two decimals and may then be replaced by a
                // bound; both checks compare val, not the rewritten text. With MinFloat 1 and
                // MaxFloat 10, entering 12 gives 12.00 and then 10.00.
                entry.Text = string.Format("{0:N2}", val);

                if (val < MinFloat)
                    entry.Text = string.Format("{0:N2}", MinFloat);


                if (val > MaxFloat)
                    entry.Text = string.Format("{0:N2}", MaxFloat);
            }
            else
            {
                // Empty text, or a number outside the int range such as 99999999999, fails here
                // and resets the entry to MinInt.
                bool isValid = int.TryParse(entry.Text, out int val);
                if (!isValid)
                {
                    entry.Text = string.Format("{0}", MinInt);
                    return;
                }

                entry.Text = string.Format("{0}", val);

                if (val < MinInt)
                    entry.Text = string.Format("{0}", MinInt);


                if (val > MaxInt)
                    entry.Text = string.Format("{0}", MaxInt);
            }


        }

        protected override void OnAttachedTo(Xamarin.Forms.Entry entry)
        {
            // OnDetachingFrom removes exactly these two handlers, so neither keeps acting on an
            // entry once the behavior is detached.
            entry.TextChanged += OnEntryTextChanged;
            entry.Unfocused += Entry_Unfocused;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Xamarin.Forms.Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            entry.Unfocused -= Entry_Unfocused;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// The invalid characters are dropped wherever they are, so a paste or an insert in the
        /// middle keeps its valid digits.
        /// </summary>
        private void OnEntryTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs args)
        {
            // Empty or whitespace-only text is left alone, so the field can be cleared while
            // editing; it becomes the lower bound only on unfocus.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // Writing the filtered text raises TextChanged again, and that pass finds only
                // allowed characters. With Decimal set, 1a2.5 becomes 12.5; without it, 125.
                bool isValid = args.NewTextValue.ToCharArray().All(IsDigit);
                ((Xamarin.Forms.Entry)sender).Text = isValid ? args.NewTextValue : new string(args.NewTextValue.Where(IsDigit).ToArray());
            }
        }

        /// <summary>
        /// Any number of commas and dots pass this filter; whether the result parses is decided
        /// later by the unfocus handler.
        /// </summary>
        bool IsDigit(char c) => (Decimal && (c == ',' || c == '.')) || (c >= '0' && c <= '9');
    }
}

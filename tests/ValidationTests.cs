/*
 * Checks RangeValidationBehavior on an Entry by setting text and then faking a loss of focus.
 * TypeAndLeave joins the text as set and the text after leaving with a bar. This separates what
 * the behavior does while typing from what it does on unfocus.
 */
using System.Reflection;
using it.dratefen.calibrator.Models;
using Xamarin.Forms;
using Xunit;
using static Tests.AppUi;

namespace Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// The focus leaves the entry as the platform reports it: IsFocused goes true, then false
        /// (its key is not public).
        /// </summary>
        internal static void Unfocus(Entry entry)
        {
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            OnMain(() =>
            {
                // IsFocused has no public setter, so its key comes by reflection; setting true
                // first makes the false an actual change, so handlers see focus leave even if the
                // entry never had it.
                entry.SetValue(key, true);
                entry.SetValue(key, false);
            });
        }

        private static string TypeAndLeave(Entry entry, string text)
        {
            OnMain(() => entry.Text = text);
            string typed = OnMain(() => entry.Text);
            Unfocus(entry);
            return typed + "|" + OnMain(() => entry.Text);
        }

        [Fact]
        public void AnAttachedRangeBehaviorStripsNonDigitsAndClampsOnUnfocus()
        {
            _ = Session;
            Entry entry = OnMain(() =>
            {
                var e = new Entry();
                e.Behaviors.Add(new RangeValidationBehavior { MinInt = 1, MaxInt = 100 });
                return e;
            });
            // 12a loses its letter as soon as it is set, while out-of-range values change only on
            // leaving: 250 becomes 100 and 0 becomes 1.
            Assert.Equal("12|12", TypeAndLeave(entry, "12a"));
            Assert.Equal("250|100", TypeAndLeave(entry, "250"));
            Assert.Equal("0|1", TypeAndLeave(entry, "0"));
        }

        [Fact]
        public void DecimalModeKeepsSeparatorsFallsBackToMinAndDetachingStopsIt()
        {
            _ = Session;
            var behavior = new RangeValidationBehavior { Decimal = true, MinFloat = 0.5f, MaxFloat = 9.5f };
            Entry entry = OnMain(() =>
            {
                var e = new Entry();
                e.Behaviors.Add(behavior);
                return e;
            });
            // Expected text is built with N2 so it follows the current culture; 1.2.3 is kept
            // while typing but falls back to MinFloat on leaving.
            Assert.Equal("3.7|" + string.Format("{0:N2}", 3.7f), TypeAndLeave(entry, "3.7x"));
            Assert.Equal("12|" + string.Format("{0:N2}", 9.5f), TypeAndLeave(entry, "12"));
            Assert.Equal("1.2.3|" + string.Format("{0:N2}", 0.5f), TypeAndLeave(entry, "1.2.3"));

            OnMain(() => entry.Behaviors.Remove(behavior));
            Assert.Equal("abc|abc", TypeAndLeave(entry, "abc"));
        }
    }
}

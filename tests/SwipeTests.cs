/*
 * Drives a SwipeNumbers control through simulated vertical pans and checks both the value it
 * reports and the digits it shows. Swipe pans one digit's label, and Digits reads every digit
 * label back as one string. Each pan's result is compared against the Min and Max limits and the
 * vibrator count.
 */
using System.Collections.Generic;
using System.Linq;
using it.dratefen.calibrator.Models;
using Xamarin.Forms;
using Xunit;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    public class SwipeTests
    {
        /// <summary>
        /// A vertical swipe on the digit's label as the platform reports a pan: started, running
        /// with the total offset, completed. Negative totalY is upward.
        /// </summary>
        private static void Swipe(SwipeNumbers swipe, int digit, double totalY)
        {
            // Digit grids sit at odd child indices, so digit 1 is Children[3]; the label inside
            // each grid is its second child.
            Pan(OnMain(() => (Label)((Grid)swipe.Children[1 + 2 * digit]).Children[1]), totalY);
        }

        private static string Digits(SwipeNumbers swipe)
        {
            return OnMain(() => string.Concat(swipe.Children.OfType<Grid>().Select(grid => ((Label)grid.Children[1]).Text)));
        }

        [Fact]
        public void SwipesStayWithinMinMaxSmallOnesAreIgnoredAndVibrationOffIsQuiet()
        {
            // Reading Session first makes its getter run before any control is built.
            _ = Session;
            var values = new List<double>();
            SwipeNumbers swipe = OnMain(() =>
            {
                var s = new SwipeNumbers { NumCifre = 5, NumDecimal = 2, Min = -10, Max = 150 };
                s.Value = 145;
                s.OnValueChanged += (sender, e) => values.Add(e.Value);
                return s;
            });
            Settings.VibrationEnable(true);
            int vibrations = Session.Vibrator.Count;

            // With three integer places and two decimals, 145 shows as 14500; an upward pan on
            // digit 1 is expected to land on the Max of 150.
            Swipe(swipe, 1, -40);
            Assert.Equal(new[] { 150.0 }, values);
            Assert.Equal("15000", Digits(swipe));
            // Already at Max, a further upward pan must raise no event.
            Swipe(swipe, 0, -40);
            Assert.Equal(new[] { 150.0 }, values);
            Assert.Equal("15000", Digits(swipe));
            Swipe(swipe, 1, -5);
            Assert.Equal(150, OnMain(() => swipe.Value));
            // Exactly two vibrations are expected across the three swipes.
            Assert.Equal(vibrations + 2, Session.Vibrator.Count);

            Settings.VibrationEnable(false);
            try
            {
                OnMain(() => swipe.Value = -5);
                values.Clear();
                Swipe(swipe, 1, 40);
                // With vibration off, -5 panned down on digit 1 is expected to stop at Min, -10,
                // and add no vibration.
                Assert.Equal(new[] { -10.0 }, values);
                Assert.Equal(1.0, OnMain(() => ((Label)swipe.Children[0]).Opacity));
                Assert.Equal(vibrations + 2, Session.Vibrator.Count);
            }
            finally
            {
                Settings.VibrationEnable(true);
            }
        }
    }
}

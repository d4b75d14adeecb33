using System.Linq;
using Xamarin.Forms;
using Xunit;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Generazioni;
using static AndroidHost.Touch;
using static Tests.AppUi;
using static Tests.GenerationTests;

namespace Tests
{
    /// <summary>
    /// The keypad (NumKeyboard) of the generation pages: the number it builds within NumCifre and
    /// NumDecimal, and what OK hands to the page.
    /// </summary>
    public class KeypadTests
    {
        [Fact]
        public void DigitsStayWithinTheIntegerAndDecimalPlacesAndSignDotAndClearEditTheNumber()
        {
            // 5 digits, 3 of them decimals, for mA.
            Generazione page = OpenModel<Generazione>("GenerationActiveCurrent420");
            Keys(page, "123");
            Assert.Equal("12", KeypadText(page));
            Keys(page, ".34567");
            Assert.Equal("12.345", KeypadText(page));
            Keys(page, "-");
            Assert.Equal("-12.345", KeypadText(page));
            Keys(page, "-");
            Assert.Equal("12.345", KeypadText(page));
            Keys(page, "<");
            Assert.Equal("", KeypadText(page));

            // OK on an empty keypad sets nothing.
            Keys(page, "7✓");
            Assert.True(FloatIs(RegisterMap.GenCurrent, 7));
            int mark = Calibrator.ReceivedLines().Length;
            Keys(page, "✓");
            Assert.True(WaitUntil(() => LinesSince(mark).Count(l => l.StartsWith("W16 reg=211")) >= 2));
            Assert.Equal(7f, Calibrator.GetFloat(RegisterMap.GenCurrent.Register));

            // A dot after a lone sign makes "-0."; the negative value is clamped to 0 mA.
            Keys(page, "-.5");
            Assert.Equal("-0.5", KeypadText(page));
            Keys(page, "✓");
            Assert.True(FloatIs(RegisterMap.GenCurrent, 0));

            // The % scale has 2 decimals, so 3 integer digits.
            Tap(Find<Button>(page, "btChangeUM"));
            Keys(page, "1234.567");
            Assert.Equal("123.56", KeypadText(page));
            Keys(page, "<");
        }

        [Fact]
        public void WithoutDecimalsTheDotIsIgnoredAndTheValueIsClampedByThePage()
        {
            Calibrator.SetLong(RegisterMap.GenPulseCounterRemaining.Register, 0);
            // 6 digits, no decimals, 1..100000 pulses.
            GenerazionePulses page = OpenModel<GenerazionePulses>("PulseTrainPos");
            SwipeNumbers swipe = Find<SwipeNumbers>(page, "swipe");
            Keys(page, ".");
            Assert.Equal("", KeypadText(page));
            Keys(page, "1234567.8");
            Assert.Equal("123456", KeypadText(page));
            Keys(page, "✓");
            Assert.Equal(100000, OnMain(() => swipe.Value));
            Keys(page, "-3✓");
            Assert.Equal(1, OnMain(() => swipe.Value));
            Keys(page, "10✓");
            Assert.Equal(10, OnMain(() => swipe.Value));
        }
    }
}

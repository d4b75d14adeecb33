using System.Linq;
using AndroidHost;
using Xunit;
using static Tests.AppUi;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// The app starts once per run, so the screen's log since the start tells what it showed
        /// first, whichever test runs first.
        /// </summary>
        [Fact]
        public void TheAppStartsOnHomeWithTranslatedTextsAndTheShortMenu()
        {
            _ = Session;
            Assert.True(ScreenShows("MENU"));
            string[] start = Screen.Lines.TakeWhile((line, i) => i == 0 || !line.StartsWith("PAGE")).ToArray();
            Assert.Equal("PAGE Dratefen SMC", start[0]);
            Assert.Contains("  button: Scan", start);
            string[] menu = Screen.Lines.SkipWhile(line => !line.StartsWith("MENU")).Skip(1).TakeWhile(line => line.StartsWith("  ")).ToArray();
            Assert.Equal(new[] { "  label: Search device", "  label: Info" }, menu);
            Assert.DoesNotContain(Screen.Lines, line => line.Contains("E: ") || line.StartsWith("CRASH"));
        }
    }
}

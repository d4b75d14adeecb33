using System.Linq;
using AndroidHost;
using it.dratefen.calibrator.Pages.Commons;
using Xamarin.Forms;
using Xunit;
using static Tests.AppUi;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnHomeWithTranslatedTextsAndTheShortMenu()
        {
            Home home = WaitForPage<Home>();

            Assert.Equal("Dratefen SMC", OnMain(() => home.Title));
            Assert.True(ScreenShows("button: "));
            Assert.DoesNotContain(Screen.Lines, line => line.Contains("E: ") || line.StartsWith("CRASH"));
            var menu = OnMain(() => ((MasterDetailPage)Application.Current.MainPage).Master.FindByName<ListView>("list").ItemsSource.Cast<MasterDetail.MenuItem>().Select(i => i.Title).ToArray());
            Assert.Equal(new[] { "Search device", "Info" }, menu);
        }
    }
}

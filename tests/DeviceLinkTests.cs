using it.dratefen.calibrator.Pages.Commons;
using Xunit;
using static Tests.AppUi;

namespace Tests
{
    public class DeviceLinkTests
    {
        [Fact]
        public void ConnectingShowsTheDevicePage()
        {
            HomeDevice page = ConnectToDevicePage();
            Assert.Equal("2.1.0.5", Text(page, "lbVerFirmware"));
        }
    }
}

using System.Linq;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Models.ScaleRtd;
using Xunit;
using static it.dratefen.calibrator.Models.Calibrations;
using static Tests.AppUi;

namespace Tests
{
    /// <summary>
    /// The rules the measure pages rest on: the battery icon and the cold-junction conversions.
    /// </summary>
    public class ConverterTests
    {
        [Fact]
        public void TheBatteryIconFollowsTheVoltageBands()
        {
            float? saved = BatteryLevelConverter.Level;
            try
            {
                var icons = new[] { (float?)null, 3.9f, 3.7f, 3.5f, 3.3f, 3.29f }.Select(level =>
                {
                    BatteryLevelConverter.Level = level;
                    return BatteryLevelConverter.GetIcon();
                });
                Assert.Equal(new[] {
                    "ic_battery_unknown_white.png", "ic_battery_full_white.png", "ic_battery_80_white.png",
                    "ic_battery_50_white.png", "ic_battery_20_white.png", "ic_battery_alert_white.png" }, icons);
            }
            finally
            {
                BatteryLevelConverter.Level = saved;
            }
        }

        /// <summary>
        /// A cold junction set by hand travels as the thermocouple's millivolts, both ways (the
        /// K thermocouple in °F goes through the measure and generation pages).
        /// </summary>
        [Fact]
        public void AColdJunctionTemperatureTurnsIntoTheThermocouplesMillivolts()
        {
            _ = Session;
            Settings.UnitOfTemp(0);
            Assert.Equal(1.277f, ColdJunctionConvert.CelsiusToMillivolt(THERMOCOUPLE_J, 25f), 3);
            Assert.Equal(25f, ColdJunctionConvert.MilliVoltToCelsius(THERMOCOUPLE_J, 1.277f), 1);
        }
    }
}

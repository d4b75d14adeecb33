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
    /// The rules the measure pages rest on: the secondary scale, the temperature unit, the
    /// battery icon, the HI/LOW limits and the cold-junction conversions.
    /// </summary>
    public class ConverterTests
    {
        private static CalibrateModel Model(string id)
        {
            _ = Session;
            Settings.GenerationScaleY1(id, null);
            Settings.GenerationScaleY2(id, null);
            return CalibrateModels.GetModelItem(CalibrateModels.MeasureList, id);
        }

        [Theory]
        [InlineData(MEAS_PASSIVE_CURRENT_420, 4f, 0f)]
        [InlineData(MEAS_PASSIVE_CURRENT_420, 12f, 50f)]
        [InlineData(MEAS_ACTIVE_CURRENT_420, 24f, 125f)]
        [InlineData(MEAS_PASSIVE_CURRENT, 12f, 60f)]
        [InlineData(MEAS_ACTIVE_CURRENT, 24f, 120f)]
        public void TheSecondaryReadingIsTheLineThroughTheModelsTwoRanges(string id, float value, float scaled)
        {
            CalibrateModel item = Model(id);
            Assert.Equal(scaled, ScaleSecondary.ScaleMeasure(value, item), 3);
            Assert.Equal("%", ScaleSecondary.GetSecondaryUM(item));
        }

        [Theory]
        [InlineData(100f, 212f)]
        [InlineData(0f, 32f)]
        [InlineData(-40f, -40f)]
        public void TemperaturesTurnBetweenCelsiusAndFahrenheit(float celsius, float fahrenheit)
        {
            Assert.Equal(fahrenheit, TemperatureConverter.ToFahrenheit(celsius), 3);
            Assert.Equal(celsius, TemperatureConverter.FromFahrenheit(fahrenheit), 3);
        }

        [Fact]
        public void TheBatteryIconFollowsTheVoltageBands()
        {
            float? saved = BatteryLevelConverter.Level;
            try
            {
                var icons = new[] { (float?)null, 4.1f, 3.9f, 3.89f, 3.7f, 3.6f, 3.5f, 3.4f, 3.3f, 3.29f }.Select(level =>
                {
                    BatteryLevelConverter.Level = level;
                    return BatteryLevelConverter.GetIcon();
                });
                Assert.Equal(new[] {
                    "ic_battery_unknown_white.png", "ic_battery_full_white.png", "ic_battery_full_white.png",
                    "ic_battery_80_white.png", "ic_battery_80_white.png", "ic_battery_50_white.png", "ic_battery_50_white.png",
                    "ic_battery_20_white.png", "ic_battery_20_white.png", "ic_battery_alert_white.png" }, icons);
            }
            finally
            {
                BatteryLevelConverter.Level = saved;
            }
        }

        [Fact]
        public void EveryMeasureHasItsOwnRangeForHiAndLow()
        {
            var models = CalibrateModels.MeasureList.SelectMany(g => g).ToList();
            Assert.Equal(models.Select(m => m.ID).OrderBy(id => id), Ranges.List.Keys.OrderBy(id => id));
            Assert.All(models, m => Assert.Equal((m.Min1, m.Max1), (Ranges.List[m.ID].Min, Ranges.List[m.ID].Max)));
            Assert.Equal((4d, 24d), (Ranges.List[MEAS_PASSIVE_CURRENT_420].Min, Ranges.List[MEAS_PASSIVE_CURRENT_420].Max));
            Assert.Equal((250d, 1820d), (Ranges.List[THERMOCOUPLE_B].Min, Ranges.List[THERMOCOUPLE_B].Max));
        }

        /// <summary>
        /// A cold junction set by hand travels as the thermocouple's millivolts; both ways take
        /// and give the temperature in the unit of the setting.
        /// </summary>
        [Theory]
        [InlineData(THERMOCOUPLE_J, 0, 25f, 1.277f)]
        [InlineData(THERMOCOUPLE_K, 0, 30f, 1.203f)]
        [InlineData(THERMOCOUPLE_K, 1, 86f, 1.203f)]
        public void AColdJunctionTemperatureTurnsIntoTheThermocouplesMillivolts(string id, int unit, float temperature, float millivolt)
        {
            _ = Session;
            Settings.UnitOfTemp(unit);
            try
            {
                Assert.Equal(millivolt, ColdJunctionConvert.CelsiusToMillivolt(id, temperature), 3);
                Assert.Equal(temperature, ColdJunctionConvert.MilliVoltToCelsius(id, millivolt), 1);
            }
            finally
            {
                Settings.UnitOfTemp(0);
            }
        }
    }
}

using static it.dratefen.calibrator.Models.Calibrations;

namespace it.dratefen.calibrator.Converters
{
    /// <summary>
    /// Secondary reading of a measure: the primary value on the model's second scale.
    /// </summary>
    public static class ScaleSecondary
    {
        /// <summary>
        /// Straight line through (Min1, Min2) and (Max1, Max2); e.g. 12 mA on 4..20 mA -> 0..100 %
        /// gives 50 %.
        /// </summary>
        public static float ScaleMeasure(float value, CalibrateModel item)
        {
            double m = (item.Max2 - item.Min2) / (item.Max1 - item.Min1);
            double q = item.Max2 - m * item.Max1;
            return (float)(m * value + q);
        }

        public static string GetSecondaryUM(CalibrateModel item)
        {
            return item.UM2;
        }
    }
}

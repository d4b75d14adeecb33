namespace it.dratefen.calibrator.Converters
{
    /// <summary>
    /// Holds the last battery voltage read from the calibrator and gives the toolbar icon for it.
    /// </summary>
    public static class BatteryLevelConverter
    {
        /// <summary>
        /// Battery voltage in V; null until the first read.
        /// </summary>
        public static float? Level { get; set; }

        public static string GetIcon()
        {
            if (Level == null)
                return "ic_battery_unknown_white.png";
            if (Level.Value >= 3.9f)
                return "ic_battery_full_white.png";
            if (Level.Value >= 3.7f)
                return "ic_battery_80_white.png";
            if (Level.Value >= 3.5f)
                return "ic_battery_50_white.png";
            if (Level.Value >= 3.3f)
                return "ic_battery_20_white.png";
            return "ic_battery_alert_white.png";
        }
    }
}

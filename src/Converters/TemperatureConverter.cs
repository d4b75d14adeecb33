namespace it.dratefen.calibrator.Converters
{
    /// <summary>
    /// Converts temperatures between Celsius, the unit of the calibrator, and Fahrenheit.
    /// </summary>
    public static class TemperatureConverter
    {
        public static float ToFahrenheit(float celsius)
        {
            return celsius * 9f / 5f + 32f;
        }

        public static float FromFahrenheit(float fahrenheit)
        {
            return (fahrenheit - 32f) * 5f / 9f;
        }
    }
}

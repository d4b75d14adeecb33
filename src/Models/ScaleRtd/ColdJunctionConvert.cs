/*
 * Converts between a millivolt reading and a temperature for an NTC thermistor in a divider with a
 * fixed 7500 Ω resistor, read against 2048 mV. Three calibration points give Steinhart–Hart
 * coefficients for the curve. The public methods chain the divider and curve conversions in
 * opposite orders. The overloads taking an item ID hand off to the scale tables with zero
 * cold-junction voltage. When Fahrenheit is selected in Settings, it is applied after the curve on
 * output and removed before it on input.
 */
using it.dratefen.calibrator.Converters;
using System;

namespace it.dratefen.calibrator.Models.ScaleRtd {
    public class ColdJunctionConvert {
        private static readonly int t1 = -40;
        private static readonly int t2 = 30;
        private static readonly int t3 = 125;
        /// <summary>
        /// Calibration points pair t1, t2 and t3 (°C) with R1, R2 and R3 in kΩ; the L values scale
        /// them to ohms before taking the natural log.
        /// </summary>
        private static readonly double R1 = 195.652;
        private static readonly double R2 = 8.315;
        private static readonly double R3 = 0.531;
        private static readonly double L1 = Math.Log(R1 * 1000);
        private static readonly double L2 = Math.Log(R2 * 1000);
        private static readonly double L3 = Math.Log(R3 * 1000);
        private static readonly double Y1 = 1 / (t1 + 273.15);
        private static readonly double Y2 = 1 / (t2 + 273.15);
        private static readonly double Y3 = 1 / (t3 + 273.15);
        /// <summary>
        /// Three-point solve for 1/T = A + B·lnR + C·(lnR)³ with T in kelvin: C and B come from the
        /// slopes y2 and y3 between the points, and A is fitted to point 1.
        /// </summary>
        private static readonly double y2 = (Y2 - Y1) / (L2 - L1);
        private static readonly double y3 = (Y3 - Y1) / (L3 - L1);
        private static readonly double C = (y3 - y2) / (L3 - L2) * (1 / (L1 + L2 + L3));
        private static readonly double B = y2 - C * (L1 * L1 + L1 * L2 + L2 * L2);
        private static readonly double A = Y1 - (B + L1 * L1 * C) * L1;


        //from Model Preset to mV
        public static float CelsiusToMillivolt(String itemID, float value) {
            return Gradi_to_mV.GetScaledMeasure(itemID, value, 0);
        }

        //from  mV to Model Preset
        public static float MilliVoltToCelsius(String itemID, float value) {
            return MV_to_Gradi.GetScaledMeasure(itemID, value, 0);
        }



        //convert mV to Celsius
        public static float MilliVoltToCelsius(float value) {
            double ohm = MilliVoltToOhm(value);
            float celsius = OhmToCelsius(ohm);

            Settings.UnitOfTemperature u = Settings.UnitOfTemp();
            switch (u) {
                case Settings.UnitOfTemperature.FAHRENHEIT:
                    celsius = TemperatureConverter.ToFahrenheit(celsius);
                    break;

                default:
                    break;
            }
            return celsius;


        }
        //convert Celsius to mV
        public static float CelsiusToMillivolt(float value) {
            Settings.UnitOfTemperature u = Settings.UnitOfTemp();
            switch (u) {
                case Settings.UnitOfTemperature.FAHRENHEIT:
                    value = TemperatureConverter.FromFahrenheit(value);
                    break;

                default:
                    break;
            }

            double ohm = CelsiusToOhm(value);
            return OhmToMilliVolt(ohm);
        }



        private static float OhmToCelsius(double ohm) {
            double lnohm = Math.Log(ohm);
            double Y = A + B * lnohm + C * Math.Pow(lnohm, 3);
            double celsius = (1 / Y) - 273.15;
            return (float)celsius;
        }

        private static double CelsiusToOhm(double celsius) {
            const double Tk = 273.15;
            // Inverts the cubic in ln R with Cardano's formula; Math.Pow gives NaN for a negative
            // base, so both cube-root arguments must stay non-negative for a finite result.
            double fx = (A - 1.0 / (celsius + Tk)) / C;
            double gx = Math.Pow(Math.Pow(B / (3.0 * C), 3.0) + Math.Pow(fx, 2.0) / 4.0, 0.5);
            double NTC_resistenza = Math.Exp(Math.Pow(gx - fx / 2, 1.0 / 3.0) - Math.Pow(gx + fx / 2, 1.0 / 3.0));
            return NTC_resistenza;
        }

        private static double MilliVoltToOhm(float mV) {
            // Solves V = 2.048·R/(7500+R) for R, e.g. 1076.8 mV gives about 8315 Ω, the 30 °C
            // point; input must stay below 2048 mV, where the denominator reaches zero.
            double volt = mV / 1000.0;
            return volt * 7500 / (2.048 - volt);
        }

        private static float OhmToMilliVolt(double ohm) {
            // Inverse of MilliVoltToOhm in millivolts: 8315 Ω gives 2048·8315/15815 ≈ 1076.8 mV.
            return (float)(2048 * ohm / (7500 + ohm));
        }


    }
}

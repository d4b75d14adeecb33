/*
 * Turns a temperature, or a primary value for linear models, into the electrical value a sensor
 * type would produce. GetScaledMeasure looks up the integer code of the item ID. Codes from 40 go
 * to RTD formulas, in groups of three codes per element. Codes 20–39 go to thermocouple
 * polynomials, less a cold-junction voltage. Lower codes use a straight line built from the
 * matching calibration model. Only the Manager path converts a Fahrenheit input to Celsius first;
 * Linearity uses the input as given.
 */
using System;
using System.Linq;
using it.dratefen.calibrator.Converters;
using static it.dratefen.calibrator.Models.ScaleRtd.Table_RTD;
using static it.dratefen.calibrator.Models.Settings;
using static System.Math;

namespace it.dratefen.calibrator.Models.ScaleRtd {
    public class Gradi_to_mV {
        public static float GetScaledMeasure(string type, float gradi, float mVCJ) {
            int t = ModelKey[type];
            float value = 0;

            if (t >= 20)
                value = Manager(t, gradi, mVCJ);
            else
                value = Linearity(type, gradi);

            return value;
        }



        private static float Manager(int type, float gradi, float mVCJ) {
            UnitOfTemperature u = Settings.UnitOfTemp();
            switch (u) {
                case UnitOfTemperature.FAHRENHEIT:
                    gradi = TemperatureConverter.FromFahrenheit(gradi);
                    break;

                default:
                    break;
            }

            float value = 0;

            if (type >= 40) { //is RTD
                // Three consecutive codes share one element: 40–42 use PT100, 43–45 PT500, and so
                // on up to 58–60 for NI120; codes from 61 match no case and return 0.
                switch ((((type - 40) / 3))) {
                    case 0:
                        value = MyTcRtd_g_PT(type, gradi, PT100); break;
                    case 1:
                        value = MyTcRtd_g_PT(type, gradi, PT500); break;
                    case 2:
                        value = MyTcRtd_g_PT(type, gradi, PT1000); break;
                    case 3:
                        value = MyTcRtd_g_CU(type, gradi, CU50); break;
                    case 4:
                        value = MyTcRtd_g_CU(type, gradi, CU100); break;
                    case 5:
                        value = MyTcRtd_g_NI(type, gradi, NI100); break;
                    case 6:
                        value = MyTcRtd_g_NI_120(type, gradi, NI120); break;
                }

            } else if (type >= 20) {
                value = (MyTcRtd_g_TC(type, gradi, mVCJ));
            }

            return value;
        }

        /// <summary>
        /// Public thermocouple entry with no cold-junction voltage and no Fahrenheit conversion, so
        /// gradi must already be in Celsius.
        /// </summary>
        public static float MyTcRtd_g_TC(string type, float gradi) {
            int t = ModelKey[type];
            return MyTcRtd_g_TC(t, gradi, 0);
        }


        /// <summary>
        /// Picks the coefficient set for the code and temperature range, sums c[i]·gradi^i with
        /// c[0] as the constant term, then subtracts the cold-junction voltage. The code must be
        /// 20–28: any other leaves c null, and c.Length throws.
        /// </summary>
        private static float MyTcRtd_g_TC(int type, float gradi, float mVCJ) {
            double[] c = null;
            float fltCold_Junction_mV_Out = mVCJ;

            if (type == 20) {

                if (gradi < 760.0)
                    c = Jg_1;
                else
                    c = Jg_2;
            }


            else if (type == 21) {

                if (gradi < 0)
                    c = Kg_1;
                else
                    c = Kg_2;


            } else if (type == 22) {

                if (gradi < 0)
                    c = Tg_1;
                else
                    c = Tg_2;


            } else if (type == 23) {

                if (gradi < 0)
                    c = Eg_1;
                else
                    c = Eg_2;


            } else if (type == 24) {

                if (gradi < 0)
                    c = Ng_1;
                else
                    c = Ng_2;


            } else if (type == 25) {
                if (gradi < 1064.18)
                    c = Rg_1;
                else if (gradi < 1664.50)
                    c = Rg_2;
                else
                    c = Rg_3;


            } else if (type == 26) {

                if (gradi < 1064.18)
                    c = Sg_1;
                else if (gradi < 1664.50)
                    c = Sg_2;
                else
                    c = Sg_3;


            } else if (type == 27) {

                if (gradi < 630.615)
                    c = Bg_1;
                else
                    c = Bg_2;


            } else if (type == 28) {
                if (gradi < 0)
                    c = Lg_1;
                else
                    c = Lg_2;


            }

            double val = 0;
            for (int i = 0; i < c.Length; i++) {
                val += (c[i] * Pow(gradi, i));
            }

            // Only code 21 in its non-negative range adds an exponential term on top of the
            // polynomial, built from the three Kg_3 entries.
            if ((type == 21) && (gradi >= 0)) {
                val += Kg_3[0] * Exp(Kg_3[1] * Pow(gradi - Kg_3[2], 2));
            }

            // Subtracting the cold-junction voltage gives what the meter reads when the reference
            // junction is not at 0 °C; GetScaledMeasure here passes 0.
            val -= fltCold_Junction_mV_Out;
            return (float)val;
        }


        /// <summary>
        /// Callendar–Van Dusen form scaled by the nominal value fltTcRtd_g_tmp: the
        /// (gradi−100)·gradi³ term applies only below 0 °C, and both branches give the nominal
        /// value at 0.
        /// </summary>
        private static float MyTcRtd_g_PT(int type, float gradi, float fltTcRtd_g_tmp) {


            double val;
            if (gradi < 0)
                val = (fltTcRtd_g_tmp * (1 + (gPT[0] * gradi) + (gPT[1] * Pow(gradi, 2)) + ((gradi - 100) * gPT[2] * Pow(gradi, 3))));
            else
                val = (fltTcRtd_g_tmp * (1 + (gPT[0] * gradi) + (gPT[1] * Pow(gradi, 2))));

            return (float)val;
        }

        /// <summary>
        /// Copper curve: linear from 0 up, with extra quadratic and cubic terms below zero; both
        /// branches meet at fltTcRtd_g_tmp at 0.
        /// </summary>
        private static float MyTcRtd_g_CU(int type, float gradi, float fltTcRtd_g_tmp) {

            double val;
            if (gradi < 0)
                val = (fltTcRtd_g_tmp * (1 + (gCU[0] * gradi) + (gCU[1] * gradi * (gradi + 6.7)) + (gCU[2] * Pow(gradi, 3))));
            else
                val = (fltTcRtd_g_tmp * (1 + (gCU[0] * gradi)));
            return (float)val;
        }

        private static float MyTcRtd_g_NI(int type, float gradi, float fltTcRtd_g_tmp) {
            // Uses even powers 2, 4 and 6 beyond the linear term, whereas NI120 has its own cubic.
            double val = fltTcRtd_g_tmp * (1 + (gNI[0] * gradi) + (gNI[1] * Pow(gradi, 2)) + (gNI[2] * Pow(gradi, 4)) + (gNI[3] * Pow(gradi, 6)));
            return (float)val;

        }
        private static float MyTcRtd_g_NI_120(int type, float gradi, float fltTcRtd_g_tmp) {

            double val = fltTcRtd_g_tmp * (1 + (gNI_120[0] * gradi) + (gNI_120[1] * Pow(gradi, 2)) + (gNI_120[2] * Pow(gradi, 3)));
            return (float)val;
        }

        private static float Linearity(string key, float gradi) {
            float mV = 0;
            Calibrations.CalibrateModel model = GetModel(key);
            if (model != null) {
                // The model with ID "Frequency" maps by reciprocal instead of a line; gradi 0
                // gives float infinity.
                if (model.ID == "Frequency")
                    mV = 1.0f / gradi;
                else {
                    // Straight line through (Min1, Min2) and (Max1, Max2): with Min1 0, Max1 100,
                    // Min2 4 and Max2 20, m is 0.16 and q is 4, so gradi 50 gives 12. Max1 equal
                    // to Min1 divides by zero.
                    float m = (float)((model.Max2 - model.Min2) / (model.Max1 - model.Min1));
                    float q = (float)(model.Max2 - (m * model.Max1));

                    mV = m * gradi + q;
                }
            }
            // Returns 0 when no calibration model matches the key.
            return mV;


        }
        /// <summary>
        /// Returns the first model with this ID, scanning groups in GenerateList order; later
        /// duplicates are ignored.
        /// </summary>
        private static Calibrations.CalibrateModel GetModel(string key) {
            foreach (Calibrations.CalibrateModelGroup group in CalibrateModels.GenerateList) {
                Calibrations.CalibrateModel[] l = group.Where(x => x.ID == key).ToArray();
                if (l.Length > 0)
                    return l[0];
            }
            return null;
        }
    }
}

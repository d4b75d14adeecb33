/*
 * Inverse of Gradi_to_mV: turns a measured value back into a temperature, or into a primary value
 * for linear models, using the same item-ID codes. From 40, the RTD value goes through an inverse
 * polynomial chosen by range. For thermocouple codes, the cold-junction voltage is added back and
 * range selection works in microvolts. The chosen polynomial is then evaluated in millivolts.
 * Manager's result becomes Fahrenheit when that unit is set; Linearity's does not. MyTcRtd_m_mV_CJ
 * separately turns a cold-junction voltage into degrees.
 */
using System.Linq;
using it.dratefen.calibrator.Converters;
using static it.dratefen.calibrator.Models.ScaleRtd.Table_RTD;
using static System.Math;
namespace it.dratefen.calibrator.Models.ScaleRtd {
    public class MV_to_Gradi {
        public static float GetScaledMeasure(string type, float mV, float mVCJ) {
            int t = ModelKey[type];
            float gradi = 0;
            if (t >= 20)
                gradi = Manager(t, mV, mVCJ);
            else
                gradi = Linearity(type, mV);

            return gradi;
        }
        //convert mV to Celsius
        private static float Manager(int type, float mV, float mVCJ) {
            float gradi = 0;

            //convert RTD
            if (type >= 40) {

                // Same grouping as Gradi_to_mV: each run of three codes from 40 selects one
                // element, and codes from 61 leave gradi at 0.
                switch (((type - 40) / 3)) {
                    case 0:
                        gradi = MyTcRtd_m_PT100(mV); break;
                    case 1:
                        gradi = MyTcRtd_m_PT500(mV); break;

                    case 2:
                        gradi = MyTcRtd_m_PT1000(mV); break;

                    case 3:
                        gradi = MyTcRtd_m_CU50(mV); break;
                    case 4:
                        gradi = MyTcRtd_m_CU100(mV); break;

                    case 5:
                        gradi = MyTcRtd_m_NI100(mV); break;

                    case 6:
                        gradi = MyTcRtd_m_NI120(mV); break;
                }

            }//convert TC
            else if (type >= 20) {
                gradi = MyTcRtd_m_gr_TC(type, mV, mVCJ);
            }//other
            else if (type >= 10) {
                gradi = mV;
            }

            Settings.UnitOfTemperature u = Settings.UnitOfTemp();
            switch (u) {
                case Settings.UnitOfTemperature.FAHRENHEIT:
                    gradi = TemperatureConverter.ToFahrenheit(gradi);

                    break;


                default:

                    break;
            }

            return gradi;
        }

        /// <summary>
        /// Horner evaluation with c[0] as the highest-degree coefficient, the reverse of the
        /// thermocouple tables; a value exactly on a limit, such as 100 or 230, uses the higher
        /// set.
        /// </summary>
        private static float MyTcRtd_m_PT100(float mV) {
            double val;
            double[] c;
            if (mV < 100.0)
                c = mPT100_1;
            else if (mV < 230.0)
                c = mPT100_2;
            else
                c = mPT100_3;
            val = 0;
            for (int i = 0; i < c.Length; i++) {

                val *= mV;
                val += c[i];
            }
            return (float)val;
        }

        /// <summary>
        /// Same scheme as MyTcRtd_m_PT100, with range limits 500 and 1149.
        /// </summary>
        private static float MyTcRtd_m_PT500(float mV) {
            double val;
            double[] c;
            if (mV < 500.0)
                c = mPT500_1;
            else if (mV < 1149.0)
                c = mPT500_2;
            else
                c = mPT500_3;
            val = 0;
            for (int i = 0; i < c.Length; i++) {

                val *= mV;
                val += c[i];
            }
            return (float)val;
        }

        /// <summary>
        /// Same scheme, with range limits 1000 and 2297.
        /// </summary>
        private static float MyTcRtd_m_PT1000(float mV) {
            double val;
            double[] c;
            if (mV < 1000.0)
                c = mPT1000_1;
            else if (mV < 2297.0)
                c = mPT1000_2;
            else
                c = mPT1000_3;
            val = 0;
            for (int i = 0; i < c.Length; i++) {

                val *= mV;
                val += c[i];
            }
            return (float)val;
        }

        /// <summary>
        /// Two ranges split at 50; exactly 50 uses mCU50_2.
        /// </summary>
        private static float MyTcRtd_m_CU50(float mV) {
            double val;
            double[] c;
            if (mV < 50.0)
                c = mCU50_1;
            else
                c = mCU50_2;
            val = 0;
            for (int i = 0; i < c.Length; i++) {

                val *= mV;
                val += c[i];
            }
            return (float)val;
        }

        private static float MyTcRtd_m_CU100(float mV) {
            double val;
            double[] c;
            if (mV < 100.0)
                c = mCU100_1;
            else
                c = mCU100_2;
            val = 0;
            for (int i = 0; i < c.Length; i++) {

                val *= mV;
                val += c[i];
            }
            return (float)val;

        }

        /// <summary>
        /// One coefficient set over the whole range, highest degree first.
        /// </summary>
        private static float MyTcRtd_m_NI100(float mV) {
            double val;
            double[] c = mNI100;
            val = 0;
            for (int i = 0; i < c.Length; i++) {
                val *= mV;
                val += c[i];
            }
            return (float)val;
        }

        private static float MyTcRtd_m_NI120(float mV) {
            double val;
            double[] c = mNI120;
            val = 0;
            for (int i = 0; i < c.Length; i++) {

                val *= mV;
                val += c[i];
            }
            return (float)val;

        }

        /// <summary>
        /// Public thermocouple entry with no cold-junction voltage and no Fahrenheit conversion, so
        /// the result is in Celsius.
        /// </summary>
        public static float MyTcRtd_m_gr_TC(string type, float mV) {
            int t = ModelKey[type];
            return MyTcRtd_m_gr_TC(t, mV, 0);

        }


        private static float MyTcRtd_m_gr_TC(int type, float mV, float mVCJ) {
            double[] c = null;
            double val;
            float fltTcRtd_l_mV_Out = 0;


            //'Convert mV to uV and total offset for TC and the Reference Junction
            float fltCold_Junction_mV_Out = mVCJ;

            //SERVE SOLO PER I TC
            fltTcRtd_l_mV_Out = MyTcRtd_m_mV_TC_CJ(mV, fltCold_Junction_mV_Out);


            // fltTcRtd_l_mV_Out now holds (mV + mVCJ)·1000, and the limits below are in that unit.
            // For example, mV 1.5 with mVCJ 0.5 gives 2000; for code 25 that lies between 1923 and
            // 11361, which selects Rn_2. Codes outside 20–28 leave c null, and the loop throws.
            if (type == 20) {

                if (fltTcRtd_l_mV_Out < 0)
                    c = Jn_1;
                else if (fltTcRtd_l_mV_Out > 42919)
                    c = Jn_3;
                else
                    c = Jn_2;
            } else if (type == 21) {
                if (fltTcRtd_l_mV_Out < 0)
                    c = Kn_1;
                else if (fltTcRtd_l_mV_Out > 20644)
                    c = Kn_3;
                else
                    c = Kn_2;


            } else if (type == 22) {
                if (fltTcRtd_l_mV_Out < 0)
                    c = Tn_1;
                else
                    c = Tn_2;

            } else if (type == 23) {

                if (fltTcRtd_l_mV_Out < 0)
                    c = En_1;
                else
                    c = En_2;


            } else if (type == 24) {
                if (fltTcRtd_l_mV_Out < 0)
                    c = Nn_1;
                else if (fltTcRtd_l_mV_Out > 20613)
                    c = Nn_3;
                else
                    c = Nn_2;


            } else if (type == 25) {
                if (fltTcRtd_l_mV_Out < 1923.0)
                    c = Rn_1;
                else if (fltTcRtd_l_mV_Out > 19739.0)
                    c = Rn_4;
                else if (fltTcRtd_l_mV_Out > 11361.0)
                    c = Rn_3;
                else
                    c = Rn_2;



            } else if (type == 26) {
                if (fltTcRtd_l_mV_Out < (1874))
                    c = Sn_1;
                else if (fltTcRtd_l_mV_Out > (17536))
                    c = Sn_4;
                else if (fltTcRtd_l_mV_Out > (10332))
                    c = Sn_3;
                else
                    c = Sn_2;


            } else if (type == 27) {
                if (fltTcRtd_l_mV_Out < (2431))
                    c = Bn_1;
                else
                    c = Bn_2;


            } else if (type == 28) {

                if (fltTcRtd_l_mV_Out < (0))
                    c = Ln_1;
                else
                    c = Ln_2;


            }
            // Back to millivolts before evaluating, so the polynomial variable is in mV even
            // though the range was picked in µV.
            fltTcRtd_l_mV_Out /= 1000;
            val = 0;
            // Runs from the last index down, so here c[0] is the constant term, the opposite order
            // to the RTD and cold-junction tables.
            for (int i = c.Length - 1; i > -1; i--) {
                val *= fltTcRtd_l_mV_Out;
                val += c[i];
            }
            return (float)val;
        }

        /// <summary>
        /// Evaluates a cubic in mvCJ from the first four coefficients of the code's table, highest
        /// degree first; codes outside 20–28 leave c null, and the loop throws.
        /// </summary>
        private static float MyTcRtd_m_mV_CJ(int type, float mvCJ) {

            double[] c = null;

            if (type == 20)
                c = tNTC_TC_J;
            else if (type == 21)
                c = tNTC_TC_K;
            else if (type == 22)
                c = tNTC_TC_T;
            else if (type == 23)
                c = tNTC_TC_E;
            else if (type == 24)
                c = tNTC_TC_N;
            else if (type == 25)
                c = tNTC_TC_R;
            else if (type == 26)
                c = tNTC_TC_S;
            else if (type == 27)
                c = tNTC_TC_B;
            else if (type == 28)
                c = tNTC_TC_L;
            //'Convert mV back to Celsius (double precision unnecessary)

            double val = 0;
            for (int i = 0; i < 4; i++) {
                val *= mvCJ;
                val += c[i];
            }
            return (float)val;
        }
        /// <summary>
        /// Public entry by item ID; the result is not converted to Fahrenheit.
        /// </summary>
        public static float MyTcRtd_m_mV_CJ(string type, float mvCJ) {
            int t = ModelKey[type];
            return MyTcRtd_m_mV_CJ(t, mvCJ);
        }


        private static float MyTcRtd_m_mV_TC_CJ(float mV, float tcRtd_m_mV_CJ) {
            // Adds the cold-junction voltage to restore the full thermocouple voltage, undoing the
            // subtraction in Gradi_to_mV, and scales mV to µV.
            float mV_out = mV + tcRtd_m_mV_CJ;
            return mV_out * 1000;
        }

        private static float Linearity(string key, float mv) {
            float gradi = 0;
            Calibrations.CalibrateModel model = GetModel(key);

            if (model != null) {
                // A reciprocal is its own inverse, so the forward and reverse Frequency mappings
                // agree.
                if (model.ID == "Frequency") {
                    gradi = 1f / mv;
                } else {

                    // Forward line with the axes swapped: with Min1 0, Max1 100, Min2 4 and Max2
                    // 20, m is 6.25 and q is −25, so mv 12 gives 50, the value the forward line
                    // maps to 12.
                    float m = (float)((model.Max1 - model.Min1) / (model.Max2 - model.Min2));
                    float q = (float)(model.Max1 - (m * model.Max2));
                    gradi = (m * mv + q);

                }
            }

            // Returns 0 when no model matches the key.
            return gradi;
        }

        /// <summary>
        /// First model with this ID in GenerateList order, as in Gradi_to_mV.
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

/*
 * Holds static lookup data: a lazily built map from mode names to integer codes, nominal
 * resistances as float constants, and coefficient arrays grouped by resistance material and by
 * thermocouple letter. No code in this class computes with the arrays. They are readonly static
 * fields, so every reader shares the same instances. The thermocouple arrays appear in several
 * families with letter prefixes (n, g, tNTC_TC). Within each family they follow the same J, K, T,
 * E, N, R, S, B, L order that ModelKey gives codes 20 to 28. Array lengths differ, even between
 * sets of one family and letter.
 */
using System.Collections.Generic;

namespace it.dratefen.calibrator.Models.ScaleRtd
{
    public class Table_RTD
    {
        /// <summary>
        /// Keys are unique but values are not. The Measure and Generation names, with or without
        /// 420, share 0 or 1, and Frequency and PulseTrain share 5. Because of this, a code cannot
        /// be turned back into a single name.
        /// </summary>
        public static Dictionary<string, int> ModelKey
        {
            get
            {
                // The null check is the only guard, so the map is filled once on the first read
                // and every later read returns the same instance. Entries a caller adds or removes
                // are seen by all readers.
                if (_ModelKey == null)
                {
                    // _ModelKey is assigned before filling. If Add throws on a repeated key, the
                    // first read fails, and later reads then return the partly filled map without
                    // throwing.
                    _ModelKey = new Dictionary<string, int>();
                    // Passive maps to 0 and Active to 1, whether the name says Measure or
                    // Generation.
                    _ModelKey.Add("MeasurePassiveCurrent", 0);
                    _ModelKey.Add("MeasureActiveCurrent", 1);
                    _ModelKey.Add("GenerationPassiveCurrent", 0);
                    _ModelKey.Add("GenerationActiveCurrent", 1);

                    // The 420 names repeat the codes of the plain names above.
                    _ModelKey.Add("MeasurePassiveCurrent420", 0);
                    _ModelKey.Add("MeasureActiveCurrent420", 1);
                    _ModelKey.Add("GenerationPassiveCurrent420", 0);
                    _ModelKey.Add("GenerationActiveCurrent420", 1);

                    // Codes 2 to 4 follow the current codes. Code 5 is added last, at the end of
                    // the map.
                    _ModelKey.Add("VoltageHi", 2);
                    _ModelKey.Add("VoltageLow", 3);
                    _ModelKey.Add("LoadCell", 4);

                    // ColdJunction stands alone at 10. Each thermocouple gets 20 plus its place in
                    // J, K, T, E, N, R, S, B, L, so L, the ninth, is 28.
                    _ModelKey.Add("ColdJunction", 10);
                    _ModelKey.Add("ThermocoupleJ", 20);
                    _ModelKey.Add("ThermocoupleK", 21);
                    _ModelKey.Add("ThermocoupleT", 22);
                    _ModelKey.Add("ThermocoupleE", 23);
                    _ModelKey.Add("ThermocoupleN", 24);
                    _ModelKey.Add("ThermocoupleR", 25);
                    _ModelKey.Add("ThermocoupleS", 26);
                    _ModelKey.Add("ThermocoupleB", 27);
                    _ModelKey.Add("ThermocoupleL", 28);

                    // Code = 40 + 3 × material index + (wires − 2), with materials indexed Pt100
                    // 0, Pt500 1, Pt1000 2, Cu50 3, Cu100 4, Ni100 5, Ni120 6. For example,
                    // Cu100_4W is 40 + 12 + 2 = 54, and the range runs from 40 (Pt100_2W) to 60
                    // (Ni120_4W).
                    _ModelKey.Add("Pt100_2W", 40);
                    _ModelKey.Add("Pt100_3W", 41);
                    _ModelKey.Add("Pt100_4W", 42);
                    _ModelKey.Add("Pt500_2W", 43);
                    _ModelKey.Add("Pt500_3W", 44);
                    _ModelKey.Add("Pt500_4W", 45);
                    _ModelKey.Add("Pt1000_2W", 46);
                    _ModelKey.Add("Pt1000_3W", 47);
                    _ModelKey.Add("Pt1000_4W", 48);
                    _ModelKey.Add("Cu50_2W", 49);
                    _ModelKey.Add("Cu50_3W", 50);
                    _ModelKey.Add("Cu50_4W", 51);
                    _ModelKey.Add("Cu100_2W", 52);
                    _ModelKey.Add("Cu100_3W", 53);
                    _ModelKey.Add("Cu100_4W", 54);
                    _ModelKey.Add("Ni100_2W", 55);
                    _ModelKey.Add("Ni100_3W", 56);
                    _ModelKey.Add("Ni100_4W", 57);
                    _ModelKey.Add("Ni120_2W", 58);
                    _ModelKey.Add("Ni120_3W", 59);
                    _ModelKey.Add("Ni120_4W", 60);

                    // Both names map to 5, filling the gap between 4 and 10. Codes 6 to 9, 11 to
                    // 19 and 29 to 39 are not used.
                    _ModelKey.Add("Frequency", 5);
                    _ModelKey.Add("PulseTrain", 5);

                }

                return _ModelKey;
            }
        }


        /// <summary>
        /// Stays null until the first read of ModelKey builds the map.
        /// </summary>
        static Dictionary<string, int> _ModelKey = null;

        // Nominal resistances in ohm at 0 °C
        public const float PT100 = 100f;
        /// <summary>
        /// Being const, these values are copied into every assembly that reads them, so changing
        /// one takes effect there only after that assembly is rebuilt.
        /// </summary>
        public const float PT500 = 500f;
        public const float PT1000 = 1000f;
        public const float CU50 = 50f;
        /// <summary>
        /// PT100, CU100 and NI100 all equal 100f, so the value alone does not tell the material.
        /// </summary>
        public const float CU100 = 100f;
        public const float NI100 = 100f;
        public const float NI120 = 120f;

        // PT100 coefficients
        public readonly static double[] mPT100_1 = new double[] {
                    -5.85982607563096E-06
                    , 0.0025176466
                    , 2.2276178995
                    , -242.0902480482 };

        /// <summary>
        /// Readonly fixes only the field's reference, here and for every array below. Elements can
        /// still be assigned, and such a write is seen by every reader. PT100 has three sets of
        /// four entries, whose last entries are −242.09…, −247.41… and −263.04…
        /// </summary>
        public readonly static double[] mPT100_2 = new double[] {
                    9.53220615705921E-07
                    , 0.0006615778
                    , 2.398335365
                    , -247.4063752574 };

        /// <summary>
        /// The last entry, −263.0426327153, is repeated unchanged in mPT500_3 and mPT1000_3, as the
        /// other sets' last entries are in their PT500 and PT1000 counterparts.
        /// </summary>
        public readonly static double[] mPT100_3 = new double[] {
                    1.93724558232795E-06
                    , -7.07422198338245E-05
                    , 2.5826133466
                    , -263.0426327153 };

        // PT500 coefficients
        public readonly static double[] mPT500_1 = new double[] {
                    -4.68786086050471E-08
                    , 0.0001007059
                    , 0.44552357999
                    , -242.0902480482 };

        /// <summary>
        /// Each entry is the same-position mPT100_2 entry divided by a power of 5, except the last,
        /// which is unchanged. For example, 2.398335365 / 5 = 0.479667073, 0.0006615778 / 25 ≈
        /// 2.64631E-05, and 9.53220615705921E-07 / 125 ≈ 7.62576E-09. The three PT sets of one
        /// number must therefore change together.
        /// </summary>
        public readonly static  double[] mPT500_2 = new double[] {
                    7.62576492656525E-09
                    , 2.64631135165643E-05
                    , 0.479667073
                    , -247.4063752574 };

        /// <summary>
        /// Same scaling from mPT100_3: 2.5826133466 / 5 = 0.5165226693, and the last entry is
        /// shared.
        /// </summary>
        public readonly static  double[] mPT500_3 = new double[] {
                    1.54979646586138E-08
                    , -2.82968879330551E-06
                    , 0.5165226693
                    , -263.0426327153 };

        // PT1000 coefficients
        public readonly static  double[] mPT1000_1 = new double[] {
                    -5.85982607563089E-09
                    , 2.51764661781551E-05
                    , 0.22276179
                    , -242.0902480482 };

        /// <summary>
        /// Scaled from mPT100_2 by 10, 100 and 1000 in place of 5, 25 and 125. For example,
        /// 2.398335365 / 10 = 0.2398335365, and 0.0006615778 / 100 ≈ 6.61578E-06.
        /// </summary>
        public readonly static  double[] mPT1000_2 = new double[] {
                    9.53E-10
                    , 6.61577837914107E-06
                    , 0.2398335365
                    , -247.4063752574 };

        /// <summary>
        /// Scaled from mPT100_3 the same way: 2.5826133466 / 10 ≈ 0.2582613347, and
        /// −7.07422198338245E-05 / 100 ≈ −7.07422E-07.
        /// </summary>
        public readonly static  double[] mPT1000_3 = new double[] {
                    1.93724558232657E-09
                    , -7.07422198324989E-07
                    , 0.2582613347
                    , -263.0426327153 };

        // CU50 coefficients
        public readonly static  double[] mCU50_1 = new double[] {
                    -1.09763535365811E-05
                    ,  0.0049524466
                    ,  4.2657044906            
                    , -224.2918138416 };

        /// <summary>
        /// CU50 has two sets, not three like the PT materials. In this set the first two entries
        /// are of order 1E-18 and 1E-16.
        /// </summary>
        public readonly static  double[] mCU50_2 = new double[] {
                    -3.58364206572791E-18
                    , 7.87658220354629E-16
                    , 4.6728971963
                    , -233.6448598131 };

        // CU100 coefficients
        public readonly static  double[] mCU100_1 = new double[] {
                    -1.372E-06
                    , 0.0012381117
                    , 2.1328522453                    
                    , -224.2918138416 };

        /// <summary>
        /// Each CU100 set is the matching CU50 set with its first three entries divided by 8, 4 and
        /// 2, while the last entry is kept. For example, 4.6728971963 / 2 ≈ 2.3364485981 and
        /// 0.0049524466 / 4 ≈ 0.0012381117, with −233.6448598131 shared.
        /// </summary>
        public readonly static  double[] mCU100_2 = new double[] {
                    -4.47955258215989E-19
                    , 1.96914555088657E-16
                    , 2.3364485981
                    , -233.6448598131 };

        // NI100 coefficients
        public readonly static  double[] mNI100 = new double[] {
                    -6.73918553776235E-13
                    ,  8.32536187689097E-10
                    , -4.25254391883372E-07
                    ,  0.0001177464
                    , -0.0211971851
                    ,  3.856160297
                    , -256.5104695984 };

        // NI120 coefficients
        public readonly static  double[] mNI120 = new double[] {
                     -5.13464444067E-14
                   ,  8.6966295586E-11
                   ,  -6.4262685522692E-08
                   ,  2.795002044769E-05
                   ,  -0.008546861287616
                   ,  2.62286817584674
                   ,  -228.651050179845 };

        /// <summary>
        /// A single gPT set stands beside the separate PT100, PT500 and PT1000 m sets.
        /// </summary>
        public readonly static  double[] gPT =  new double[] {
                    3.9083E-03
                    , -5.775E-07
                    , -4.183E-12 };

        /// <summary>
        /// gCU also has three entries, but its third entry is positive where gPT's is negative.
        /// </summary>
        public readonly static  double[] gCU =  new double[] {
                    4.28E-03
                    , -6.2032E-07
                    , 8.5154E-10  };

        /// <summary>
        /// gNI has four entries while gPT, gCU and gNI_120 have three, so the g sets do not share
        /// one length.
        /// </summary>
        public readonly static  double[] gNI =  new double[] {
                    0.5485E-02
                    , 0.665E-05
                    , 0.2805E-10
                    , 0.2111E-16};

        /// <summary>
        /// Every entry differs from gNI at the same position, for example 0.588E-02 against
        /// 0.5485E-02.
        /// </summary>
        public readonly static  double[] gNI_120 =  new double[] {
                    0.588E-02
                    , 0.7872E-05
                    , 0.471E-08};

        // THERMOCOUPLE J
        public readonly static  double[] Jn_1 = new double[] {	0.0000000
                , 1.9528268E+01
                , -1.2286185
                , -1.0752178
                , -0.59086933
                , -0.17256713
                , -2.8131513E-02
                , -2.3963370E-03
                , -8.3823321E-05 } ;

        /// <summary>
        /// J has three n sets of nine, eight and six entries. Jn_1 and Jn_2 open with zero, and
        /// Jn_3 opens with −3113.58187.
        /// </summary>
        public readonly static  double[] Jn_2 = new double[] {  0.0000000
               , 19.78425
               , -0.2001204
               , +0.01036969
               , -0.0002549687
               , +3.585153E-06
               , -5.344285E-08
               , +5.09989E-10 };

        /// <summary>
        /// The entries alternate in sign, from −3.1135818700E+03 down to 4.73886084E-06.
        /// </summary>
        public readonly static  double[] Jn_3 = new double[] {-3.1135818700E+03
               , 3.0054368400E+02
               , -9.9477323E+00
               , 1.70276630E-01
               , -1.43033468E-03
               , 4.73886084E-06 };

        // THERMOCOUPLE K
        public readonly static double[] Kn_1 = new double[] {	0.000000
                , 2.5173462E+01
                , -1.1662878
                , -1.0833638E+00
                , -8.9773540E-01
                , -3.7342377E-01
                , -8.6632643E-02
                , -1.0450598E-02
                , -5.1920577E-04 };

        /// <summary>
        /// K keeps J's three-set layout, with nine, ten and seven entries. Kn_1 and Kn_2 open with
        /// zero.
        /// </summary>
        public readonly static double[] Kn_2 = new double[] {0.000000E+00,
                2.508355E+01,
                7.860106E-02,
                -2.503131E-01,
                8.315270E-02,
                -1.228034E-02,
                9.804036E-04,
                -4.413030E-05,
                1.057734E-06,
                -1.052755E-08
        };

        /// <summary>
        /// Only this K set opens with a nonzero entry, −131.8058.
        /// </summary>
        public readonly static double[] Kn_3 = new double[] {-1.3180580E+02,
                4.8302220E+01,
                -1.6460310,
                5.4647310E-02,
                -9.6507150E-04,
                8.8021930E-06,
                -3.1081000E-08 };

        // THERMOCOUPLE T
        public readonly static double[] Tn_1 = new double[] {0.000000E+00,
                2.5949192E+01,
                -2.1316967E-01,
                7.9018692E-01,
                4.2527777E-01,
                1.3304473E-01,
                2.0241446E-02,
                1.2668171E-03 };

        /// <summary>
        /// T has two n sets, of eight and seven entries, both opening with zero and with no third
        /// set.
        /// </summary>
        public readonly static double[] Tn_2 = new double[]{0.000000E+00,
                2.592800E+01,
                -7.602961E-01,
                4.637791E-02,
                -2.165394E-03,
                6.048144E-05,
                -7.293422E-07
        };

        // THERMOCOUPLE E
        public readonly static  double[] En_1 = new double[]    {0.0000000E+00
                            , 1.6977288E+01
                            , -4.3514970E-01
                            , -1.5859697E-01
                            , -9.2502871E-02
                            , -2.6084314E-02
                            , -4.1360199E-03
                            , -3.4034030E-04
                            , -1.1564890E-05 };
        /// <summary>
        /// E has two n sets, of nine and ten entries, both opening with zero.
        /// </summary>
        public readonly static  double[] En_2 = new double[] {0.000000E+00,
                1.7057035E+01,
                -2.3301759E-01,
                6.5435585E-03,
                -7.3562749E-05,
                -1.7896001E-06,
                8.4036165E-08,
                -1.3735879E-09,
                1.0629823E-11,
                -3.2447087E-14
        };

        // THERMOCOUPLE N
        public readonly static  double[] Nn_1 = new double[] {0.000000E+00,
                                    3.8436847E+01,
                                    1.1010485E+00,
                                    5.2229312E+00,
                                    7.2060525E+00,
                                    5.8488586E+00,
                                    2.7754916E+00,
                                    7.7075166E-01,
                                    1.1582665E-01,
                                    7.3138868E-03 };

        /// <summary>
        /// N has three n sets, of ten, eight and six entries. The first two open with zero.
        /// </summary>
        public readonly static  double[] Nn_2 = new double[] {0.000000E+00,
                                    3.868960E+01,
                                    -1.082670E+00,
                                    4.702050E-02,
                                    -2.121690E-06,
                                    -1.172720E-04,
                                    5.392800E-06,
                                    -7.981560E-08
                };

        /// <summary>
        /// The opening entry is 19.72485, unlike the zero that opens Nn_1 and Nn_2.
        /// </summary>
        public readonly static  double[] Nn_3 = new double[] {1.972485E+01,
                                    3.300943E+01,
                                    -3.915159E-01,
                                    9.855391E-03,
                                    -1.274371E-04,
                                    7.767022E-07
                };

        // THERMOCOUPLE R
        public readonly static  double[] Rn_1 = new double[] {0E+00
                    ,1.8891380E+02
                    ,-9.3835290E+01
                    ,1.3068619E+02
                    ,-2.2703580E+02
                    ,3.5145659E+02
                    ,-3.8953900E+02
                    ,2.8239471E+02
                    ,-1.2607281E+02
                    ,3.1353611E+01
                    ,-3.3187769 };

        /// <summary>
        /// R has four n sets, of eleven, ten, six and five entries. Only Rn_1 opens with zero.
        /// </summary>
        public readonly static  double[] Rn_2 = new double[] {		1.334584505E+1
                    ,1.472644573E+2
                    ,-1.844024844E+1
                    ,4.031129726E+0
                    ,-6.249428360E-1
                    ,6.468412046E-2
                    ,-4.458750426E-3
                    ,1.994710149E-4
                    ,-5.313401790E-6
                    ,6.481976217E-8 };

        /// <summary>
        /// Six entries, opening with −81.99599416.
        /// </summary>
        public readonly static  double[] Rn_3 = new double[] {	-8.199599416E+1
                    ,1.553962042E+2
                    ,-8.342197663E+0
                    ,4.279433549E-1
                    ,-1.191577910E-2
                    ,1.492290091E-4 };

        /// <summary>
        /// Its opening entry, 3.406177836E+4, is the largest in the R sets, and its five entries
        /// alternate in sign.
        /// </summary>
        public readonly static  double[] Rn_4 = new double[] {	3.406177836E+4
                    ,-7.023729171E+3
                    ,5.582903813E+2
                    ,-1.952394635E+1
                    ,2.560740231E-1 };

        // THERMOCOUPLE S
        public readonly static  double[] Sn_1 = new double[] {0.000000E+00
                    ,1.8494946E+02
                    ,-8.00504062E+01
                    ,1.0223743E+02
                    ,-1.52248592E+02
                    ,1.88821343E+02
                    ,-1.59085941E+02
                    ,8.2302788E+01
                    ,-2.34181944E+01
                    ,2.7978626};

        /// <summary>
        /// S mirrors R's four-set layout with ten, ten, six and five entries. Only Sn_1 opens with
        /// zero.
        /// </summary>
        public readonly static  double[] Sn_2 = new double[] {1.291507177E+01
                    ,1.466298863E+02
                    ,-1.534713402E+01
                    ,3.145945973
                    ,-4.163257839E-01
                    ,3.187963771E-02
                    ,-1.291637500E-03
                    ,2.183475087E-05
                    ,-1.447379511E-07
                    ,8.211272125E-09 };

        /// <summary>
        /// Six entries, opening with −80.87801117, like Rn_3's −81.99599416.
        /// </summary>
        public readonly static  double[] Sn_3 = new double[] {
                    -8.087801117E+01
                    , 1.621573104E+02
                    , -8.536869453
                    , 4.719686976E-01
                    , -1.441693666E-02
                    , 2.081618890E-04
                    };

        /// <summary>
        /// Its opening entry, 5.333875126E+04, is the largest in the S sets, and its signs
        /// alternate.
        /// </summary>
        public readonly static  double[] Sn_4 = new double[] {
                            5.333875126E+04
                            , -1.235892298E+04
                            , 1.092657613E+03
                            , -4.265693686E+01
                            , 6.247205420E-01};

        // THERMOCOUPLE B
        public readonly static  double[] Bn_1 = new double[] {9.8423321E+01
                    ,6.99715E+02
                    ,-8.4765304E+02
                    ,1.0052644E+03
                    ,-8.3345952E+02
                    ,4.5508542E+02
                    ,-1.5523037E+02
                    ,2.988675E+01
                    ,-2.474286E+00
            };

        /// <summary>
        /// B has two n sets of nine entries each. Neither opens with zero: they open with 98.423321
        /// and 213.1507100.
        /// </summary>
        public readonly static  double[] Bn_2 = new double[] {2.131507100E+02
                    ,2.851050400E+02
                    ,-5.274288700E+01
                    ,9.916080400
                    ,-1.296530300
                    ,1.119587000E-01
                    ,-6.062519900E-03
                    ,1.866169600E-04
                    ,-2.487858500E-06 };


        // THERMOCOUPLE L
        public readonly static  double[] Ln_1 = new double[] {
                    0.000115730670E+00
                    , 1.5884573e+01
                    , 0.4045855400E-01
                    , 3.1700640E-01
                    , 1.6661280E-01
                    , 5.1946958E-02
                    , 9.5288883E-03
                    , 1.0301283E-03
                    , 6.0654431E-05
                    , 1.5131878E-06 
                    };

        /// <summary>
        /// L has two n sets of ten entries each. Ln_1 opens with 0.00011573067 and this set with
        /// 0.0072069422, not with zero.
        /// </summary>
        public readonly static  double[] Ln_2 = new double[] {
                    0.0072069422
                    , 1.5775525e+01
                    , -2.2611830E-01
                    , 9.4286756E-03
                    , -3.5394655E-04
                    , 1.0050886E-05
                    , -1.9323678E-07
                    , 2.3816891E-09
                    , -1.7130654E-11
                    , 5.4857331E-14
                    };

        /// <summary>
        /// There are nine tNTC_TC sets of four entries each, one per thermocouple letter from J to
        /// L.
        /// </summary>
        public readonly static  double[] tNTC_TC_J = new double[]{ -2.53648057155974E-09
                    , 8.82866444491714E-06
                    , -0.0124982605
                    , 7.8772627588 };

        /// <summary>
        /// Like every tNTC_TC set, the signs run negative, positive, negative, positive.
        /// </summary>
        public readonly static  double[] tNTC_TC_K = new double[]{ -1.9258928856514E-09
                    , 6.69227531677213E-06
                    , -0.0095380271
                    , 6.0848571711 };

        public readonly static  double[] tNTC_TC_T = new double[]{ -2.12070893947169E-09
                    , 7.52205720054875E-06
                    , -0.0106148443
                    , 6.4998332887 };

        /// <summary>
        /// E's set has larger entries than J's at each position, for example 9.5378877179 against
        /// 7.8772627588 in the last.
        /// </summary>
        public readonly static  double[] tNTC_TC_E = new double[]{ -3.099972688476E-09
                    , 1.0904105462211E-05
                    , -0.0153970724
                    , 9.5378877179 };

        public readonly static  double[] tNTC_TC_N = new double[]{ -1.38668905010078E-09
                    , 4.849E-06
                    , -0.0067975856
                    , 4.1934050606 };

        /// <summary>
        /// R's and S's sets lie close together, with last entries 0.9962948236 and 0.9894608021.
        /// </summary>
        public readonly static  double[] tNTC_TC_R = new double[]{ -3.15886732503503E-10
                    , 1.15884987212193E-06
                    , -0.0016586582
                    , 0.9962948236 };

        public readonly static  double[] tNTC_TC_S = new double[]{ -3.13684576076957E-10
                    , 1.14291023402666E-06
                    , -0.0016349103
                    , 0.9894608021 };

        /// <summary>
        /// B's set has the smallest last entry of the nine, 0.0801880217.
        /// </summary>
        public readonly static  double[] tNTC_TC_B = new double[]{ -6.25301720506623E-11
                    , 2.13E-07
                    , -0.0002328457
                    , 0.0801880217 };

        /// <summary>
        /// L's set has the largest last entry of the nine, 10.3541380689.
        /// </summary>
        public readonly static  double[] tNTC_TC_L = new double[]{ -3.35015160314864E-09
                    , 1.18052518201945E-05
                    , -0.0167014546
                    , 10.3541380689 };

        // THERMOCOUPLE J
        public readonly static double[] Jg_1 = new double[] {0
                , 0.0503811878150000
                , 0.0000304758369300
                , -8.568106572E-08
                , 1.3228195295E-10
                , -1.7052958337E-13
                , 2.0948090697E-16
                , -1.2538395336E-19
                , 1.5631725697E-23 };

        /// <summary>
        /// J has two g sets. Jg_1 has nine entries opening with zero, and this set has six opening
        /// with 296.45625681.
        /// </summary>
        public readonly static double[] Jg_2 = new double[] {
                296.45625681000,
                -1.4976127786000,
                0.0031787103924,
                -0.0000031847686701,
                0.0000000015720819004,
                -3.0691369056E-13
        };

        // THERMOCOUPLE K
        public readonly static double[] Kg_1 = new double[] {
                0
                ,0.0394501280250
                ,2.3622373598E-05
                ,-3.2858906784E-07
                ,-4.9904828777E-09
                ,-6.7509059173E-11
                ,-5.7410327428E-13
                ,-3.1088872894E-15
                ,-1.0451609365E-17
                ,-1.9889266878E-20
                ,-1.6322697486E-23
        };

        /// <summary>
        /// K has three g sets, of eleven, ten and three entries. This one opens with
        /// −0.017600413686, not zero.
        /// </summary>
        public readonly static double[] Kg_2 = new double[] {
                -0.01760041368600
                ,0.03892120497500
                ,0.00001855877003200
                ,-0.00000009945759287400
                ,3.1840945719E-10
                ,-5.6072844889E-13
                ,5.6075059059E-16
                ,-3.2020720003E-19
                ,9.7151147152E-23
                ,-1.2104721275E-26
        };

        /// <summary>
        /// With three entries this is the shortest array in the class, and its last entry,
        /// 126.9686, is its largest.
        /// </summary>
        public readonly static double[] Kg_3 = new double[] {
                0.1185976,
                -0.0001183432,
                126.9686
        };

        // THERMOCOUPLE T
        public readonly static double[] Tg_1 = new double []{
                0,
                0.0387481063640,
                4.4194434347E-05,
                1.1844323105E-07,
                2.0032973554E-08,
                9.0138019559E-10,
                2.2651156593E-11,
                3.6071154205E-13,
                3.8493939883E-15,
                2.8213521925E-17,
                1.4251594779E-19,
                4.8768662286E-22,
                1.079553927E-24,
                1.3945027062E-27,
                7.9795153927E-31
        };

        /// <summary>
        /// Tg_1 and Tg_2 share their first two entries, 0 and 0.0387481063640, then diverge. Tg_1
        /// has fifteen entries, the most of any array here, and Tg_2 has nine.
        /// </summary>
        public readonly static double[] Tg_2 = new double []{
                0,
                0.0387481063640,
                3.329222788E-05,
                2.0618243404E-07,
                -2.1882256846E-09,
                1.0996880928E-11,
                -3.0815758772E-14,
                4.547913529E-17,
                -2.7512901673E-20
        };

        // THERMOCOUPLE E
        public readonly static double[] Eg_1 = new double []{
                0,
                0.0586655087080,
                4.5410977124E-05,
                -7.7998048686E-07,
                -2.5800160843E-08,
                -5.9452583057E-10,
                -9.3214058667E-12,
                -1.0287605534E-13,
                -8.0370123621E-16,
                -4.3979497391E-18,
                -1.6414776355E-20,
                -3.9673619516E-23,
                -5.5827328721E-26,
                -3.4657842013E-29
        };

        /// <summary>
        /// This set's second entry, 0.0586655087100, differs from Eg_1's 0.0586655087080 only from
        /// the eleventh decimal place. The two sets have fourteen and eleven entries.
        /// </summary>
        public readonly static double[] Eg_2 = new double []{
                0,
                0.0586655087100,
                4.5032275582E-05,
                2.8908407212E-08,
                -3.3056896652E-10,
                6.502440327E-13,
                -1.9197495504E-16,
                -1.2536600497E-18,
                2.1489217569E-21,
                -1.4388041782E-24,
                3.5960899481E-28
        };

        // THERMOCOUPLE N
        public readonly static double[] Ng_1 = new double[]{
                0,
                0.02615910596200,
                1.0957484228E-05,
                -9.3841111554E-08,
                -4.6412039759E-11,
                -2.6303357716E-12,
                -2.2653438003E-14,
                -7.6089300791E-17,
                -9.3419667835E-20
        };

        /// <summary>
        /// N's two g sets have nine and eleven entries, and both open with zero.
        /// </summary>
        public readonly static double[] Ng_2 = new double[]{
                0,
                0.02592939460100,
                1.571014188E-05,
                4.3825627237E-08,
                -2.5261169794E-10,
                6.4311819339E-13,
                -1.0063471519E-15,
                9.9745338992E-19,
                -6.0863245607E-22,
                2.0849229339E-25,
                -3.0682196151E-29
        };

        // THERMOCOUPLE R
        public readonly static double[] Rg_1 = new double []{
                0,
                0.00528961729765000,
                1.39166589782E-05,
                -2.38855693017E-08,
                3.56916001063E-11,
                -4.62347666298E-14,
                5.00777441034E-17,
                -3.73105886191E-20,
                1.57716482367E-23,
                -2.81038625251E-27
        };

        /// <summary>
        /// R has three g sets, of ten, six and five entries. Only Rg_1 opens with zero.
        /// </summary>
        public readonly static double[] Rg_2 = new double []{
                2.95157925316,
                -0.00252061251332,
                1.59564501865E-05,
                -7.64085947576E-09,
                2.05305291024E-12,
                -2.93359668173E-16
        };

        /// <summary>
        /// Five entries, opening with 152.232118209.
        /// </summary>
        public readonly static double[] Rg_3 = new double []{
                152.232118209,
                -0.268819888545,
                0.000171280280471,
                -3.45895706453E-08,
                -9.34633971046E-15
        };

        // THERMOCOUPLE S
        public readonly static double[] Sg_1 = new double[] {
                0,
                0.00540313308631,
                1.2593428974E-05,
                -2.32477968689E-08,
                3.22028823036E-11,
                -3.31465196389E-14,
                2.55744251786E-17,
                -1.25068871393E-20,
                2.71443176145E-24
        };

        /// <summary>
        /// S has three g sets like R, of nine, five and five entries. Only Sg_1 opens with zero.
        /// </summary>
        public readonly static double[] Sg_2 = new double[] {
                1.32900444085,
                0.00334509311344,
                6.54805192818E-06,
                -1.64856259209E-09,
                1.29989605174E-14
        };

        /// <summary>
        /// The entries track Rg_3 closely: 146.628232636 against 152.232118209 in the first, and
        /// −9.43223690612E-15 against −9.34633971046E-15 in the last.
        /// </summary>
        public readonly static double[] Sg_3 = new double[] {
                146.628232636,
                -0.258430516752,
                0.000163693574641,
                -3.30439046987E-08,
                -9.43223690612E-15
        };

        // THERMOCOUPLE B
        public readonly static double[] Bg_1 = new double[] {
                0,
                -0.000246508183460,
                5.9040421171E-06,
                -1.3257931636E-09,
                1.5668291901E-12,
                -1.694452924E-15,
                6.2990347094E-19
        };

        /// <summary>
        /// B's g sets have seven and nine entries. Bg_1 opens with zero and this set with
        /// −3.8938168621.
        /// </summary>
        public readonly static double[] Bg_2 = new double[] {
                -3.89381686210,
                0.0285717474700,
                -8.4885104785E-05,
                1.5785280164E-07,
                -1.6835344864E-10,
                1.1109794013E-13,
                -4.4515431033E-17,
                9.8975640821E-21,
                -9.3791330289E-25
        };

        // THERMOCOUPLE L
        public readonly static double[] Lg_1 = new double[] {
                -0.000058952244000,
                0.063391502000,
                0.000067592964000,
                0.00000020672566000,
                0.0000000055720884000,
                5.713386E-11,
                3.2995593E-13,
                9.923242E-16,
                1.2079584E-18
        };

        /// <summary>
        /// L's two g sets have nine entries each. Neither opens with zero: this one opens with
        /// −0.000018656953 and Lg_1 with −0.000058952244.
        /// </summary>
        public readonly static double[] Lg_2 = new double[] {
                -0.000018656953000,
                0.063310975000,
                0.000060153091000,
                -0.000000080073134000,
                9.6946071E-11,
                -3.6047289E-14,
                -2.4694775E-16,
                4.2880341E-19,
                -2.0725297E-22
        };

    }
    }

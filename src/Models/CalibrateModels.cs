/*
 * Builds two catalogues of calibration functions, one for signal generation and one for
 * measurement, and finds entries in them. Each catalogue is an ObservableCollection of category
 * groups, and each group holds CalibrateModel entries with a pair of linked quantities (ranges,
 * units, decimals and labels), the page type that handles them, and a cold-junction flag. Both
 * properties build a brand-new tree on every read, so callers get independent objects, and any
 * change made to one returned list is gone on the next access. GetModelItem looks up an entry by
 * ID in a given list. Its integer overload turns a function code into a key through
 * Generation.ListGenerations, then Measure.ListMeasures, and searches the matching catalogue.
 */
using System.Collections.ObjectModel;
using it.dratefen.calibrator.Pages;
using it.dratefen.calibrator.Pages.Generazioni;
using it.dratefen.calibrator.Pages.Measures;
using it.dratefen.calibrator.Models.UI;
using System.ComponentModel;
using it.dratefen.calibrator.UI;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
namespace it.dratefen.calibrator.Models
{
    /// <summary>
    /// Definizione delle grandezze di calibrazione e misurazione
    /// </summary>
    public static class CalibrateModels
    {
        /// <summary>
        /// Generatore liste di calibrazione
        /// </summary>
        public static ObservableCollection<CalibrateModelGroup> GenerateList
        {
            // Every read of this getter allocates all groups and models again and calls I18n.get
            // once per category, six times in all. Code that reads GenerateList inside a loop pays
            // that cost each time, so it should keep one copy. The category titles are resolved
            // while the list is built, so a returned list keeps the language that was active at
            // that moment.
            get
            {
                // The order of the list.Add calls below fixes the category order: voltage/current,
                // thermocouple, RTD, load cell, pulse train, frequency. MeasureList uses the same
                // six categories in the same order.
                ObservableCollection<CalibrateModelGroup> list = new ObservableCollection<CalibrateModelGroup>();
                #region VoltageCurrent
                // Every group header in this getter uses Constants.ColorBackgroundGeneration.
                // MeasureList builds the same headers with ColorBackgroundMeasure, so the colour
                // is the only header field that tells the two catalogues apart.
                CalibrateModelGroup groupVoltageCurrent = new CalibrateModelGroup
                {
                    Category = I18n.get("CurrentVoltage"),
                    CategoryColor = Constants.ColorBackgroundGeneration,
                    ImageSRC = "voltage.png"
                };
                // Each entry pairs a primary quantity (Min1, Max1, UM1, NumDecimal1, Lb_UM_1) with
                // a secondary one (the fields ending in 2). Here the pair is 0–24 mA against 0–120
                // %, a ratio of 5 % per mA, which puts 100 % at 20 mA. NumDecimal1 = 3 shows the
                // current to 0.001 mA.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 0 -  24mA  */
                {
                    IsGenerate  = true,
                    ID          = "GenerationPassiveCurrent",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = 0,
                    Max2        = 120,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // This entry has the same numbers as the passive entry above; only the ID differs.
                // The ID is the only thing that tells the two variants apart, so it must stay
                // unique within GenerateList, because GetModelItem returns the first entry whose
                // ID matches.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 0 -  24mA  */
                {
                    IsGenerate  = true,
                    ID          = "GenerationActiveCurrent",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = 0,
                    Max2        = 120,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // The percentage bounds line up with a 4–20 mA span of 16 mA per 100 %, or 6.25 %
                // per mA. The full 0–24 mA current range therefore runs from (0−4)×6.25 = −25 % up
                // to (24−4)×6.25 = 125 %, which is why Min2 is negative here.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 4 - 20mA  */
                {
                    IsGenerate  = true,
                    ID          = "GenerationPassiveCurrent420",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = -25,
                    Max2        = 125,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // This is the active twin of the passive 4–20 mA entry, with identical limits and
                // only the ID changed.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 4 - 20mA  */
                {
                    IsGenerate  = true,
                    ID          = "GenerationActiveCurrent420",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = -25,
                    Max2        = 125,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // The 0–27 V span against 0–100 % works out to 0.27 V per %, so 13.5 V corresponds
                // to 50 %. The ID VoltageHi also appears in MeasureList, so which entry a lookup
                // returns depends on the list passed to GetModelItem.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Tensione 0 - 27V   */
                {
                    IsGenerate  = true,
                    ID          = "VoltageHi",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 27,
                    UM1         = "V",
                    Min2        = 0,
                    Max2        = 100,
                    UM2         = "%",
                    Lb_UM_1     = "voltage",
                    Lb_UM_2     = "scale"
                });
                // The primary span here runs from −10 to 90 mV, a width of 100 mV, over the same
                // 0–100 % scale. Three decimals on a millivolt value gives a resolution of 0.001
                // mV.
                groupVoltageCurrent.Add(new CalibrateModel                 /*  Tensione 0 - 100mV  */
                {
                    IsGenerate  = true,
                    ID          = "VoltageLow",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = -10,
                    Max1        = 90,
                    UM1         = "mV",
                    Min2        = 0,
                    Max2        = 100,
                    UM2         = "%",
                    Lb_UM_1     = "voltage",
                    Lb_UM_2     = "scale"
                });
                // The group goes into the outer collection only after all of its entries have been
                // added.
                list.Add(groupVoltageCurrent);
                #endregion

                #region Thermocouple
                // The thermocouple header uses the same generation colour. Its entries put
                // temperature first and the thermoelectric voltage second.
                CalibrateModelGroup groupThermocouple = new CalibrateModelGroup
                {
                    Category = I18n.get("Termocouple"),
                    CategoryColor = Constants.ColorBackgroundGeneration,
                    ImageSRC = "termocouple.png"
                };
                // HasCJ = true marks this entry as one that takes a cold-junction value.
                // Temperature shows one decimal and millivolts show three. The voltage bounds are
                // the type J reference voltages at −210 and 1200 degrees, so they have to move
                // together with Min1 and Max1. UM1 comes from UnitOfMeasure.TEMPERATURE rather
                // than a literal, so every temperature entry follows that one shared value.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia J  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleJ",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -210,
                    Max1        = 1200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -8.095,
                    Max2        = 69.553,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // For type K the bounds pair −270 / 1372 degrees with −6.458 / 54.886 mV. The
                // entry keeps the same decimals and cold-junction setting as the other
                // thermocouples.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia K  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleK",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -270,
                    Max1        = 1372,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -6.458,
                    Max2        = 54.886,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type T has a narrower range than the others: up to 400 degrees, which pairs with
                // 20.872 mV at the top.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia T  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleT",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -270,
                    Max1        = 400,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -6.258,
                    Max2        = 20.872,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type E covers −270 to 1000 degrees, paired with −9.835 to 76.373 mV, the widest
                // voltage span in this group.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia E  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleE",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -270,
                    Max1        = 1000,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -9.835,
                    Max2        = 76.373,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type L starts at −200 degrees rather than −270 and tops out at 800 degrees,
                // paired with 66.466 mV.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia L  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleL",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -200,
                    Max1        = 800,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -9.488,
                    Max2        = 66.466,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type N covers −270 to 1300 degrees, paired with −4.345 to 47.513 mV.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia N  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleN",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -270,
                    Max1        = 1300,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -4.345,
                    Max2        = 47.513,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Types R and S share the −50 to 1768 degree span but have different voltage
                // bounds: R reaches 21.101 mV where S reaches 18.693 mV.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia R  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleR",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -50,
                    Max1        = 1768,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -0.226,
                    Max2        = 21.101,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type S has the same temperature limits as R, with its own millivolt bounds of
                // −0.236 to 18.693.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia S  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleS",
                    Interface   = typeof(Generazione),
                    HasCJ       = true,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = -50,
                    Max1        = 1768,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -0.236,
                    Max2        = 18.693,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type B is the only thermocouple in this file with HasCJ = false, and its range
                // starts at 0 degrees with 0 mV. MeasureList gives B the same flag but a higher
                // lower limit.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia B  */
                {
                    IsGenerate  = true,
                    ID          = "ThermocoupleB",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 1,
                    NumDecimal2 = 3,
                    Min1        = 0,
                    Max1        = 1820,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 0,
                    Max2        = 13.820,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // This adds the finished thermocouple group as the second category.
                list.Add(groupThermocouple);
                #endregion

                #region RTD
                // The RTD group holds only two-wire (_2W) entries in the generation catalogue.
                // MeasureList adds 3W and 4W variants of each element.
                CalibrateModelGroup groupRTD = new CalibrateModelGroup
                {
                    Category = I18n.get("Rtd"),
                    CategoryColor = Constants.ColorBackgroundGeneration,
                    ImageSRC = "rtd.png"
                };
                // The resistance bounds are the element's resistance at the temperature limits:
                // 18.49 Ohm at −200 and 392.89 Ohm at the upper end. The label "resistence" is
                // written the same way in every RTD entry of both lists, so keep it exactly as it
                // is.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt100 A385  */
                {
                    IsGenerate  = true,
                    ID          = "Pt100_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -200,
                    Max1        = 859,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.49,
                    Max2        = 392.89,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Pt500 values are five times the Pt100 ones: 5 × 18.49 = 92.45, shown as 92.5,
                // and 5 × 392.89 = 1964.45, shown as 1964.5. That is consistent with NumDecimal2
                // dropping to one decimal for this element.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt500 A385  */
                {
                    IsGenerate  = true,
                    ID          = "Pt500_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 859,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 92.5,
                    Max2        = 1964.5,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Pt1000 values are ten times the Pt100 ones (10 × 18.49 = 184.9, 10 × 392.89 =
                // 3928.9), also shown with one decimal.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt1000 A385  */
                {
                    IsGenerate  = true,
                    ID          = "Pt1000_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 859,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 184.9,
                    Max2        = 3928.9,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The copper elements use a narrower −180 to 200 degree range. Cu50 spans 9.42 to
                // 83.88 Ohm.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu50 a.428  */
                {
                    IsGenerate  = true,
                    ID          = "Cu50_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 9.42,
                    Max2        = 83.88,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Cu100 doubles the Cu50 values: 2 × 9.42 = 18.84 and 2 × 83.88 = 167.76. If
                // either entry changes, the other needs the same scaling.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu100 a.428 */
                {
                    IsGenerate  = true,
                    ID          = "Cu100_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.84,
                    Max2        = 167.76,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The nickel elements cover −80 to 260 degrees in generation. The upper resistance
                // is written here with three decimals (316.925), although NumDecimal2 = 2.
                groupRTD.Add(new CalibrateModel                            /*  RTD Ni100 0.00618  */
                {
                    IsGenerate  = true,
                    ID          = "Ni100_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -80,
                    Max1        = 260,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 55.5,
                    Max2        = 316.925,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Ni120 is Ni100 scaled by 1.2: 55.5 × 1.2 = 66.6 and 316.925 × 1.2 = 380.31.
                groupRTD.Add(new CalibrateModel                            /*  RTD Ni120 0.00618 */
                {
                    IsGenerate  = true,
                    ID          = "Ni120_2W",
                    Interface   = typeof(Generazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -80,
                    Max1        = 260,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 66.6,
                    Max2        = 380.31,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // This adds the RTD group as the third category.
                list.Add(groupRTD);
                #endregion

                #region LoadCell
                // The load-cell model is built first and held in a variable so that the same
                // instance can be both the group's Direct entry and its only member. Its primary
                // and secondary ranges use the same numbers, −0.2 to 2.4, in two different units.
                CalibrateModel cellpos = new CalibrateModel
                {   
                    IsGenerate      = true,
                    ID              = "LoadCell",
                    Interface       = typeof(Generazione),
                    HasCJ           = false,
                    NumDecimal1     = 3,
                    NumDecimal2     = 4,
                    Min1            = -0.2,
                    Max1            = 2.4,
                    UM1             = "Kg",
                    Min2            = -0.2,
                    Max2            = 2.4,
                    UM2             = "mV/V",
                    Lb_UM_1         = "weight",
                    Lb_UM_2         = "weight_percent"
                };

                // Direct points at the model built just above. The frequency group below uses the
                // same pattern, and these are the only two groups in this getter that set Direct.
                CalibrateModelGroup groupCellLoad = new CalibrateModelGroup()
                {
                    Category    = I18n.get("LoadCell"),
                    CategoryColor = Constants.ColorBackgroundGeneration,
                    ImageSRC    = "load_cell.png",
                    Direct = cellpos
                };
                // Adding cellpos as well as assigning it to Direct means group.Direct and group[0]
                // are the same object. A change made through one shows through the other, within
                // this one returned tree only.
                groupCellLoad.Add(cellpos);
                // This adds the load-cell group as the fourth category.
                list.Add(groupCellLoad);
                #endregion

                #region PulseTrain
                // The pulse-train group holds two entries, one for each polarity ID.
                CalibrateModelGroup groupPulseTrain = new CalibrateModelGroup()
                {
                    Category        = I18n.get("Pulse"),
                    CategoryColor   = Constants.ColorBackgroundGeneration,
                    ImageSRC        = "pulse_train.png"
                };

                // These are the only entries in this file whose Interface is GenerazionePulses.
                // Only the primary quantity is set: a whole count of pulses (NumDecimal1 = 0) from
                // 1 to 100000. HasCJ and every field ending in 2 keep whatever defaults
                // CalibrateModel gives them, so code that reads those fields gets default values
                // for these entries.
                groupPulseTrain.Add(new CalibrateModel                      /*  PulseTrain  */
                {
                    IsGenerate  = true,
                    ID          = "PulseTrainPos",
                    Interface   = typeof(GenerazionePulses),
                    NumDecimal1 = 0,
                    Min1        = 1,
                    Max1        = 100000,
                    UM1         = "Pulse",
                    Lb_UM_1     = "Pulse"
                });
                // The negative-polarity entry mirrors PulseTrainPos exactly apart from its ID.
                groupPulseTrain.Add(new CalibrateModel                      /*  PulseTrain  */
                {
                    IsGenerate = true,
                    ID = "PulseTrainNeg",
                    Interface = typeof(GenerazionePulses),
                    NumDecimal1 = 0,
                    Min1 = 1,
                    Max1 = 100000,
                    UM1 = "Pulse",
                    Lb_UM_1 = "Pulse"
                });
                // This adds the pulse-train group as the fifth category.
                list.Add(groupPulseTrain);
                #endregion

                #region Frequency
                // In generation both quantities are in Hz over the same 0.1–1000 range, with one
                // decimal each. The secondary one is labelled as the output frequency.
                CalibrateModel cf = new CalibrateModel
                {   
                    IsGenerate      = true,
                    ID              = "Frequency",
                    Interface       = typeof(Generazione),
                    HasCJ           = false,
                    NumDecimal1     = 1,
                    NumDecimal2     = 1,
                    Min1            = 0.1,
                    Max1            = 1000,
                    UM1             = "Hz",
                    Min2            = 0.1,
                    Max2            = 1000,
                    UM2             = "Hz",
                    Lb_UM_1         = "frequency",
                    Lb_UM_2         = "frequency_out",
                };

                // Direct is set to the same frequency model that becomes the group's only member,
                // following the load-cell pattern.
                CalibrateModelGroup groupFrequency = new CalibrateModelGroup()
                {
                    Category    = I18n.get("Frequency"),
                    CategoryColor = Constants.ColorBackgroundGeneration,
                    ImageSRC    = "frequency.png",
                    Direct      = cf
                };
                // After this line group.Direct and group[0] refer to the same object.
                groupFrequency.Add(cf);
                // The frequency group is the sixth and last category.
                list.Add(groupFrequency);
                #endregion

                // A fresh collection is returned on every read, so nothing built here is shared
                // with earlier or later callers.
                return list;
            }
        }

        /// <summary>
        /// Geneatore lista di misurazione
        /// </summary>
        public static ObservableCollection<CalibrateModelGroup> MeasureList
        {
            // This getter builds a new tree on every read, with the same cost as GenerateList.
            // None of its entries sets IsGenerate, so that field keeps its CalibrateModel default
            // here, while every GenerateList entry sets it to true. Every entry uses Misurazione
            // as its Interface.
            get
            {
                // The order of the Add calls below gives the same six categories, in the same
                // order, as GenerateList.
                ObservableCollection<CalibrateModelGroup> list = new ObservableCollection<CalibrateModelGroup>();

                #region VoltageCurrent
                // The measurement headers use Constants.ColorBackgroundMeasure. The text keys and
                // image names match the generation headers.
                CalibrateModelGroup groupVoltageCurrent = new CalibrateModelGroup
                {
                    Category        = I18n.get("CurrentVoltage"),
                    CategoryColor   = Constants.ColorBackgroundMeasure,
                    ImageSRC        = "voltage.png"
                };
                // The current entries carry a "Measure" prefix in their IDs. The voltage,
                // thermocouple, RTD, load-cell, pulse and frequency IDs repeat the generation IDs
                // instead. The numbers here match the generation passive 0–24 mA entry.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 0 -  24mA  */
                {
                    ID          = "MeasurePassiveCurrent",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = 0,
                    Max2        = 120,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // This is the active twin with the same limits; only the ID separates it from the
                // passive entry.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 0 -  24mA  */
                {
                    ID          = "MeasureActiveCurrent",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = 0,
                    Max2        = 120,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // The measurement 4–20 mA range starts at 4 mA rather than 0. With 16 mA per 100
                // %, 4 mA maps to 0 % and 24 mA to (24−4) / 16 × 100 = 125 %, which matches Min2
                // and Max2.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 4 - 20mA  */
                {
                    ID          = "MeasurePassiveCurrent420",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 4,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = 0,
                    Max2        = 125,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale"
                });
                // This is the active 4–20 mA twin, with the same bounds as the passive one.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Corrente 4 - 20mA  */
                {
                    ID          = "MeasureActiveCurrent420",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 4,
                    Max1        = 24,
                    UM1         = "mA",
                    Min2        = 0,
                    Max2        = 125,
                    UM2         = "%",
                    Lb_UM_1     = "current",
                    Lb_UM_2     = "scale",
                });
                // This entry shares its ID with the generation VoltageHi entry and has identical
                // numbers; only Interface and the unset IsGenerate differ.
                groupVoltageCurrent.Add(new CalibrateModel                  /*  Tensione 0 - 27V   */
                {
                    ID          = "VoltageHi",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = 0,
                    Max1        = 27,
                    UM1         = "V",
                    Min2        = 0,
                    Max2        = 100,
                    UM2         = "%",
                    Lb_UM_1     = "voltage",
                    Lb_UM_2     = "scale"
                });
                // The low-voltage entry has the same −10 to 90 mV span and 0–100 % scale as its
                // generation counterpart.
                groupVoltageCurrent.Add(new CalibrateModel                 /*  Tensione 0 - 100mV  */
                {
                    ID          = "VoltageLow",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 2,
                    Min1        = -10,
                    Max1        = 90,
                    UM1         = "mV",
                    Min2        = 0,
                    Max2        = 100,
                    UM2         = "%",
                    Lb_UM_1     = "voltage",
                    Lb_UM_2     = "scale"
                });
                // This adds the voltage/current group as the first measurement category.
                list.Add(groupVoltageCurrent);
                #endregion

                #region Thermocouple
                // Measurement thermocouples show temperature with two decimals (NumDecimal1 = 2),
                // where generation uses one. Voltage still uses three decimals.
                CalibrateModelGroup groupThermocouple = new CalibrateModelGroup()
                {
                    Category = I18n.get("Termocouple"),
                    CategoryColor = Constants.ColorBackgroundMeasure,
                    ImageSRC = "termocouple.png"
                };
                // Type J keeps the same −210 to 1200 degree limits and millivolt bounds as in
                // generation, with the cold-junction flag set.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia J  */
                {
                    ID          = "ThermocoupleJ",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -210,
                    Max1        = 1200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -8.095,
                    Max2        = 69.553,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type K starts at −200 degrees here, against −270 in generation. Min2 and Max2
                // carry the same numbers as the generation entry.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia K  */
                {
                    ID          = "ThermocoupleK",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -200,
                    Max1        = 1372,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -6.458,
                    Max2        = 54.886,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type T also starts at −200 degrees in measurement, with an upper limit of 400
                // degrees.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia T  */
                {
                    ID          = "ThermocoupleT",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -200,
                    Max1        = 400,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -6.258,
                    Max2        = 20.872,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type E's measurement range runs from −200 to 1000 degrees; its millivolt bounds
                // are written as in generation.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia E  */
                {
                    ID          = "ThermocoupleE",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -200,
                    Max1        = 1000,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -9.835,
                    Max2        = 76.373,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type L has the same limits as its generation counterpart, −200 to 800 degrees.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia L  */
                {
                    ID          = "ThermocoupleL",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -200,
                    Max1        = 800,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -9.488,
                    Max2        = 66.466,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type N's measurement range runs from −200 to 1300 degrees.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia N  */
                {
                    ID          = "ThermocoupleN",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -200,
                    Max1        = 1300,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -4.345,
                    Max2        = 47.513,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // R's upper temperature limit is 1768.1 here, compared with 1768 in generation.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia R  */
                {
                    ID          = "ThermocoupleR",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -50,
                    Max1        = 1768.1,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -0.226,
                    Max2        = 21.101,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // S also uses 1768.1 as its upper limit, with its own millivolt bounds.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia S  */
                {
                    ID          = "ThermocoupleS",
                    Interface   = typeof(Misurazione),
                    HasCJ       = true,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = -50,
                    Max1        = 1768.1,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = -0.236,
                    Max2        = 18.693,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // Type B starts at 250 degrees in measurement, paired with 0.291 mV, instead of 0
                // degrees and 0 mV. Like its generation twin, it is the only thermocouple here
                // with HasCJ = false.
                groupThermocouple.Add(new CalibrateModel                   /*  Termocoppia B  */
                {
                    ID          = "ThermocoupleB",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 3,
                    Min1        = 250,
                    Max1        = 1820,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 0.291,
                    Max2        = 13.820,
                    UM2         = "mV",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "voltage"
                });
                // This adds the thermocouple group as the second measurement category.
                list.Add(groupThermocouple);
                #endregion

                #region RTD
                // Each RTD element appears three times, as _2W, _3W and _4W, with identical
                // numbers, so the ID alone carries the wiring choice. A change to one element's
                // limits has to be made in all three entries.
                CalibrateModelGroup groupRTD = new CalibrateModelGroup
                {
                    Category = I18n.get("Rtd"),
                    CategoryColor = Constants.ColorBackgroundMeasure,
                    ImageSRC = "rtd.png"
                };
                // The upper temperature limit is 850 here, compared with 859 in generation. The
                // resistance bounds are the same numbers as in generation.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt100 A385  */
                {
                    ID          = "Pt100_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.49,
                    Max2        = 392.89,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Pt100 entry is a copy of the two-wire one apart from its ID.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt100 A385 3Wires  */
                {
                    ID          = "Pt100_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.49,
                    Max2        = 392.89,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Pt100 entry completes the set of three wiring variants for this
                // element.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt100 A385  4Wires*/
                {
                    ID          = "Pt100_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.49,
                    Max2        = 392.89,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Pt500 keeps its five-times-Pt100 resistance bounds and the one-decimal display
                // for the secondary quantity.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt500 A385  */
                {
                    ID          = "Pt500_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 92.5,
                    Max2        = 1964.5,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Pt500 entry has the same limits as the two-wire one.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt500 A385 3Wires */
                {
                    ID          = "Pt500_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 92.5,
                    Max2        = 1964.5,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Pt500 entry uses the same numbers, although its trailing comment
                // does not mention the wiring.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt500 A385 */
                {
                    ID          = "Pt500_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 92.5,
                    Max2        = 1964.5,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Pt1000 keeps its ten-times-Pt100 bounds, 184.9 to 3928.9 Ohm, with one decimal.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt1000 A385  */
                {
                    ID          = "Pt1000_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 184.9,
                    Max2        = 3928.9,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Pt1000 entry differs only in its ID.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt1000 A385  */
                {
                    ID          = "Pt1000_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 184.9,
                    Max2        = 3928.9,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Pt1000 entry differs only in its ID.
                groupRTD.Add(new CalibrateModel                            /*  RTD Pt1000 A385  */
                {
                    ID          = "Pt1000_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 1,
                    Min1        = -200,
                    Max1        = 850,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 184.9,
                    Max2        = 3928.9,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The copper element keeps the same −180 to 200 degree span in both catalogues.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu50 a.428  */
                {
                    ID          = "Cu50_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 9.42,
                    Max2        = 83.88,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Cu50 entry has the same numbers as Cu50_2W.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu50 a.428 3Wires */
                {
                    ID          = "Cu50_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 9.42,
                    Max2        = 83.88,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Cu50 entry has the same numbers as Cu50_2W.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu50 a.428 */
                {
                    ID          = "Cu50_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 9.42,
                    Max2        = 83.88,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Cu100 again doubles the Cu50 resistances: 18.84 and 167.76 Ohm.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu100 a.428 */
                {
                    ID          = "Cu100_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.84,
                    Max2        = 167.76,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Cu100 entry differs only in its ID.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu100 a.428 3Wires */
                {
                    ID          = "Cu100_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.84,
                    Max2        = 167.76,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Cu100 entry differs only in its ID.
                groupRTD.Add(new CalibrateModel                            /*  RTD Cu100 a.428  4Wires */
                {
                    ID          = "Cu100_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -180,
                    Max1        = 200,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 18.84,
                    Max2        = 167.76,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Nickel measurement covers −60 to 250 degrees, narrower than the −80 to 260 used
                // for generation. The upper resistance is written with two decimals here (316.93),
                // against 316.925 in generation.
                groupRTD.Add(new CalibrateModel                            /*  RTD Ni100 0.00618  */
                {
                    ID          = "Ni100_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -60,
                    Max1        = 250,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 55.5,
                    Max2        = 316.93,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Ni100 entry has the same limits as Ni100_2W.
                groupRTD.Add(new CalibrateModel                            /* RTD Ni100 3Wires  */
                {
                    ID          = "Ni100_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -60,
                    Max1        = 250,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 55.5,
                    Max2        = 316.93,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Ni100 entry has the same limits as Ni100_2W.
                groupRTD.Add(new CalibrateModel                            /*  RTD Ni100 0.00618  */
                {
                    ID          = "Ni100_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -60,
                    Max1        = 250,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 55.5,
                    Max2        = 316.93,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // Ni120 keeps the 1.2 scaling of the Ni100 lower bound, 55.5 × 1.2 = 66.6, with an
                // upper bound of 380.31 Ohm.
                groupRTD.Add(new CalibrateModel                            /*  RTD Ni120 0.00618  */
                {
                    ID          = "Ni120_2W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -60,
                    Max1        = 250,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 66.6,
                    Max2        = 380.31,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The three-wire Ni120 entry differs only in its ID.
                groupRTD.Add(new CalibrateModel                            /* RTD Ni120 3Wires  */
                {
                    ID          = "Ni120_3W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -60,
                    Max1        = 250,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 66.6,
                    Max2        = 380.31,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // The four-wire Ni120 entry is the last of the 21 RTD measurement entries.
                groupRTD.Add(new CalibrateModel                            /*  RTD Ni120 0.00618  */
                {
                    ID          = "Ni120_4W",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 2,
                    NumDecimal2 = 2,
                    Min1        = -60,
                    Max1        = 250,
                    UM1         = UnitOfMeasure.TEMPERATURE,
                    Min2        = 66.6,
                    Max2        = 380.31,
                    UM2         = "Ohm",
                    Lb_UM_1     = "temperature",
                    Lb_UM_2     = "resistence"
                });
                // This adds the RTD group as the third measurement category.
                list.Add(groupRTD);
                #endregion

                #region LoadCell
                // The load-cell measurement model uses the same numbers and units as the
                // generation one. It is held in a variable so it can be both the group's Direct
                // entry and its only member.
                CalibrateModel cellMisure = new CalibrateModel
                {
                    ID = "LoadCell",
                    Interface = typeof(Misurazione),
                    HasCJ = false,
                    NumDecimal1 = 3,
                    NumDecimal2 = 4,
                    Min1 = -0.2,
                    Max1 = 2.4,
                    UM1 = "Kg",
                    Min2 = -0.2,
                    Max2 = 2.4,
                    UM2 = "mV/V",
                    Lb_UM_1 = "weight",
                    Lb_UM_2 = "weight_percent"
                };

                // Direct points at cellMisure, so this group exposes its single entry both through
                // Direct and through index 0.
                CalibrateModelGroup groupCellLoad = new CalibrateModelGroup()
                {
                    Category        = I18n.get("LoadCell"),
                    CategoryColor   = Constants.ColorBackgroundMeasure,
                    ImageSRC        = "load_cell.png",
                    Direct          = cellMisure
                };
                // Adding the same instance that Direct holds keeps the two references pointing at
                // one object.
                groupCellLoad.Add(cellMisure);
                // This adds the load-cell group as the fourth measurement category.
                list.Add(groupCellLoad);
                #endregion

                #region PulseTrain
                // The measurement pulse-train group fills both quantities of each entry, unlike
                // the generation group, which sets only the first.
                CalibrateModelGroup groupPulseTrain = new CalibrateModelGroup
                {
                    Category = I18n.get("Pulse"),
                    CategoryColor = Constants.ColorBackgroundMeasure,
                    ImageSRC = "pulse_train.png"
                };
                // The first quantity is a whole pulse count from 1 to 999999. The second is a
                // duration from 0.05 to 5000 ms with NumDecimal2 = 0. This entry uses Misurazione,
                // not the pulse-specific page used in generation.
                groupPulseTrain.Add(new CalibrateModel                      /*  PulseTrain  */
                {
                    ID          = "PulseTrainPos",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 0,
                    NumDecimal2 = 0,
                    Min1        = 1,
                    Max1        = 999999,
                    UM1         = "num",
                    Min2        = 0.05,
                    Max2        = 5000,
                    UM2         = "ms",
                    Lb_UM_1     = "gen_pulse_num_pulse",
                    Lb_UM_2     = "Duration"
                });
                // The negative-polarity entry mirrors PulseTrainPos apart from its ID.
                groupPulseTrain.Add(new CalibrateModel                      /*  PulseTrain  */
                {
                    ID          = "PulseTrainNeg",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 0,
                    NumDecimal2 = 0,
                    Min1        = 1,
                    Max1        = 999999,
                    UM1         = "num",
                    Min2        = 0.05,
                    Max2        = 5000,
                    UM2         = "ms",
                    Lb_UM_1     = "gen_pulse_num_pulse",
                    Lb_UM_2     = "Duration"
                });
                // This adds the pulse-train group as the fifth measurement category.
                list.Add(groupPulseTrain);
                #endregion

                #region Frequency
                // The second quantity is the period that matches the frequency range: 1 / 10000 Hz
                // = 0.0001 s and 1 / 0.1 Hz = 10 s. Four decimals on the period are just enough to
                // show the 0.0001 s lower bound. The frequency upper limit is ten times the 1000
                // Hz used in generation.
                CalibrateModel cf = new CalibrateModel
                {
                    ID          = "Frequency",
                    Interface   = typeof(Misurazione),
                    HasCJ       = false,
                    NumDecimal1 = 1,
                    NumDecimal2 = 4,
                    Min1        = 0.1,
                    Max1        = 10000,
                    UM1         = "Hz",
                    Min2        = 0.0001,
                    Max2        = 10,
                    UM2         = "s",
                    Lb_UM_1     = "frequency",
                    Lb_UM_2     = "period"
                };

                // Direct is set to the same frequency model that is added as the only member on
                // the next line but one.
                CalibrateModelGroup groupFrequency = new CalibrateModelGroup()
                {
                    Category        = I18n.get("Frequency"),
                    CategoryColor   = Constants.ColorBackgroundMeasure,
                    ImageSRC        = "frequency.png",
                    Direct          = cf
                };
                // After this Add, Direct and index 0 of the frequency group refer to one object.
                groupFrequency.Add(cf);
                // The frequency group is the sixth and last measurement category.
                list.Add(groupFrequency);
                #endregion

                // Like GenerateList, this returns a freshly built tree that no other caller
                // shares.
                return list;
            }
        }     

        /// <summary>
        /// Recupero del modello di calibrazione dalla chiave
        /// </summary>
        /// <param name="list">Tipo calibrazione</param>
        /// <param name="key">Chiave univoca del modello</param>
        /// <returns></returns>
        public static CalibrateModel GetModelItem(ObservableCollection<CalibrateModelGroup> list, string key)
        {
            // The search scans the groups in order and each group's entries in order, comparing
            // IDs with string equality, and returns the first match. With duplicate IDs in one
            // list, the earlier entry wins. A null list throws when list.Count is read. A null key
            // matches only an entry whose ID is also null.
            for (int i = 0; i < list.Count; i++)
                for (int j = 0; j < list[i].Count; j++)
                    if (list[i][j].ID == key)
                        return list[i][j];
            // Null here means no entry in any group has that ID, so callers must check for null
            // before using the result.
            return null;
        }

        /// <summary>
        /// Restituisce il modello della funzione dal codice operativo
        /// </summary>
        /// <param name="functionCode">Codice operativo della funzione</param>
        public static CalibrateModel GetModelItem(int functionCode)
        {   // cerco nei codici di generazione
            // Generation codes are searched before measurement codes, so a code present in both
            // tables resolves to the generation entry. Once a code matches, the method returns
            // that lookup's result at once, even if it is null because the key is missing from
            // GenerateList; the measurement table is not tried. Each successful match builds the
            // whole catalogue afresh just to search it.
            foreach (Generation g in Generation.ListGenerations)
                if (g.Code == functionCode)
                    return GetModelItem(GenerateList, g.Key);
            // cerco nei codici di misura
            foreach (Measure m in Measure.ListMeasures)
                if (m.Code == functionCode)
                    return GetModelItem(MeasureList, m.Key);
            // Null is returned when the code appears in neither Generation.ListGenerations nor
            // Measure.ListMeasures.
            return null;
        }
    }
}

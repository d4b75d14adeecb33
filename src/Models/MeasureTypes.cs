/*
 * Enumerations naming what a measure reads. A measure reads either a plain electrical quantity or
 * a reading turned into a temperature, by thermocouple type or by resistance sensor and wiring,
 * and the last enumeration names its input channel.
 */
namespace it.dratefen.calibrator.Models
{
    /// <summary>
    /// Kind of quantity a measure reads.
    /// </summary>
    public enum MeasureType
    {
        Current,
        SourceCurrent,
        Voltage,
        VoltageLow,
        mVolt,
        Ohm,
        OhmShunt,
        OhmShunt3W,
        NTC,
        Frequency,
        PulseTrain
    }

    /// <summary>
    /// Measures whose reading is converted to a temperature.
    /// </summary>
    public enum ExtendedMeasureType
    {
        /// <summary>
        /// Starting at 100 keeps these values apart from MeasureType's, which run from 0 (Current)
        /// to 10 (PulseTrain). Each later member is one higher, so OhmShunt_to_Temperature_Pt500 is
        /// 109 and Ohm_to_Temperature_Ni120 is 126.
        /// </summary>
        TCmV_To_Temperature_J = 100,
        TCmV_To_Temperature_K,
        TCmV_To_Temperature_T,
        TCmV_To_Temperature_E,
        TCmV_To_Temperature_L,
        TCmV_To_Temperature_N,
        TCmV_To_Temperature_R,
        TCmV_To_Temperature_S,
        TCmV_To_Temperature_B,
        /// <summary>
        /// Each resistance sensor takes three members in the same order: shunt, three-wire, plain
        /// ohm. Inserting a member anywhere renumbers every member after it.
        /// </summary>
        OhmShunt_to_Temperature_Pt500,
        Ohm3W_to_Temperature_Pt500,
        Ohm_to_Temperature_Pt500,
        OhmShunt_to_Temperature_Pt1000,
        Ohm3W_to_Temperature_Pt1000,
        Ohm_to_Temperature_Pt1000,
        OhmShunt_to_Temperature_Cu50,
        Ohm3W_to_Temperature_Cu50,
        Ohm_to_Temperature_Cu50,
        OhmShunt_to_Temperature_Cu100,
        Ohm3W_to_Temperature_Cu100,
        Ohm_to_Temperature_Cu100,
        OhmShunt_to_Temperature_Ni,
        Ohm3W_to_Temperature_Ni,
        Ohm_to_Temperature_Ni,
        OhmShunt_to_Temperature_Ni120,
        Ohm3W_to_Temperature_Ni120,
        Ohm_to_Temperature_Ni120
    }

    /// <summary>
    /// Input channel of a measure.
    /// </summary>
    public enum ChanelType
    {
        _All,
        High,
        _Counter
    }
}

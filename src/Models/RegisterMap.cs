/*
 * Maps the device's Modbus registers to static read-only entries, each pairing an address with the
 * type recorded in MeasureType and, for temperature readings, the IsTemperature flag. Four
 * start/length pairs span block reads, and the entries fall into them by address. Identity values
 * lie below 100, measurement values from 101 to 197 with the option range nested inside them,
 * generation values from 201 to 266, and ramp settings from 293. Many generation entries repeat a
 * measurement entry's address 100 registers higher.
 */
using System;



namespace it.dratefen.calibrator.Models
{
    /// <summary>
    /// Mappa Registri Modbus
    /// </summary>
    public class RegisterMap
    {
        /// <summary>
        /// Start/length pairs describe the block reads: options 107-143, measurement 101-197,
        /// generation 201-266, ramp 293-350.
        /// </summary>
        public static readonly int OPT_START_REG = 107;
        /// <summary>
        /// With the option block starting at 107, a length of 37 ends at 107 + 37 - 1 = 143, the
        /// short PowerOffTime. Every option register also lies inside the measurement block, which
        /// starts earlier at 101.
        /// </summary>
        public static readonly int OPT_REG_LEN = 37;

        public static readonly int MEAS_START_REG = 101;
        /// <summary>
        /// A length of 97 reaches 197, so DataLoggerRecordLenght at 195 is the highest-addressed
        /// entry this read covers.
        /// </summary>
        public static readonly int MEAS_REG_LENGTH = 97;
        /// <summary>
        /// The generation block ends at 201 + 66 - 1 = 266, one address above GenPulseLow at 265.
        /// </summary>
        public static readonly int GEN_START_REG = 201;
        public static readonly int GEN_REG_LENGTH = 66;
        /// <summary>
        /// The ramp block runs from Ramp_Type at 293 to the end of the ten points from
        /// Ramp_FirstPoint at 311, four registers each.
        /// </summary>
        public static readonly int RAMP_START_REG = 293;
        /// <summary>
        /// The read also spans 298 to 310, between Ramp_Flags and Ramp_FirstPoint, where no entry
        /// is defined here.
        /// </summary>
        public static readonly int RAMP_REG_LENGTH = 58;

        public static readonly int POOLTIME = 200;
        public static readonly int GENERATION_CODE_OFF = 100;

        /// <summary>
        /// The identity entries at 2, 10 and 11 lie below every block range, so none of the block
        /// reads above covers them.
        /// </summary>
        public static readonly ModbusRegister FirmwareVersion = new ModbusRegister
        {
            Register = 2,
            MeasureType = typeof(long)
        };

        public static readonly ModbusRegister HardwareVersion = new ModbusRegister
        {
            Register = 10,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister SerialNumber = new ModbusRegister
        {
            Register = 11,
            MeasureType = typeof(long)
        };

        /// <summary>
        /// Status and ErrorFlags are shorts placed two registers apart. From 107 on, shorts mostly
        /// take consecutive addresses, as with Flags 107 and Cmd 108.
        /// </summary>
        public static readonly ModbusRegister Status = new ModbusRegister
        {
            Register = 101,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister ErrorFlags = new ModbusRegister
        {
            Register = 103,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// Aux3 lies in the measurement block but before OPT_START_REG, so only the measurement
        /// read covers it.
        /// </summary>
        public static readonly ModbusRegister Aux3 = new ModbusRegister
        {
            Register = 105,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// Flags at 107 opens the option block. From here to PowerOffTime at 143, both the option
        /// and the measurement reads cover each entry.
        /// </summary>
        public static readonly ModbusRegister Flags = new ModbusRegister
        {
            Register = 107,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister Cmd = new ModbusRegister
        {
            Register = 108,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister Aux1 = new ModbusRegister
        {
            Register = 109,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister Aux2 = new ModbusRegister
        {
            Register = 110,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// From Current on, floats sit at odd addresses two apart (111, 113, 115 and on), and the
        /// generation floats from GenCurrent at 211 repeat this layout exactly 100 higher.
        /// </summary>
        public static readonly ModbusRegister Current = new ModbusRegister
        {
            Register = 111,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister Voltage = new ModbusRegister
        {
            Register = 113,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister LoadCell = new ModbusRegister
        {
            Register = 115,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister TcMV = new ModbusRegister
        {
            Register = 117,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister Tc_CJ = new ModbusRegister
        {
            Register = 119,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// TC, NTC and Rtd are the only measurement entries marked IsTemperature; their raw
        /// companions TcMV, NTCmV and RtdOhm and the cold-junction entries leave it unset.
        /// </summary>
        public static readonly ModbusRegister TC = new ModbusRegister
        {
            Register = 121,
            MeasureType = typeof(float),
            IsTemperature = true
        };

        public static readonly ModbusRegister CJ = new ModbusRegister
        {
            Register = 123,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister NTCmV = new ModbusRegister
        {
            Register = 125,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister NTC = new ModbusRegister
        {
            Register = 127,
            MeasureType = typeof(float),
            IsTemperature = true
        };

        public static readonly ModbusRegister Rtd = new ModbusRegister
        {
            Register = 129,
            MeasureType = typeof(float),
            IsTemperature = true
        };

        public static readonly ModbusRegister RtdOhm = new ModbusRegister
        {
            Register = 131,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister Min = new ModbusRegister
        {
            Register = 133,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister Max = new ModbusRegister
        {
            Register = 135,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister ValueIstantFiltred = new ModbusRegister
        {
            Register = 137,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister ClearStat = new ModbusRegister
        {
            Register = 139,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// DataloggerSampleRateId and DataloggerSampleRateData are consecutive shorts at 141 and
        /// 142, both inside the option range.
        /// </summary>
        public static readonly ModbusRegister DataloggerSampleRateId = new ModbusRegister
        {
            Register = 141,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister DataloggerSampleRateData = new ModbusRegister
        {
            Register = 142,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister PowerOffTime = new ModbusRegister
        {
            Register = 143,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// RealTimeClock and the entries after it lie past the option block's end at 143, so only
        /// the measurement read covers them.
        /// </summary>
        public static readonly ModbusRegister RealTimeClock = new ModbusRegister
        {
            Register = 145,
            MeasureType = typeof(long)
        };

        public static readonly ModbusRegister PowerOffTimeLeft = new ModbusRegister
        {
            Register = 147,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister AnalogAvgFilter = new ModbusRegister
        {
            Register = 148,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// These measurement pulse counters and durations declare long, while the generation pulse
        /// entries at 251 to 257 declare int; both groups are spaced two registers apart.
        /// </summary>
        public static readonly ModbusRegister PulseCounterNeg = new ModbusRegister
        {
            Register = 151,
            MeasureType = typeof(long)
        };

        public static readonly ModbusRegister PulseCounterPos = new ModbusRegister
        {
            Register = 153,
            MeasureType = typeof(long)
        };

        public static readonly ModbusRegister PulseDurationNeg = new ModbusRegister
        {
            Register = 155,
            MeasureType = typeof(long)
        };

        public static readonly ModbusRegister PulseDurationPos = new ModbusRegister
        {
            Register = 157,
            MeasureType = typeof(long)
        };

        public static readonly ModbusRegister CounterTimeOutMaxFrew = new ModbusRegister
        {
            Register = 159,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister ValueTimeOut = new ModbusRegister
        {
            Register = 160,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister CounterTimeOutMinFrew = new ModbusRegister
        {
            Register = 161,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister Period = new ModbusRegister
        {
            Register = 163,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister Frequency = new ModbusRegister
        {
            Register = 165,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister DigitalNegativeDivisor = new ModbusRegister
        {
            Register = 167,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister DigitalPositiveDivisor = new ModbusRegister
        {
            Register = 169,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// AVG is at 171, although Min, Max and ClearStat sit at 133, 135 and 139. Its generation
        /// counterpart GenAvg is at 237, so this pair does not follow the offset of 100.
        /// </summary>
        public static readonly ModbusRegister AVG = new ModbusRegister
        {
            Register = 171,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister BatteryLevel = new ModbusRegister
        {
            Register = 175,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// SetCJ at 191 and GenSetCJ at 241 are 50 apart, another pair outside the offset of 100.
        /// </summary>
        public static readonly ModbusRegister SetCJ = new ModbusRegister
        {
            Register = 191,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister TriggerLevel = new ModbusRegister
        {
            Register = 193,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister DataLoggerRecordLenght = new ModbusRegister
        {
            Register = 195,
            MeasureType = typeof(long)
        };

        /// <summary>
        /// GenStatus at 201 is the first register of the generation block. From here, the
        /// generation entries repeat Status, ErrorFlags, Flags and Cmd 100 higher.
        /// </summary>
        public static readonly ModbusRegister GenStatus = new ModbusRegister
        {
            Register = 201,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister GenERR = new ModbusRegister
        {
            Register = 203,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister GenFLAGS = new ModbusRegister
        {
            Register = 207,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister GenCMD = new ModbusRegister
        {
            Register = 208,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister GenAUX1 = new ModbusRegister
        {
            Register = 209,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister GenAUX2 = new ModbusRegister
        {
            Register = 210,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister GenCurrent = new ModbusRegister
        {
            Register = 211,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenVoltage = new ModbusRegister
        {
            Register = 213,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenLoadCell = new ModbusRegister
        {
            Register = 215,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenTcMV = new ModbusRegister
        {
            Register = 217,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenTc_CJ = new ModbusRegister
        {
            Register = 219,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// GenTC, GenNTC and GenRtd carry IsTemperature, just as TC, NTC and Rtd do in the
        /// measurement block.
        /// </summary>
        public static readonly ModbusRegister GenTC = new ModbusRegister
        {
            Register = 221,
            MeasureType = typeof(float),
            IsTemperature = true
        };

        public static readonly ModbusRegister GenCJ = new ModbusRegister
        {
            Register = 223,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// As in the measurement block, GenNTC is the temperature and GenNTCmV its millivolts.
        /// </summary>
        public static readonly ModbusRegister GenNTCmV = new ModbusRegister
        {
            Register = 225,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenNTC = new ModbusRegister
        {
            Register = 227,
            MeasureType = typeof(float),
            IsTemperature = true
        };

        public static readonly ModbusRegister GenRtd = new ModbusRegister
        {
            Register = 229,
            MeasureType = typeof(float),
            IsTemperature = true
        };

        public static readonly ModbusRegister GenRtdOhm = new ModbusRegister
        {
            Register = 231,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenMin = new ModbusRegister
        {
            Register = 233,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenMax = new ModbusRegister
        {
            Register = 235,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenAvg = new ModbusRegister
        {
            Register = 237,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenClearStat = new ModbusRegister
        {
            Register = 239,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenSetCJ = new ModbusRegister
        {
            Register = 241,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// GenPowerOffTimeLeft at 247 sits 100 above PowerOffTimeLeft at 147.
        /// </summary>
        public static readonly ModbusRegister GenPowerOffTimeLeft = new ModbusRegister
        {
            Register = 247,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// The four generation pulse entries are ints at 251, 253, 255 and 257, two apart; 259 to
        /// 262 have no entry before GenPulseHi at 263.
        /// </summary>
        public static readonly ModbusRegister GenPulseCounterRemaining = new ModbusRegister
        {
            Register = 251,
            MeasureType = typeof(int)
        };

        public static readonly ModbusRegister GenPulseCount = new ModbusRegister
        {
            Register = 253,
            MeasureType = typeof(int)
        };

        public static readonly ModbusRegister GenPulseTimeON = new ModbusRegister
        {
            Register = 255,
            MeasureType = typeof(int)
        };

        public static readonly ModbusRegister GenPulseTimeOFF = new ModbusRegister
        {
            Register = 257,
            MeasureType = typeof(int)
        };

        /// <summary>
        /// GenPulseHi and Ramp_Amplitude both hold address 263, so either entry refers to the same
        /// device register.
        /// </summary>
        public static readonly ModbusRegister GenPulseHi = new ModbusRegister
        {
            Register = 263,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// Despite its Ramp prefix, this entry sits inside the generation block (201 to 266), not
        /// the ramp block that starts at 293, so the generation read covers it.
        /// </summary>
        public static readonly ModbusRegister Ramp_Amplitude = new ModbusRegister
        {
            Register = 263,
            MeasureType = typeof(float)
        };

        public static readonly ModbusRegister GenPulseLow = new ModbusRegister
        {
            Register = 265,
            MeasureType = typeof(float)
        };

        /// <summary>
        /// The ramp registers from 293 onward lie in the ramp block, outside the generation block.
        /// </summary>
        public static readonly ModbusRegister Ramp_Type = new ModbusRegister
        {
            Register = 293,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// Ramp_LastPointId at 296 and Ramp_Flags at 297 follow Ramp_Type at 293, leaving 294 and
        /// 295 without entries.
        /// </summary>
        public static readonly ModbusRegister Ramp_LastPointId = new ModbusRegister
        {
            Register = 296,
            MeasureType = typeof(short)
        };

        public static readonly ModbusRegister Ramp_Flags = new ModbusRegister
        {
            Register = 297,
            MeasureType = typeof(short)
        };

        /// <summary>
        /// Ramp_FirstPoint is an int at 311, taking two registers.
        /// </summary>
        public static readonly ModbusRegister Ramp_FirstPoint = new ModbusRegister
        {
            Register = 311,
            MeasureType = typeof(int)
        };
    }
}

/*
 * Catalogues generation modes as Generation objects. Each one ties a string Key and the numeric
 * Code, Type and Chanel to the Modbus registers that carry its values, plus a unit label for each
 * register. The catalogue is the static ListGenerations, filled by a static initializer from
 * register fields of the base class RegisterMap. Within each entry the Generations and UM lists
 * run in parallel, so index i of one matches index i of the other. Key is the only field that
 * differs between every pair of entries.
 */
using System;
using System.Collections.Generic;
using it.dratefen.calibrator.Models.UI;

namespace it.dratefen.calibrator.Models
{
	public class Generation:RegisterMap
	{
        /// <summary>
        /// Built when Generation is first used and then shared by all callers; the field is public
        /// and not readonly, so it can be replaced or edited at run time. Code and Type repeat
        /// across entries. Both passive current entries have Code 101 and Type 0, both active ones
        /// have 102 and 1, and all three pulse train entries have 137 and 6. A lookup that takes
        /// the first entry with Code 101 therefore gets GenerationPassiveCurrent and never
        /// GenerationPassiveCurrent420.
        /// </summary>
        public static List<Generation> ListGenerations = new List<Generation>()
        {
            new Generation(){ Key = "GenerationPassiveCurrent", Code = 101, Type = 0, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenCurrent },
                UM = new List<string>(){ "mA" } },
            new Generation(){ Key = "GenerationActiveCurrent", Code = 102, Type = 1, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenCurrent },
                UM = new List<string>(){ "mA" } },
            new Generation(){ Key = "GenerationPassiveCurrent420", Code = 101, Type = 0, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenCurrent },
                UM = new List<string>(){ "mA" } },
            new Generation(){ Key = "GenerationActiveCurrent420", Code = 102, Type = 1, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenCurrent },
                UM = new List<string>(){ "mA" } },
            new Generation(){ Key = "VoltageHi", Code = 103, Type = 2, Chanel = 1,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenVoltage },
                UM = new List<string>(){ "Vdc" } },
            new Generation(){ Key = "VoltageLow", Code = 104, Type = 3, Chanel = 1,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenVoltage },
                UM = new List<string>(){ "mVdc" } },
            new Generation(){ Key = "ThermocoupleJ", Code = 105, Type = 20, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleK", Code = 106, Type = 21, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleT", Code = 107, Type = 22, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleE", Code = 108, Type = 23, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleL", Code = 109, Type = 28, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleN", Code = 110, Type = 24, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleR", Code = 111, Type = 25, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleS", Code = 112, Type = 26, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "ThermocoupleB", Code = 113, Type = 27, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenTC, RegisterMap.GenTcMV, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV", "mV" } },
            new Generation(){ Key = "Pt100_2W", Code = 114, Type = 40, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt100_3W", Code = 115, Type = 41, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt100_4W", Code = 116, Type = 42, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt500_2W", Code = 117, Type = 43, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt500_3W", Code = 118, Type = 44, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt500_4W", Code = 119, Type = 45, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt1000_2W", Code = 120, Type = 46, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt1000_3W", Code = 121, Type = 47, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Pt1000_4W", Code = 122, Type = 48, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Cu50_2W", Code = 123, Type = 49, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Cu50_3W", Code = 124, Type = 50, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Cu50_4W", Code = 125, Type = 51, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Cu100_2W", Code = 126, Type = 52, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Cu100_3W", Code = 127, Type = 53, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Cu100_4W", Code = 128, Type = 54, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Ni100_2W", Code = 129, Type = 55, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Ni100_3W", Code = 130, Type = 56, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Ni100_4W", Code = 131, Type = 57, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Ni120_2W", Code = 132, Type = 58, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Ni120_3W", Code = 133, Type = 59, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "Ni120_4W", Code = 134, Type = 60, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenRtd, RegisterMap.GenRtdOhm },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "Ohm" } },
            new Generation(){ Key = "LoadCell", Code = 135, Type = 4, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenLoadCell },
                UM = new List<string>(){ "mV/V" } },
            new Generation(){ Key = "Frequency", Code = 136, Type = 5, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenPulseTimeON, RegisterMap.GenPulseTimeOFF, RegisterMap.GenPulseHi, RegisterMap.GenPulseLow },
                UM = new List<string>(){ "", "", "%", "%" } },
            new Generation(){ Key = "PulseTrain", Code = 137, Type = 6, Chanel = 2,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenPulseCount, RegisterMap.GenPulseTimeON, RegisterMap.GenPulseTimeOFF, RegisterMap.GenPulseHi, RegisterMap.GenPulseLow },
                UM = new List<string>(){ "", "ms", "ms", "%", "%" } },
            new Generation(){ Key = "PulseTrainPos", Code = 137, Type = 6, Chanel = 2,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenPulseCount, RegisterMap.GenPulseTimeON, RegisterMap.GenPulseTimeOFF, RegisterMap.GenPulseHi, RegisterMap.GenPulseLow },
                UM = new List<string>(){ "", "ms", "ms", "%", "%" } },
            new Generation(){ Key = "PulseTrainNeg", Code = 137, Type = 6, Chanel = 2,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenPulseCount, RegisterMap.GenPulseTimeON, RegisterMap.GenPulseTimeOFF, RegisterMap.GenPulseHi, RegisterMap.GenPulseLow },
                UM = new List<string>(){ "", "ms", "ms", "%", "%" } },
            new Generation(){ Key = "ColdJunction", Code = 138, Type = 10, Chanel = 0,
                Generations = new List<ModbusRegister>(){ RegisterMap.GenNTC, RegisterMap.GenNTCmV },
                UM = new List<string>(){ UnitOfMeasure.TEMPERATURE, "mV" } }
        };

        /// <summary>
        /// Every entry in ListGenerations has a different Key while its numeric fields may repeat.
        /// Key is therefore what tells apart modes with equal Code, such as PulseTrain,
        /// PulseTrainPos and PulseTrainNeg.
        /// </summary>
        public string Key { get; set; }
		/// <summary>
		/// Code rises with list order from 101 to 138. The exceptions are the two 420 current
		/// entries, which reuse 101 and 102, and the Pos and Neg pulse trains, which reuse 137.
		/// </summary>
		public int Code { get; set; }
		/// <summary>
		/// Type follows neither list order nor Code. Current entries use 0 and 1, voltage 2 and 3,
		/// thermocouples 20 to 28 with ThermocoupleL at 28 ahead of ThermocoupleN at 24, RTDs 40 to
		/// 60, load cell 4, frequency 5, pulse trains 6 and cold junction 10. Convert between Code
		/// and Type only through an entry, not by arithmetic.
		/// </summary>
		public int Type { get; set; }
		/// <summary>
		/// Chanel takes three values in ListGenerations: 1 only for VoltageHi and VoltageLow, 2
		/// only for the three pulse train entries, and 0 for all others, Frequency included.
		/// </summary>
		public int Chanel { get; set; }

		/// <summary>
		/// Thermocouple entries list GenTC, GenTcMV and GenNTCmV, and RTD entries list GenRtd and
		/// GenRtdOhm. Pulse train entries start with GenPulseCount, followed by the same four
		/// timing and level registers that Frequency lists. The same RegisterMap field appears in
		/// many entries, such as GenCurrent in all four current entries.
		/// </summary>
		public List<ModbusRegister> Generations { get; set; }
		/// <summary>
		/// Unit label for the register at the same index in Generations, so both lists must keep
		/// equal length and order when an entry is edited; every entry in ListGenerations holds
		/// this. Labels are plain strings and some are empty: Frequency leaves its two timing slots
		/// as "" while the pulse trains label the same registers ms. Temperature slots use
		/// UnitOfMeasure.TEMPERATURE rather than a literal.
		/// </summary>
		public List<string> UM { get; set; }
	}
}

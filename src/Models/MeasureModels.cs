/*
 * Defines the catalog of measurements the calibrator offers and describes each Modbus register a
 * measurement reads. Measure.ListMeasures returns a newly built list. Each entry pairs a Code and
 * a Key with an instrument mode in Type and an input channel in Chanel. It also holds parallel
 * lists of registers and unit labels, so Measures[i] is shown with UM[i], and every entry keeps
 * the two lists the same length. The register objects placed in those lists, such as Current,
 * Voltage, TC and Rtd, are static members inherited through the RegisterMap base class.
 * ModbusRegister turns the type of its value into a register count through Lenght.
 */
using System;
using System.Collections.Generic;
using it.dratefen.calibrator.Models.UI;

namespace it.dratefen.calibrator.Models
{
#pragma warning disable S3218 // Inner class members should not shadow outer class "static" or type members
    /// <summary>
    /// One selectable measurement. Type holds the int value of a member of either MeasureType or
    /// ExtendedMeasureType, so code reading it must know which enum applies. The thermocouple
    /// entries and the Pt500, Pt1000, Cu and Ni entries use ExtendedMeasureType. The current,
    /// voltage, Pt100, load cell, frequency, pulse train and cold junction entries use MeasureType.
    /// </summary>
    public class Measure : RegisterMap
    {
        /// <summary>
        /// Catalog of every selectable measurement. Code is not unique: the 4-20 current entries
        /// reuse codes 1 and 2, and both pulse train entries use 37, so a lookup by Code returns
        /// the first match; look up by Key to tell them apart. Built on every read, so the
        /// temperature units follow the setting.
        /// </summary>
        public static List<Measure> ListMeasures => new List<Measure>() {
                new Measure
                {
                  // Entries come in groups. The two 4-20 entries repeat the plain current entries
                  // field for field and differ from them only in Key. Every thermocouple reads
                  // three registers: temperature, millivolts and a third register labelled as a
                  // temperature. Every resistance thermometer reads a temperature register and an
                  // ohm register. The 2W, 3W and 4W forms of one sensor differ only in Key, Code
                  // and Type.
                  Key="MeasurePassiveCurrent",
                  Code=1,
                  Type=(int)MeasureType.Current,
                  Chanel=0,
                  Measures=new List<ModbusRegister>() {Current },
                  UM=new List<string>{"mA"}
                },
                  new Measure
                {
                  Key="MeasureActiveCurrent",
                  Code=2,
                  Type=(int)MeasureType.SourceCurrent,
                  Chanel=0,
                  Measures=new List<ModbusRegister>() {Current },
                  UM=new List<string>{"mA"}
                },

                new Measure
                {
                  Key="MeasurePassiveCurrent420",
                  Code=1,
                  Type=(int)MeasureType.Current,
                  Chanel=0,
                  Measures=new List<ModbusRegister>() {Current },
                  UM=new List<string>{"mA"}
                },
                  new Measure
                {
                  Key="MeasureActiveCurrent420",
                  Code=2,
                  Type=(int)MeasureType.SourceCurrent,
                  Chanel=0,
                  Measures=new List<ModbusRegister>() {Current },
                  UM=new List<string>{"mA"}
                },


                  new Measure
                {
                  Key="VoltageHi",
                  Code=3,
                  Type=(int)MeasureType.Voltage,
                  Chanel=(int)ChanelType.High,
                  Measures=new List<ModbusRegister>() {Voltage },
                  UM=new List<string>{"Vdc"}
                },
                      new Measure
                {
                  Key="VoltageLow",
                  Code=4,
                  Type=(int)MeasureType.VoltageLow,
                  Chanel=(int)ChanelType.High,
                  Measures=new List<ModbusRegister>() {Voltage },
                  UM=new List<string>{"mVdc"}
                },

                new Measure {
                Key="ThermocoupleJ",Code=5,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_J,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleK",Code=6,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_K,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleT",Code=7,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_T,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleE",Code=8,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_E,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleL",Code=9,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_L,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleN",Code=10,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_N,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},

                new Measure {
                Key="ThermocoupleR",Code=11,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_R,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleS",Code=12,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_S,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},
                new Measure {
                Key="ThermocoupleB",Code=13,
                Type=(int)ExtendedMeasureType.TCmV_To_Temperature_B,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {TC,TcMV,NTC },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV", UnitOfMeasure.TEMPERATURE}},


                new Measure {
                Key="Pt100_2W",Code=14,
                Type=(int)MeasureType.OhmShunt,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt100_3W",Code=15,
                Type=(int)MeasureType.OhmShunt3W,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm},
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt100_4W",Code=16,
                Type=(int)MeasureType.Ohm,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt500_2W",Code=17,
                Type=(int)ExtendedMeasureType.OhmShunt_to_Temperature_Pt500,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt500_3W",Code=18,
                Type=(int)ExtendedMeasureType.Ohm3W_to_Temperature_Pt500,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt500_4W",Code=19,
                Type=(int)ExtendedMeasureType.Ohm_to_Temperature_Pt500,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt1000_2W",Code=20,
                Type=(int)ExtendedMeasureType.OhmShunt_to_Temperature_Pt1000,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm},
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt1000_3W",Code=21,
                Type=(int)ExtendedMeasureType.Ohm3W_to_Temperature_Pt1000,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Pt1000_4W",Code=22,
                Type=(int)ExtendedMeasureType.Ohm_to_Temperature_Pt1000,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Cu50_2W",Code=23,
                Type=(int)ExtendedMeasureType.OhmShunt_to_Temperature_Cu50,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Cu50_3W",Code=24,
                Type=(int)ExtendedMeasureType.Ohm3W_to_Temperature_Cu50,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Cu50_4W",Code=25,
                Type=(int)ExtendedMeasureType.Ohm_to_Temperature_Cu50,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Cu100_2W",Code=26,
                Type=(int)ExtendedMeasureType.OhmShunt_to_Temperature_Cu100,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Cu100_3W",Code=27,
                Type=(int)ExtendedMeasureType.Ohm3W_to_Temperature_Cu100,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm},
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Cu100_4W",Code=28,
                Type=(int)ExtendedMeasureType.Ohm_to_Temperature_Cu100,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Ni100_2W",Code=29,
                Type=(int)ExtendedMeasureType.OhmShunt_to_Temperature_Ni,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Ni100_3W",Code=30,
                Type=(int)ExtendedMeasureType.Ohm3W_to_Temperature_Ni,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Ni100_4W",Code=31,
                Type=(int)ExtendedMeasureType.Ohm_to_Temperature_Ni,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Ni120_2W",Code=32,
                Type=(int)ExtendedMeasureType.OhmShunt_to_Temperature_Ni120,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Ni120_3W",Code=33,
                Type=(int)ExtendedMeasureType.Ohm3W_to_Temperature_Ni120,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure {
                Key="Ni120_4W",Code=34,
                Type=(int)ExtendedMeasureType.Ohm_to_Temperature_Ni120,Chanel=(int)ChanelType._All,
                Measures=new List<ModbusRegister>() {Rtd,RtdOhm },
                UM=new List<string>{UnitOfMeasure.TEMPERATURE,"Ohm"}},
                new Measure
                {
                  Key="LoadCell",
                  Code=35,
                  Type=(int)MeasureType.mVolt,
                  Chanel=(int)ChanelType._All,
                  Measures=new List<ModbusRegister>() {LoadCell },
                  UM=new List<string>{"mV/V"}
                },
                new Measure
                {
                  Key="Frequency",
                  Code=36,
                  Type=(int)MeasureType.Frequency,
                  Chanel=(int)ChanelType._All,
                  Measures=new List<ModbusRegister>() {Frequency,Period },
                  UM=new List<string>{"Hz","s"}
                },
                new Measure
                {
                  Key="PulseTrainPos",
                  Code=37,
                  Type=(int)MeasureType.PulseTrain,
                  Chanel=(int)ChanelType._Counter,
                  Measures=new List<ModbusRegister>() {PulseCounterPos },
                  UM=new List<string>{ ""}
                },
                new Measure
                {
                  Key="PulseTrainNeg",
                  Code=37,
                  Type=(int)MeasureType.PulseTrain,
                  Chanel=(int)ChanelType._Counter,
                  Measures=new List<ModbusRegister>() {PulseCounterNeg },
                  UM=new List<string>{ ""}
                },
                new Measure
                {
                  Key="ColdJunction",
                  Code=38,
                  Type=(int)MeasureType.NTC,
                  Chanel=(int)ChanelType._All,
                  Measures=new List<ModbusRegister>() {NTC,NTCmV },
                  UM=new List<string>{UnitOfMeasure.TEMPERATURE,"mV" }
                }
            };

        /// <summary>
        /// Numeric identifier from 1 to 38. As the summary says, it repeats across entries, so a
        /// dictionary keyed on it would meet duplicate keys.
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Distinct for every entry in ListMeasures, so it is the field that identifies a single
        /// entry.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Instrument mode as an int, cast from MeasureType or ExtendedMeasureType depending on the
        /// entry.
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Input channel as an int. It is 0 on the current entries, ChanelType.High on both voltage
        /// entries, ChanelType._Counter on the pulse trains and ChanelType._All on the rest.
        /// </summary>
        public int Chanel { get; set; }
        /// <summary>
        /// Registers read for this measurement, in display order. Every catalog entry lists between
        /// one and three of them.
        /// </summary>
        public List<ModbusRegister> Measures { get; set; }
        /// <summary>
        /// Unit label for the register at the same index in Measures. The frequency entry pairs Hz
        /// with the frequency register and s with the period register, and the pulse train entries
        /// carry an empty label.
        /// </summary>
        public List<string> UM { get; set; }
    }
#pragma warning restore S3218 // Inner class members should not shadow outer class "static" or type members

    /// <summary>
    /// Describes one value held in Modbus registers: the address where its block starts and the
    /// .NET type of the value, from which the block length follows.
    /// </summary>
    public class ModbusRegister
    {
        /// <summary>
        /// Start address of the value's register block.
        /// </summary>
        public int Register { get; set; }
        /// <summary>
        /// Type of the stored value; Lenght is derived from it.
        /// </summary>
        public Type MeasureType { get; set; }

        /// <summary>
        /// Number of 16-bit Modbus registers the value occupies. For example, a float at Register
        /// 100 takes registers 100 and 101.
        /// </summary>
        public int Lenght
        {
            get
            {
                // float and Int32 are 32 bits wide, so each fills two 16-bit registers; long is
                // given the same count of two.
                if (MeasureType == typeof(float)) return 2;
                if (MeasureType == typeof(long)) return 2;
                if (MeasureType == typeof(Int32)) return 2;
                // Int16 fits in one register.
                if (MeasureType == typeof(Int16)) return 1;

                // Any other type, including a null MeasureType, falls back to one register,
                // because the Type equality checks above return false for null.
                return 1;
            }
        }

        /// <summary>
        /// Marks a register whose value is a temperature.
        /// </summary>
        public bool IsTemperature { get; set; }

    }
}

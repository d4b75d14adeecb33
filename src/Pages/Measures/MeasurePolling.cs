/*
 * Polls a measuring device over Modbus for one measure type, turns a block of raw registers into
 * rounded, unit-converted and range-checked values, and reports them through events. Start
 * launches a background task. The task first resets auto power-off and switches the device status
 * to the measure code, retrying until both writes succeed. It then loops until stopped: it flushes
 * writes queued by the SendData overloads, and after each poll interval it reads the measurement
 * block and raises OnReadValue, OnAllarm and OnReadBatteryLevel. The stop, isPolling and
 * missingData fields are shared between the caller's thread and that task.
 */
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;
using it.dratefen.calibrator.Models.ScaleRtd;
using it.dratefen.calibrator.Modbus;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace it.dratefen.calibrator.Pages.Measures
{
    public class MeasurePolling : RegisterMap
    {
        /// <summary>
        /// Returned by IsOnRange in place of a formatted number when a value is above the range
        /// maximum; LOW is returned when it is below the minimum.
        /// </summary>
        public static readonly string HI = "HI";
        public static readonly string LOW = "LOW";

        /// <summary>
        /// Set by Stop and by the task itself after repeated failures. The loop checks it before
        /// each pass and between queued writes, so a stop takes effect only after the current step.
        /// </summary>
        private bool stop = false;
        /// <summary>
        /// True from Start until the task finishes, so a second Start does not launch a parallel
        /// loop.
        /// </summary>
        private bool isPolling = false;
        private enum MinMax { Min, Max }
        /// <summary>
        /// Counts failures since the last success. The handshake gives up once it exceeds 5, and
        /// the poll loop gives up once it exceeds 3. Failed queued writes also add to it, but only
        /// a successful read or handshake write resets it.
        /// </summary>
        private int missingData = 0;
        private readonly int pollTime = POOLTIME;
        /// <summary>
        /// FIFO of pending register writes, filled from any thread by SendData and drained by the
        /// task; each access to an entry is made under a lock on the list.
        /// </summary>
        private readonly List<DataToSend> dataToSend = new List<DataToSend>();
        /// <summary>
        /// pattern1 is built once from NumDecimal1 in the constructor, while pattern2 is rebuilt
        /// from NumDecimal2 on every successful read.
        /// </summary>
        private string pattern1, pattern2;

        /// <summary>
        /// Units shown with the three readings. UM2 is overwritten with the secondary unit on each
        /// read of a scalable measure.
        /// </summary>
        public string UM1 { get; set; }
        public string UM2 { get; set; }
        public string UM3 { get; set; }

        /// <summary>
        /// One snapshot per poll. The Flt properties hold numbers, and the string properties hold
        /// formatted text or HI/LOW.
        /// </summary>
        public class OnReadValueArgs : EventArgs
        {
            public double FltRead1 { get; set; }
            public double FltRead2 { get; set; }
            public double FltRead3 { get; set; }
            public double FltMin { get; set; }
            public double FltAvg { get; set; }
            public double FltMax { get; set; }
            public float TriggerLevel { get; set; }
            public string Read1 { get; set; }
            public string Read2 { get; set; }
            public string Read3 { get; set; }
            public string Min { get; set; }
            public string Max { get; set; }
            public string Avg { get; set; }
            public int AvgFilter { get; set; }
            public int Aux2 { get; set; }
            public int PosPulseDivisor { get; set; }
            public int NegPulseDivisor { get; set; }
            public int PowerOffTimeLeft { get; set; }
            public bool DataloggerRunning { get; set; }
            public bool DataloggerRotateOn { get; set; }
            public bool IsMeasuring { get; set; }
            public bool ReadCJ { get; set; }
            public long RecLen { get; set; }
            public int DataloggerSampleRate { get; set; }

            /// <summary>
            /// These defaults are what listeners receive when a read fails, since OnReadValue is
            /// still raised with an unfilled instance.
            /// </summary>
            public OnReadValueArgs()
            {
                Read1 = Read2 = Read3 = Max = Avg = Min = "";
                AvgFilter = 1;
                RecLen = 0;
                IsMeasuring = true;
            }
        }

        /// <summary>
        /// Each event starts with an empty handler, so invoking it needs no null check; every event
        /// is raised on the background task's thread.
        /// </summary>
        public event EventHandler<OnReadValueArgs> OnReadValue = delegate { };
        public event EventHandler<int> OnAllarm = delegate { };
        public event EventHandler OnComunicationInterupt = delegate { };
        public event EventHandler<float> OnReadBatteryLevel = delegate { };

        private readonly ModbusComunication modbusComunication;
        private readonly Models.Calibrations.CalibrateModel item;
        private readonly Models.Measure measure;

        /// <summary>
        /// The calibration item is looked up by measure.Key and supplies units, decimals, range ID
        /// and scaling. UM3 is taken from the measure's third unit if there is one, or is empty
        /// otherwise.
        /// </summary>
        public MeasurePolling(ModbusComunication comunication, Models.Measure measure)
        {
            this.measure = measure;
            this.modbusComunication = comunication;
            this.item = CalibrateModels.GetModelItem(CalibrateModels.MeasureList, measure.Key);
            this.UM1 = item.UM1;
            this.UM2 = item.UM2;
            this.UM3 = measure.UM.Count > 2 ? measure.UM[2] : "";
            this.pattern1 = PatternFromDecimal(item.NumDecimal1);
        }


        /// <summary>
        /// Clears the stop request. A new loop is launched only when no loop runs, handshake
        /// included.
        /// </summary>
        public void Start()
        {
            this.stop = false;
            if (!this.isPolling)
            {
                this.isPolling = true;
                // Polling only schedules the task and returns immediately. If Start is called
                // after Stop but before the old task has exited, isPolling is still true, so
                // clearing stop lets that same loop continue instead of starting a new one.
                this.Polling();
            }
        }
        /// <summary>
        /// Only requests termination; the task clears isPolling itself when it leaves the loop.
        /// Writes still queued are not discarded and will be sent by the next loop.
        /// </summary>
        public void Stop()
        {
            this.stop = true;
        }

        /// <summary>
        /// Queues one write of all the values as consecutive registers starting at the given
        /// register. It is performed on the task's next pass, not here.
        /// </summary>
        public void SendData(ModbusRegister mr, int[] values)
        {
            lock (dataToSend) dataToSend.Add(new DataToSend() { Register = mr, Values = values });
        }

        public void SendData(ModbusRegister mr, int value)
        {
            SendData(new ModbusRegister[] { mr }, new int[] { value });
        }

        /// <summary>
        /// Pairs registers and values by index, so value must have at least as many entries as mr.
        /// Each pair becomes a separate queued write. The lock is taken per entry, so entries
        /// queued from another thread may interleave with these.
        /// </summary>
        public void SendData(ModbusRegister[] mr, int[] value)
        {
            for (int c = 0; c < mr.Length; c++)
            {
                lock (dataToSend) dataToSend.Add(new DataToSend() { Register = mr[c], Values = new int[] { value[c] } });
            }
        }

        /// <summary>
        /// Same pairing as above, but each register gets its own array of values.
        /// </summary>
        public void SendData(ModbusRegister[] mr, int[][] values)
        {
            for (int c = 0; c < mr.Length; c++)
            {
                lock (dataToSend) dataToSend.Add(new DataToSend() { Register = mr[c], Values = values[c] });
            }
        }




        /// <summary>
        /// ModbusRTU.FromFloat turns the float into the register values written from the given
        /// register onward.
        /// </summary>
        public void SendData(ModbusRegister mr, float value)
        {
            lock (dataToSend) dataToSend.Add(new DataToSend() { Register = mr, Values = ModbusRTU.FromFloat(value) });
        }

        private void Polling()
        {
            Task.Run(async () =>
            {
                // avvio la misura
                bool resultOK = false;
                // The status change is tried only in a pass where the reset succeeded, and both
                // writes share one failure counter. For example, if the reset fails six times in a
                // row, the interrupt is raised and the task ends without polling. Each pass waits
                // 100 ms, and the handshake does not look at stop.
                do
                {
                    bool resultReset = this.modbusComunication.WriteSingleRegister(Cmd.Register, CMD_List.RESET_AUTO_POWER_OFF);
                    if (!resultReset)
                    {
                        missingData++;
                        if (missingData > 5)
                        {
                            stop = true;
                            isPolling = false;
                            OnComunicationInterupt?.Invoke(this, new EventArgs());
                            return;
                        }
                    }
                    else
                    {
                        missingData = 0;
                    }
                    await Task.Delay(100);

                    if (missingData == 0)
                    {
                        // Writes two consecutive registers starting at Cmd: the change-status
                        // command followed by the code of the measure to start.
                        bool result = this.modbusComunication.WriteMultipleRegister(Cmd.Register, new int[] { CMD_List.CHANGE_STATUS, this.measure.Code });
                        if (!result)
                        {
                            missingData++;
                            if (missingData > 5)
                            {
                                stop = true;
                                isPolling = false;
                                OnComunicationInterupt?.Invoke(this, new EventArgs());
                                return;
                            }
                        }
                        else
                        {
                            missingData = 0;
                        }
                    }
                    resultOK = missingData == 0;
                } while (!resultOK);

                await Task.Delay(100);
                isPolling = true;
                // Because the check below compares against timePolling plus pollTime, the first
                // read comes about two poll times after the handshake. Later reads come about one
                // poll time apart, since timePolling is then reset to the moment of each read.
                DateTime timePolling = DateTime.Now.AddMilliseconds(pollTime);

                while (!stop)
                {
                    try
                    {
                        // Pending writes go before the read, so the next reading already reflects
                        // them. A write is removed only when it succeeds; a failing one counts as a
                        // miss and lets the read go first, then is retried at the head of the
                        // queue. Entries left when stop is requested stay queued.
                        if (dataToSend.Count > 0)
                        {
                            // Sent before a batch of writes; its result is not checked.
                            modbusComunication.WriteSingleRegister(Cmd.Register, CMD_List.RESET_AUTO_POWER_OFF);
                            await Task.Delay(100);
                            while (dataToSend.Count > 0)
                            {
                                if (stop)
                                    break;
                                DataToSend dt;
                                lock (dataToSend) dt = dataToSend[0];
                                bool result = modbusComunication.WriteMultipleRegister(dt.Register.Register, dt.Values);
                                if (result)
                                {
                                    lock (dataToSend) dataToSend.RemoveAt(0);
                                }
                                else
                                {
                                    missingData++;
                                    break;
                                }
                                await Task.Delay(100);
                            }
                        }

                        if (DateTime.Now >= timePolling.AddMilliseconds(pollTime))
                        {
                            timePolling = DateTime.Now;
                            ModbusRegister mr;
                            // Reads the whole measurement block in one request. Every field below
                            // is taken from it at the byte offset that GetStartIndex gives for its
                            // register. An empty array means the read failed.
                            var resultRaw = modbusComunication.ReadRawRegister(MEAS_START_REG, MEAS_REG_LENGTH);
                            float flt; int intNum;
                            var result = new OnReadValueArgs();
                            if (resultRaw.Length > 0 & item != null)
                            {
                                missingData = 0;
                                this.pattern2 = PatternFromDecimal(item.NumDecimal2);


                                // Frequency and pulse-train measures read their own first
                                // register, while every other measure reads the filtered instant
                                // value.
                                if (measure.Key == "Frequency" | measure.Key == "PulseTrainPos" | measure.Key == "PulseTrainNeg")
                                {
                                    mr = measure.Measures[0];
                                }
                                else
                                {
                                    mr = ValueIstantFiltred;
                                }

                                flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                // LoadCell rounds its primary value with the second decimal count.
                                // Negative counts are clamped to 0 because Math.Round rejects
                                // negative digits.
                                int numDec = measure.Key == "LoadCell" ? item.NumDecimal2 : item.NumDecimal1;
                                numDec = numDec < 0 ? 0 : numDec;
                                result.FltRead1 = Math.Round(flt, numDec);
                                // The Fahrenheit conversion happens after rounding, so the
                                // converted value is not rounded again.
                                if (measure.Measures[0].IsTemperature)
                                {
                                    if (Settings.UnitOfTemp() == Settings.UnitOfTemperature.FAHRENHEIT)
                                    {
                                        result.FltRead1 = Converters.TemperatureConverter.ToFahrenheit((float)result.FltRead1);
                                    }
                                }
                                // For pulse trains, the float is replaced by the same registers
                                // read as a long counter, which also discards any temperature
                                // conversion.
                                if (measure.Key == "PulseTrainPos" | measure.Key == "PulseTrainNeg")
                                {
                                    result.FltRead1 = ModbusRTU.LongFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                }
                                string numPattern = "";
                                // The number of decimals shrinks as the frequency grows. For
                                // example, 12.5 selects "{0:0.0000}" and shows "12.5000", while
                                // 12000 shows "12000". A negative value leaves the pattern empty,
                                // so IsOnRange falls back to pattern1. Frequency passes the
                                // unrounded flt rather than FltRead1.
                                if (measure.Key == "Frequency")
                                {
                                    if (flt >= 0 & flt < 10) { numPattern = "{0:0.00000}"; }
                                    if (flt >= 10 & flt < 100) { numPattern = "{0:0.0000}"; }
                                    if (flt >= 100 & flt < 1000) { numPattern = "{0:0.000}"; }
                                    if (flt >= 1000 & flt < 10000) { numPattern = "{0:0.00}"; }
                                    if (flt >= 10000) { numPattern = "{0:0}"; }

                                    result.Read1 = IsOnRange(flt, numPattern);
                                }
                                else
                                {
                                    result.Read1 = IsOnRange(result.FltRead1);
                                }

                                // For these keys the second reading is not read from the device
                                // but computed from the primary one by ScaleSecondary, using the
                                // item's scaling.
                                bool isScalable = false;
                                isScalable |= (measure.Key == "MeasurePassiveCurrent" | measure.Key == "MeasureActiveCurrent");
                                isScalable |= (measure.Key == "MeasurePassiveCurrent420" | measure.Key == "MeasureActiveCurrent420");
                                isScalable |= (measure.Key == "VoltageHi" | measure.Key == "VoltageLow");
                                isScalable |= (measure.Key == "LoadCell");
                                if (isScalable)
                                {
                                    result.FltRead2 = Converters.ScaleSecondary.ScaleMeasure((float)result.FltRead1, this.item);
                                    result.FltRead2 = Math.Round(result.FltRead2, item.NumDecimal2 < 0 ? 0 : item.NumDecimal2);
                                    result.Read2 = string.Format(CultureInfo.InvariantCulture, pattern2, result.FltRead2);
                                    this.UM2 = Converters.ScaleSecondary.GetSecondaryUM(this.item);
                                }
                                else if (measure.Measures.Count > 1)
                                {
                                    mr = measure.Measures[1];
                                    flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                    result.FltRead2 = Math.Round(flt, item.NumDecimal2 < 0 ? 0 : item.NumDecimal2);
                                    result.Read2 = string.Format(CultureInfo.InvariantCulture, pattern2, result.FltRead2);
                                }

                                // A third register means a cold-junction reading. When the
                                // MASK_MEAS_CJ flag bit is clear, the measured value is used
                                // directly. When it is set, the SetCJ register is read as
                                // millivolts and converted to Celsius for this item.
                                if (measure.Measures.Count > 2)
                                {
                                    mr = RegisterMap.Flags;
                                    intNum = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), 2);
                                    result.ReadCJ = (intNum & FLAGS_List.MASK_MEAS_CJ) == 0;
                                    mr = measure.Measures[2];
                                    if (result.ReadCJ)
                                    {
                                        result.FltRead3 = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                    }
                                    else
                                    {
                                        flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(SetCJ.Register), mr.Lenght * 2);
                                        result.FltRead3 = ColdJunctionConvert.MilliVoltToCelsius(this.item.ID, flt);
                                    }
                                    // The item's conversion already gives the setting's unit.
                                    if (result.ReadCJ && Settings.UnitOfTemp() == Settings.UnitOfTemperature.FAHRENHEIT)
                                    {
                                        result.FltRead3 = Converters.TemperatureConverter.ToFahrenheit((float)result.FltRead3);
                                    }
                                    // Shown with exactly two decimals and without a range check,
                                    // unlike the other readings.
                                    result.Read3 = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", result.FltRead3);
                                }

                                // Min, Max and Avg are rounded with the first decimal count, then
                                // converted to the display unit, and only then checked against the
                                // range, so the limits and the values are compared in the same
                                // unit.
                                mr = Min;
                                flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                result.FltMin = InUnitOfTemp(Math.Round(flt, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1));
                                result.Min = IsOnRange(result.FltMin);

                                mr = Max;
                                flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                result.FltMax = InUnitOfTemp(Math.Round(flt, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1));
                                result.Max = IsOnRange(result.FltMax);

                                mr = AVG;
                                flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                result.FltAvg = InUnitOfTemp(Math.Round(flt, item.NumDecimal1 < 0 ? 0 : item.NumDecimal1));
                                result.Avg = IsOnRange(result.FltAvg);

                                // The filter and divisor settings are read back on every poll, so
                                // listeners see the device's current configuration.
                                mr = AnalogAvgFilter;
                                result.AvgFilter = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);


                                mr = DigitalPositiveDivisor;
                                result.PosPulseDivisor = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);

                                mr = DigitalNegativeDivisor;
                                result.NegPulseDivisor = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);


                                // Each flag is one bit of the same word. IsMeasuring is true when
                                // the MASK_MEASURE_PAUSE bit is set.
                                mr = Flags;
                                intNum = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                result.DataloggerRotateOn = (intNum & FLAGS_List.MASK_DATA_LOGGER_ROTATE_ON_OFF) != 0;
                                result.DataloggerRunning = (intNum & FLAGS_List.MASK_DATA_LOGGER_STATE) != 0;
                                result.IsMeasuring = (intNum & FLAGS_List.MASK_MEASURE_PAUSE) != 0;

                                mr = Aux2;
                                result.Aux2 = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);



                                // A nonzero data register is multiplied by 1000; for example, 2
                                // gives 2000. Otherwise, an ID of 1, 2 or 3 selects 250, 500 or
                                // 1000. Any other ID throws IndexOutOfRangeException, which the
                                // catch below counts as a miss.
                                var dataloggerSampleRateId = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(DataloggerSampleRateId.Register), 2);
                                var dataloggerSampleRatedData = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(DataloggerSampleRateData.Register), 2);
                                if (dataloggerSampleRatedData != 0)
                                {
                                    result.DataloggerSampleRate = (dataloggerSampleRatedData * 1000);
                                }
                                else
                                {
                                    result.DataloggerSampleRate = new int[3] { 250, 500, 1000 }[dataloggerSampleRateId - 1];
                                }

                                mr = DataLoggerRecordLenght;
                                result.RecLen = ModbusRTU.LongFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);

                                mr = PowerOffTimeLeft;
                                result.PowerOffTimeLeft = ModbusRTU.IntFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);

                                mr = TriggerLevel;
                                flt = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                result.TriggerLevel = flt;

                                // The error word is raised on every successful read, even when it
                                // is zero.
                                var allarm = ModbusRTU.BytesToInt(resultRaw, GetStartIndex(ErrorFlags.Register));
                                OnAllarm?.Invoke(this, allarm);

                                mr = BatteryLevel;
                                var bl = ModbusRTU.FloatFromBytes(resultRaw, GetStartIndex(mr.Register), mr.Lenght * 2);
                                OnReadBatteryLevel?.Invoke(this, bl);
                            }
                            else
                            {
                                // After more than three misses in a row (the fourth), polling
                                // stops and the interrupt is raised. OnReadValue below still fires
                                // for this pass with the default arguments.
                                missingData++;
                                if (missingData > 3)
                                {
                                    this.Stop();
                                    OnComunicationInterupt?.Invoke(this, new EventArgs());
                                }
                            }
                            OnReadValue?.Invoke(this, result);
                        }
                        // A short pause between checks of the poll time, so the loop does not spin
                        // while waiting.
                        await Task.Delay(10);
                    }
                    catch (Exception ex)
                    {
                        // Any exception in a pass is logged and counted like a failed read, with
                        // the same limit before stopping.
                        Console.WriteLine(ex.Message);
                        missingData++;
                        if (missingData > 3)
                        {
                            this.Stop();
                            OnComunicationInterupt?.Invoke(this, new EventArgs());
                        }
                    }
                }
                // Cleared only here, once the loop has ended, which lets a later Start launch a
                // new task.
                this.isPolling = false;
            });
        }
        /// <summary>
        /// Converts a register number into a byte offset in the raw block, at two bytes per
        /// register; for example, MEAS_START_REG + 5 gives 10.
        /// </summary>
        private int GetStartIndex(int reg)
        {
            var index = reg - RegisterMap.MEAS_START_REG;
            return index * 2;
        }
        /// <summary>
        /// Builds a format string with a fixed number of decimals; for example, 2 gives "{0:0.00}".
        /// A negative count gives "{0}", the default formatting.
        /// </summary>
        private string PatternFromDecimal(int numDec)
        {
            if (numDec < 0)
            {
                return "{0}";
            }
            else
            {
                string pattern = "{0:0.";
                pattern += new string('0', numDec);
                pattern += "}";
                return pattern;
            }
        }
        /// <summary>
        /// Temperatures come in Celsius, as the limits in Ranges do; both are shown in the unit of
        /// the setting.
        /// </summary>
        private double InUnitOfTemp(double val)
        {
            if (measure.Measures[0].IsTemperature && Settings.UnitOfTemp() == Settings.UnitOfTemperature.FAHRENHEIT)
                return Converters.TemperatureConverter.ToFahrenheit((float)val);
            return val;
        }
        /// <summary>
        /// Limits come from Ranges.List by the item's ID and are converted with InUnitOfTemp before
        /// comparison. A value exactly on a limit is still formatted. Formatting uses the invariant
        /// culture, so the decimal separator is always a dot.
        /// </summary>
        private string IsOnRange(double val, string pattern = "")
        {
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = pattern1;
            }
            Ranges rng = Ranges.List[item.ID];
            if (val > InUnitOfTemp(rng.Max))
            {
                return HI;
            }
            else if (val < InUnitOfTemp(rng.Min))
            {
                return LOW;
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, pattern, val);
            }
        }
    }
}

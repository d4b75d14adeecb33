/*
 * Runs a device's generation session over Modbus on a background task. Start launches Polling,
 * which first repeats a CHANGE_STATUS command carrying generation.Code until the device accepts
 * it. It then loops until stop is set: it writes the register blocks queued in dataToSend,
 * rewrites the latest setpoint from SendData(mr, float), and on each POOLTIME tick reads the
 * generation register block and raises events for values, cold junction, pulse counter, alarm code
 * and battery level. The SendData overloads may run on other threads while the loop runs, and the
 * queue is guarded by locking the list itself. missingData counts consecutive failures from
 * writes, empty reads and exceptions alike, and once it passes its limit the loop ends with
 * OnComunicationInterupt.
 */
using System;
using System.Threading.Tasks;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Modbus;
using System.Collections.Generic;

namespace it.dratefen.calibrator.Pages.Generazioni
{
    public class GenerationPolling : RegisterMap
    {
        /// <summary>
        /// Set by Stop and by the failure limits; the loop checks it only between steps, so a write
        /// or read already under way finishes before the task exits.
        /// </summary>
        private bool stop;

        /// <summary>
        /// True from Start until the background task ends; Start uses it so that a second loop is
        /// not launched.
        /// </summary>
        public bool IsPolling { get; private set; }
        private readonly int POLL_DELAY = 55;

        public EventHandler<OnReadValuesArgs> OnReadValues = delegate { };
        public EventHandler<EventArgOnReadColdJunction> OnReadColdJunction = delegate { };

        public EventHandler<int> OnAllarm = delegate { };
        public EventHandler OnComunicationInterupt = delegate { };

        public EventHandler<OnReadCounterRemainingArgs> OnReadCounterRemaining = delegate { };

        /// <summary>
        /// Latest setpoint from SendData(mr, float), already converted out of Fahrenheit when that
        /// applies; it is never cleared, so once set it is rewritten on every poll tick.
        /// </summary>
        private float? actualValue;
        private ModbusRegister actualRegister;

        private ModbusRegister[] sendRegister = new ModbusRegister[] { };
        /// <summary>
        /// FIFO of pending register writes; an item is removed only after it is written
        /// successfully, so a failed write is retried at the head.
        /// </summary>
        private List<DataToSend> dataToSend = new List<DataToSend>();
        private int missingData;
        /// <summary>
        /// 0 means nothing pending; 1 means a status read was requested with a queued write; 2
        /// means the queue has been drained and the next successful block read must report OutIsOn,
        /// after which it returns to 0.
        /// </summary>
        private int mustReadStatus = 0;

        private ModbusComunication modbusComunication;
        private Generation generation;

        public EventHandler<float> OnReadBatteryLevel = delegate { };

        public class OnReadValuesArgs : EventArgs
        {
            public int PowerOffTimeLeft { get; set; }

            public bool? OutIsOn { get; set; }
        }

        public class EventArgOnReadColdJunction : EventArgs
        {
            public float CJ { get; set; }
            public float NTCmV { get; set; }
            public bool ReadValue { get; set; }
            public float NTCSet { get; set; }
        }

        public class OnReadCounterRemainingArgs
        {
            public long Counter { get; set; }
            public bool IsGenerating { get; set; }

        }


        public GenerationPolling(ModbusComunication comunication, Generation generation)
        {
            this.generation = generation;
            modbusComunication = comunication;
        }


        public void Start()
        {
            // Clears stop before the IsPolling check, so a Start called after Stop but before the
            // task has ended keeps that same loop running and starts no new one.
            stop = false;
            if (!IsPolling)
            {
                IsPolling = true;
                missingData = 0;
                Polling();
            }
        }

        public void Stop()
        {
            stop = true;
        }

        public class IntFloatValue
        {
            public long? LngVal { get; set; }
            public long[] LngsVal { get; set; }

            public int? IntVal { get; set; }
            public int[] IntsVal { get; set; }
            public float? FloatVal { get; set; }
            public float[] FloatsVal { get; set; }
        }
        /// <summary>
        /// Queues one write per element of value, paired with mr[i], so mr needs at least
        /// value.Length entries. The fields are checked in the order IntVal, IntsVal, LngVal,
        /// LngsVal, FloatVal, FloatsVal, and each non-null one overwrites the last, so the last
        /// non-null field in that order wins. If all are null, the item is queued with Values left
        /// unset.
        /// </summary>
        public void SendData(ModbusRegister[] mr, IntFloatValue[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                var dts = new DataToSend { Register = mr[i] };
                if (value[i].IntVal != null)
                {
                    dts.Values = new int[] { value[i].IntVal.Value };
                }

                if (value[i].IntsVal != null)
                {
                    dts.Values = value[i].IntsVal;
                }

                if (value[i].LngVal != null)
                {
                    dts.Values = ModbusRTU.FromLong(value[i].LngVal.Value);
                }

                if (value[i].LngsVal != null)
                {
                    dts.Values = ModbusRTU.FromLong(value[i].LngsVal);
                }


                if (value[i].FloatVal != null)
                {
                    dts.Values = ModbusRTU.FromFloat(value[i].FloatVal.Value);
                }

                if (value[i].FloatsVal != null)
                {
                    dts.Values = ModbusRTU.FromFloat(value[i].FloatsVal);
                }

                lock (dataToSend) dataToSend.Add(dts);
            }
        }

        /// <summary>
        /// Queues nothing: it replaces the single setpoint that the loop rewrites on every tick, so
        /// of several calls between ticks only the last value is sent. The conversion applies only
        /// when the first generation entry is a temperature and the unit setting is Fahrenheit.
        /// </summary>
        public void SendData(ModbusRegister mr, float value)
        {
            if (generation.Generations.Count > 0 && generation.Generations[0].IsTemperature)
            {
                if (Settings.UnitOfTemp() == Settings.UnitOfTemperature.FAHRENHEIT)
                {
                    value = TemperatureConverter.FromFahrenheit(value);
                }
            }

            actualValue = value;
            actualRegister = mr;
        }

        /// <summary>
        /// Queues the register words as given; with readStatus, the first block read after the
        /// queue has drained also reports the output status through OutIsOn.
        /// </summary>
        public void SendData(ModbusRegister mr, int[] values, bool readStatus = false)
        {
            lock (dataToSend) dataToSend.Add(new DataToSend { Register = mr, Values = values });
            if (readStatus)
            {
                mustReadStatus = 1;
            }
        }


        private void Polling()
        {
            // Polling returns at once, and every event below is raised from this thread-pool task,
            // not from the caller's thread.
            Task.Run(async () =>
            {
                // Handshake: it retries until one write succeeds, waiting POLL_DELAY ms between
                // attempts; the sixth consecutive failure ends the task and raises
                // OnComunicationInterupt with null arguments.
                do
                {

                    if (!modbusComunication.WriteMultipleRegister(RegisterMap.GenCMD.Register, new int[] { CMD_List.CHANGE_STATUS, generation.Code }))
                    {
                        missingData++;
                        if (missingData > 5)
                        {
                            stop = true;
                            IsPolling = false;
                            OnComunicationInterupt?.Invoke(this, null);
                            return;
                        }
                    }
                    else
                    {
                        missingData = 0;
                    }
                    await Task.Delay(POLL_DELAY);

                } while (missingData > 0);

                // The first tick needs DateTime.Now to pass timePolling plus POOLTIME, which is
                // two POOLTIME periods after the handshake; after that timePolling is reset to the
                // read time, so later ticks come about one POOLTIME apart, plus the loop delays.
                var timePolling = DateTime.Now.AddMilliseconds(POOLTIME);
                IsPolling = true;
                while (!stop)
                {
                    try
                    {
                        // Count is read without the lock, while the head item is read and removed
                        // under it.
                        if (dataToSend.Count > 0)
                        {
                            // Each batch of queued writes starts with an auto power-off reset
                            // command, and its result is not checked.
                            modbusComunication.WriteSingleRegister(RegisterMap.Cmd.Register, CMD_List.RESET_AUTO_POWER_OFF);
                            await Task.Delay(POLL_DELAY);
                            while (dataToSend.Count > 0)
                            {
                                if (stop)
                                    break;
                                DataToSend dtt;
                                lock (dataToSend) dtt = dataToSend[0];

                                // On a failure the item stays at the head and is retried; the
                                // fourth consecutive failure calls Stop, and the stop check at the
                                // top of this inner loop then leaves the rest of the queue unsent.
                                var res = modbusComunication.WriteMultipleRegister(dtt.Register.Register, dtt.Values);
                                if (res)
                                {
                                    missingData = 0;
                                    lock (dataToSend) dataToSend.RemoveAt(0);
                                }
                                else if (++missingData > 3)
                                {
                                    Stop();
                                    OnComunicationInterupt?.Invoke(this, new EventArgs());
                                }

                                await Task.Delay(POLL_DELAY);
                            }

                            // The status is requested only after the whole queue has been written.
                            if (mustReadStatus == 1)
                            {
                                mustReadStatus = 2;
                            }
                        }


                        if (!stop && DateTime.Now >= timePolling.AddMilliseconds(POOLTIME))
                        {
                            timePolling = DateTime.Now;
                            // The stored setpoint is sent on every tick before the block read; its
                            // write result is not checked and does not change missingData.
                            if (actualRegister != null & actualValue != null)
                            {
                                modbusComunication.WriteMultipleRegister(actualRegister.Register, ModbusRTU.FromFloat(actualValue.Value));
                                await Task.Delay(POLL_DELAY);
                            }

                            // A single read of GEN_REG_LENGTH registers from GEN_START_REG feeds
                            // every event below, and an empty array counts as a failed read.
                            var readedGeneration = modbusComunication.ReadRawRegister(GEN_START_REG, GEN_REG_LENGTH);
                            if (readedGeneration.Length != 0)
                            {
                                missingData = 0;
                                var p = new OnReadValuesArgs();
                                var reg = RegisterMap.GenPowerOffTimeLeft;
                                // Each field is found with GetStartIndex and takes reg.Lenght * 2
                                // bytes, two bytes per register.
                                p.PowerOffTimeLeft = ModbusRTU.IntFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);

                                if (mustReadStatus == 2)
                                {
                                    mustReadStatus = 0;
                                    reg = RegisterMap.GenStatus;
                                    var stv = ModbusRTU.IntFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);
                                    // On every other tick OutIsOn stays null, so handlers see a
                                    // status only after a SendData call with readStatus.
                                    p.OutIsOn = stv != GENERATION_CODE_OFF;


                                }
                                OnReadValues?.Invoke(this, p);

                                // Cold-junction data is raised only when generation has at least
                                // three entries, and the third entry gives the register of the NTC
                                // millivolt value.
                                if (generation.Generations.Count > 2)
                                {
                                    var cjarg = new EventArgOnReadColdJunction();
                                    reg = generation.Generations[2];
                                    cjarg.NTCmV = ModbusRTU.FloatFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);
                                    reg = RegisterMap.GenCJ;
                                    cjarg.CJ = ModbusRTU.FloatFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);
                                    reg = RegisterMap.GenSetCJ;
                                    cjarg.NTCSet = ModbusRTU.FloatFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);
                                    reg = RegisterMap.GenFLAGS;
                                    var fl = ModbusRTU.IntFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);
                                    // ReadValue is true when the MASK_GEN_CJ bit of the flags word
                                    // is clear.
                                    cjarg.ReadValue = (fl & FLAGS_List.MASK_GEN_CJ) == 0;
                                    OnReadColdJunction?.Invoke(this, cjarg);
                                }

                                var evpulse = new OnReadCounterRemainingArgs();
                                evpulse.Counter = ModbusRTU.LongFromBytes(readedGeneration, GetStartIndex(RegisterMap.GenPulseCounterRemaining.Register), RegisterMap.GenPulseCounterRemaining.Lenght * 2);
                                reg = RegisterMap.GenFLAGS;
                                var fl2 = ModbusRTU.IntFromBytes(readedGeneration, GetStartIndex(reg.Register), reg.Lenght * 2);
                                // IsGenerating is true when the pause bit of the same flags word
                                // is clear.
                                evpulse.IsGenerating = (fl2 & FLAGS_List.MASK_GENERATION_PAUSE) == 0;

                                OnReadCounterRemaining?.Invoke(this, evpulse);


                                reg = RegisterMap.GenERR;
                                var err = ModbusRTU.BytesToInt(readedGeneration, GetStartIndex(reg.Register));

                                // Raised on every successful read with whatever the error register
                                // holds, so handlers receive the same code again on each tick.
                                OnAllarm?.Invoke(this, err);


                            }
                            else
                            {
                                missingData++;
                                // More than three empty reads in a row stop the loop and raise the
                                // interrupt; failed writes and exceptions add to the same counter.
                                if (missingData > 3)
                                {

                                    Stop();
                                    OnComunicationInterupt?.Invoke(this, new EventArgs());
                                }

                            }

                            // The battery is read on every tick, whatever the block read returned;
                            // an empty reply is ignored and does not count as a failure.
                            await Task.Delay(10);
                            var battArray = modbusComunication.ReadRawRegister(RegisterMap.BatteryLevel.Register, RegisterMap.BatteryLevel.Lenght);
                            if (battArray.Length != 0)
                            {
                                var bt = ModbusRTU.FloatFromBytes(battArray);
                                OnReadBatteryLevel?.Invoke(this, bt);
                            }
                        }
                        await Task.Delay(POLL_DELAY);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are written to the console and count toward the same failure
                        // limit as failed reads and writes.
                        Console.WriteLine(ex.Message);
                        missingData++;
                        if (missingData > 3)
                        {

                            Stop();
                            OnComunicationInterupt?.Invoke(this, new EventArgs());
                        }

                    }
                }
                // Reached once stop is set, by Stop or by a failure limit, which lets a later
                // Start launch a new loop.
                IsPolling = false;
            });
        }



        /// <summary>
        /// Turns a register address into a byte offset within the block read from GEN_START_REG, at
        /// two bytes per register: a register at GEN_START_REG + 3 starts at byte 6.
        /// </summary>
        private int GetStartIndex(int reg)
        {
            var regIndex = reg - RegisterMap.GEN_START_REG;
            return regIndex * 2;
        }


    }
}

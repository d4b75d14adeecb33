/*
 * Drives a ramp-generation session over Modbus from one background loop. Writes queued by SendData
 * go out first, one at a time. Then, at most once per poll period, the loop reads the ramp back
 * when asked, along with the generated output, the run flag, the battery level and the error
 * register, and reports them through events. Callers may queue work from any thread: the queue is
 * locked, and the loop drains it in order, dropping an entry only after its write succeeds. Failed
 * writes and reads add to a shared counter, and more than three in a row end the loop with
 * OnComunicationInterupt. Nothing is written or read until Start is called.
 */
using System;
using System.Collections.Generic;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Modbus;
using System.Threading.Tasks;

namespace it.dratefen.calibrator.Pages.Rampe
{
    /// <summary>
    /// Derives from RegisterMap, which is how the register constants and POOLTIME are reached here
    /// without qualification.
    /// </summary>
    public class RampPolling : RegisterMap
    {
        private readonly ModbusComunication modbusComunication;

        /// <summary>
        /// Minimum time between read cycles. The first cycle waits twice this long because the
        /// deadline starts one period ahead.
        /// </summary>
        private readonly int pollTime = POOLTIME;
        /// <summary>
        /// Pause in milliseconds after each write, and between the output read and the status
        /// reads.
        /// </summary>
        private readonly int pollDelay = 55;

        /// <summary>
        /// Amplitude written with every ramp queued by SendData.
        /// </summary>
        private readonly float ramp_amplitude_max = 1.0f;

        private readonly Generation generation;

        /// <summary>
        /// stop asks the loop to end. isPolling is true while the loop task runs, so Start never
        /// launches a second one.
        /// </summary>
        private bool stop;
        private bool isPolling;

        private readonly int num_register_for_point = 4;

        /// <summary>
        /// readRamp stays set until a ramp read succeeds, so a failed read is retried on the next
        /// cycle. sendRamp makes the loop raise OnSetRamp once the queue stops draining.
        /// </summary>
        private bool readRamp;
        private bool sendRamp;

        /// <summary>
        /// Count of consecutive failures, shared by writes and reads. Any successful write, or any
        /// successful output, flag or battery read, resets it to 0.
        /// </summary>
        private int missingData = 0;
        /// <summary>
        /// FIFO of pending writes, guarded by locking the list itself.
        /// </summary>
        private List<DataToSend> dataToSend = new List<DataToSend>();

        private readonly int ramp_analog_type;

        /// <summary>
        /// Each event starts with an empty handler, so raising it never finds it null.
        /// </summary>
        public event EventHandler<OnReadValueArgs> OnReadValue = delegate { };
        public event EventHandler OnComunicationInterupt = delegate { };
        public event EventHandler<int> OnAllarm = delegate { };
        public event EventHandler<OnReadRampValueArgs> OnGetRamp = delegate { };
        public event EventHandler<bool> OnSetRamp = delegate { };


        public RampPolling(ModbusComunication comunication, Generation generation)
        {
            modbusComunication = comunication;
            this.generation = generation;
        }

        /// <summary>
        /// If Stop was called but the loop has not yet noticed, clearing stop here keeps that same
        /// loop running instead of starting another.
        /// </summary>
        public void Start()
        {
            stop = false;
            if (!isPolling)
            {
                isPolling = true;
                Polling();
            }
        }

        /// <summary>
        /// The loop ends at its next check of the flag, so a read cycle already under way still
        /// finishes.
        /// </summary>
        public void Stop()
        {
            stop = true;
        }

        /// <summary>
        /// Asks for a ramp read on the next poll cycle. The result arrives through OnGetRamp.
        /// </summary>
        public void ReadRamp()
        {
            readRamp = true;
        }

        /// <summary>
        /// Queues a whole ramp: type, amplitude, index of the last point, then each point. Null or
        /// empty lists are ignored. OnSetRamp fires when the sending ends, true once the queue has
        /// drained and false when failures or Stop ended it first.
        /// </summary>
        public void SendData(List<RampPoint> points)
        {
            if (points == null)
            {
                return;
            }
            else if (points.Count == 0)
            {
                return;
            }

            sendRamp = true;

            lock (dataToSend) dataToSend.AddRange(new[]
            {
                new DataToSend
                {
                    Register = Ramp_Type,
                    Values = new[]{ramp_analog_type}
                },
                new DataToSend
                {
                    Register = Ramp_Amplitude,
                    Values = ModbusRTU.FromFloat(ramp_amplitude_max)
                },
                new DataToSend
                {
                    Register = Ramp_LastPointId,
                    Values = new []{points.Count -1 }
                }
            });

            // Each point takes 4 registers: 2 for Time, then 2 for Level. Point i starts at
            // Ramp_FirstPoint + 4*i, e.g. point 3 starts at +12.
            for (int i = 0; i < points.Count; i++)
            {
                List<int> list = new List<int>();
                list.AddRange(ModbusRTU.FromLong(points[i].Time));
                list.AddRange(ModbusRTU.FromFloat(points[i].Level));
                ModbusRegister reg = new ModbusRegister
                {
                    Register = Ramp_FirstPoint.Register + (i * num_register_for_point)
                };
                lock (dataToSend) dataToSend.Add(new DataToSend
                {
                    Register = reg,
                    Values = list.ToArray()
                });
            }
        }

        /// <summary>
        /// Queues one write. It does not set sendRamp, so on its own it raises no OnSetRamp.
        /// </summary>
        public void SendData(ModbusRegister register, int[] values)
        {
            lock (dataToSend) dataToSend.Add(new DataToSend
            {
                Register = register,
                Values = values
            });
        }

        private void Polling()
        {
            _ = Task.Run(async () =>
              {
                  isPolling = true;
                  DateTime timePolling = DateTime.Now.AddMilliseconds(pollTime);
                  while (!stop)
                  {
                      // More than three failures, that is 4 in a row, stop polling and report the
                      // link as interrupted.
                      if (missingData > 3)
                      {
                          this.Stop();
                          OnComunicationInterupt?.Invoke(this, new EventArgs());
                          break;
                      }
                      if (dataToSend.Count > 0)
                      {
                          while (dataToSend.Count > 0)
                          {
                              if (stop || missingData > 3)
                                  break;

                              DataToSend d;
                              // Takes the head without removing it, so a failed write is retried
                              // on the next pass.
                              lock (dataToSend) d = dataToSend[0];

                              if (modbusComunication.WriteMultipleRegister(d.Register.Register, d.Values))
                              {
                                  missingData = 0;
                                  lock (dataToSend) dataToSend.RemoveAt(0);
                              }
                              else
                              {
                                  missingData++;
                              }
                              await System.Threading.Tasks.Task.Delay(pollDelay);
                          }
                          if (sendRamp)
                          {
                              sendRamp = false;
                              // Passes true when the queue emptied, and false when stop or the
                              // failure limit broke off the drain first.
                              OnSetRamp?.Invoke(this, dataToSend.Count == 0);
                          }
                      }

                      // The deadline is taken from the start of the previous cycle. With a
                      // pollTime of 500, the first cycle runs 1000 ms after the loop starts, and
                      // later ones at least 500 ms apart.
                      if (DateTime.Now >= timePolling.AddMilliseconds(pollTime))
                      {
                          timePolling = DateTime.Now;

                          OnReadValueArgs o = new OnReadValueArgs();

                          if (readRamp)
                          {
                              OnReadRampValueArgs rampValue = new OnReadRampValueArgs();
                              var reg = RegisterMap.Ramp_LastPointId;
                              // Reads two registers: the index of the last point, then the ramp
                              // flags, whose continuous bit sets Repeat.
                              int[] lastRampPoints = modbusComunication.ReadRegister(reg.Register, 2);
                              if (lastRampPoints.Length == 2)
                              {
                                  // The device stores the last index, so a value of 4 means five
                                  // points.
                                  int lastIndex = lastRampPoints[0] + 1;

                                  rampValue.Repeat = (lastRampPoints[1] & FLAGS_List.MASK_RAMP_NEXT_CONTINOUS) != 0;

                                  reg = Ramp_FirstPoint;
                                  // 40 registers are 80 bytes, room for ten 8-byte points.
                                  byte[] rawResp = modbusComunication.ReadRawRegister(reg.Register, 40);

                                  if(rawResp.Length == 80)
                                  {
                                      List<RampPoint> rampPoints = new List<RampPoint>();

                                      // Point i is at byte offset i*8: a 4-byte time, then a
                                      // 4-byte level. A count beyond the ten points read is cut
                                      // to them.
                                      for (int i = 0; i < Math.Min(lastIndex, rawResp.Length / 8); i++)
                                      {
                                          int time = (int)ModbusRTU.LongFromBytes(rawResp, i * 8, 4);
                                          float level = ModbusRTU.FloatFromBytes(rawResp, (i * 8) + 4, 4);

                                          rampPoints.Add(new RampPoint
                                          {
                                              Time = time,
                                              Level = level
                                          });
                                      }

                                      readRamp = false;
                                      rampValue.RampPoints = rampPoints;
                                      OnGetRamp?.Invoke(this, rampValue);
                                  }
                                  else
                                  {
                                      missingData++;
                                  }
                              }
                              else
                              {
                                  missingData++;
                              }

                              // Once the failure limit is reached, listeners get null instead of a
                              // ramp, and the loop stops at its next check.
                              if (missingData > 3)
                              {
                                  OnGetRamp?.Invoke(this, null);
                              }
                          }


                          // Only the first generation register is read, decoded as a float output
                          // value.
                          if (generation != null)
                          {
                              if (generation.Generations != null)
                              {
                                  if (generation.Generations.Count > 0)
                                  {
                                      var reg = generation.Generations[0];
                                      byte[] rawResp = modbusComunication.ReadRawRegister(reg.Register, reg.Lenght);
                                      if (rawResp.Length > 0)
                                      {
                                          missingData = 0;
                                          o.OutputValue = ModbusRTU.FloatFromBytes(rawResp);
                                      }
                                      else
                                      {
                                          missingData++;
                                      }

                                  }
                              }
                          }
                          await Task.Delay(pollDelay);

                          var r = RegisterMap.Ramp_Flags;
                          byte[] resp = modbusComunication.ReadRawRegister(r.Register, r.Lenght);
                          if (resp.Length > 0)
                          {
                              missingData = 0;
                              // The run state is the enable bit of the ramp flags.
                              o.IsRunning = (ModbusRTU.IntFromBytes(resp) & FLAGS_List.MASK_RAMP_ENABLE) != 0;
                          }
                          else
                          {
                              missingData++;
                          }

                          r = RegisterMap.BatteryLevel;
                          resp = modbusComunication.ReadRawRegister(r.Register, r.Lenght);
                          if (resp.Length > 0)
                          {
                              missingData = 0;
                              o.BatteryLevel = ModbusRTU.FloatFromBytes(resp);
                          }
                          else
                          {
                              missingData++;
                          }


                          r = RegisterMap.GenERR;
                          resp = modbusComunication.ReadRawRegister(r.Register, r.Lenght);
                          // The error word is reported every cycle, whether or not the read
                          // returned data, and before OnReadValue.
                          int error = ModbusRTU.BytesToInt(resp);
                          OnAllarm?.Invoke(this, error);
                          // A field left null in o means that read failed or was not made this
                          // cycle.
                          OnReadValue?.Invoke(this, o);


                      }
                  }
                  // Cleared only when the loop exits, so a later Start can launch a new one.
                  isPolling = false;
              });
        }
    }

    public class OnReadValueArgs : EventArgs
    {
        public float? OutputValue { get; set; }
        public float? BatteryLevel { get; set; }
        public bool? IsRunning { get; set; }
    }

    /// <summary>
    /// One ramp point as read from or written to the device: a 32-bit time and a float level.
    /// </summary>
    public class RampPoint
    {
        public int Time { get; set; }
        public float Level { get; set; }
    }

    /// <summary>
    /// Ramp read back from the device. When reading fails past the limit, the event is raised with
    /// null instead.
    /// </summary>
    public class OnReadRampValueArgs : EventArgs
    {
        public List<RampPoint> RampPoints { get; set; }
        public bool Repeat { get; set; }
    }
}

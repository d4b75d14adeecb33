/*
 * Polls the connected device in a background loop. About once a second it reads the error-flag
 * register and the battery-level register, raises OnAllarm with the first error word and
 * OnReadBatteryLevel with the decoded float, and counts failed reads. When the count passes four,
 * the loop stops itself and raises OnComunicationInterupt. Stop only sets a flag that the loop
 * checks before each pass.
 */
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Modbus;
using System;
using System.Threading.Tasks;


namespace it.dratefen.calibrator.Pages.Commons
{
    public class ServicePolling:RegisterMap
    {

        /// <summary>
        /// Each event starts with an empty delegate and is raised from a thread-pool thread, so UI
        /// handlers must move to the main thread themselves.
        /// </summary>
        public event EventHandler<int> OnAllarm = delegate { };
        public event EventHandler OnComunicationInterupt = delegate { };
        public event EventHandler<float> OnReadBatteryLevel = delegate { };

        private bool stop;
        private bool isPooling;
        
        private int missingData = 0;

        private readonly int pollTime = 1000;

        private ModbusComunication modbusComunication;

        public ServicePolling(ModbusComunication comunication)
        {
            modbusComunication = comunication;
        }

        public void Start()
        {
            stop = false;
            missingData = 0;

            // Start while a loop is still running only clears the stop flag and the misses, so it
            // never starts a second loop.
            if (!isPooling)
                Pooling();
        }
  
        public void Stop()
        {
            stop = true;
        }

        private void Pooling()
        {

            Task.Run(async () =>
            {
                isPooling = true;
                // The deadline starts one period ahead and the test adds another period, so the
                // first read comes about two seconds after Start and each later read about one
                // second after the previous one began.
                DateTime timePolling = DateTime.Now.AddMilliseconds(pollTime);

                while (!stop)
                {
                    try
                    {

                        if (DateTime.Now >= timePolling.AddMilliseconds(pollTime))
                        {

                            timePolling = DateTime.Now;

                            int[] rawResp = modbusComunication.ReadRegister(ErrorFlags.Register, ErrorFlags.Lenght);

                            await Task.Delay(150);

                            if (rawResp.Length > 0)
                            {
                                OnAllarm?.Invoke(this, rawResp[0]);
                            }
                            else
                            {
                                missingData++;
                            }


                            //Battery Level
                            byte[] byteV = modbusComunication.ReadRawRegister(BatteryLevel.Register, BatteryLevel.Lenght);
                            await Task.Delay(150);

                            if (byteV.Length > 0)
                            {
                                // A good battery read clears the count, so only failures with no
                                // good battery read between them add up. If both reads come back
                                // empty on every pass, the count goes 2, 4, 6, and the third such
                                // pass stops polling.
                                missingData = 0;
                                float value = ModbusRTU.FloatFromBytes(byteV);
                                OnReadBatteryLevel?.Invoke(this, value);

                            }
                            else
                            {
                                missingData++;
                            }

                            if (missingData > 4)
                            {
                                this.Stop();
                                OnComunicationInterupt?.Invoke(this, new EventArgs());
                            }
                        }

                        // The short wait keeps the loop from spinning between periods.
                        await Task.Delay(10);

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        // Each exception adds one miss, so five thrown passes in a row stop the
                        // loop.
                        missingData++;

                        if (missingData > 4)
                        {
                            this.Stop();
                            OnComunicationInterupt?.Invoke(this, new EventArgs());
                        }

                    }
                }

                isPooling = false;

            });

        }




    }

}

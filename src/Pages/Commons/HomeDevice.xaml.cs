/*
 * Shows the connected device's home page: clock, firmware and hardware versions, serial number and
 * battery level, and lets the user rename the device, open other pages or disconnect. On its first
 * appearance it sends the phone's time to the device and reads a status block. A known model code
 * there opens that model's page; otherwise a background polling loop starts. The loop reads
 * registers with a delay before each read and pushes results to the UI on the main thread. It
 * counts failed reads, resetting the count on a good clock read, and disconnects once the count
 * passes four; the pooling counter ends older loops.
 */
using it.dratefen.calibrator.Modbus;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using it.dratefen.calibrator.Converters;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.UI;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models.UI;
using static it.dratefen.calibrator.Models.Calibrations;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeDevice : ContentPage
    {
        private readonly ModbusComunication comunication;
        /// <summary>
        /// checkDL makes the next OnAppearing run CheckDataLogger once; fwRead stays true until
        /// versions and serial number have been read in the same pass.
        /// </summary>
        private bool checkDL, fwRead;
        /// <summary>
        /// Number of the polling loop that may run; a loop ends once it is no longer the current
        /// one.
        /// </summary>
        private int pooling;
        /// <summary>
        /// Milliseconds waited before every register read and before the status read, so requests
        /// to the device are spaced out.
        /// </summary>
        private readonly int pollingTime;
        /// <summary>
        /// Toolbar icon for the battery level shared through BatteryLevelConverter.Level; tapping
        /// it shows the level as a toast.
        /// </summary>
        private readonly ToolbarItem Battery;
        private const int DELAY_COMUNICATION = 2500;

        /// <summary>
        /// DateTime tick count at 1970; with TICKS_PER_SECOND it converts between DateTime and the
        /// seconds value exchanged with the device.
        /// </summary>
        private const long TICKS_AT_EPOCH = 621355968000000000L;
        private const long TICKS_PER_SECOND = 10000000L;

        public HomeDevice(ModbusComunication comunication, bool checkDL = true)
        {
            // Set so that the first polling pass also reads the firmware, hardware and serial
            // registers.
            fwRead = true;
            pollingTime = RegisterMap.POOLTIME;

            Battery = new ToolbarItem()
            {
                IconImageSource = BatteryLevelConverter.GetIcon()
            };

            InitializeComponent();
            this.checkDL = checkDL;
            this.comunication = comunication;
            this.Title = I18n.get("app_name");
            if (comunication.ConnectedDevice != null)
            {
                lbDevice.Text = string.Format("{1} {0}", comunication.ConnectedDevice.Label, I18n.get("connected_decive"));
            }

            if (comunication.ConnectedDevice != null)
                this.BindingContext = comunication.ConnectedDevice;

            // For example a level of 3.7 shows as "3.70 V"; the invariant culture keeps the
            // decimal point whatever the phone's locale.
            Battery.Clicked += ((object sender, EventArgs e) =>
            {
                var toast = DependencyService.Get<ISToast>();
                toast.Show(string.Format(CultureInfo.InvariantCulture, "{0:0.00} V", BatteryLevelConverter.Level), TOAST_LENGHT.LONG);
            });

            this.ToolbarItems.Add(Battery);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Keeps the screen awake while this page is shown.
            DependencyService.Get<IPreventSleep>().EnableSleepScreen(false);

            // Hides any waiter left open by the previous page before a new one may be shown.
            MyWaiter.Istance.Hide();

            comunication.OnDeviceDisconnected += Event_DeviceDisconnected;
            if (checkDL)
            {
                // Cleared first, so later appearances of the page go straight to polling instead
                // of sending the time again.
                checkDL = false;

                MyWaiter.Istance.Show(I18n.get("Connection_Title"), I18n.get("Reading_Message"), 10000);
                // A timeout of the 10 s waiter disconnects the device; the handler goes with the
                // page, so a later waiter elsewhere does not.
                MyWaiter.Istance.TimeoutExpired += Waiter_TimeoutExpired;
                CheckDataLogger();
            }
            else
                PollingTime();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            const double widthMData = 167, widthMDataBw = 147;
            const double heightMData = 130, heightMDataBw = 130;
            const double widthGData = 202.2, widthGDataBw = 147.75;
            const double heightGData = 115, heightGDataBw = 130;
            double widthForTotalM, heightForTotalM, widthForTotalG, heightForTotalG;
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    widthForTotalM = widthMData;
                    heightForTotalM = heightMData;
                    widthForTotalG = widthGData;
                    heightForTotalG = heightGData;
                    break;

                default:
                    widthForTotalM = widthMDataBw;
                    heightForTotalM = heightMDataBw;
                    widthForTotalG = widthGDataBw;
                    heightForTotalG = heightGDataBw;
                    break;
            }
            // Both sizes use frmM's size. On Android, with frmM 334 wide and 230 high, sizeM = 334
            // / 167 * 130 = 260 and sizeG = 230 / 202.2 * 115 ≈ 130.8, so both labels get about
            // 130.8.
            double sizeM = frmM.Width / widthForTotalM * heightForTotalM, sizeG = frmM.Height / widthForTotalG * heightForTotalG;
            lbG.FontSize = lbM.FontSize = Math.Min(sizeM, sizeG);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A new number ends the polling loop after its current pass. Reads already started
            // still complete.
            pooling++;
            // Unsubscribed so that a disconnect after leaving the page no longer makes this page
            // call RootPage.Disconnect.
            comunication.OnDeviceDisconnected -= Event_DeviceDisconnected;
            MyWaiter.Istance.TimeoutExpired -= Waiter_TimeoutExpired;
        }
        private void Waiter_TimeoutExpired(object sender, EventArgs e)
        {
            Disconnect_Clicked(sender, new EventArgs());
        }
        protected override bool OnBackButtonPressed()
        {
            Disconnect_Clicked(this, new EventArgs());
            // Returning true consumes the back press; the user leaves this page only through the
            // disconnect.
            return true;
        }
        private void Event_DeviceDisconnected(object sender, EventArgs e)
        {
            if (MyWaiter.Istance.IsShowed())
                MyWaiter.Istance.Hide();

            // Reached when the connection raises OnDeviceDisconnected while this page is
            // subscribed.
            RootPage.Istance.Disconnect();
        }
        public void Disconnect_Clicked(object sender, EventArgs e)
        {
            comunication.Disconnect();
        }
        public void Click_EditLabel(object sender, EventArgs e)
        {
            // The new label comes from the lbName entry. It is saved with a short-lived Database,
            // and then the header is rebuilt.
            comunication.ConnectedDevice.Label = lbName.Text;
            Database database = new Database();
            database.Update(comunication.ConnectedDevice);
            database.Dispose();
            lbDevice.Text = string.Format("{1} {0}", comunication.ConnectedDevice.Label, I18n.get("connected_decive"));
        }
        public void Click_StartComunication(object sender, EventArgs e)
        {
            CheckDataLogger();
        }
        public void Click_Measures(object sender, EventArgs e)
        {
            RootPage.Istance.NavigateTo(comunication, "misure", false);
        }
        public void Click_Generations(object sender, EventArgs e)
        {
            RootPage.Istance.NavigateTo(comunication, "generation", false);
        }
        private void CheckDataLogger()
        {
            Task.Run(async () =>
            {
                await Task.Delay(DELAY_COMUNICATION);

                // The value is ticks since 1970 divided by 10,000,000, so it is in seconds. For
                // example 1,000,000,000 seconds after 1970 gives 1000000000.
                long value = (DateTime.Now.Ticks - TICKS_AT_EPOCH) / TICKS_PER_SECOND;
                // FromLong splits the seconds value into two register values, written after
                // SET_TIME in one command; the write's response is not checked.
                var parts = ModbusRTU.FromLong(value);
                var resp = comunication.WriteMultipleRegister(RegisterMap.Cmd.Register, new int[] { CMD_List.SET_TIME, parts[0], parts[1] });

                await Task.Delay(pollingTime);
                int maxTry = 0;
                // Four attempts (maxTry 0 to 3) with no delay between them; a read counts only if
                // exactly seven values come back.
                while (maxTry++ < 4)
                {
                    int[] respLog = comunication.ReadRegister(RegisterMap.Status.Register, 7);
                    if (respLog.Length == 7)
                    {
                        // The first status register is the model code; null means no matching
                        // model.
                        var model = CalibrateModels.GetModelItem(respLog[0]);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MyWaiter.Istance.Hide();
                            if (model != null)
                            {
                                //dl acceso ritorno misure => real time
                                RootPage.Istance.NavigateTo(model.Page(comunication), model.ID, model.IsMeasure ? Constants.ColorBackgroundMeasure : Constants.ColorBackgroundGeneration);
                            }
                            else
                            {
                                //dl non connesso
                                PollingTime();
                            }
                        });
                        // Returning here skips the disconnect that follows when all four reads
                        // fail.
                        return;
                    }
                }

                //non ottengo i dati
                Disconnect_Clicked(this, new EventArgs());
            });
        }
        /// <summary>
        /// Looks in the measure list first, then the generation list, and returns null if the key
        /// is in neither.
        /// </summary>
        private CalibrateModel GetModel(string key)
        {
            CalibrateModel item = CalibrateModels.GetModelItem(CalibrateModels.MeasureList, key);
            if (item == null)
                item = CalibrateModels.GetModelItem(CalibrateModels.GenerateList, key);
            return item;
        }
        private void PollingTime()
        {
            // The new number also ends any earlier loop at its next check of loop == pooling.
            int loop = ++pooling;
            Task.Run(async () =>
            {
                int missingData = 0;
                while (loop == pooling)
                {
                    try
                    {
                        await Task.Delay(pollingTime);

                        var respTime = comunication.ReadRawRegister(RegisterMap.RealTimeClock.Register, RegisterMap.RealTimeClock.Lenght);

                        // Empty defaults; they are only examined when fwRead is true, which also
                        // fills them.
                        byte[] respFirmware = new byte[0];
                        int[] respHardware = new int[0];
                        if (fwRead)
                        {
                            await Task.Delay(pollingTime);
                            respFirmware = comunication.ReadRawRegister(RegisterMap.FirmwareVersion.Register, RegisterMap.FirmwareVersion.Lenght);
                            await Task.Delay(pollingTime);
                            respHardware = comunication.ReadRegister(RegisterMap.HardwareVersion.Register, 3);
                        }
                        await Task.Delay(pollingTime);
                        var respBatteryLevel = comunication.ReadRawRegister(RegisterMap.BatteryLevel.Register, RegisterMap.BatteryLevel.Lenght);

                        if (respTime.Length > 0)
                        {
                            missingData = 0;
                            // The device clock is seconds since 1970, turned back into ticks; for
                            // example 60 gives one minute past the epoch.
                            long value = ModbusRTU.LongFromBytes(respTime);
                            var date = new DateTime((value * TICKS_PER_SECOND) + TICKS_AT_EPOCH);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbRTC.Text = string.Format("{0}", date);
                                led.Blink();
                            });
                        }
                        else
                            missingData++;

                        if (fwRead)
                        {
                            bool failFW = true, failHW = true;
                            if (respFirmware.Length > 0)
                            {
                                string firmwareVer = string.Format("{0}.{1}.{2}.{3}", respFirmware.Cast<object>().ToArray());
                                failFW = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbVerFirmware.Text = firmwareVer;
                                });
                            }
                            else
                                missingData++;

                            if (respHardware.Length == 3)
                            {
                                string hardwareVer = string.Format("{0:00}", respHardware[0]);
                                // The second and third registers form the serial number; for
                                // example registers {x, 2, 1} give 65538, formatted "000065538"
                                // and then split to "00006_5538".
                                long value = (respHardware[2] << 16) + respHardware[1];
                                string serialNumber = string.Format("{0:000000000}", value);
                                int l = serialNumber.Length - 4;
                                serialNumber = serialNumber.Substring(0, l) + "_" + serialNumber.Substring(l);
                                failHW = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbVerHardware.Text = hardwareVer;
                                    lbSerialNumber.Text = serialNumber;
                                });
                            }
                            else
                                missingData++;

                            // The version reads repeat on later passes until firmware and hardware
                            // both succeed in the same pass.
                            fwRead = failFW | failHW;
                        }

                        if (respBatteryLevel.Length > 0)
                        {
                            float bLevel = ModbusRTU.FloatFromBytes(respBatteryLevel);
                            // The icon is updated only on the first reading or when the value
                            // changes.
                            if (BatteryLevelConverter.Level == null)
                            {
                                UpdateBatteryLevel(bLevel);
                            }
                            else if (BatteryLevelConverter.Level.Value != bLevel)
                            {
                                UpdateBatteryLevel(bLevel);
                            }
                        }
                        else
                            missingData++;

                        // One pass adds at most four failures, so a fully failing device needs two
                        // passes; for example 4 after the first pass and 5 on the next clock
                        // failure.
                        if (missingData > 4)
                        {
                            Disconnect_Clicked(this, new EventArgs());
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception in a pass counts as one more missing reading toward the
                        // same limit.
                        Console.WriteLine(e.Message);
                        missingData++;

                        if (missingData > 4)
                        {
                            Disconnect_Clicked(this, new EventArgs());
                            break;
                        }
                    }
                }
            });
        }
        private void UpdateBatteryLevel(float level)
        {
            // The stored value is also what the battery toast shows.
            BatteryLevelConverter.Level = level;
            string icon = BatteryLevelConverter.GetIcon();
            Device.BeginInvokeOnMainThread(() =>
            {
                // Set on the main thread because this method is called from the polling task.
                Battery.IconImageSource = icon;
            });
        }
    }
}

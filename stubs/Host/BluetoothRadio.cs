// Stands in for the phone's Bluetooth LE radio behind IBLEDevices: scanning finds the simulated
// calibrators, a connection is one byte link to one of them, and answers come back as BLE
// notifications of at most 20 bytes, on the radio's own threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using it.dratefen.calibrator.IOC;

namespace Host
{
    public class BluetoothRadio : IBLEDevices
    {
        /// <summary>
        /// Milliseconds from Scan to the calibrators being found.
        /// </summary>
        private const int DiscoveryDelay = 300;
        /// <summary>
        /// Milliseconds after which a scan ends by itself and raises TimeoutScanning.
        /// </summary>
        private const int ScanTime = 4000;
        private const int ConnectDelay = 200;
        /// <summary>
        /// Milliseconds before an answer starts coming back.
        /// </summary>
        private const int AnswerDelay = 5;
        private const int NOTIFICATION_SIZE = 20;
        /// <summary>
        /// Milliseconds from a dropped link to DeviceDisconnected; a test may hold it back.
        /// </summary>
        public int DisconnectDelay { get; set; } = 100;

        public List<Calibrator> Calibrators { get; } = new List<Calibrator>();

        /// <summary>
        /// The calibrator at the other end of the link, or null.
        /// </summary>
        public Calibrator Connected { get { lock (sync) return connected; } }
        private Calibrator connected;
        private IBLEDevice connectedDevice;
        private Calibrator connecting;
        private int scanId;
        private int linkId;
        private readonly object sync = new object();
        private readonly BlockingCollection<Action> notifications = new BlockingCollection<Action>();

        public ObservableCollection<IBLEDevice> Devices { get; } = new ObservableCollection<IBLEDevice>();
        public bool IsScanning { get; private set; }

        public event EventHandler TimeoutScanning;
        public event EventHandler<IBLEDevice> DeviceConnected;
        public event EventHandler<IBLEDevice> DeviceDisconnected;
        public event EventHandler<byte[]> DataReceived;

        public BluetoothRadio(int calibrators)
        {
            for (int i = 1; i <= calibrators; i++)
            {
                var c = new Calibrator(i);
                c.SwitchedOff += Calibrator_SwitchedOff;
                Calibrators.Add(c);
            }
            var t = new Thread(() => {
                foreach (var n in notifications.GetConsumingEnumerable())
                    n();
            })
            { IsBackground = true, Name = "BLE notifications" };
            t.Start();
        }

        public void Scan()
        {
            int id;
            lock (sync)
            {
                id = ++scanId;
                IsScanning = true;
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Devices.Clear());
            Later(DiscoveryDelay, () => {
                if (!StillScanning(id))
                    return;
                var found = Calibrators.Where(c => c.IsOn).ToArray();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    foreach (var c in found)
                        if (!Devices.Any(d => d.Address == c.Address))
                            Devices.Add(new IBLEDevice { Address = c.Address, Label = c.Name });
                });
            });
            Later(ScanTime, () => {
                lock (sync)
                {
                    if (id != scanId || !IsScanning)
                        return;
                    IsScanning = false;
                }
                TimeoutScanning?.Invoke(this, EventArgs.Empty);
            });
        }

        public void CancelScan()
        {
            lock (sync)
            {
                scanId++;
                IsScanning = false;
            }
        }

        public void Connect(IBLEDevice device)
        {
            var c = Calibrators.First(x => x.Address == device.Address);
            int id;
            lock (sync)
            {
                id = ++linkId;
                connecting = c;
            }
            if (!c.IsOn || c.NeverConnect)
                return;
            Later(ConnectDelay, () => {
                lock (sync)
                {
                    if (id != linkId || !c.IsOn)
                        return;
                    connecting = null;
                    connected = c;
                    connectedDevice = device;
                }
                DeviceConnected?.Invoke(this, device);
            });
        }

        /// <summary>
        /// Only a device that is linked or being linked gets DeviceDisconnected, as a radio sends
        /// nothing for a link that is already down.
        /// </summary>
        public void Disconnect(IBLEDevice device)
        {
            lock (sync)
            {
                bool linked = connected != null && connected.Address == device.Address;
                bool pending = connecting != null && connecting.Address == device.Address;
                if (!linked && !pending)
                    return;
                linkId++;
                connecting = null;
                connected = null;
                connectedDevice = null;
            }
            Later(DisconnectDelay, () => DeviceDisconnected?.Invoke(this, device));
        }

        public void Write(byte[] data)
        {
            Calibrator c;
            int id;
            lock (sync)
            {
                c = connected;
                id = linkId;
            }
            if (c == null)
                return;
            foreach (var answer in c.Receive(data))
            {
                var a = answer;
                notifications.Add(() => {
                    Thread.Sleep(AnswerDelay);
                    for (int i = 0; i < a.Length; i += NOTIFICATION_SIZE)
                    {
                        lock (sync)
                            if (id != linkId)
                                return;
                        var chunk = new byte[Math.Min(NOTIFICATION_SIZE, a.Length - i)];
                        Array.Copy(a, i, chunk, 0, chunk.Length);
                        DataReceived?.Invoke(this, chunk);
                    }
                });
            }
        }

        private void Calibrator_SwitchedOff(object sender, EventArgs e)
        {
            IBLEDevice device;
            lock (sync)
            {
                if (connecting == sender)
                {
                    linkId++;
                    connecting = null;
                }
                if (connected != sender)
                    return;
                device = connectedDevice;
                linkId++;
                connected = null;
                connectedDevice = null;
            }
            Later(DisconnectDelay, () => DeviceDisconnected?.Invoke(this, device));
        }

        private bool StillScanning(int id)
        {
            lock (sync)
                return id == scanId && IsScanning;
        }

        /// <summary>
        /// Runs the action on its own thread after the delay, as a radio's callbacks come.
        /// </summary>
        private static void Later(int milliseconds, Action action)
        {
            new Thread(() => {
                Thread.Sleep(milliseconds);
                action();
            })
            { IsBackground = true }.Start();
        }
    }
}

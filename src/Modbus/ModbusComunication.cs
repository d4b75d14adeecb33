using System;
using System.Collections.Generic;
using System.Threading;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Models;

namespace it.dratefen.calibrator.Modbus
{
    /// <summary>
    /// Modbus RTU master over the Bluetooth LE link to one calibrator. Several pollers share it, so
    /// one transaction runs at a time. A timeout, a CRC error or an exception response gives an
    /// empty array or false.
    /// </summary>
    public class ModbusComunication
    {
        private const byte SLAVE_ADDRESS = 1;
        private const int TIMEOUT = 1500;
        private const byte READ_HOLDING_REGISTERS = 3;
        private const byte WRITE_SINGLE_REGISTER = 6;
        private const byte WRITE_MULTIPLE_REGISTERS = 16;
        private const byte READ_FILE_RECORD = 20;
        /// <summary>
        /// A datalogger record is 16 bytes, 8 registers.
        /// </summary>
        private const int RECORD_REGISTERS = 8;

        public event EventHandler OnDeviceConnected;
        public event EventHandler OnDeviceDisconnected;

        public IBLEDevice ConnectedDevice { get; private set; }

        private readonly IBLEDevices ble;
        private IBLEDevice device;
        private readonly object transaction = new object();
        private readonly List<byte> received = new List<byte>();
        private readonly AutoResetEvent answer = new AutoResetEvent(false);
        /// <summary>
        /// The radio has one link; it belongs to the instance that called Connect last. One left
        /// behind (a timed-out attempt, a second tap, a lost link whose pages still poll) no longer
        /// takes the link's events, talks on it or drops it.
        /// </summary>
        private static ModbusComunication linked;

        public ModbusComunication()
        {
            ble = RootPage.Get_IBLDevices_class();
        }

        public void Connect(IBLEDevice device)
        {
            this.device = device;
            linked = this;
            ble.DeviceConnected += Ble_DeviceConnected;
            ble.DeviceDisconnected += Ble_DeviceDisconnected;
            ble.DataReceived += Ble_DataReceived;
            ble.Connect(device);
        }

        public void Disconnect()
        {
            if (linked == this)
                ble.Disconnect(device);
        }

        public void Dispose()
        {
            ble.DeviceConnected -= Ble_DeviceConnected;
            ble.DeviceDisconnected -= Ble_DeviceDisconnected;
            ble.DataReceived -= Ble_DataReceived;
            ConnectedDevice = null;
        }

        /// <summary>
        /// The device is registered in the database on its first connection; later connections
        /// take the stored row, so a label given by the user is kept.
        /// </summary>
        private void Ble_DeviceConnected(object sender, IBLEDevice e)
        {
            if (linked != this || e.Address != device.Address)
                return;
            Database db = new Database();
            if (db.Devices.ContainsKey(e.Address))
                ConnectedDevice = db.Devices[e.Address];
            else
            {
                db.Add(e);
                ConnectedDevice = e;
            }
            db.Dispose();
            OnDeviceConnected?.Invoke(this, EventArgs.Empty);
        }

        private void Ble_DeviceDisconnected(object sender, IBLEDevice e)
        {
            if (linked != this || e.Address != device.Address)
                return;
            OnDeviceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        private void Ble_DataReceived(object sender, byte[] e)
        {
            lock (received)
            {
                received.AddRange(e);
            }
            answer.Set();
        }

        /// <summary>
        /// One register an int.
        /// </summary>
        public int[] ReadRegister(int register, int count)
        {
            byte[] raw = ReadRawRegister(register, count);
            int[] res = new int[raw.Length / 2];
            for (int i = 0; i < res.Length; i++)
                res[i] = ModbusRTU.BytesToInt(raw, i * 2);
            return res;
        }

        /// <summary>
        /// Two bytes a register, as they travel.
        /// </summary>
        public byte[] ReadRawRegister(int register, int count)
        {
            byte[] resp = Transaction(new byte[] { SLAVE_ADDRESS, READ_HOLDING_REGISTERS, (byte)(register >> 8), (byte)register, (byte)(count >> 8), (byte)count });
            if (resp.Length != 5 + count * 2)
                return new byte[0];
            byte[] data = new byte[count * 2];
            Array.Copy(resp, 3, data, 0, data.Length);
            return data;
        }

        public bool WriteSingleRegister(int register, int value)
        {
            return Transaction(new byte[] { SLAVE_ADDRESS, WRITE_SINGLE_REGISTER, (byte)(register >> 8), (byte)register, (byte)(value >> 8), (byte)value }).Length > 0;
        }

        public bool WriteMultipleRegister(int register, int[] values)
        {
            byte[] req = new byte[7 + values.Length * 2];
            req[0] = SLAVE_ADDRESS;
            req[1] = WRITE_MULTIPLE_REGISTERS;
            req[2] = (byte)(register >> 8);
            req[3] = (byte)register;
            req[4] = (byte)(values.Length >> 8);
            req[5] = (byte)values.Length;
            req[6] = (byte)(values.Length * 2);
            for (int i = 0; i < values.Length; i++)
            {
                req[7 + i * 2] = (byte)(values[i] >> 8);
                req[8 + i * 2] = (byte)values[i];
            }
            return Transaction(req).Length > 0;
        }

        /// <summary>
        /// Reads count datalogger records (16 bytes each) of a part of the file; a part holds 15
        /// records.
        /// </summary>
        public byte[] ReadPartOfFile(int part, int count)
        {
            int length = count * RECORD_REGISTERS;
            byte[] resp = Transaction(new byte[] { SLAVE_ADDRESS, READ_FILE_RECORD, 7, 6, (byte)(part >> 8), (byte)part, 0, 0, (byte)(length >> 8), (byte)length });
            if (resp.Length != 7 + count * 16)
                return new byte[0];
            byte[] data = new byte[count * 16];
            Array.Copy(resp, 5, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Sends the request and waits for its whole answer; an empty array on timeout, CRC error
        /// or exception response, and at once when a later Connect took the link.
        /// </summary>
        private byte[] Transaction(byte[] request)
        {
            lock (transaction)
            {
                if (linked != this)
                    return new byte[0];
                lock (received)
                {
                    received.Clear();
                }
                answer.Reset();
                try
                {
                    ble.Write(ModbusRTU.AddCrc(request));
                }
                catch (Exception)
                {
                    return new byte[0];
                }
                DateTime end = DateTime.Now.AddMilliseconds(TIMEOUT);
                while (true)
                {
                    byte[] frame = CompleteFrame(request[1]);
                    if (frame != null)
                    {
                        if (!ModbusRTU.CheckCrc(frame) || frame[0] != SLAVE_ADDRESS || frame[1] != request[1])
                            return new byte[0];
                        return frame;
                    }
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !answer.WaitOne(left))
                        return new byte[0];
                }
            }
        }

        /// <summary>
        /// The answer received so far when it is whole, else null.
        /// </summary>
        private byte[] CompleteFrame(byte function)
        {
            lock (received)
            {
                if (received.Count < 3)
                    return null;
                int length;
                if ((received[1] & 0x80) != 0)
                    length = 5;
                else if (function == WRITE_SINGLE_REGISTER || function == WRITE_MULTIPLE_REGISTERS)
                    length = 8;
                else
                    length = 5 + received[2];
                if (received.Count < length)
                    return null;
                return received.GetRange(0, length).ToArray();
            }
        }
    }
}

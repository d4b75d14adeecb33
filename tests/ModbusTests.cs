/*
 * Checks the Modbus RTU layer below any page: the static ModbusRTU helpers for CRC, register
 * packing and byte decoding, and a ModbusComunication instance whose private ble field is set by
 * reflection to a TestLink. TestLink records each frame written and answers it through a
 * test-chosen function, delivering the pieces on a worker thread so the reader must put them back
 * together. OnLink first takes the app off its link and stops any scan, and afterwards restores
 * the static linked field, so the shared session is left as it was. Tests cover framing, each
 * failure that must give empty data or false, and an instance left behind by a newer Connect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.Pages.Commons;
using Xamarin.Forms;
using Xunit;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    /// <summary>
    /// The Modbus RTU rules the pages rest on: CRC, framing, 32-bit values low word first, and
    /// the empty results the pollers count as missed data. ModbusComunication is put on a link
    /// whose answers the test writes.
    /// </summary>
    public class ModbusTests
    {
        [Fact]
        public void CrcIsModbusCrc16SentLowByteFirst()
        {
            byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
            // 0x4B37 is the standard CRC-16/MODBUS check value for the string "123456789".
            Assert.Equal(0x4B37, ModbusRTU.Crc16(check, check.Length));

            byte[] frame = ModbusRTU.AddCrc(new byte[] { 1, 3, 0, 101, 0, 7 });
            // The CRC 0x1714 of this read request is appended as 0x14 and then 0x17.
            Assert.Equal(new byte[] { 1, 3, 0, 101, 0, 7, 0x14, 0x17 }, frame);
            Assert.True(ModbusRTU.CheckCrc(frame));
            // Flipping one bit of the address must fail the check; a three-byte frame fails too.
            frame[3] ^= 1;
            Assert.False(ModbusRTU.CheckCrc(frame));
            Assert.False(ModbusRTU.CheckCrc(new byte[] { 1, 0x83, 2 }));
        }

        [Fact]
        public void ThirtyTwoBitValuesTakeTwoRegistersLowWordFirst()
        {
            // 0x12345678 splits into the low word 0x5678 and then the high word 0x1234; −1 gives
            // two 0xFFFF words.
            Assert.Equal(new[] { 0x5678, 0x1234 }, ModbusRTU.FromLong(0x12345678));
            Assert.Equal(new[] { 0x5678, 0x1234, 0xFFFF, 0xFFFF }, ModbusRTU.FromLong(new long[] { 0x12345678, -1 }));
            // Two registers as read raw: each big-endian, the low word first.
            byte[] raw = { 0x56, 0x78, 0x12, 0x34 };
            Assert.Equal(0x12345678L, ModbusRTU.LongFromBytes(raw));

            int[] battery = ModbusRTU.FromFloat(3.9f);
            // Each register is turned back into two bytes, high byte first, as a read would
            // deliver them.
            byte[] rawBattery = battery.SelectMany(r => new[] { (byte)(r >> 8), (byte)r }).ToArray();
            Assert.Equal(3.9f, ModbusRTU.FloatFromBytes(rawBattery));
            Assert.Equal(battery.Concat(ModbusRTU.FromFloat(-1.5f)), ModbusRTU.FromFloat(new[] { 3.9f, -1.5f }));
        }

        [Fact]
        public void BytesToIntOfAFailedReadIsZero()
        {
            // Reads the big-endian value of the bytes at 2 and 3; three bytes leave no room for
            // it, so the result is zero.
            Assert.Equal(0x0102, ModbusRTU.BytesToInt(new byte[] { 0, 0, 1, 2 }, 2));
            Assert.Equal(0, ModbusRTU.BytesToInt(new byte[] { 1, 2, 3 }, 2));
        }

        [Fact]
        public void RequestsAreFramedAndAnswersReadEvenInPieces()
        {
            OnLink((link, modbus) =>
            {
                // The answer comes in three-byte pieces to test reassembly: unit 1, function 3,
                // byte count 4, then the two registers.
                link.Answer = req => Split(ModbusRTU.AddCrc(new byte[] { 1, 3, 4, 0x12, 0x34, 0x56, 0x78 }), 3);
                Assert.Equal(new[] { 0x1234, 0x5678 }, modbus.ReadRegister(145, 2));
                Assert.Equal(ModbusRTU.AddCrc(new byte[] { 1, 3, 0, 145, 0, 2 }), link.Sent.Last());

                // Writes are answered by echoing the first six request bytes with a fresh CRC.
                link.Answer = req => new[] { ModbusRTU.AddCrc(req.Take(6).ToArray()) };
                Assert.True(modbus.WriteSingleRegister(108, 0x0A0B));
                Assert.Equal(ModbusRTU.AddCrc(new byte[] { 1, 6, 0, 108, 0x0A, 0x0B }), link.Sent.Last());
                Assert.True(modbus.WriteMultipleRegister(108, new[] { 4, 0x5678, 0x1234 }));
                // Function 16 frame: address 108, 3 registers, 6 data bytes, each register high
                // byte first.
                Assert.Equal(ModbusRTU.AddCrc(new byte[] { 1, 16, 0, 108, 0, 3, 6, 0, 4, 0x56, 0x78, 0x12, 0x34 }), link.Sent.Last());

                // Two records of part 3: 16 registers of the file record.
                byte[] records = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
                // Answer: byte count 34, sub-response length 33, reference type 6, then the 32
                // record bytes, sent in 20-byte pieces.
                link.Answer = req => Split(ModbusRTU.AddCrc(new byte[] { 1, 20, 34, 33, 6 }.Concat(records).ToArray()), 20);
                Assert.Equal(records, modbus.ReadPartOfFile(3, 2));
                // Request: function 20, byte count 7, reference type 6, file 3, record 0, length
                // 16 registers.
                Assert.Equal(ModbusRTU.AddCrc(new byte[] { 1, 20, 7, 6, 0, 3, 0, 0, 0, 16 }), link.Sent.Last());
            });
        }

        [Fact]
        public void ABadCrcAnExceptionAShortAnswerOrSilenceGiveNoData()
        {
            OnLink((link, modbus) =>
            {
                link.Answer = req =>
                {
                    byte[] bad = ModbusRTU.AddCrc(new byte[] { 1, 3, 4, 0, 1, 0, 2 });
                    bad[bad.Length - 1] ^= 0xFF;
                    return new[] { bad };
                };
                Assert.Empty(modbus.ReadRegister(101, 2));

                // An exception answer sets the high bit of the request's function code.
                link.Answer = req => new[] { ModbusRTU.AddCrc(new byte[] { 1, (byte)(req[1] | 0x80), 2 }) };
                Assert.Empty(modbus.ReadRawRegister(400, 2));
                Assert.False(modbus.WriteSingleRegister(400, 1));
                Assert.False(modbus.WriteMultipleRegister(400, new[] { 1, 2 }));
                Assert.Empty(modbus.ReadPartOfFile(9, 15));

                // Two data bytes come back where seven registers were asked, so the answer is too
                // short and the result is empty.
                link.Answer = req => new[] { ModbusRTU.AddCrc(new byte[] { 1, 3, 2, 0, 1 }) };
                Assert.Empty(modbus.ReadRegister(101, 7));

                link.Answer = req => new byte[0][];
                var watch = Stopwatch.StartNew();
                Assert.Empty(modbus.ReadRegister(101, 7));
                // With no answer at all the read gives up after a timeout that must fall between 1
                // and 5 s.
                Assert.InRange(watch.ElapsedMilliseconds, 1000, 5000);
            });
        }

        [Fact]
        public void AnInstanceLeftBehindByALaterConnectNeitherHearsTalksNorDropsTheLink()
        {
            OnLink((link, first) =>
            {
                var second = new ModbusComunication();
                // A second instance on the same link connects after the first.
                Field("ble").SetValue(second, link);
                second.Connect(link.Device);
                int firstLost = 0, secondLost = 0;
                first.OnDeviceDisconnected += (s, e) => firstLost++;
                second.OnDeviceDisconnected += (s, e) => secondLost++;

                int sent = link.Sent.Count;
                Assert.Empty(first.ReadRegister(101, 7));
                first.Disconnect();
                // The older instance sends nothing, and its Disconnect does not reach the link.
                Assert.Equal(sent, link.Sent.Count);
                Assert.Equal(0, link.Disconnects);

                // A dropped link is reported to the newer instance only.
                link.Drop();
                Assert.Equal(0, firstLost);
                Assert.Equal(1, secondLost);
            });
        }

        /// <summary>
        /// Runs the action with a ModbusComunication connected to a test link, while the app is
        /// neither connected nor scanning; the app's link is given back after.
        /// </summary>
        private static void OnLink(Action<TestLink, ModbusComunication> action)
        {
            Home home = Disconnect();
            // Disconnecting leaves the app at Home; a running scan is stopped by tapping its
            // button, so the app does not use the radio meanwhile.
            if (OnMain(() => Session.Radio.IsScanning))
                Tap(Find<Button>(home, "buttonScan"));
            FieldInfo linked = Field("linked");
            // The static linked field is saved and restored after the action, as connecting the
            // test instance may change it.
            object appLink = linked.GetValue(null);
            var link = new TestLink();
            var modbus = new ModbusComunication();
            Field("ble").SetValue(modbus, link);
            try
            {
                modbus.Connect(link.Device);
                action(link, modbus);
            }
            finally
            {
                linked.SetValue(null, appLink);
            }
        }

        private static FieldInfo Field(string name)
        {
            // One lookup serves both the instance field ble and the static field linked.
            return typeof(ModbusComunication).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        }

        private static byte[][] Split(byte[] frame, int size)
        {
            var parts = new List<byte[]>();
            // Cuts a frame into pieces of size bytes; the last piece may be shorter.
            for (int i = 0; i < frame.Length; i += size)
                parts.Add(frame.Skip(i).Take(size).ToArray());
            return parts.ToArray();
        }

        /// <summary>
        /// A link whose answers the test gives: each request is answered with the pieces Answer
        /// returns, from another thread as a radio's notifications come.
        /// </summary>
        private class TestLink : IBLEDevices
        {
            public IBLEDevice Device { get; } = new IBLEDevice { Address = "TEST", Label = "TEST" };
            /// <summary>
            /// By default there is no answer, which the reader sees as silence.
            /// </summary>
            public Func<byte[], byte[][]> Answer { get; set; } = req => new byte[0][];
            public List<byte[]> Sent { get; } = new List<byte[]>();
            public int Disconnects { get; private set; }

            public ObservableCollection<IBLEDevice> Devices { get; } = new ObservableCollection<IBLEDevice>();
            public bool IsScanning { get { return false; } }
            /// <summary>
            /// Scanning and connect events never fire, so handlers added to them are dropped.
            /// </summary>
            public event EventHandler TimeoutScanning { add { } remove { } }
            public event EventHandler<IBLEDevice> DeviceConnected { add { } remove { } }
            public event EventHandler<IBLEDevice> DeviceDisconnected;
            public event EventHandler<byte[]> DataReceived;

            public void Scan()
            {
            }

            public void CancelScan()
            {
            }

            public void Connect(IBLEDevice device)
            {
            }

            public void Disconnect(IBLEDevice device)
            {
                Disconnects++;
            }

            public void Write(byte[] data)
            {
                Sent.Add(data);
                // The answer is built at once but delivered on a worker thread, piece by piece in
                // order, after Write has returned.
                byte[][] pieces = Answer(data);
                Task.Run(() =>
                {
                    foreach (byte[] piece in pieces)
                        DataReceived?.Invoke(this, piece);
                });
            }

            public void Drop()
            {
                // Raises the loss of the link as the radio would.
                DeviceDisconnected?.Invoke(this, Device);
            }
        }
    }
}

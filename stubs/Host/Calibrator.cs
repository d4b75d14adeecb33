// Stands in for the portable calibrator: its firmware's Modbus RTU slave (address 1) over the
// Bluetooth LE link, with its register image, its commands, its clock, its pulse-train counter
// and its datalogger memory. It keeps its own register numbers and 32-bit packing, as a device
// does; measured inputs are whatever a test writes into the image.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Threading;

namespace Host
{
    public class Calibrator
    {
        // Register numbers, as src/Models/RegisterMap.cs defines them.
        public const int REG_FIRMWARE_VERSION = 2;
        public const int REG_HARDWARE_VERSION = 10;
        public const int REG_SERIAL_NUMBER = 11;
        public const int REG_STATUS = 101;
        public const int REG_AUX3 = 105;
        public const int REG_FLAGS = 107;
        public const int REG_CMD = 108;
        public const int REG_AUX1 = 109;
        public const int REG_AUX2 = 110;
        public const int REG_MIN = 133;
        public const int REG_MAX = 135;
        public const int REG_VALUE_ISTANT_FILTRED = 137;
        public const int REG_DATALOGGER_SAMPLE_RATE_ID = 141;
        public const int REG_DATALOGGER_SAMPLE_RATE_DATA = 142;
        public const int REG_REAL_TIME_CLOCK = 145;
        public const int REG_ANALOG_AVG_FILTER = 148;
        public const int REG_AVG = 171;
        public const int REG_BATTERY_LEVEL = 175;
        public const int REG_TRIGGER_LEVEL = 193;
        public const int REG_DATALOGGER_RECORD_LENGHT = 195;
        public const int REG_GEN_STATUS = 201;
        public const int REG_GEN_FLAGS = 207;
        public const int REG_GEN_CMD = 208;
        public const int REG_GEN_AUX1 = 209;
        public const int REG_GEN_AUX2 = 210;
        public const int REG_GEN_PULSE_COUNTER_REMAINING = 251;
        public const int REG_GEN_PULSE_COUNT = 253;
        public const int REG_RAMP_FLAGS = 297;
        public const int REG_RAMP_FIRST_POINT = 311;
        /// <summary>
        /// Ten ramp points of 4 registers each follow the first point (src/Pages/Rampe/RampPolling.cs
        /// reads 40 registers from there), so the image ends at register 350.
        /// </summary>
        public const int IMAGE_SIZE = REG_RAMP_FIRST_POINT + 40;

        // GENERATION_CODE_OFF as src/Models/RegisterMap.cs defines it.
        public const int GENERATION_CODE_OFF = 100;

        // Command codes, as src/Models/CMD_List.cs defines them.
        public const int CMD_CHANGE_STATUS = 1;
        public const int CMD_SET_MAIN_FLAG = 2;
        public const int CMD_DATALOGGER = 3;
        public const int CMD_SET_TIME = 4;
        public const int CMD_CLEAR_MIN_MAX_AVG = 5;
        public const int CMD_SET_TRIGGER_LEVEL = 8;
        public const int CMD_PULSE = 9;
        public const int CMD_PAUSE_MEASURE = 10;

        // Arguments of the commands, as the pages send them: datalogger in
        // src/Pages/Measures/Misurazione.xaml.cs, pulse trains in
        // src/Pages/Generazioni/GenerazionePulses.xaml.cs, ramps in src/Pages/Rampe/Ramp.xaml.cs.
        public const int DL_STOP = 0;
        public const int DL_START = 1;
        public const int DL_ERASE_ALL = 10;
        public const int PULSE_STOP = 0;
        public const int PULSE_START_LOW = 2;
        public const int PULSE_START_HI = 3;
        public const int PULSE_PAUSE = 4;
        public const int RAMP_PLAY = 10;
        public const int RAMP_PLAY_REPEAT = 11;
        public const int RAMP_STOP = 13;

        // Flag functions and masks, as src/Models/FLAGS_List.cs defines them.
        public const int FUNCTION_OR = 1;
        public const int FUNCTION_AND = 2;
        public const int MASK_DATA_LOGGER_STATE = 0x0020;
        public const int MASK_MEASURE_PAUSE = 0x0100;
        public const int MASK_GENERATION_PAUSE = 0x0200;
        public const int MASK_RAMP_ENABLE = 0x0001;

        public const int SLAVE_ADDRESS = 1;
        public const int RECORDS_PER_PART = 15;
        public const int RECORD_SIZE = 16;

        private readonly ushort[] image = new ushort[IMAGE_SIZE];
        private readonly List<byte[]> records = new List<byte[]>();
        private readonly List<byte> pending = new List<byte>();
        private DateTime lastReceive = DateTime.MinValue;
        private bool pulseRunning;
        private int eraseStep;
        private int sinceSample;
        private int ticks;
        private readonly Timer timer;

        /// <summary>
        /// The advertised name, e.g. "SMC-0001".
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// The MAC-like radio address.
        /// </summary>
        public string Address { get; }
        /// <summary>
        /// True: the calibrator is seen by scans but never accepts a connection.
        /// </summary>
        public bool NeverConnect { get; set; }
        public bool IsOn { get; private set; } = true;
        private readonly List<string> received = new List<string>();

        /// <summary>
        /// Raised when the calibrator is switched off; the radio drops the link.
        /// </summary>
        internal event EventHandler SwitchedOff;

        public Calibrator(int number)
        {
            Name = string.Format("SMC-{0:0000}", number);
            Address = string.Format("00:80:E1:26:{0:X2}:{1:X2}", (number >> 8) & 0xFF, number & 0xFF);

            // Firmware bytes 2.1.0.5 as the two registers carry them on the wire.
            image[REG_FIRMWARE_VERSION] = 0x0201;
            image[REG_FIRMWARE_VERSION + 1] = 0x0005;
            image[REG_HARDWARE_VERSION] = 3;
            SetLongUnlocked(REG_SERIAL_NUMBER, 190000 + number);
            SetFloatUnlocked(REG_BATTERY_LEVEL, 3.9f);
            image[REG_FLAGS] = MASK_MEASURE_PAUSE;
            image[REG_DATALOGGER_SAMPLE_RATE_ID] = 1;
            image[REG_ANALOG_AVG_FILTER] = 1;
            image[REG_GEN_STATUS] = GENERATION_CODE_OFF;
            SetLongUnlocked(REG_REAL_TIME_CLOCK, (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds);

            timer = new Timer(Tick, null, 100, 100);
        }

        #region Test and host access

        public void SetRegister(int reg, ushort value)
        {
            lock (image)
                image[reg] = value;
        }

        public ushort GetRegister(int reg)
        {
            lock (image)
                return image[reg];
        }

        public void SetFloat(int reg, float value)
        {
            lock (image)
                SetFloatUnlocked(reg, value);
        }

        public float GetFloat(int reg)
        {
            lock (image)
                return BitConverter.Int32BitsToSingle(GetLongUnlocked(reg));
        }

        public void SetLong(int reg, int value)
        {
            lock (image)
                SetLongUnlocked(reg, value);
        }

        public int GetLong(int reg)
        {
            lock (image)
                return GetLongUnlocked(reg);
        }

        /// <summary>
        /// Stores one datalogger record (timestamp, main value, aux value, aux info, each 4 bytes
        /// little-endian) and counts it in DataLoggerRecordLenght.
        /// </summary>
        public void AddRecord(int timestamp, float main, float aux, int info)
        {
            var rec = new byte[RECORD_SIZE];
            BinaryPrimitives.WriteInt32LittleEndian(rec.AsSpan(0), timestamp);
            BinaryPrimitives.WriteSingleLittleEndian(rec.AsSpan(4), main);
            BinaryPrimitives.WriteSingleLittleEndian(rec.AsSpan(8), aux);
            BinaryPrimitives.WriteInt32LittleEndian(rec.AsSpan(12), info);
            lock (image)
            {
                records.Add(rec);
                SetLongUnlocked(REG_DATALOGGER_RECORD_LENGHT, records.Count);
            }
        }

        /// <summary>
        /// Empties the datalogger memory, as the erase command does.
        /// </summary>
        public void EraseRecords()
        {
            lock (image)
                EraseRecordsUnlocked();
        }

        private void EraseRecordsUnlocked()
        {
            records.Clear();
            SetLongUnlocked(REG_DATALOGGER_RECORD_LENGHT, 0);
        }

        /// <summary>
        /// One line per request, e.g. "R3 reg=101 count=97", "W6 reg=108 value=6",
        /// "W16 reg=105 values=1,12", "R20 part=0 count=15", "BADCRC 01 03 ...".
        /// </summary>
        public string[] ReceivedLines()
        {
            lock (received)
                return received.ToArray();
        }

        /// <summary>
        /// The calibrator is switched off: it drops the link, answers nothing and is no longer
        /// found by scans.
        /// </summary>
        public void SwitchOff()
        {
            IsOn = false;
            SwitchedOff?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Switched on again: scans find it and it answers.
        /// </summary>
        public void SwitchOn()
        {
            IsOn = true;
        }

        #endregion

        #region Modbus RTU slave

        /// <summary>
        /// Bytes arriving from the link. A request may come in several pieces; a pause longer than
        /// 200 ms between pieces starts a new frame, as the silence between RTU frames does.
        /// Returns the answers to the frames completed by these bytes.
        /// </summary>
        internal List<byte[]> Receive(byte[] data)
        {
            var answers = new List<byte[]>();
            if (!IsOn)
                return answers;
            lock (image)
            {
                var now = DateTime.Now;
                if ((now - lastReceive).TotalMilliseconds > 200)
                    pending.Clear();
                lastReceive = now;
                pending.AddRange(data);

                while (pending.Count >= 4)
                {
                    int len = FrameLength();
                    if (len > pending.Count)
                        break;
                    var frame = pending.GetRange(0, len).ToArray();
                    pending.RemoveRange(0, len);
                    var answer = Answer(frame);
                    if (answer != null)
                        answers.Add(answer);
                }
            }
            return answers;
        }

        /// <summary>
        /// Length of the frame at the start of the pending bytes, from its function code; an
        /// unknown function takes all that has arrived.
        /// </summary>
        private int FrameLength()
        {
            switch (pending[1])
            {
                case 3:
                case 6:
                    return 8;
                case 16:
                    return pending.Count >= 7 ? 9 + pending[6] : int.MaxValue;
                case 20:
                    return 5 + pending[2];
                default:
                    return pending.Count;
            }
        }

        private byte[] Answer(byte[] frame)
        {
            if (Crc16(frame, frame.Length - 2) != (frame[frame.Length - 2] | (frame[frame.Length - 1] << 8)))
            {
                Log("BADCRC " + BitConverter.ToString(frame).Replace("-", " "));
                return null;
            }
            if (frame[0] != SLAVE_ADDRESS)
                return null;

            int function = frame[1];
            switch (function)
            {
                case 3:
                    {
                        int start = Word(frame, 2);
                        int count = Word(frame, 4);
                        Log(string.Format("R3 reg={0} count={1}", start, count));
                        if (count < 1 || count > 125 || start + count > IMAGE_SIZE)
                            return Exception(function, 2);
                        var resp = new List<byte> { SLAVE_ADDRESS, 3, (byte)(count * 2) };
                        for (int i = 0; i < count; i++)
                        {
                            resp.Add((byte)(image[start + i] >> 8));
                            resp.Add((byte)image[start + i]);
                        }
                        return WithCrc(resp);
                    }
                case 6:
                    {
                        int reg = Word(frame, 2);
                        int value = Word(frame, 4);
                        Log(string.Format("W6 reg={0} value={1}", reg, value));
                        if (reg >= IMAGE_SIZE)
                            return Exception(function, 2);
                        image[reg] = (ushort)value;
                        Written(reg, 1);
                        return WithCrc(new List<byte>(frame).GetRange(0, 6));
                    }
                case 16:
                    {
                        int start = Word(frame, 2);
                        int count = Word(frame, 4);
                        var values = new string[count];
                        for (int i = 0; i < count && 7 + i * 2 + 1 < frame.Length - 2; i++)
                            values[i] = Word(frame, 7 + i * 2).ToString();
                        Log(string.Format("W16 reg={0} values={1}", start, string.Join(",", values)));
                        if (count < 1 || frame[6] != count * 2 || start + count > IMAGE_SIZE)
                            return Exception(function, 2);
                        for (int i = 0; i < count; i++)
                            image[start + i] = (ushort)Word(frame, 7 + i * 2);
                        Written(start, count);
                        return WithCrc(new List<byte>(frame).GetRange(0, 6));
                    }
                case 20:
                    {
                        int part = Word(frame, 4);
                        int len = Word(frame, 8);
                        int count = len / 8;
                        Log(string.Format("R20 part={0} count={1}", part, count));
                        int first = part * RECORDS_PER_PART;
                        if (frame[2] != 7 || frame[3] != 6 || count < 1 || count > RECORDS_PER_PART || len % 8 != 0 || first + count > records.Count)
                            return Exception(function, 2);
                        int dataLen = count * RECORD_SIZE;
                        var resp = new List<byte> { SLAVE_ADDRESS, 20, (byte)(dataLen + 2), (byte)(dataLen + 1), 6 };
                        for (int i = 0; i < count; i++)
                            resp.AddRange(records[first + i]);
                        return WithCrc(resp);
                    }
                default:
                    Log(string.Format("F{0} {1}", function, BitConverter.ToString(frame).Replace("-", " ")));
                    return Exception(function, 1);
            }
        }

        private byte[] Exception(int function, int code)
        {
            return WithCrc(new List<byte> { SLAVE_ADDRESS, (byte)(function | 0x80), (byte)code });
        }

        private static int Word(byte[] frame, int index)
        {
            return (frame[index] << 8) | frame[index + 1];
        }

        private static byte[] WithCrc(List<byte> frame)
        {
            int crc = Crc16(frame.ToArray(), frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        /// <summary>
        /// CRC-16/MODBUS: polynomial 0xA001 reflected, initial value 0xFFFF.
        /// </summary>
        private static int Crc16(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        private void Log(string line)
        {
            lock (received)
                received.Add(line);
        }

        #endregion

        #region Firmware behaviour

        /// <summary>
        /// Runs the command written to Cmd or GenCMD; its arguments are the two registers after it.
        /// </summary>
        private void Written(int start, int count)
        {
            if (start <= REG_CMD && REG_CMD < start + count)
                Command(image[REG_CMD], image[REG_AUX1], image[REG_AUX2], false);
            if (start <= REG_GEN_CMD && REG_GEN_CMD < start + count)
                Command(image[REG_GEN_CMD], image[REG_GEN_AUX1], image[REG_GEN_AUX2], true);
        }

        private void Command(int cmd, int aux1, int aux2, bool generation)
        {
            int flagsReg = generation ? REG_GEN_FLAGS : REG_FLAGS;
            switch (cmd)
            {
                case CMD_CHANGE_STATUS:
                    image[REG_STATUS] = (ushort)aux1;
                    if (generation)
                        image[REG_GEN_STATUS] = (ushort)aux1;
                    break;
                case CMD_SET_TIME:
                    image[REG_REAL_TIME_CLOCK] = (ushort)aux1;
                    image[REG_REAL_TIME_CLOCK + 1] = (ushort)aux2;
                    break;
                case CMD_SET_MAIN_FLAG:
                    // A clear cold-junction mask means the junction is measured: no other work.
                    if (aux1 == FUNCTION_OR)
                        image[flagsReg] |= (ushort)aux2;
                    else if (aux1 == FUNCTION_AND)
                        image[flagsReg] &= (ushort)~aux2;
                    break;
                case CMD_PAUSE_MEASURE:
                    if (!generation)
                        image[REG_FLAGS] ^= MASK_MEASURE_PAUSE;
                    break;
                case CMD_CLEAR_MIN_MAX_AVG:
                    foreach (int reg in new[] { REG_MIN, REG_MAX, REG_AVG })
                    {
                        image[reg] = image[REG_VALUE_ISTANT_FILTRED];
                        image[reg + 1] = image[REG_VALUE_ISTANT_FILTRED + 1];
                    }
                    break;
                case CMD_SET_TRIGGER_LEVEL:
                    image[REG_TRIGGER_LEVEL] = image[REG_AUX3];
                    image[REG_TRIGGER_LEVEL + 1] = image[REG_AUX3 + 1];
                    break;
                case CMD_DATALOGGER:
                    if (aux1 == DL_START)
                    {
                        image[REG_FLAGS] |= MASK_DATA_LOGGER_STATE;
                        sinceSample = 0;
                    }
                    else if (aux1 == DL_STOP)
                        image[REG_FLAGS] &= unchecked((ushort)~MASK_DATA_LOGGER_STATE);
                    else if (aux1 == DL_ERASE_ALL)
                    {
                        // The erase shows its progress in Aux2, counted down from the written
                        // value to 0 in about 20 ticks.
                        EraseRecordsUnlocked();
                        eraseStep = (aux2 + 19) / 20;
                    }
                    break;
                case CMD_PULSE:
                    Pulse(aux1);
                    break;
            }
        }

        private void Pulse(int aux)
        {
            switch (aux)
            {
                case PULSE_START_LOW:
                case PULSE_START_HI:
                    SetLongUnlocked(REG_GEN_PULSE_COUNTER_REMAINING, GetLongUnlocked(REG_GEN_PULSE_COUNT));
                    image[REG_GEN_FLAGS] &= unchecked((ushort)~MASK_GENERATION_PAUSE);
                    pulseRunning = true;
                    break;
                case PULSE_PAUSE:
                    image[REG_GEN_FLAGS] ^= MASK_GENERATION_PAUSE;
                    break;
                case PULSE_STOP:
                    SetLongUnlocked(REG_GEN_PULSE_COUNTER_REMAINING, 0);
                    image[REG_GEN_FLAGS] &= unchecked((ushort)~MASK_GENERATION_PAUSE);
                    pulseRunning = false;
                    break;
                case RAMP_PLAY:
                case RAMP_PLAY_REPEAT:
                    image[REG_RAMP_FLAGS] |= MASK_RAMP_ENABLE;
                    break;
                case RAMP_STOP:
                    image[REG_RAMP_FLAGS] &= unchecked((ushort)~MASK_RAMP_ENABLE);
                    break;
            }
        }

        /// <summary>
        /// Every 100 ms a running, unpaused pulse train counts one down and an erase counts Aux2
        /// down; every sample period a running datalogger records, while measuring, the filtered
        /// value (the running function's reading on every page with a datalogger); every second
        /// the clock counts one up.
        /// </summary>
        private void Tick(object state)
        {
            lock (image)
            {
                if (pulseRunning && (image[REG_GEN_FLAGS] & MASK_GENERATION_PAUSE) == 0)
                {
                    int remaining = GetLongUnlocked(REG_GEN_PULSE_COUNTER_REMAINING);
                    if (remaining > 0)
                        SetLongUnlocked(REG_GEN_PULSE_COUNTER_REMAINING, remaining - 1);
                    else
                        pulseRunning = false;
                }
                if (eraseStep > 0)
                {
                    image[REG_AUX2] = (ushort)Math.Max(0, image[REG_AUX2] - eraseStep);
                    if (image[REG_AUX2] == 0)
                        eraseStep = 0;
                }
                const int logging = MASK_DATA_LOGGER_STATE | MASK_MEASURE_PAUSE;
                if ((image[REG_FLAGS] & logging) == logging && (sinceSample += 100) >= SamplePeriod())
                {
                    sinceSample -= SamplePeriod();
                    AddRecord(GetLongUnlocked(REG_REAL_TIME_CLOCK), BitConverter.Int32BitsToSingle(GetLongUnlocked(REG_VALUE_ISTANT_FILTRED)), 0f, 0);
                }
                if (++ticks % 10 == 0)
                    SetLongUnlocked(REG_REAL_TIME_CLOCK, GetLongUnlocked(REG_REAL_TIME_CLOCK) + 1);
            }
        }

        /// <summary>
        /// Milliseconds between records: the rate data in seconds when not 0, else 250, 500 or
        /// 1000 for rate id 1, 2 or 3.
        /// </summary>
        private int SamplePeriod()
        {
            if (image[REG_DATALOGGER_SAMPLE_RATE_DATA] != 0)
                return image[REG_DATALOGGER_SAMPLE_RATE_DATA] * 1000;
            return new[] { 250, 500, 1000 }[Math.Clamp((int)image[REG_DATALOGGER_SAMPLE_RATE_ID], 1, 3) - 1];
        }

        #endregion

        /// <summary>
        /// 32-bit values take two registers, low word first.
        /// </summary>
        private void SetLongUnlocked(int reg, int value)
        {
            image[reg] = (ushort)value;
            image[reg + 1] = (ushort)(value >> 16);
        }

        private int GetLongUnlocked(int reg)
        {
            return image[reg] | (image[reg + 1] << 16);
        }

        private void SetFloatUnlocked(int reg, float value)
        {
            SetLongUnlocked(reg, BitConverter.SingleToInt32Bits(value));
        }
    }
}

using System;

namespace it.dratefen.calibrator.Modbus
{
    /// <summary>
    /// Modbus RTU framing helpers and the conversions between values and registers. A 32-bit value
    /// (float, long, int) takes two registers, low word first; each register travels big-endian,
    /// so a raw read gives two bytes a register in that order.
    /// </summary>
    public static class ModbusRTU
    {
        /// <summary>
        /// CRC-16/MODBUS (polynomial 0xA001 reflected, start 0xFFFF); sent low byte first.
        /// </summary>
        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Appends the CRC to a frame without one.
        /// </summary>
        public static byte[] AddCrc(byte[] frame)
        {
            byte[] res = new byte[frame.Length + 2];
            Array.Copy(frame, res, frame.Length);
            ushort crc = Crc16(frame, frame.Length);
            res[frame.Length] = (byte)(crc & 0xFF);
            res[frame.Length + 1] = (byte)(crc >> 8);
            return res;
        }

        public static bool CheckCrc(byte[] frame)
        {
            if (frame.Length < 4)
                return false;
            ushort crc = Crc16(frame, frame.Length - 2);
            return frame[frame.Length - 2] == (crc & 0xFF) && frame[frame.Length - 1] == (crc >> 8);
        }

        /// <summary>
        /// A 32-bit value as two register values, low word first.
        /// </summary>
        public static int[] FromLong(long value)
        {
            return new int[] { (int)(value & 0xFFFF), (int)((value >> 16) & 0xFFFF) };
        }

        public static int[] FromLong(long[] values)
        {
            int[] res = new int[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
                Array.Copy(FromLong(values[i]), 0, res, i * 2, 2);
            return res;
        }

        public static int[] FromFloat(float value)
        {
            return FromLong(BitConverter.SingleToInt32Bits(value));
        }

        public static int[] FromFloat(float[] values)
        {
            int[] res = new int[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
                Array.Copy(FromFloat(values[i]), 0, res, i * 2, 2);
            return res;
        }

        /// <summary>
        /// Registers read raw from start, length bytes (2 a register), joined low word first: two
        /// bytes give the register, four give a 32-bit value.
        /// </summary>
        public static long LongFromBytes(byte[] data, int start, int length)
        {
            long value = 0;
            for (int i = 0; i < length / 2; i++)
                value |= (long)((data[start + i * 2] << 8) | data[start + i * 2 + 1]) << (16 * i);
            return value;
        }

        public static long LongFromBytes(byte[] data)
        {
            return LongFromBytes(data, 0, data.Length);
        }

        public static int IntFromBytes(byte[] data, int start, int length)
        {
            return (int)LongFromBytes(data, start, length);
        }

        public static int IntFromBytes(byte[] data)
        {
            return IntFromBytes(data, 0, data.Length);
        }

        public static float FloatFromBytes(byte[] data, int start, int length)
        {
            return BitConverter.Int32BitsToSingle(IntFromBytes(data, start, length));
        }

        public static float FloatFromBytes(byte[] data)
        {
            return FloatFromBytes(data, 0, data.Length);
        }

        /// <summary>
        /// One register at start; 0 when the data holds no whole register there, as after a
        /// failed read.
        /// </summary>
        public static int BytesToInt(byte[] data, int start = 0)
        {
            if (data == null || data.Length < start + 2)
                return 0;
            return (data[start] << 8) | data[start + 1];
        }
    }
}

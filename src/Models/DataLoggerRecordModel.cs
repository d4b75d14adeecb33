/*
 * Holds one data logger sample as a SQLite row, either loaded by the library or parsed from a raw
 * 16-byte record.
 */
using SQLite;
using System;

namespace it.dratefen.calibrator.Models
{
    public class DataLoggerRecordModel
    {

        [PrimaryKeyAttribute, AutoIncrementAttribute]
        public int _ID { get; set; }
        public long Id { get; set; }
        public long TimeStamp { get; set; }
        public float MainVal { get; set; }
        public float AuxVal { get; set; }
        public long AuxInfo { get; set; }

        public DataLoggerRecordModel()
        {

        }
        /// <summary>
        /// Reads bytes 0 to 15 in machine byte order, so a shorter source throws. The two int32
        /// fields are sign-extended into long.
        /// </summary>
        public DataLoggerRecordModel(long ID, byte[] source)
        {
            Id = ID;
            TimeStamp = BitConverter.ToInt32(source, 0);
            MainVal = BitConverter.ToSingle(source, 4);
            AuxVal = BitConverter.ToSingle(source, 8);
            AuxInfo = BitConverter.ToInt32(source, 12);
        }
    }
}

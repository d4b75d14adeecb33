/*
 * Maps one row of the RowPreset table through sqlite-net attributes. Id is an auto-incremented
 * key, and PresetId holds the Id of the TablePreset the row belongs to, which
 * Database.getRowsPreset filters on. The other properties are plain stored columns.
 */
using SQLite;

namespace it.dratefen.calibrator.Models
{
    public class RowPreset
    {
        #region DB Fields
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Time { get; set; }
        public int NumStep { get; set; }
        public int DurationStep { get; set; }
        public double Value { get; set; }
        public int PresetId { get; set; }
        public double Amplitude { get; set; }
        public int Duration { get; set; }
        public int TimeOn { get; set; }
        public int TimeOff { get; set; }
        public int Pulses { get; set; }
        public bool OnOffInverted { get; set; }
        public double DutyCycle { get; set; }
        public double Frequency { get; set; }
        #endregion

    }
}

using SQLite;

namespace it.dratefen.calibrator.IOC {
    /// <summary>
    /// A calibrator seen by the Bluetooth radio; stored in the local database so its label is kept
    /// between connections.
    /// </summary>
    public class IBLEDevice {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Address { get; set; }
        public string Label { get; set; }
    }
}

using System;
using System.Collections.ObjectModel;

namespace it.dratefen.calibrator.IOC {
    /// <summary>
    /// The phone's Bluetooth LE radio: scanning for calibrators and one byte link to the connected
    /// one. Events may arrive on any thread.
    /// </summary>
    public interface IBLEDevices {
        /// <summary>
        /// Calibrators found by the last scan; filled on the main thread.
        /// </summary>
        ObservableCollection<IBLEDevice> Devices { get; }
        bool IsScanning { get; }
        void Scan();
        void CancelScan();
        /// <summary>
        /// Raised when a scan ends by itself.
        /// </summary>
        event EventHandler TimeoutScanning;

        void Connect(IBLEDevice device);
        void Disconnect(IBLEDevice device);
        /// <summary>
        /// Sends the bytes to the connected calibrator.
        /// </summary>
        void Write(byte[] data);
        event EventHandler<IBLEDevice> DeviceConnected;
        event EventHandler<IBLEDevice> DeviceDisconnected;
        /// <summary>
        /// Bytes received from the connected calibrator, in the order they arrive.
        /// </summary>
        event EventHandler<byte[]> DataReceived;
    }
}

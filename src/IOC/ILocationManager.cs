using System;

namespace it.dratefen.calibrator.IOC {
    /// <summary>
    /// Location services state; Bluetooth LE scanning needs them on recent Android versions.
    /// </summary>
    public interface ILocationManager {
        bool IsGpsDisable { get; }
        event EventHandler<bool> IsGpsDisabled;
        void ShowWarning();
        void GoToSetting();
    }
}

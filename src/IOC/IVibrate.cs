/*
 * Declares one call that vibrates the device for given milliseconds.
 */
namespace it.dratefen.calibrator.IOC {
    public interface IVibrate {
        void Vibrate(int milliseconds);
    }
}

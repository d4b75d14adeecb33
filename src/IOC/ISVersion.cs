/*
 * Declares one call that returns the app version as text.
 */
namespace it.dratefen.calibrator.IOC {
    public interface ISVersion {
        string GetVersion();
    }
}

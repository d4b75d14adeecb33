/*
 * Declares showing a brief message, LONG unless SHORT is passed.
 */
namespace it.dratefen.calibrator.IOC {
    public enum TOAST_LENGHT { SHORT, LONG }

    public interface ISToast {
        void Show(string message, TOAST_LENGHT duration = TOAST_LENGHT.LONG);
    }
}

namespace it.dratefen.calibrator.IOC {
    /// <summary>
    /// A blocking progress dialog with a title and a message.
    /// </summary>
    public interface ISWaiter {
        void Show(string title, string message);
        void Message(string message);
        void Hide();
        bool isShowed();
    }
}

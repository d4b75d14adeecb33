namespace it.dratefen.calibrator.IOC {
    public interface IPreventSleep {
        /// <summary>
        /// false keeps the screen awake.
        /// </summary>
        void EnableSleepScreen(bool enable);
    }
}

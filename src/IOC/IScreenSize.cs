namespace it.dratefen.calibrator.IOC {
    /// <summary>
    /// Screen width in layout units.
    /// </summary>
    public interface IScreenSize {
        double Width { get; }
    }
}

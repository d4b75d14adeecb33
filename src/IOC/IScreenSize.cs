namespace it.dratefen.calibrator.IOC {
    /// <summary>
    /// Screen size in layout units.
    /// </summary>
    public interface IScreenSize {
        double Width { get; }
        double Height { get; }
    }
}

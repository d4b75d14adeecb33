using System.ComponentModel;

namespace it.dratefen.calibrator.Views
{
    /// <summary>
    /// Base of the bindable models: lets the views listen to their changes.
    /// </summary>
    public abstract class ANotifyProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

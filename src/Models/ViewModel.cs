/*
 * Holds time-stamped samples in an ObservableCollection, so bound views are notified as samples
 * are added or removed.
 */
using System;
using System.Collections.ObjectModel;


namespace it.dratefen.calibrator.Models {
    public class ViewModel {

        public ObservableCollection<SampleData> Data { get; set; }

        public ViewModel() {
            Data = new ObservableCollection<SampleData>();
        }
    }

    public class SampleData {
        public DateTime Date { get; set; }
        public double Value { get; set; }
    }
}

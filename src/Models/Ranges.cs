/*
 * Maps each measure model ID to a Min and a Max, filling the static List from
 * CalibrateModels.MeasureList the first time Ranges is used.
 */
using System.Collections.Generic;

namespace it.dratefen.calibrator.Models
{
    public class Ranges
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public static Dictionary<string, Ranges> List { get; private set; }

        /// <summary>
        /// Filled once with each measure model's range, keyed by its ID.
        /// </summary>
        static Ranges()
        {
            List = new Dictionary<string, Ranges>();
            // The indexer overwrites instead of throwing, so a repeated ID keeps the Min1 and Max1
            // of the last model with that ID.
            foreach (Calibrations.CalibrateModelGroup group in CalibrateModels.MeasureList)
                foreach (Calibrations.CalibrateModel model in group)
                    List[model.ID] = new Ranges { Min = model.Min1, Max = model.Max1 };
        }
    }
}

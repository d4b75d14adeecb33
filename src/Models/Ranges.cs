using System.Collections.Generic;

namespace it.dratefen.calibrator.Models
{
    public class Ranges
    {
        /// <summary>
        /// Bounds of a permitted value range.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }

        /// <summary>
        /// Shared lookup of ranges by key.
        /// </summary>
        public static Dictionary<string, Ranges> List { get; private set; }
    }
}

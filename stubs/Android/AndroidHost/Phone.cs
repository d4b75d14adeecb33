// Stands in for the phone itself: its data folder (internal and external storage), the answers
// its user gives to alerts and action sheets, and the links it was asked to open.
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidHost
{
    public static class Phone
    {
        private static string dataDirectory;

        /// <summary>
        /// The phone's storage; set it before the app starts. Unset, a fresh folder under the
        /// temp folder.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                if (dataDirectory == null)
                    dataDirectory = Path.Combine(Path.GetTempPath(), "android-host-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dataDirectory);
                return dataDirectory;
            }
            set { dataDirectory = value; }
        }

        /// <summary>
        /// One answer per alert, in order: true taps accept; none left taps cancel.
        /// </summary>
        public static Queue<bool> AlertAnswers { get; } = new Queue<bool>();

        /// <summary>
        /// One answer per action sheet, in order: the text of the button tapped; none left taps
        /// cancel.
        /// </summary>
        public static Queue<string> ActionSheetAnswers { get; } = new Queue<string>();

        public static List<string> OpenedUris { get; } = new List<string>();
    }
}

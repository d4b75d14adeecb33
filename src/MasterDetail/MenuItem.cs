/*
 * A navigation-menu entry holding a title, a key, an icon file name and the page type it opens.
 */
using System;

namespace MasterDetail
{
    public class MenuItem
    {

        public string Title { get; set; }
        public string Key { get; set; }

        public string IconSource { get; set; }

        /// <summary>
        /// Left null for entries with no page class, such as the search, datalogger and options
        /// entries.
        /// </summary>
        public Type TargetType { get; set; }

    }

}

// Stands in for the phone's screen: what it would show is printed as lines and kept in a log
// that tests read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Screen
    {
        private static readonly List<string> log = new List<string>();

        public static string[] Lines
        {
            get
            {
                lock (log)
                    return log.ToArray();
            }
        }

        public static void Print(string line)
        {
            Print(new[] { line });
        }

        /// <summary>
        /// The lines stay together: what other threads print comes before or after them.
        /// </summary>
        public static void Print(IEnumerable<string> lines)
        {
            lock (log)
            {
                foreach (string line in lines)
                {
                    Console.Out.WriteLine(line);
                    log.Add(line);
                }
                Monitor.PulseAll(log);
            }
        }

        /// <summary>
        /// True as soon as a line in the log (one printed earlier too) matches; false when none
        /// does within the timeout.
        /// </summary>
        public static bool WaitFor(Func<string, bool> match, int timeoutMs)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (log)
            {
                while (!log.Any(match))
                {
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                        return false;
                    Monitor.Wait(log, left);
                }
                return true;
            }
        }

        /// <summary>
        /// "PAGE title", then the texts of the visible labels and buttons (list rows too), in
        /// the order of the page's visual tree; read on the main thread.
        /// </summary>
        internal static List<string> PageLines(Page page)
        {
            List<string> lines = new List<string> { "PAGE " + page.Title };
            foreach (Element child in ((IElementController)page).LogicalChildren)
                AddTexts(lines, child);
            return lines;
        }

        private static void AddTexts(List<string> lines, Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is Label label)
                AddText(lines, "label", label.Text ?? label.FormattedText?.ToString());
            else if (element is Button button)
                AddText(lines, "button", button.Text);
            if (element is ListView list)
            {
                foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                {
                    if (cell is ViewCell viewCell && viewCell.View != null)
                        AddTexts(lines, viewCell.View);
                    else if (cell is TextCell textCell)
                    {
                        AddText(lines, "label", textCell.Text);
                        AddText(lines, "label", textCell.Detail);
                    }
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                AddTexts(lines, child);
        }

        private static void AddText(List<string> lines, string kind, string text)
        {
            if (!string.IsNullOrEmpty(text))
                lines.Add("  " + kind + ": " + text);
        }
    }
}

// Stands in for the phone's screen: what it would show is printed as lines and kept in a log
// that tests read; each thing a page shows keeps what a tap on it does.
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
        /// True as soon as a line in the log from line number 'from' on (one printed earlier too)
        /// matches; false when none does within the timeout.
        /// </summary>
        public static bool WaitFor(Func<string, bool> match, int timeoutMs, int from = 0)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (log)
            {
                while (!log.Skip(from).Any(match))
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
        /// "PAGE title", then one line for each thing the page shows, in page order.
        /// </summary>
        internal static List<string> PageLines(Page page)
        {
            List<string> lines = new List<string> { "PAGE " + page.Title };
            lines.AddRange(Things(page).Select(thing => thing.Line));
            return lines;
        }

        private static readonly Dictionary<Type, Func<Element, IEnumerable<Shown>>> renderers = new Dictionary<Type, Func<Element, IEnumerable<Shown>>>();

        /// <summary>
        /// A custom view's renderer, as the app's Android head exports it: what it draws.
        /// </summary>
        public static void Render<T>(Func<T, IEnumerable<Shown>> renderer) where T : Element
        {
            renderers[typeof(T)] = element => renderer((T)element);
        }

        /// <summary>
        /// What the page shows, in page order: its toolbar items, then the labels, buttons,
        /// entries, pickers, switches and list rows of its visual tree that are neither hidden nor
        /// transparent; entries, pickers, switches and swipe digits (labels with a pan gesture)
        /// are counted from 1. Read on the main thread.
        /// </summary>
        public static List<Shown> Things(Page page)
        {
            var things = new List<Shown>();
            foreach (ToolbarItem item in page.ToolbarItems)
                things.Add(new Shown("toolbar", Caption(item.Text, item.IconImageSource), item, () => Touch.Tap(item)));
            foreach (Element child in ((IElementController)page).LogicalChildren)
                AddThings(things, child);
            return things;
        }

        private static void AddThings(List<Shown> things, Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
                return;
            if (renderers.TryGetValue(element.GetType(), out Func<Element, IEnumerable<Shown>> render))
            {
                things.AddRange(render(element));
                return;
            }
            if (element is Label label)
            {
                string text = label.Text ?? label.FormattedText?.ToString();
                if (label.GestureRecognizers.OfType<PanGestureRecognizer>().Any())
                    things.Add(new Shown(Numbered(things, "digit"), text, label, null));
                else
                    Add(things, "label", text, label, TapOf(label) ?? TapOf(label.Parent as View));
            }
            else if (element is Button button)
                Add(things, "button", Caption(button.Text, button.ImageSource), button, button.IsEnabled ? () => Touch.Tap(button) : (Action)null);
            else if (element is Entry entry)
                things.Add(new Shown(Numbered(things, "entry"), entry.Text + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")"), entry, null));
            else if (element is Picker picker)
                things.Add(new Shown(Numbered(things, "picker"), (string.IsNullOrEmpty(picker.Title) ? "" : picker.Title + " = ") + (picker.SelectedIndex < 0 ? "" : picker.Items[picker.SelectedIndex]), picker, null));
            else if (element is Switch toggle)
                things.Add(new Shown(Numbered(things, "switch"), toggle.IsToggled ? "on" : "off", toggle, null));
            if (element is ListView list)
            {
                int row = 0;
                foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                {
                    int index = row++;
                    if (cell is ViewCell viewCell && viewCell.View != null)
                        AddThings(things, viewCell.View);
                    else if (cell is TextCell textCell)
                    {
                        Add(things, "label", textCell.Text, list, () => Touch.TapRow(list, index));
                        Add(things, "label", textCell.Detail, list, () => Touch.TapRow(list, index));
                    }
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                AddThings(things, child);
        }

        private static void Add(List<Shown> things, string kind, string text, Element element, Action tap)
        {
            if (!string.IsNullOrEmpty(text))
                things.Add(new Shown(kind, text, element, tap));
        }

        /// <summary>
        /// A text, else the file name of the icon shown instead.
        /// </summary>
        private static string Caption(string text, ImageSource icon)
        {
            return string.IsNullOrEmpty(text) ? (icon as FileImageSource)?.File : text;
        }

        private static Action TapOf(View view)
        {
            if (view == null || !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                return null;
            return () => Touch.Tap(view);
        }

        private static string Numbered(List<Shown> things, string kind)
        {
            return kind + " " + (things.Count(thing => thing.Kind.StartsWith(kind + " ")) + 1);
        }
    }

    /// <summary>
    /// One thing on the screen: its printed line, the text it shows, its element and what a
    /// user's tap on it does (null: a tap does nothing).
    /// </summary>
    public class Shown
    {
        public Shown(string kind, string text, Element element, Action tap)
        {
            Kind = kind;
            Text = text ?? "";
            Element = element;
            Tap = tap;
        }

        public string Kind { get; }
        public string Text { get; }
        public Element Element { get; }
        public Action Tap { get; }

        public string Line
        {
            get { return "  " + Kind + ": " + Text.Replace("\n", " "); }
        }
    }
}

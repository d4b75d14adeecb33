// Stands in for the renderers of Xamarin.Forms' Android backend, in what the app sees of them:
// the page on the screen gets its appearing and disappearing as the shown page or the modal
// page changes, it is printed when it comes, and list rows appear (ItemAppearing) as their
// items come, as a list's adapter makes them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AndroidHost;

namespace Xamarin.Forms.Platform.Android
{
    internal static class ScreenTracker
    {
        private static Timer timer;
        private static int tickPosted;
        private static ConditionalWeakTable<ListView, ListRows> rows = new ConditionalWeakTable<ListView, ListRows>();

        public static bool Started
        {
            get { return timer != null; }
        }

        public static Page Shown { get; private set; }

        /// <summary>
        /// Tracks after every action of the main thread and, besides, every 50 ms.
        /// </summary>
        public static void Start()
        {
            if (timer != null)
                return;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref tickPosted, 1) == 0)
                    MainThread.Post(() => tickPosted = 0);
            }, null, 50, 50);
        }

        public static void Track()
        {
            Page page = ShownPage();
            if (page != Shown)
            {
                Page old = Shown;
                Shown = page;
                // A page shown anew makes its rows anew: they appear again.
                rows = new ConditionalWeakTable<ListView, ListRows>();
                old?.SendDisappearing();
                if (page != null)
                {
                    page.SendAppearing();
                    printed = null;
                    Print(page);
                }
            }
            else if (page != null && (System.DateTime.UtcNow - printedAt).TotalSeconds >= 1)
            {
                // A page whose texts changed is printed again, at most once a second.
                Print(page);
            }
            if (page != null)
                ShowRows(page);
            PrintMenu();
        }

        private static string printedMenu;

        /// <summary>
        /// The side menu (the flyout's master page) is printed when its items change.
        /// </summary>
        private static void PrintMenu()
        {
            Page master = (Application.Current?.MainPage as MasterDetailPage)?.Master;
            if (master == null)
                return;
            List<string> lines = Screen.PageLines(master);
            lines[0] = "MENU " + master.Title;
            string text = string.Join("\n", lines);
            if (text == printedMenu)
                return;
            printedMenu = text;
            Screen.Print(lines);
        }

        /// <summary>
        /// The top modal page, else the main page, each taken down through the master-detail's
        /// detail and the navigation's current page; the pages on the way are on the screen (enabled).
        /// </summary>
        private static Page ShownPage()
        {
            Page page = TopPage();
            if (page == null)
                return null;
            Application.Current.MainPage.IsPlatformEnabled = true;
            while (true)
            {
                page.IsPlatformEnabled = true;
                Page inner = null;
                if (page is MasterDetailPage masterDetail)
                    inner = masterDetail.Detail;
                else if (page is IPageContainer<Page> container)
                    inner = container.CurrentPage;
                if (inner == null)
                    return page;
                page = inner;
            }
        }

        /// <summary>
        /// The top modal page, else the main page (null before the app sets one).
        /// </summary>
        public static Page TopPage()
        {
            Page main = Application.Current?.MainPage;
            IReadOnlyList<Page> modals = main?.Navigation.ModalStack;
            return modals?.Count > 0 ? modals[modals.Count - 1] : main;
        }

        private static string printed;
        private static System.DateTime printedAt;

        /// <summary>
        /// After a touch the page is printed at once if its texts changed.
        /// </summary>
        public static void Redraw()
        {
            printedAt = System.DateTime.MinValue;
        }

        private static void Print(Page page)
        {
            printedAt = System.DateTime.UtcNow;
            List<string> lines = Screen.PageLines(page);
            string text = string.Join("\n", lines);
            if (text == printed)
                return;
            printed = text;
            Screen.Print(lines);
        }

        private static void ShowRows(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is ListView list)
                ShowRows(list);
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                ShowRows(child);
        }

        /// <summary>
        /// Every item of the list that has not yet appeared appears now, once; a new
        /// ItemsSource starts over.
        /// </summary>
        private static void ShowRows(ListView list)
        {
            ListRows shown = rows.GetOrCreateValue(list);
            IEnumerable source = list.ItemsSource;
            if (shown.Source != source)
            {
                shown.Source = source;
                shown.Items.Clear();
            }
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count && list.ItemsSource == source; i++)
            {
                Cell cell = cells[i];
                if (shown.Items.Add(cell.BindingContext))
                    list.SendCellAppearing(cell);
            }
        }

        private class ListRows
        {
            public IEnumerable Source;
            public readonly HashSet<object> Items = new HashSet<object>();
        }
    }
}

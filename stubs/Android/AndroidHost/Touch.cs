// Stands in for the phone's touch screen and back key, as Xamarin.Forms' Android renderers
// report a user's touch to the app: a tap on a button, a tap gesture, a list row or a toolbar
// item; typing into an entry; a pan over a view; the back key to the activity. Each runs on the
// main thread.
using System.Linq;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Touch
    {
        public static void Tap(Button button)
        {
            MainThread.Invoke(() => ((IButtonController)button).SendClicked());
        }

        /// <summary>
        /// A tap on a view with a tap gesture (a label, frame or layout).
        /// </summary>
        public static void Tap(View view)
        {
            MainThread.Invoke(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        public static void Tap(ToolbarItem item)
        {
            MainThread.Invoke(() => ((IMenuItemController)item).Activate());
        }

        public static void TapRow(ListView list, int index)
        {
            MainThread.Invoke(() => list.NotifyRowTapped(index, null));
        }

        /// <summary>
        /// The entry gets focus, the text, Completed (the keyboard's done key), and loses focus.
        /// </summary>
        public static void Type(Entry entry, string text)
        {
            MainThread.Invoke(() =>
            {
                entry.SetValue(VisualElement.IsFocusedPropertyKey, true);
                entry.Text = text;
                ((IEntryController)entry).SendCompleted();
                entry.SetValue(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        /// <summary>
        /// A vertical swipe over the view as the pan gesture reports it: started, running with the
        /// total offset (negative is upward), completed.
        /// </summary>
        public static void Pan(View view, double totalY)
        {
            MainThread.Invoke(() =>
            {
                foreach (IPanGestureController pan in view.GestureRecognizers.OfType<PanGestureRecognizer>())
                {
                    pan.SendPanStarted(view, 1);
                    pan.SendPan(view, 0, totalY, 1);
                    pan.SendPanCompleted(view, 1);
                }
            });
        }

        /// <summary>
        /// The back key goes to the activity on the screen.
        /// </summary>
        public static void Back()
        {
            MainThread.Invoke(() => Launcher.Activity.OnBackPressed());
        }
    }
}

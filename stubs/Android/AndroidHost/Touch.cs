// Stands in for the phone's touch screen and back key, as Xamarin.Forms' Android renderers
// report a user's touch to the app: a tap on a button, a tap gesture, a list row or a toolbar
// item; typing into an entry; a picker's choice; a switch toggled; a pan over a view; the back
// key to the activity. Each runs on the main thread, and the screen shows at once what it changed.
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Touch
    {
        private static void Run(Action touch)
        {
            MainThread.Invoke(() =>
            {
                touch();
                ScreenTracker.Redraw();
            });
        }

        public static void Tap(Button button)
        {
            Run(() => ((IButtonController)button).SendClicked());
        }

        /// <summary>
        /// A tap on a view with a tap gesture (a label, frame or layout).
        /// </summary>
        public static void Tap(View view)
        {
            Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        public static void Tap(ToolbarItem item)
        {
            Run(() => ((IMenuItemController)item).Activate());
        }

        public static void TapRow(ListView list, int index)
        {
            Run(() => list.NotifyRowTapped(index, null));
        }

        /// <summary>
        /// The entry gets focus, the text, Completed (the keyboard's done key), and loses focus.
        /// </summary>
        public static void Type(Entry entry, string text)
        {
            Run(() =>
            {
                entry.SetValue(VisualElement.IsFocusedPropertyKey, true);
                entry.Text = text;
                ((IEntryController)entry).SendCompleted();
                entry.SetValue(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        public static void Pick(Picker picker, int index)
        {
            Run(() => picker.SelectedIndex = index);
        }

        public static void Toggle(Switch toggle, bool on)
        {
            Run(() => toggle.IsToggled = on);
        }

        /// <summary>
        /// A vertical swipe over the view as the pan gesture reports it: started, running with the
        /// total offset (negative is upward), completed.
        /// </summary>
        public static void Pan(View view, double totalY)
        {
            Run(() =>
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
            Run(() => Launcher.Activity.OnBackPressed());
        }
    }
}

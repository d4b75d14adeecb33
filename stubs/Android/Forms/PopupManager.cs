// Stands in for the dialogs of Xamarin.Forms' Android backend: alerts and action sheets are
// printed on the screen and answered from the answers the host's caller queued in
// AndroidHost.Phone.
using System.Collections.Generic;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal static class PopupManager
    {
        // MessagingCenter keeps its subscribers weakly.
        private static readonly object subscriber = new object();

        public static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, arguments) => ShowAlert(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, arguments) => ShowActionSheet(arguments));
        }

        private static void ShowAlert(AlertArguments arguments)
        {
            string buttons = arguments.Accept == null ? arguments.Cancel : arguments.Accept + "/" + arguments.Cancel;
            Screen.Print(string.Format("ALERT {0}: {1} [{2}]", arguments.Title, arguments.Message, buttons));
            bool answer = false;
            lock (Phone.AlertAnswers)
                if (Phone.AlertAnswers.Count > 0)
                    answer = Phone.AlertAnswers.Dequeue();
            // An alert with only the cancel button can only be dismissed.
            answer = answer && arguments.Accept != null;
            MainThread.Post(() => arguments.SetResult(answer));
        }

        private static void ShowActionSheet(ActionSheetArguments arguments)
        {
            var buttons = new List<string>();
            if (arguments.Destruction != null)
                buttons.Add(arguments.Destruction);
            buttons.AddRange(arguments.Buttons);
            Screen.Print(string.Format("ACTIONSHEET {0}: {1} [{2}]", arguments.Title, string.Join(", ", buttons), arguments.Cancel));
            string answer = arguments.Cancel;
            lock (Phone.ActionSheetAnswers)
                if (Phone.ActionSheetAnswers.Count > 0)
                    answer = Phone.ActionSheetAnswers.Dequeue();
            MainThread.Post(() => arguments.SetResult(answer));
        }
    }
}

/*
 * Groups small UI helpers. ActionSheetMenu shows a list as an action sheet and returns the picked
 * index. MyWaiter drives one shared platform wait indicator with a timeout. UnitOfMeasure gives
 * the temperature symbol for the unit set in Settings. MyWaiter.Show displays the indicator on the
 * main thread and starts a BackgroundWorker that waits in DELAY-millisecond steps. Hide cancels
 * that worker; if the countdown ends with the indicator still shown, it is hidden and
 * TimeoutExpired fires.
 */
using it.dratefen.calibrator.UI;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models.UI {
    class ActionSheetMenu : Page {
        string[] items;

        public ActionSheetMenu(string[] items) {
            this.items = items;
        }

        public async Task<int> Show() {
            // Empty title and no cancel or destructive button; a dismissal yields null, mapped to
            // −1, and with duplicate items the first index is returned.
            string action = await DisplayActionSheet("", null, null, this.items);
            if (action != null) {
                return Array.IndexOf(items, action);
            }
            else {
                return -1;
            }
        }
    }


    public class MyWaiter {
        private static MyWaiter istance;
        private readonly BackgroundWorker bw;
        private const int TIMEOUT = 10000;
        private const int DELAY = 250;
        private int timeOut;
        private bool restart;

        public event EventHandler<EventArgs> TimeoutExpired = (c, d) => { };
        private MyWaiter() {
            // Each public method throws NotImplementedException when no ISWaiter is registered
            // with DependencyService.
            waiter = DependencyService.Get<IOC.ISWaiter>();
            bw = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            bw.DoWork += new DoWorkEventHandler(Bw_DoWork);
            // Runs on the main thread, where Show started the worker.
            bw.RunWorkerCompleted += (sender, e) => {
                if (restart) {
                    restart = false;
                    bw.RunWorkerAsync();
                }
            };
        }

        /// <summary>
        /// Created on first access and shared afterwards; the getter takes no lock.
        /// </summary>
        public static MyWaiter Istance {
            get {
                if (istance == null)
                    istance = new MyWaiter();
                return istance;
            }
        }

        private IOC.ISWaiter waiter;

        public void Hide() {
            if (waiter == null) { throw new NotImplementedException(); }
            if (bw != null) {
                bw.CancelAsync();
            }
            Device.BeginInvokeOnMainThread(() => {
                waiter.Hide();
            });
        }

        public bool IsShowed() {
            if (waiter == null) { throw new NotImplementedException(); }
            return waiter.isShowed();
        }

        public void Message(string message) {
            if (waiter == null) { throw new NotImplementedException(); }
            waiter.Message(message);
        }

        public void Show(string title, string message, int timeOut = TIMEOUT) {
            if (waiter == null) { throw new NotImplementedException(); }
            Device.BeginInvokeOnMainThread(() => {
                waiter.Show(title, message);
                this.timeOut = timeOut;
                // A running countdown is not restarted; a new Show only updates timeOut, which the
                // running loop reads on each check. One that Hide cancelled starts again once it
                // has ended.
                if (!bw.IsBusy)
                    bw.RunWorkerAsync();
                else if (bw.CancellationPending)
                    restart = true;
            });
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e) {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // timeOut is re-read on each pass, so a later Show can lengthen or shorten a running
            // countdown; 10000 gives 40 steps of 250 ms, and anything under 250 gives none.
            for (int i = 0; i < this.timeOut / DELAY; i++) {
                System.Threading.Tasks.Task.Delay(DELAY).Wait();
                if (worker.CancellationPending) {
                    return;
                }
            }
            if (waiter != null && waiter.isShowed()) {
                // The waiter is hidden on the main thread, as Hide does. Only a waiter still shown
                // has timed out: one hidden meanwhile (a cancel lost to a Show that restarted the
                // worker) raises nothing.
                Device.BeginInvokeOnMainThread(() => {
                    waiter.Hide();
                });
                // Raised on the worker thread, not the main thread, so handlers that touch the UI
                // must marshal to it themselves.
                TimeoutExpired?.Invoke(this, new EventArgs());
            }
        }
    }

    public class UnitOfMeasure {

        public static string TEMPERATURE {
            get {

                Settings.UnitOfTemperature u = Settings.UnitOfTemp();
                switch (u) {
                    case Settings.UnitOfTemperature.FAHRENHEIT:
                        return "°F";

                    default:
                        return "°C";
                }
            }
            // Assignments are ignored; the symbol follows Settings.
            set { }
        }


    }
}

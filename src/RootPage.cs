/*
 * The app's top-level master-detail page, reached through the lazily built Istance singleton, with
 * the menu in Master and each screen in Detail inside a coloured NavigationPage. NavigateTo with a
 * key builds the screen for that key around the given Modbus link. NavigateTo with a page records
 * the previous page, key and bar colour, so NavigateBack can go one step back. Connect and
 * Disconnect run on the main thread, update the menu with the connection state and switch to the
 * device or search screen. The BLE device service is fetched from DependencyService once and
 * cached.
 */
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Datalogger;
using it.dratefen.calibrator.Pages.Generazioni;
using it.dratefen.calibrator.Pages.Measures;
using it.dratefen.calibrator.UI;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace it.dratefen.calibrator {
    public class RootPage : MasterDetailPage {

        MenuPage menuPage;

        public bool Connected;

        /// <summary>
        /// Starts as "" while Detail already shows Home(true), so a first request for
        /// "searchDevice" still builds a fresh page.
        /// </summary>
        string CurrentNavigatePage = "";

        static IBLEDevices _Devices = null;


        /// <summary>
        /// Looked up on first call only, and the same instance is returned afterwards.
        /// </summary>
        public static IBLEDevices Get_IBLDevices_class() {
            if (_Devices == null) {
                _Devices = DependencyService.Get<IBLEDevices>();
            }
            return _Devices;
        }

        public int PageDeviceCounter { set; get; }

        Page BackPage { get; set; }
        Page CurrentPage { get; set; }
        string BackPageKey { get; set; }
        Color? BackPageColor { get; set; }
        Color? CurrentPageColor { get; set; }

        static RootPage _Istance = null;

        /// <summary>
        /// The constructor is private, so this getter is the only way in, and it creates the page
        /// on first read.
        /// </summary>
        public static RootPage Istance {
            get {
                if (_Istance == null)
                    _Istance = new RootPage();
                return _Istance;
            }
        }

        private RootPage() {
            // Titles come from I18n, so I18n.Init must run before Istance is first read, or the
            // title shows "E: app_name".
            Title = I18n.get("app_name");
            menuPage = new MenuPage {
                Title = I18n.get("menu"),
                IconImageSource = (Device.RuntimePlatform != "Android"? "IconForMenu/menu_white.png" : "")
            };
            Master = menuPage;
            Detail = ColorizeNavigationBar(new Home(true), Constants.ColorBackground);
        }

        NavigationPage ColorizeNavigationBar(Page page, Color color) {
            var n = new NavigationPage(page) {
                BarBackgroundColor = color,
                BarTextColor = Constants.ColorButtonText
            };
            return n;
        }

        public void NavigateTo(ModbusComunication comunication, MasterDetail.MenuItem menu) {
            if (menu == null)
                return;
            NavigateTo(comunication, menu.Key);
        }

        public void NavigateTo(ModbusComunication comunication, string page, bool arg = false) {
            // Asking for the page already shown only closes the menu, even if a different
            // communication object is passed.
            if (page == CurrentNavigatePage) {
                IsPresented = false;
                return;
            }

            Page p = null;
            // An unknown key leaves p null, and the next call then only closes the menu.
            switch (page) {
                case "device":
                    p = new HomeDevice(comunication, arg);
                    break;
                case "searchDevice":
                    p = new Home(false);
                    break;
                case "misure":
                    p = new Misurazioni(comunication);
                    break;
                case "generation":
                    p = new Generazioni(comunication);
                    break;
                case "datalogger":
                    p = new Pages.Datalogger.Datalogger(comunication);
                    break;
                case "info":
                    p = new Pages.Commons.About();
                    break;
                case "options":
                    p = new Options(comunication, arg);
                    break;
            }
            NavigateTo(p, page);
        }

        public void NavigateTo(Page page, string pageKey, Color? color = null) {
            if (page != null) {
                if (color == null) {
                    // Every key uses the standard background except "misure" and "generation",
                    // which have their own colours.
                    switch(pageKey) {
                        case "device":
                        case "searchDevice":
                        case "info":
                        case "options":
                        case "datalogger":
                        default:
                            color = Constants.ColorBackground;
                            break;
                        case "misure":
                            color = Constants.ColorBackgroundMeasure;
                            break;
                        case "generation":
                            color = Constants.ColorBackgroundGeneration;
                            break;
                    }
                }
                // Only one step of history is kept. After NavigateBack from B to A, the back slot
                // holds B, so repeated calls toggle between the two pages.
                BackPage = CurrentPage;
                BackPageKey = CurrentNavigatePage;
                BackPageColor = CurrentPageColor;

                CurrentPageColor = color;
                CurrentNavigatePage = pageKey;
                CurrentPage = page;

                // Each navigation wraps the page in a new NavigationPage, so the pages inside
                // Detail do not stack.
                Detail = ColorizeNavigationBar(page, CurrentPageColor.Value);
            }

            IsPresented = false;
        }

        public void NavigateBack(bool fromRamp = false) {
            // BackPageKey is "" rather than null after the first navigation, while BackPage is
            // still null. A back step at that point only closes the menu.
            if (BackPageKey != null)
                NavigateTo(BackPage, BackPageKey, BackPageColor);
        }

        public void Connect(ModbusComunication comunication, bool checkDL = false) {
            // Marshalled to the main thread so that callers on background threads can change the
            // UI.
            Device.BeginInvokeOnMainThread(() => {
                Connected = true;
                menuPage.SetMenuItem(comunication, Connected);
                // checkDL reaches HomeDevice as its arg flag.
                NavigateTo(comunication, "device", checkDL);
                IsPresented = false;
            });
        }

        public void Disconnect() {
            Device.BeginInvokeOnMainThread(() => {
                Connected = false;
                menuPage.SetMenuItem(null, Connected);
                // The search page needs no connection, so null is passed.
                NavigateTo(null, "searchDevice", false);
            });
        }

    }
}

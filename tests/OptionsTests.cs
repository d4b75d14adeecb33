/*
 * UI tests for the side menu's options and info pages, the language tables and the load-cell
 * options page. They drive the running app through the AppUi and Touch helpers, and every read or
 * write of a page goes through OnMain. The app's Settings persist from one test to the next, so
 * each test that changes language or load-cell values puts them back in a finally block. The two
 * load-cell tests share one static subscriber object for MessagingCenter and unsubscribe it when
 * they end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AndroidHost;
using it.dratefen.calibrator;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;
using Xamarin.Forms;
using Xunit;
using static it.dratefen.calibrator.Models.Calibrations;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// Taps the side menu's row with the key, as the user does.
        /// </summary>
        internal static void TapMenu(string key)
        {
            // The list is the master page's control named "list". Both lookups read the app's
            // pages, so they run through OnMain.
            ListView list = OnMain(() => ((MasterDetailPage)Application.Current.MainPage).Master.FindByName<ListView>("list"));
            // FindIndex gives -1 when no row's Key matches. The assertion below turns that into a
            // failure that names the key.
            int index = OnMain(() => ((IEnumerable<global::MasterDetail.MenuItem>)list.ItemsSource).ToList().FindIndex(item => item.Key == key));
            Assert.True(index >= 0, "no menu row " + key);
            TapRow(list, index);
        }

        /// <summary>
        /// The device page, connecting only when it is not already on the screen.
        /// </summary>
        internal static HomeDevice DevicePage()
        {
            // The check reads the shown page, so it runs on the main thread. Reusing a connected
            // device page lets tests that run one after another skip connecting again.
            if (OnMain(() => RootPage.Istance.Connected && MainThread.ShownPage is HomeDevice))
                return (HomeDevice)MainThread.ShownPage;
            return ConnectToDevicePage();
        }

        [Fact]
        public void OptionsStoreLanguageTemperatureUnitAndVibration()
        {
            DevicePage();
            TapMenu("options");
            Options page = WaitForPage<Options>();
            Assert.Equal("Language", Text(page, "lbLanguage"));
            Assert.Equal("Temperature unit", Text(page, "lbTemperatureUnit"));
            Assert.Equal("Vibration", Text(page, "lbVibration"));
            Picker language = Find<Picker>(page, "pkLanguage");
            Picker unit = Find<Picker>(page, "pkTemperatureUnit");
            Switch vibration = Find<Switch>(page, "swVibration");

            try
            {
                // Index 3 of the language picker stores "it" and index 1 of the unit picker stores
                // Fahrenheit. The restore below uses index 2 for English and index 0 for °C.
                Pick(language, 3);
                Pick(unit, 1);
                Toggle(vibration, false);
                Assert.Equal("it", Settings.GetString("LANG"));
                Assert.Equal(Settings.UnitOfTemperature.FAHRENHEIT, Settings.UnitOfTemp());
                // The unit change reaches the measure models as well: the K thermocouple's first
                // unit reads °F.
                Assert.Equal("°F", CalibrateModels.GetModelItem(CalibrateModels.MeasureList, THERMOCOUPLE_K).UM1);
                Assert.False(Settings.VibrationEnable());

                // Back to the device page, built again in Italian; opened again, the options page
                // shows what was stored, in Italian.
                Back();
                Assert.Equal("Misura", Text(WaitForPage<HomeDevice>(), "lbM"));
                TapMenu("options");
                page = WaitForPage<Options>();
                Assert.Equal("Lingua", Text(page, "lbLanguage"));
                // The reopened pickers and switch show the stored values, not their defaults.
                Assert.Equal(3, OnMain(() => page.FindByName<Picker>("pkLanguage").SelectedIndex));
                Assert.Equal(1, OnMain(() => page.FindByName<Picker>("pkTemperatureUnit").SelectedIndex));
                Assert.False(OnMain(() => page.FindByName<Switch>("swVibration").IsToggled));

                // Back to English, °C and vibration for the other tests.
                OnMain(() =>
                {
                    // The values are set directly on the main thread. Back then expects the device
                    // page to be rebuilt in English.
                    page.FindByName<Picker>("pkLanguage").SelectedIndex = 2;
                    page.FindByName<Picker>("pkTemperatureUnit").SelectedIndex = 0;
                    page.FindByName<Switch>("swVibration").IsToggled = true;
                });
                Back();
                Assert.Equal("Measure", Text(WaitForPage<HomeDevice>(), "lbM"));
            }
            finally
            {
                // The other tests read English texts, also when an assertion above failed.
                if (Settings.GetString("LANG") != "en")
                    OnMain(() => I18n.SetLanguage("en"));
            }
        }

        [Fact]
        public void EachLanguageTableHasTheKeysOfEnglishInItsOrder()
        {
            string[] english = TableKeys("en");
            // If the English table were empty, every comparison below would also pass on empty
            // tables, so that case fails here first.
            Assert.NotEmpty(english);
            // Assert.Equal on two arrays compares the length and each position. A missing, extra
            // or reordered key in any table therefore fails. English is compared with itself too
            // when its code is among the keys.
            foreach (string code in I18n.Languages.Keys)
                Assert.Equal(english, TableKeys(code));
        }

        /// <summary>
        /// The keys of the language's table embedded in the app, in the table's order.
        /// </summary>
        private static string[] TableKeys(string code)
        {
            // The resource name is the prefix, the language code and ".xml". The using block
            // disposes the stream.
            using (var stream = typeof(App).Assembly.GetManifestResourceStream("it.dratefen.calibrator.I18n." + code + ".xml"))
            {
                // GetManifestResourceStream returns null when no resource has that name, which
                // this assertion reports with the code.
                Assert.True(stream != null, "no table for " + code);
                // Keys come from the root's Locale children in document order. The explicit string
                // cast gives null for an element that has no key attribute.
                return XDocument.Load(stream).Root.Elements("Locale").Select(l => (string)l.Attribute("key")).ToArray();
            }
        }

        [Fact]
        public void AboutSendsMailOpensTheSitesAndGoesBack()
        {
            DevicePage();
            TapMenu("info");
            About page = WaitForPage<About>();
            Assert.Equal("Info", OnMain(() => page.Title));
            Assert.Equal("info@devicemaker.example", Text(page, "lbRequestInfo"));
            Assert.Equal("Privacy policy", Text(page, "lbPrivacy"));

            // Each tap fires its label's action: the first one sends mail, and the other two open
            // the web pages checked below.
            foreach (string name in new[] { "lbRequestInfo", "lbWebSite", "lbPrivacy" })
            {
                Tap(Find<Label>(page, name));
            }
            // Last() is used so that mail sent earlier in the session does not matter.
            Assert.Equal("info@devicemaker.example", Session.Mail.Addresses.Last());
            string[] opened = OnMain(() => Phone.OpenedUris.ToArray());
            // Skip(Length - 2) keeps the last two opened URIs in the order they were opened. With
            // fewer than two, Skip drops nothing and the count no longer matches.
            Assert.Equal(new[] { "http://www.devicemaker.example/", "http://www.devicemaker.example/mobile/privacy/italiano.html" }, opened.Skip(opened.Length - 2));

            Back();
            WaitForPage<HomeDevice>();
        }

        /// <summary>
        /// The same object is passed to Subscribe and Unsubscribe, so a test removes exactly its
        /// own handler.
        /// </summary>
        private static readonly object subscriber = new object();

        /// <summary>
        /// Shows the load-cell options over the screen as a modal page (no page of the app opens
        /// it) and waits for it.
        /// </summary>
        private static LoadCellOptions OpenLoadCellOptions(System.Func<CalibrateModel, LoadCellOptions> create)
        {
            // Session is read only for its getter's effect; the value is discarded.
            _ = Session;
            CalibrateModel item = CalibrateModels.GetModelItem(CalibrateModels.MeasureList, LOAD_CELL);
            // The create delegate lets each test pick the constructor, with or without a reading.
            OnMain(() => Application.Current.MainPage.Navigation.PushModalAsync(create(item)));
            return WaitForPage<LoadCellOptions>();
        }

        /// <summary>
        /// These values set up the load-cell model before the page opens: M, end scale, Q and "Kg"
        /// as its first unit.
        /// </summary>
        private static void StoreLoadCell(double m, double es, double q)
        {
            Settings.LoadCell_M(LOAD_CELL, m);
            Settings.LoadCell_EndScale(LOAD_CELL, es);
            Settings.LoadCell_Q(LOAD_CELL, q);
            Settings.CustomUM("Kg", Settings.UM_TYPE.UM1, LOAD_CELL);
        }

        [Fact]
        public void LoadCellOptionsPreviewTareAndStoreOnOK()
        {
            StoreLoadCell(2, 50, 0);
            int messages = 0;
            // Only callbacks whose Cancel is false are counted here, so the count shows how many
            // times the values were confirmed.
            MessagingCenter.Subscribe<LoadCellOptions.LoadCellOptionsCallback>(subscriber, "genOptions", callback => { if (!callback.Cancel) messages++; });
            try
            {
                // With a reading of 1.2, M of 2 and end scale of 50, the tare preview is 1.2 / 2 ×
                // 50 = 30.
                LoadCellOptions page = OpenLoadCellOptions(item => new LoadCellOptions(item, 1.2));
                Assert.Equal("2", OnMain(() => page.FindByName<Entry>("etLC_M").Text));
                Assert.Equal("50", OnMain(() => page.FindByName<Entry>("etLC_ES").Text));
                Assert.Equal("Kg", OnMain(() => page.FindByName<Entry>("etLC_UM").Text));
                Assert.Equal("30 (Kg)", Text(page, "lbTare"));

                OnMain(() => page.FindByName<Entry>("etLC_ES").Text = "100");
                // The preview follows the typed end scale: 1.2 / 2 × 100 = 60.
                Assert.Equal("60 (Kg)", Text(page, "lbTare"));
                OnMain(() => page.FindByName<Entry>("etLC_UM").Text = "");
                // An emptied unit entry leaves the unit label at its previous text.
                Assert.Equal("Kg", Text(page, "lbLC_UM"));
                OnMain(() => page.FindByName<Entry>("etLC_UM").Text = "N");
                Assert.Equal("60 (N)", Text(page, "lbTare"));
                Assert.Equal("N", Text(page, "lbLC_UM"));

                Button tare = Find<Button>(page, "btTare");
                Tap(tare);
                // Tare stores the previewed 60 as Q at once, before OK, and disables its button.
                Assert.Equal(60, Settings.LoadCell_Q(0, LOAD_CELL));
                Assert.False(OnMain(() => tare.IsEnabled));

                Tap(Find<Button>(page, "btOK"));
                // OK closes the modal page. WaitUntil polls until something else is shown.
                Assert.True(WaitUntil(() => !(MainThread.ShownPage is LoadCellOptions)));
                // Exactly one confirmed callback arrives, from OK.
                Assert.Equal(1, messages);
                Assert.Equal(2, Settings.LoadCell_M(0, LOAD_CELL));
                Assert.Equal(100, Settings.LoadCell_EndScale(0, LOAD_CELL));
                // The typed unit reaches the measure model's first unit.
                Assert.Equal("N", CalibrateModels.GetModelItem(CalibrateModels.MeasureList, LOAD_CELL).UM1);
            }
            finally
            {
                MessagingCenter.Unsubscribe<LoadCellOptions.LoadCellOptionsCallback>(subscriber, "genOptions");
                // This restores end scale 10, the state the next load-cell test also sets for
                // itself.
                StoreLoadCell(2, 10, 0);
            }
        }

        [Fact]
        public void LoadCellOptionsWithoutReadingHideTareClampSensitivityAndCancelStoresNothing()
        {
            StoreLoadCell(2, 10, 0);
            int messages = 0;
            // Here every callback counts, cancelled or not, so the single message expected after
            // Cancel is the cancel callback.
            MessagingCenter.Subscribe<LoadCellOptions.LoadCellOptionsCallback>(subscriber, "genOptions", callback => messages++);
            try
            {
                LoadCellOptions page = OpenLoadCellOptions(item => new LoadCellOptions(item));
                // Without a reading, the page hides the tare button and its preview.
                Assert.False(OnMain(() => page.FindByName<Button>("btTare").IsVisible));
                Assert.False(OnMain(() => page.FindByName<Label>("lbTare").IsVisible));

                Entry m = Find<Entry>(page, "etLC_M");
                OnMain(() => m.Text = "3");
                ValidationTests.Unfocus(m);
                // The typed 3 is clamped to 2.4 once the entry loses focus.
                Assert.Equal("2.4", OnMain(() => m.Text));
                OnMain(() => page.FindByName<Entry>("etLC_ES").Text = "25");

                Tap(Find<Button>(page, "btCancel"));
                Assert.True(WaitUntil(() => !(MainThread.ShownPage is LoadCellOptions)));
                Assert.Equal(1, messages);
                // Cancel leaves the stored M and end scale as they were before the page opened.
                Assert.Equal(2, Settings.LoadCell_M(0, LOAD_CELL));
                Assert.Equal(10, Settings.LoadCell_EndScale(0, LOAD_CELL));
            }
            finally
            {
                MessagingCenter.Unsubscribe<LoadCellOptions.LoadCellOptionsCallback>(subscriber, "genOptions");
            }
        }
    }
}

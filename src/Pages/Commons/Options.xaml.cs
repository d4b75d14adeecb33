/*
 * Options page that shows and changes the app language, the temperature unit and whether vibration
 * is on. The constructor fills each picker and switch from the stored values and only then
 * subscribes to their changes. Each handler then writes its control's new value straight back
 * through I18n or Settings, with no separate save step. The hardware back key returns to the
 * device page over the same Modbus link the page was given.
 */
using System;
using System.Linq;
using it.dratefen.calibrator.Modbus;
using it.dratefen.calibrator.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Options : ContentPage
    {
        private readonly ModbusComunication comunication;

        public Options(ModbusComunication comunication, bool arg)
        {
            InitializeComponent();
            this.comunication = comunication;
            Title = I18n.get("options");

            // Keys and Values of the one dictionary enumerate in the same order, so a picker index
            // here names the same language as Keys.ElementAt in the handler. The selected index
            // takes CurrentLanguageID to be that position.
            pkLanguage.ItemsSource = I18n.Languages.Values.ToList();
            pkLanguage.SelectedIndex = I18n.CurrentLanguageID;
            // The index is the stored UnitOfTemperature value: 0 Celsius, 1 Fahrenheit.
            pkTemperatureUnit.ItemsSource = new string[] { "°C", "°F" };
            pkTemperatureUnit.SelectedIndex = (int)Settings.UnitOfTemp();
            swVibration.IsToggled = Settings.VibrationEnable();

            // Handlers are attached after the stored values are shown, so opening the page
            // writes nothing.
            pkLanguage.SelectedIndexChanged += PkLanguage_SelectedIndexChanged;
            pkTemperatureUnit.SelectedIndexChanged += PkTemperatureUnit_SelectedIndexChanged;
            swVibration.Toggled += SwVibration_Toggled;
        }

        /// <summary>
        /// Returning true stops the default back action of popping this page; the device page is
        /// shown in its place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            RootPage.Istance.NavigateTo(comunication, "device");
            return true;
        }

        private void PkLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the picker index back into the language key and applies it at once.
            I18n.SetLanguage(I18n.Languages.Keys.ElementAt(pkLanguage.SelectedIndex));
        }

        private void PkTemperatureUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the index itself: 0 for °C, 1 for °F.
            Settings.UnitOfTemp(pkTemperatureUnit.SelectedIndex);
        }

        private void SwVibration_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.VibrationEnable(e.Value);
        }
    }
}

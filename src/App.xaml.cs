/*
 * Starts the Xamarin.Forms app: the constructor loads the XAML-defined resources, calls I18n.Init,
 * and then sets RootPage.Istance as the main page, while the start, sleep and resume hooks do
 * nothing.
 */
using Xamarin.Forms;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace it.dratefen.calibrator
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // I18n.Init is called before RootPage.Istance is read, so it has run by the time the
            // main page is set.
            I18n.Init();

            MainPage = RootPage.Istance;
        }
        protected override void OnStart()
        {
        }
        protected override void OnSleep()
        {

        }
        protected override void OnResume()
        {

        }

    }
}

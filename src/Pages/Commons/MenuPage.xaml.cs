/*
 * Side menu whose list shows the connected or disconnected item set; a tapped item's key goes to
 * RootPage.NavigateTo together with the last connection passed to SetMenuItem.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterDetail;
using it.dratefen.calibrator.Modbus;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public ListView Menu { get; set; }

        /// <summary>
        /// Stays null until SetMenuItem is called, so taps before that pass null to NavigateTo.
        /// </summary>
        private ModbusComunication comunication;

        public MenuPage()
        {
            InitializeComponent();
            this.Title = I18n.get("app_name");
            Menu = new MenuListView();

            list.ItemsSource = MenuListData.disconnected;

            list.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                var item = ((MasterDetail.MenuItem)e.Item);
                RootPage.Istance.NavigateTo(comunication, item.Key, false);
            };
        }
        public void SetMenuItem(ModbusComunication comunication, bool Connected)
        {
            this.comunication = comunication;
            // Each call replaces the stored connection and swaps the whole item set.
            list.ItemsSource = Connected ? MenuListData.connected : MenuListData.disconnected;
        }
    }
}

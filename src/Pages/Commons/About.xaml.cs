/*
 * Shows a static contact page: the constructor sets the title and writes the phone, mail and
 * web-site constants into their labels. The tap handlers forward to private methods that open the
 * mail composer through the ISMSendMail service, or open the privacy or web-site address through
 * Device.OpenUri. Back navigation goes through RootPage instead of the page stack.
 */
using it.dratefen.calibrator.IOC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace it.dratefen.calibrator.Pages.Commons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        private const string WEB_SITE = "http://www.devicemaker.example";
        private const string WEB_PRIVACY = "http://www.devicemaker.example/mobile/privacy/italiano.html";
        private const string DRATEFEN_PHONE_NUMBER = "+39 000 0000000 ";
        private const string MAIL_TO = "info@devicemaker.example";

        private ISMSendMail ismSendMail;

        public About()
        {
            InitializeComponent();
            Title = I18n.get("info");
            ismSendMail = DependencyService.Get<ISMSendMail>();

            lbPhone.Text = DRATEFEN_PHONE_NUMBER;
            lbRequestInfo.Text = MAIL_TO;
            lbWebSite.Text = WEB_SITE;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so RootPage's NavigateBack(false) is the
        /// only navigation and the platform's own back handling does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            RootPage.Istance.NavigateBack(false);
            return true;
        }

        /// <summary>
        /// ismSendMail is taken from DependencyService in the constructor.
        /// </summary>
        private void OnLabelRequestInfoClicked()
        {
            ismSendMail.SendMail(MAIL_TO);
        }

        [Obsolete]
        private void OnLabelPrivacyClicked()
        {
            Device.OpenUri(new Uri(WEB_PRIVACY));
        }

        [Obsolete]
        private void OnLabelWebSiteClicked()
        {
            Device.OpenUri(new Uri(WEB_SITE));
        }

        private void OnRequestInfoTapped(object sender, EventArgs e)
        {
            OnLabelRequestInfoClicked();
        }

        private void OnPrivacyTapped(object sender, EventArgs e)
        {
            OnLabelPrivacyClicked();
        }

        private void OnWebSiteTapped(object sender, EventArgs e)
        {
            OnLabelWebSiteClicked();
        }
    }
}

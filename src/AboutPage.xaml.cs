/*
 * Builds the about screen from the shared App.mp settings (version, company name, logo and button
 * colour) and opens the PIN or import page when a button is tapped.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Holds the last AboutPage built, set in the constructor.
        /// </summary>
        public static AboutPage ap;

        public AboutPage()
        {
            InitializeComponent();
            ap = this;
            NavigationPage.SetHasNavigationBar(this, false);
            lblVersion.Text = "Version " + App.mp.m_szID;
            BrandPage();
        }

        /// <summary>
        /// Rereads App.mp, so calling it again shows changed branding without rebuilding the page.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            imgLogo.Source = App.mp.m_szImage;
            btnSettings.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnImport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Settings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MaintenanceLog.Views.PIN());
        }

        void Import_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MaintenanceLog.Views.import());
        }
    }
}

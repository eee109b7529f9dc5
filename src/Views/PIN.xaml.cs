using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog.Views
{
    //---This function asks for pin to protect settings page
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PIN : ContentPage
    {
        /*
        * Initialises on class instantiation
        */
        public PIN()
        {
            InitializeComponent();
            // The navigation bar and its back button are hidden, so btnBack is the only on-page
            // way back.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        /*
        * Brands the page from user profile
        * uses User Profile object
        */
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            // Both buttons take the profile colour, replacing the XAML default.
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /*
        * Goes back to the previous page
        */
        void Back_Tapped(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /*
        * Check PIN
        * If correct allows access to settings
        */
        void Login_Tapped(Object sender, EventArgs e)
        {
            LoginTapped();
        }

        /*
        * Check PIN
        * If correct allows access to settings
        */
        async Task LoginTapped()
        {
            // Entry text stays null until something is typed, so it is mapped to an empty string
            // to keep the comparison a plain string match.
            string szPIN = tbPIN.Text == null ? "" : tbPIN.Text;

            if (App.mp.m_szPIN == szPIN)
                await Navigation.PushAsync(new settings());
            else
            {
                // The alert is awaited first so the page only leaves after OK is pressed; a wrong
                // PIN gives no retry.
                await DisplayAlert("PIN Authority", "PIN incorrect", "OK");
                await Navigation.PopAsync();
            }
        }
    }
}

/*
 * Settings page that fills its text boxes from the server, project, PIN and timeout held on
 * App.mp. Tapping Back copies the edited values to App.mp and Application.Current.Properties.
 * Cancel discards the edits. Both return to the root page.
 */
namespace MaintenanceLog.Views
{
    using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class settings : ContentPage
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently built page.
        /// </summary>
        public static settings m_this;

        public settings ()
        {
            InitializeComponent ();

            m_this = this;

			tbIP.Text = App.mp.m_szServer;
			tbProduct.Text = App.mp.m_nProject.ToString();
			tbPIN.Text = App.mp.m_szPIN;
			tbTimeOut.Text = App.mp.m_nTimeOut.ToString();

			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

			BrandPage();
		}

		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		void Back_Tapped(System.Object sender, System.EventArgs e)
		{
			Navigation.PopToRootAsync();

			App.mp.m_szServer = tbIP.Text;
			App.mp.m_nProject = App.mp.Int32Parse(tbProduct.Text);
			App.mp.m_nTimeOut = App.mp.Int32Parse(tbTimeOut.Text);
			App.mp.m_szPIN = tbPIN.Text;

			Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
			// Project and TimeOut are stored as the raw box text, not the parsed numbers kept on
			// App.mp.
			Application.Current.Properties["Project"] = tbProduct.Text;
			Application.Current.Properties["PIN"] = tbPIN.Text;
			Application.Current.Properties["TimeOut"] = tbTimeOut.Text;
			Application.Current.Properties["AddIncident"] = "";
		}

		void Cancel_Tapped(System.Object sender, System.EventArgs e)
		{
			Navigation.PopToRootAsync();
		}
	}
}

/*
 * Home page that takes its company name and button colour from App.mp and opens the areas and
 * login pages. Synchronise sends a batch of server calls. Each reply comes back to HandleReturn,
 * which counts nSyncCount down and re-enables the buttons at zero. Send offline data splits the
 * stored "AddIncident" string on ";;;" into URLs and uploads each one. HandleSave counts nUpCount
 * down the same way. ActivityOccurred records the time of the latest action, and returns to the
 * root page when m_bLogOut is set.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace MaintenanceLog.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class home : ContentPage
	{

        public bool m_bLogOut;
        /// <summary>
        /// Static handle to the most recently built home page; the constructor also stores it in
        /// App.ip.
        /// </summary>
        public static home ip;
        public DateTime m_dtLastAction = DateTime.Now;

        public home()
		{
			InitializeComponent();
            ip = this;
            App.ip = this;
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            m_bLogOut = false;

            // Runs Waiter.run on a separate task, and the constructor returns without waiting for
            // it.
            Task.Factory.StartNew(Waiter.run);
        }

        /// <summary>
        /// Reads from App.mp, so App.mp must be set before this page is built; all five buttons get
        /// the same colour string.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnAreas.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLoginOffline.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSynchronise.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSendOfflineData.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Areas_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new areas() );
        }

        void Login_Tapped(object sender, System.EventArgs e)
        {
            // The two login buttons differ only in the flag passed to login: false here, true in
            // LoginOffline_Tapped.
            Navigation.PushAsync(new login(false));
        }

        void LoginOffline_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new login(true));
        }

        int nSyncCount;
        void Synchronise_Tapped(object sender, System.EventArgs e)
        {
            // Set before any call goes out, so each HandleReturn callback counts down from this
            // value; the completion alert shows only when it reaches exactly zero.
            nSyncCount = 7;

            App.mp.CallServerFunctionRetry("GetVersion", false, this.HandleReturn, true, "TGetVersion");

            // Query text is passed through App.Encrypt before it goes into the URL, and the last
            // argument tags each request.
            App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt("AllUsers"), false, this.HandleReturn, true, "TW8NFCUsersByName");
            string szSQL = "select DOC_ID, AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1004&szSQL=" + App.Encrypt(szSQL), false, this.HandleReturn, true, "T1004");

            szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), false, this.HandleReturn, true, "T1006");
            szSQL = "select DOC_ID, LocationDescription from template_20021 order by LocationDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=20021&szSQL=" + App.Encrypt(szSQL), false, this.HandleReturn, true, "T20021");
            szSQL = "select DOC_ID, SpPriorityDescription from template_60135 order by SpPriorityDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60135&szSQL=" + App.Encrypt(szSQL), false, this.HandleReturn, true, "T60135");
            szSQL = "select AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo from template_60029";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60029&szSQL=" + App.Encrypt(szSQL), false, this.HandleReturn, true, "TSetting");
            // Stays disabled until HandleReturn's countdown reaches zero.
            btnSynchronise.IsEnabled = false;
        }

        int nUpCount;
        public bool HandleSave(string szIn)
        {
            // Called once per uploaded URL; when the count reaches zero, the button is re-enabled
            // and the stored data is cleared again.
            nUpCount--;

            if (nUpCount == 0)
            {
                btnSendOfflineData.IsEnabled = true;
                DisplayAlert("Maintenance Upload", "Upload Complete", "OK");
                Application.Current.Properties["AddIncident"] = "";
            }

            return true;
        }

        public bool HandleReturn(string szIn)
        {
            nSyncCount--;

            if (nSyncCount == 0)
            {
                DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                btnSynchronise.IsEnabled = true;
                btnSendOfflineData.IsEnabled = true;
            }
            return true;
        }

        void SendOfflineData_Tapped(object sender, System.EventArgs e)
        {
            if (Application.Current.Properties.ContainsKey("AddIncident"))
            {
                if ((string)Application.Current.Properties["AddIncident"] == "")
                {
                    DisplayAlert("Upload", "There is no data to upload", "Close");
                    return;
                }

                // Reset before the loop so that the count matches only the URLs sent by this tap.
                nUpCount = 0;
                string szFullString = Application.Current.Properties["AddIncident"] as string;
                // Cleared before uploading, so a second tap during the upload finds nothing to
                // send.
                Application.Current.Properties["AddIncident"] = "";

                int nCurrent = 0;
                int nIndex = 0;
                while ((nIndex = szFullString.IndexOf(";;;", nCurrent)) != -1)
                {
                    btnSendOfflineData.IsEnabled = false;
                    // Each piece keeps its ";;;" terminator. For "a;;;b;;;", the first pass finds
                    // nIndex 1 and takes "a;;;" (length 4), then nCurrent moves to 4. Text after
                    // the last ";;;" is not sent.
                    string szURL = szFullString.Substring(nCurrent, nIndex - nCurrent + 3);
                    App.mp.CallServerFunctionRetry(szURL, false, this.HandleSave, false);
                    nUpCount++;
                    nCurrent = nIndex + 3;
                }
            }
        }

        public void ActivityOccurred()
        {
            // When m_bLogOut is set, the next activity pops the navigation stack to its root and
            // clears the flag.
            if (m_bLogOut)
            {
                Navigation.PopToRootAsync();
                m_bLogOut = false;
            }

            m_dtLastAction = DateTime.Now;
        }
    }
}

/*
 * Lets the user enter a customer ID, fetches that customer's settings from a registration service
 * and applies them across the app. Save_Tapped starts CallServerFunctionRetry, which posts the ID
 * and extracts the text between the first two ";;;" markers of the reply. It passes that text to
 * HandleReturn, which takes the first row's seven fields into ForceSettings. ForceSettings stores
 * them in App.mp and Application.Current.Properties and rebrands the open pages. Request or
 * parsing failures end in HandleFail's alert.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class import : ContentPage
	{
		
		public import ()
		{
			this.InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
			this.BrandPage();
		}
		
		public void BrandPage()
		{
			this.lblCompany.Text = App.mp.m_szName;
			this.btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}
		
		private void Save_Tapped (object sender, EventArgs e)
		{
			this.CallServerFunctionRetry(this.tbID.Text);
		}
		
		private void Cancel_Tapped (object sender, EventArgs e)
		{
			this.Navigation.PopAsync();
		}
		
		public bool HandleFail()
		{
			this.DisplayAlert("Communications Problem", "Customer server not found", "Close");
			return true;
		}
		
		public bool HandleReturn(string szIn)
		{
			if (szIn != null) {
				// The ";;;" removed during extraction is appended again before the text is split
				// into rows.
				string[][] aaszReturned = App.mp.getReturnedRows(szIn + ";;;");
				// Only the first row is used, and it must hold at least seven fields for the
				// indexing below.
				if (aaszReturned.Length != 0 && szIn != "") {
					this.ForceSettings(aaszReturned[0][0], aaszReturned[0][1], aaszReturned[0][2], aaszReturned[0][3], aaszReturned[0][4], aaszReturned[0][5], aaszReturned[0][6]);
					this.DisplayAlert("Customer ID", "Customer settings imported successfully", "Close");
				}
				else {
					this.DisplayAlert("Customer ID", "This customer ID is not recognised", "Close");
				}
				
			}
			
			// The page closes after every reply, including a null one.
			this.Navigation.PopAsync();
			return true;
		}
		
		public void ForceSettings(string szIP, string szProject, string szTimeout, string szMethod, string szName, string szColour, string szImage)
		{
			// Project and timeout are parsed into App.mp, but Properties keeps their raw strings.
			App.mp.m_szServer = szIP;
			App.mp.m_nProject = App.mp.Int32Parse(szProject);
			App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);
			Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
			Application.Current.Properties["Project"] = szProject;
			Application.Current.Properties["TimeOut"] = szTimeout;
			// An empty name or colour falls back to a fixed default, so branding below always has
			// a value.
			if (szName == "") {
				szName = "sytaVan Ltd";
			}
			
			App.mp.m_szName = szName;
			Application.Current.Properties["Name"] = szName;
			if (szColour == "") {
				szColour = "#930909";
			}
			
			App.mp.m_szColour = szColour;
			Application.Current.Properties["Colour"] = szColour;
			App.mp.m_szImage = szImage;
			Application.Current.Properties["Image"] = szImage;
			// Pages already shown are rebranded now; this relies on home.ip and AboutPage.ap being
			// set.
			home.ip.BrandPage();
			AboutPage.ap.BrandPage();
			((TabbedPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
		}
		
		public async void CallServerFunctionRetry(string szCode)
		{
			WebResponse response = null;
			Stream dataStream = null;
			StreamReader reader = null;
			try {
				string szReference = "http://registration.example/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + szCode;
				// For a code of 42, the URL is cut at '?' and "ID=42" becomes the form-encoded
				// POST body.
				int nIndex = szReference.IndexOf('?');
				string szURL = szReference;
				string szQuery = "";
				if (nIndex != -1) {
					szURL = szReference.Substring(0, nIndex);
					szQuery = szReference.Substring(nIndex + 1, szReference.Length - (nIndex + 1));
				}
				
				WebRequest request = WebRequest.Create(szURL);
				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";
				byte[] bytes = App.mp.StringToAscii(szQuery);
				try {
					using (Stream os = await request.GetRequestStreamAsync()) {
						if (bytes.Length != 0) {
							os.Write(bytes, 0, bytes.Length);
						}
						
					}
					
					
				}
				catch (WebException) {
					this.HandleFail();
					return;
				}
				
				response = await request.GetResponseAsync();
				dataStream = response.GetResponseStream();
				reader = new StreamReader(dataStream);
				string szServerResponse = reader.ReadToEnd();
				string szData = "";
				// A reply "x;;;a;b;;;y" yields "a;b". Without a first marker the failure alert is
				// shown. With no second marker, an empty string goes to HandleReturn, which
				// reports the ID as unrecognised.
				int nStartIndex = szServerResponse.IndexOf(";;;", 0);
				if (nStartIndex != -1) {
					int nEndIndex = szServerResponse.IndexOf(";;;", nStartIndex + 3);
					if (nEndIndex != -1) {
						szData = szServerResponse.Substring(nStartIndex + 3, nEndIndex - (nStartIndex + 3));
					}
					else {
						this.HandleReturn(szData);
						if (dataStream != null) {
							dataStream.Dispose();
						}
						
						if (reader != null) {
							reader.Dispose();
						}
						
						if (response != null) {
							response.Dispose();
						}
						
						return;
					}
					
				}
				else {
					if (dataStream != null) {
						dataStream.Dispose();
					}
					
					if (reader != null) {
						reader.Dispose();
					}
					
					if (response != null) {
						response.Dispose();
					}
					
					this.HandleFail();
					return;
				}
				
				this.HandleReturn(szData);
				if (dataStream != null) {
					dataStream.Dispose();
				}
				
				if (reader != null) {
					reader.Dispose();
				}
				
				if (response != null) {
					response.Dispose();
				}
				
			}
			catch (Exception) {
				if (dataStream != null) {
					dataStream.Dispose();
				}
				
				if (reader != null) {
					reader.Dispose();
				}
				
				if (response != null) {
					response.Dispose();
				}
				
				this.HandleFail();
			}
			
		}
	}
}

namespace MaintenanceLog.Views
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class import : global::Xamarin.Forms.ContentPage
	{
		
		public import ()
		{
			this.InitializeComponent ();
			global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
			global::Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
			this.BrandPage();
		}
		
		public void BrandPage()
		{
			this.lblCompany.Text = App.mp.m_szName;
			this.btnSave.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
			this.btnCancel.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
		}
		
		private void Save_Tapped (object sender, System.EventArgs e)
		{
			this.CallServerFunctionRetry(this.tbID.Text);
		}
		
		private void Cancel_Tapped (object sender, System.EventArgs e)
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
				string[][] aaszReturned = App.mp.getReturnedRows((szIn + ";;;"));
				if (((aaszReturned.Length != 0) 
							&& (szIn != ""))) {
					this.ForceSettings(aaszReturned[0][0], aaszReturned[0][1], aaszReturned[0][2], aaszReturned[0][3], aaszReturned[0][4], aaszReturned[0][5], aaszReturned[0][6]);
					this.DisplayAlert("Customer ID", "Customer settings imported successfully", "Close");
				}
				else {
					this.DisplayAlert("Customer ID", "This customer ID is not recognised", "Close");
				}
				
			}
			
			this.Navigation.PopAsync();
			return true;
		}
		
		public void ForceSettings(string szIP, string szProject, string szTimeout, string szMethod, string szName, string szColour, string szImage)
		{
			App.mp.m_szServer = szIP;
			App.mp.m_nProject = App.mp.Int32Parse(szProject);
			App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);
			global::Xamarin.Forms.Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
			global::Xamarin.Forms.Application.Current.Properties["Project"] = szProject;
			global::Xamarin.Forms.Application.Current.Properties["TimeOut"] = szTimeout;
			if ((szName == "")) {
				szName = "sytaVan Ltd";
			}
			
			App.mp.m_szName = szName;
			global::Xamarin.Forms.Application.Current.Properties["Name"] = szName;
			if ((szColour == "")) {
				szColour = "#930909";
			}
			
			App.mp.m_szColour = szColour;
			global::Xamarin.Forms.Application.Current.Properties["Colour"] = szColour;
			App.mp.m_szImage = szImage;
			global::Xamarin.Forms.Application.Current.Properties["Image"] = szImage;
			home.ip.BrandPage();
			AboutPage.ap.BrandPage();
			((Xamarin.Forms.TabbedPage)(global::Xamarin.Forms.Application.Current.MainPage)).BarBackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
		}
		
		public async void CallServerFunctionRetry(string szCode)
		{
			System.Net.WebResponse response = null;
			System.IO.Stream dataStream = null;
			System.IO.StreamReader reader = null;
			try {
				string szReference = "http://registration.example/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + szCode;
				int nIndex = szReference.IndexOf('?');
				string szURL = szReference;
				string szQuery = "";
				if ((nIndex != -1)) {
					szURL = szReference.Substring(0, nIndex);
					szQuery = szReference.Substring((nIndex + 1), (szReference.Length - (nIndex + 1)));
				}
				
				System.Net.WebRequest request = System.Net.WebRequest.Create(szURL);
				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";
				byte[] bytes = App.mp.StringToAscii(szQuery);
				try {
					using (System.IO.Stream os = await request.GetRequestStreamAsync()) {
						if ((bytes.Length != 0)) {
							os.Write(bytes, 0, bytes.Length);
						}
						
					}
					
					
				}
				catch (System.Net.WebException) {
					this.HandleFail();
					return;
				}
				
				response = await request.GetResponseAsync();
				dataStream = response.GetResponseStream();
				reader = new System.IO.StreamReader(dataStream);
				string szServerResponse = reader.ReadToEnd();
				string szXMLString = "";
				int nStartIndex = szServerResponse.IndexOf(";;;", 0);
				if ((nStartIndex != -1)) {
					int nEndIndex = szServerResponse.IndexOf(";;;", (nStartIndex + 3));
					if ((nEndIndex != -1)) {
						szXMLString = szServerResponse.Substring((nStartIndex + 3), (nEndIndex - (nStartIndex + 3)));
					}
					else {
						this.HandleReturn(szXMLString);
						if ((dataStream != null)) {
							dataStream.Dispose();
						}
						
						if ((reader != null)) {
							reader.Dispose();
						}
						
						if ((response != null)) {
							response.Dispose();
						}
						
						return;
					}
					
				}
				else {
					if ((dataStream != null)) {
						dataStream.Dispose();
					}
					
					if ((reader != null)) {
						reader.Dispose();
					}
					
					if ((response != null)) {
						response.Dispose();
					}
					
					this.HandleFail();
					return;
				}
				
				this.HandleReturn(szXMLString);
				if ((dataStream != null)) {
					dataStream.Dispose();
				}
				
				if ((reader != null)) {
					reader.Dispose();
				}
				
				if ((response != null)) {
					response.Dispose();
				}
				
			}
			catch (System.Exception) {
				if ((dataStream != null)) {
					dataStream.Dispose();
				}
				
				if ((reader != null)) {
					reader.Dispose();
				}
				
				if ((response != null)) {
					response.Dispose();
				}
				
				this.HandleFail();
			}
			
		}
	}
}

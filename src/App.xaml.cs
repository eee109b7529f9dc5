/*
 * Restores saved settings from Application.Current.Properties at startup, builds the two-tab main
 * page and provides the helpers behind every web-service call. CallServerFunctionRetry POSTs to
 * the service, takes the payload between the first two ";;;" markers, optionally hex-decodes and
 * AES-decrypts it through Decrypt, caches it under a save name and hands it to a callback.
 * getReturnedRows then splits such a payload into rows and columns. The static mp field is set
 * first in the constructor, and SetMainPage and the property parsing read it, so the constructor
 * must run before them. When certain "Add" calls fail, their text is appended to the "AddIncident"
 * property.
 */
using System;
using System.IO;

using Xamarin.Forms;
using System.Net;
using System.Collections.Generic;

using Xamarin.Forms.Xaml;
using PCLCrypto;

namespace MaintenanceLog
{
	public partial class App : Application
	{
        public static MaintenanceLog.Views.home ip;
        public string m_szServer = "";
        public string m_szLastUser = "";
        public string m_szID = "1.04";
        /// <summary>
        /// Sent as the nProject form field on every server call; restored from "Project", and
        /// becomes 0 if the stored text does not parse.
        /// </summary>
        public int m_nProject = 1;
        public string m_szUnit = "";
        /// <summary>
        /// Restored from "TimeOut"; becomes 0 when the stored text does not parse.
        /// </summary>
        public int m_nTimeOut = 300;
        public string m_szPIN = "0000";
        public string m_szName = "sytaVan Ltd";
        /// <summary>
        /// Hex colour string applied to the tab bar by SetMainPage.
        /// </summary>
        public string m_szColour = "#930909";
        public string m_szImage = "";
        public string szLogID = "0";

        /// <summary>
        /// Filled from the "Areas" property, where each entry ends with ";;;".
        /// </summary>
        public List<string> selectedAreas = new List<string>();

        public App()
		{
            // Set before anything else, because the Int32Parse calls below and SetMainPage reach
            // the instance through App.mp.
            mp = this;
            InitializeComponent();

			// Example: "North;;;South;;;" yields North and South; text after the last ";;;" is
			// dropped, so an entry with no trailing separator is lost.
			if (Application.Current.Properties.ContainsKey("Areas"))
			{
				string szAreas = Application.Current.Properties["Areas"] as string;
				int nStart = 0;
				int nEnd;
				while ((nEnd = szAreas.IndexOf(";;;", nStart)) != -1)
				{
					selectedAreas.Add(szAreas.Substring(nStart, nEnd - nStart));
					nStart = nEnd + 3;
				}
			}

			// Each key is optional and a missing one keeps the field default; values are read with
			// "as string", so a stored non-string value gives null.
			if (Application.Current.Properties.ContainsKey("Ver"))
            {
                m_szServiceVer = Application.Current.Properties["Ver"] as string;
            }
            if (Application.Current.Properties.ContainsKey("IPAddress"))
            {
                m_szServer = Application.Current.Properties["IPAddress"] as string;
            }
            if (Application.Current.Properties.ContainsKey("User"))
            {
                m_szLastUser = Application.Current.Properties["User"] as string;
            }
            if (Application.Current.Properties.ContainsKey("Project"))
            {
                m_nProject = mp.Int32Parse(Application.Current.Properties["Project"] as string);
            }
            if (Application.Current.Properties.ContainsKey("Unit"))
            {
                m_szUnit = Application.Current.Properties["Unit"] as string;
            }
            if (Application.Current.Properties.ContainsKey("TimeOut"))
            {
                m_nTimeOut = mp.Int32Parse(Application.Current.Properties["TimeOut"] as string);
            }
            if (Application.Current.Properties.ContainsKey("PIN"))
            {
                m_szPIN = Application.Current.Properties["PIN"] as string;
            }
            if (Application.Current.Properties.ContainsKey("Name"))
            {
                m_szName = Application.Current.Properties["Name"] as string;
            }
            if (Application.Current.Properties.ContainsKey("Colour"))
            {
                m_szColour = Application.Current.Properties["Colour"] as string;
            }
            if (Application.Current.Properties.ContainsKey("Image"))
            {
                m_szImage = Application.Current.Properties["Image"] as string;
            }

            // Runs after the properties are loaded because it reads m_szColour for the tab bar.
            SetMainPage();

        }

        /// <summary>
        /// Replaces the app's main page with Home and About tabs, each wrapped in a NavigationPage
        /// so it can push further pages; Device.OnPlatform sets the icons only on iOS.
        /// </summary>
        public static void SetMainPage()
        {
            Application app = Application.Current;
            TabbedPage tabs = new TabbedPage();
            tabs.Children.Add(new NavigationPage(new MaintenanceLog.Views.home())
            {
                Title = "Home",
                Icon = Device.OnPlatform("tab_feed.png", null, null)
            });
            tabs.Children.Add(new NavigationPage(new AboutPage())
            {
                Title = "About",
                Icon = Device.OnPlatform("tab_about.png", null, null)
            });

            // Reads the colour through App.mp, so the constructor must have set mp first.
            tabs.BarBackgroundColor = Color.FromHex(App.mp.m_szColour);

            app.MainPage = tabs;

        }

        /// <summary>
        /// Any exception from int.Parse (null, empty, non-digits, overflow) yields 0, so callers
        /// cannot tell a stored "0" from unusable text.
        /// </summary>
        public int Int32Parse(string szIn)
        {
            try
            {
                return int.Parse(szIn);
            }
            catch
            {
                return 0;
            }
        }

        public static string szLastResponse = "";
        public static string m_szServiceVer = "";

        /// <summary>
        /// The single App instance, assigned in the constructor and used by static code to reach
        /// instance settings.
        /// </summary>
        public static App mp = null;
     
        /// <summary>
        /// Builds a key from derivedKeyBuffer with the named algorithm and decrypts with no IV; any
        /// exception (bad key length, data not a whole number of blocks) leaves the result null.
        /// </summary>
        static private byte[] decryptDataBuffer(byte[] derivedKeyBuffer, byte[] stringToDecrypt, PCLCrypto.SymmetricAlgorithm algNameString, int keysize, byte[] ivBuffer)
        {
            byte[] decryptedBuffer = null;

            try
            {
                byte[] bufferDecrypt = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(stringToDecrypt);

                PCLCrypto.ISymmetricKeyAlgorithmProvider spAes = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(algNameString);
                PCLCrypto.ICryptographicKey derivedKey = spAes.CreateSymmetricKey(derivedKeyBuffer);

                decryptedBuffer = PCLCrypto.WinRTCrypto.CryptographicEngine.Decrypt(derivedKey, bufferDecrypt, null);
            }
            catch (Exception)
            {
            }

            return decryptedBuffer;
        } //eof

        /// <summary>
        /// Expects uppercase hex, two characters per byte, as produced by Encrypt; a trailing odd
        /// character is ignored. Example "4F": '4' gives 4*16=64 and 'F' adds 15, so the byte is
        /// 79.
        /// </summary>
        public string Decrypt(string szInput)
        {
			PCLCrypto.SymmetricAlgorithm sa = PCLCrypto.SymmetricAlgorithm.AesEcb;
			string keysdata = "REPLACE_WITH_32_CHAR_SECRET_KEY!";

			byte[] decodedbytes = new byte[szInput.Length / 2];

			for (int i = 0; i < szInput.Length / 2; i++)
			{
				uint a = szInput[i * 2];
				uint b = szInput[i * 2 + 1];

				uint z = 0;
				// Lowercase a–f is not matched; a bad high character contributes 0, and a bad low
				// character below resets the whole byte to 0.
				if (a >= 'A' && a <= 'F')
				{
					z = (a - 'A' + 10) * 16;
				}
				else if (a >= '0' && a <= '9')
				{
					z = (a - '0') * 16;
				}
				else
					z = 0;

				if (b >= 'A' && b <= 'F')
				{
					z += b - 'A' + 10;
				}
				else if (b >= '0' && b <= '9')
				{
					z += b - '0';
				}
				else
					z=0;

				decodedbytes[i] = (byte)z;

			}

			// The key is the UTF-8 bytes of keysdata, and AES accepts only 16, 24 or 32 bytes, so
			// its byte length picks the key size.
			byte[] master = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(keysdata, System.Text.Encoding.UTF8);

			byte[] myiv = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary("", System.Text.Encoding.UTF8);

			byte[] mybuffer = decryptDataBuffer(master, decodedbytes, sa, master.Length, myiv);

			// Null means decryption threw inside decryptDataBuffer, which callers see as an empty
			// string.
			if (mybuffer == null)
				return "";

			// Any zero bytes that Encrypt added as padding remain in the result as '\0'
			// characters.
			return PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertBinaryToString(System.Text.Encoding.UTF8, mybuffer);
		}

		/// <summary>
		/// Encrypts with the named algorithm and a key built from derivedKeyBuffer, copying the
		/// result into a new array; returns null if any step throws.
		/// </summary>
		static private byte[] encryptDataBuffer(byte[] derivedKeyBuffer, byte[] bufferToEncrypt, PCLCrypto.SymmetricAlgorithm algNameString, int keysize, byte[] ivBuffer)
		{
			byte[] encryptedOutput = null;

			try
			{
				PCLCrypto.ISymmetricKeyAlgorithmProvider provider = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(algNameString);

				PCLCrypto.ICryptographicKey symmetricKey = provider.CreateSymmetricKey(derivedKeyBuffer);

				byte[] buffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(bufferToEncrypt);

				byte[] resultBuffer = PCLCrypto.WinRTCrypto.CryptographicEngine.Encrypt(symmetricKey, buffer, null);

				PCLCrypto.WinRTCrypto.CryptographicBuffer.CopyToByteArray(resultBuffer, out encryptedOutput);
			}
			catch (Exception)
			{
			}

			return encryptedOutput;

		} //eof

		/// <summary>
		/// Pads with zero bytes to the next multiple of 32, encrypts, and writes each output byte
		/// as two uppercase hex digits, the format Decrypt reads back; any exception, including a
		/// null input, gives "".
		/// </summary>
		public static string Encrypt(string Data)
		{
			string szRes = "";

			try
			{
				// Always adds at least one zero byte: length 10 gives 32, length 32 gives 64,
				// length 0 gives 32. Every result is a multiple of the 16-byte AES block.
				int newlength = Data.Length / 32 * 32 + 32;
				int i;

				byte[] byteArray = new byte[newlength];

				for (i = 0; i < Data.Length; i++)
				{
					// Only the low 8 bits of each character are kept.
					byteArray[i] = (byte)Data[i];
				}

				for (i = Data.Length; i < newlength; i++)
				{
					byteArray[i] = 0;
				}

				PCLCrypto.SymmetricAlgorithm sa = PCLCrypto.SymmetricAlgorithm.AesEcb;
				string keysdata = "REPLACE_WITH_32_CHAR_SECRET_KEY!";

				byte[] master = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(keysdata, System.Text.Encoding.UTF8);

				byte[] myiv = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary("", System.Text.Encoding.UTF8);

				byte[] ergebnis = encryptDataBuffer(master, byteArray, sa, master.Length, myiv);

				// If encryptDataBuffer returned null this loop throws, the catch below handles it
				// and szRes stays "".
				foreach (int content in ergebnis)
				{
					szRes += content.ToString("X2");
				}
			}
			catch (Exception)
			{
			}

			return szRes;

		} //eof

		/// <summary>
		/// One byte per character; anything above 0x7F becomes '?', so the output length always
		/// equals s.Length.
		/// </summary>
		public byte[] StringToAscii(string s)
        {
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }

        /// <summary>
        /// Rows end with ";;;" and columns are split on ":::". The column count comes only from the
        /// first row, and every row array gets that size. Example "a:::b;;;c:::d:::e;;;" gives two
        /// rows of size 2, and "e" is dropped. Missing columns stay null, text after the last ";;;"
        /// is ignored, and input without ";;;" gives an empty array.
        /// </summary>
        public string[][] getReturnedRows(string szResponse)
        {
            int nStart = 0;
            int nEnd;
            int i = 0;
            int nCols = 1;
            while ((nEnd = szResponse.IndexOf(";;;", nStart)) != -1)
            {
                string szRow = szResponse.Substring(nStart, nEnd - nStart);
                if (i == 0)
                {
                    int nCols1 = 0;
                    int nStart1 = 0;

                    while ((nCols1 = szRow.IndexOf(":::", nStart1)) != -1)
                    {
                        nStart1 = nCols1 + 3;
                        nCols++;
                    }
                }
                nStart = nEnd + 3;
                i++;
            }

            // The first pass has counted rows and columns; the second pass fills them.
            string[][] szRows = new string[i][];

            nStart = 0;
            i = 0;
            while ((nEnd = szResponse.IndexOf(";;;", nStart)) != -1)
            {
                string szRow = szResponse.Substring(nStart, nEnd - nStart);

                int nCol;
                int nCols1 = 0;
                int nStart1 = 0;

                string[] szData = new string[nCols];

                while ((nCol = szRow.IndexOf(":::", nStart1)) != -1)
                {
                    string szD = szRow.Substring(nStart1, nCol - nStart1);

                    szData[nCols1] = szD;
                    nStart1 = nCol + 3;
                    nCols1++;
                }
                string szLast = szRow.Substring(nStart1, szRow.Length - nStart1);

                if (nCols1 < szData.Length)
                    szData[nCols1] = szLast;
              
                if (i < szRows.Length)
                    szRows[i] = szData;
                   
                nStart = nEnd + 3;
                i++;

            }

            return szRows;
        }

        /// <summary>
        /// Async void, so callers cannot await it and results reach them only through HandleOutput.
        /// In offline mode no request is made and HandleOutput gets the cached text stored under
        /// SaveName, or "". szFunction is a service method name, optionally followed by "?" and
        /// form fields.
        /// </summary>
        public async void CallServerFunctionRetry(string szFunction, bool bSend, Func<string, bool> HandleOutput, bool bDecrypt = true, string SaveName = null, bool offline = false)
        {
            bool bFail = false;

            if (offline && SaveName != null)
            {
                if (Application.Current.Properties.ContainsKey(SaveName))
                {
                    HandleOutput((Application.Current.Properties[SaveName] as string));
                }
                else
                {
                    HandleOutput("");

                }

                return;
            }
            if (offline && SaveName == null)
            {
                HandleOutput("");
                return;

            }

            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;

            try
            {
                // Example: "GetUnits?szUser=bob" with project 1 posts "szUser=bob&nProject=1" to
                // ".../Service1.asmx/GetUnitsIncludeProject"; without "?", the body is just
                // "nProject=1".
                string szURL = "http://" + m_szServer + "/GPSService/Service1.asmx/" + szFunction;

                int nPos = szURL.IndexOf('?');
                 

                string szParam=szURL;
                string szP = "";
                if (nPos != -1)
                {
                     szParam = szURL.Substring(0,nPos) + "IncludeProject";
                     szP = szURL.Substring(nPos + 1, szURL.Length - nPos-1)  +"&nProject="+ m_nProject.ToString();

                }
                else
                {
                    szParam = szURL + "IncludeProject";
                    szP = "nProject=" + m_nProject.ToString();
                }

               
                // Create a request using a URL that can receive a post. 
                WebRequest request = WebRequest.Create(szParam);
                //Set the Method property of the request to POST.
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                // Create POST data and convert it to a byte array.


                byte[] byteArray = StringToAscii(szP);


                // Get the request stream.
                Stream dataStream1;

                // A WebException while opening the request stream is handled here, so the user is
                // alerted and the method returns before any response is read.
                try
                {
                    dataStream1 = await request.GetRequestStreamAsync();

                    // Write the data to the request stream.
                    if (byteArray.Length != 0)
                        dataStream1.Write(byteArray, 0, byteArray.Length);
                    dataStream1.Dispose();
                }
                catch (WebException)
                {
                    // These prefixes mark calls that submit data; the whole szFunction, query
                    // included, is appended directly after any earlier "AddIncident" entries.
                    if ((szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddMaintenanceEx") ||
                        (szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddAuthorisation") ||
                           (szFunction.Length >= 21 && szFunction.Substring(0, 21) == "AddMaintenanceSigning") ||
                                                     (szFunction.Length >= 11 && szFunction.Substring(0, 11) == "AddJobSheet"))
                    {

                        string szIncidents = "";
                        if (Application.Current.Properties.ContainsKey("AddIncident"))
                        {
                            szIncidents = Application.Current.Properties["AddIncident"] as string;
                        }

                        szIncidents += szFunction;

                        Application.Current.Properties["AddIncident"] = szIncidents;

                       // Alerts go through home.ip, so that page must be set before any call can
                       // fail.
                       await MaintenanceLog.Views.home.ip.DisplayAlert("Communications", "There has been a communications problem. Data has been saved off-line. Please upload data when communications are restored.", "Close");
                    }
                    else
                    {
                        await MaintenanceLog.Views.home.ip.DisplayAlert("Communications", "There has been a communications problem", "Close");
                    }

                    
                    if (dataStream != null) dataStream.Dispose();
                    if (reader != null) reader.Dispose();
                    if (response != null) response.Dispose();
                    return;
                }

                response = await request.GetResponseAsync();

                // Get the stream containing content returned by the server.
                dataStream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.
                reader = new StreamReader(dataStream);
                // Read the content.

                string responseFromServer = reader.ReadToEnd();

                // Example: "xx;;;ABCD;;;yy" gives "ABCD"; if either marker is missing, bFail is
                // set and HandleOutput is not called.
                string szData = "";
                int n1 = responseFromServer.IndexOf(";;;", 0);
                if (n1 != -1)
                {
                    int n2 = responseFromServer.IndexOf(";;;", n1 + 3);
                    if (n2 != -1)
                        szData = responseFromServer.Substring(n1+3, n2-n1-3);
                    else
                        bFail = true;

                }
                else
                    bFail = true;

                string szResult = szData;
                // A decryption failure yields "", which still counts as success here and is cached
                // and passed on.
                if (bDecrypt)
                    szResult = Decrypt(szData);

                // Only successful online results are cached, for later offline calls that use the
                // same SaveName.
                if (SaveName != null && !offline && !bFail)
                    Application.Current.Properties[SaveName] = szResult;

                if (!bFail)
                    HandleOutput(szResult);

                if (dataStream != null) dataStream.Dispose();
                if (reader != null) reader.Dispose();
                if (response != null) response.Dispose();

       
            }
            catch (Exception)
            {
                if (dataStream != null) dataStream.Dispose();
                if (reader != null) reader.Dispose();
                if (response != null) response.Dispose();
                // Any other exception, including one thrown by HandleOutput itself, takes the
                // failure path below.
                bFail = true;
            }
            // Response-side failures get the same alert and "AddIncident" recording as a failed
            // request stream.
            if (bFail)
            {
                if ((szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddMaintenanceEx") ||
                    (szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddAuthorisation") ||
                       (szFunction.Length >= 21 && szFunction.Substring(0, 21) == "AddMaintenanceSigning") ||
                                                     (szFunction.Length >= 11 && szFunction.Substring(0, 11) == "AddJobSheet"))
                {


                    string szIncidents = "";
                    if (Application.Current.Properties.ContainsKey("AddIncident"))
                    {
                        szIncidents = Application.Current.Properties["AddIncident"] as string;
                    }

                    szIncidents += szFunction;

                    Application.Current.Properties["AddIncident"] = szIncidents;

                    await MaintenanceLog.Views.home.ip.DisplayAlert("Communications", "There has been a communications problem. Data has been saved off-line. Please upload data when communications are restored.", "Close");
                }
                else
                {
                    await MaintenanceLog.Views.home.ip.DisplayAlert("Communications", "There has been a communications problem", "Close");
                }

            }
                
           
        }

    }

}

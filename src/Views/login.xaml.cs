/*
 * Runs a sign-in screen that checks the typed name and password against a user list fetched from a
 * server, then opens the main page. The login button and the password field's Completed event both
 * disable the inputs and ask for a version string. HandleVer pulls the version out of that reply
 * and requests the users matching the typed name, with HandleReturn as the reply handler.
 * HandleReturn cuts the reply down to its USERS document, and GetData turns it into User records
 * in the static UserRows array. Each record is then tried until one matches on name and password.
 * A reply without the expected markers re-enables the inputs, and a reply with no matching user
 * also shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MaintenanceLog;

namespace MaintenanceLog.Views
{
    /// <summary>
    /// One job-function entry: its name, plus the VALUE and ID attributes read as integers, each 0
    /// when the attribute is missing or is not a number.
    /// </summary>
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public class Permission3
    {
        public string Name = "";
        public Int32 State = 0;
        public Int32 ID = 0;
    }
    /// <summary>
    /// One area entry built from an AREA PERMISSION element; State is true only when VALUE reads
    /// "true", and JF holds the job-function permissions nested inside it, one per name.
    /// </summary>
    public class Permission2
    {
        public string Name = "";
        public bool State = false;
        public List<Permission3> JF = new List<Permission3>();
    }

    /// <summary>
    /// One user row, built by GetData from a USER element and then filled in from every SET element
    /// whose ID appears in SETID.
    /// </summary>
    public class User
    {
        public Int32 ID = 0;
        public Int32 DID = 0;
        public string Name = "";
        /// <summary>
        /// Comma-separated set IDs; each piece is compared numerically with a SET element's ID to
        /// decide which permissions this user receives.
        /// </summary>
        public string SETID = "";
        public string Online = "";
        /// <summary>
        /// Stored password text as sent by the server; checkPassword accepts it either as encrypted
        /// text or as a decimal weighted sum.
        /// </summary>
        public string Password = "0";
        /// <summary>
        /// Area permissions, unique by name; the first matching set that names an area decides its
        /// state.
        /// </summary>
        public List<Permission2> Area = new List<Permission2>();
        /// <summary>
        /// Job-function permissions found under a set's own JOBFUNCTION element, unique by name.
        /// </summary>
        public List<Permission3> JF = new List<Permission3>();
        public string szArea = "";
        public string szJF = "";
        /// <summary>
        /// This field and the counters after it come from PDA PERMISSION elements of the user's
        /// sets, matched by exact name; each stays 0 when absent or when its VALUE is not a number.
        /// </summary>
        public Int32 CarePlans = 0;
        public Int32 RiskAssessments = 0;
        public Int32 HealthAssessments = 0;
        public Int32 BodyMap = 0;
        public Int32 SocialCare = 0;
        public Int32 Readings = 0;
        public Int32 StaffDetails = 0;
        public Int32 DCM = 0;
        public Int32 Rota = 0;
        public Int32 Evaluations = 0;
        public Int32 Messages = 0;
        public Int32 Optimised = 0;
        public Int32 Clients = 0;
    }

    public partial class login : ContentPage
    {
        /// <summary>
        /// Users from the most recent parsed reply; static, so it is shared by every login page and
        /// replaced whole on each parse. It is null until the first reply has been parsed.
        /// </summary>
        public static User[] UserRows = null;
        /// <summary>
        /// Passed unchanged to every server call and to the main page.
        /// </summary>
        bool m_bOffline;
        public login(bool bOffline)
        {

            m_bOffline = bOffline;
            // The named controls used below exist only after InitializeComponent has run, so
            // branding and prefilling must follow it.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            BrandPage();
            // Prefill the name with the one stored by the last successful login, which
            // HandleReturn saves under the "User" key.
            if (Application.Current.Properties.ContainsKey("User"))
            {
                App.mp.m_szLastUser = Application.Current.Properties["User"] as string;
            }
            tbName.Text = App.mp.m_szLastUser;
            // Pressing return in the password field starts the same sequence as the login button,
            // with the inputs disabled until a reply handler re-enables them.
            tbPassword.Completed += delegate(object sender, EventArgs e)
            {
                tbName.IsEnabled = false;
                tbPassword.IsEnabled = false;
                btnLogin.IsEnabled = false;
                // HandleVer is given as the reply handler; the user lookup starts only after the
                // version reply arrives.
                App.mp.CallServerFunctionRetry("GetVersion", false, HandleVer, true, "TGetVersion", m_bOffline);
            };
        }
        /// <summary>
        /// Shows the company name and applies the brand colour, given as hex text, to both buttons.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        void Back_Tapped(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop finishes.
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Returns true when the typed password matches the stored one in either of two forms: the
        /// stored text decrypted, or a weighted character sum. A null entry is treated as empty,
        /// and surrounding whitespace is trimmed off first.
        /// </summary>
        bool checkPassword(string txtPassword,string dbPassword) {
            if (txtPassword != null)
            {
                txtPassword = txtPassword.Trim();
            }
            else
            {
                txtPassword = "";
            }
            string p = App.mp.Decrypt(dbPassword);
            // The decrypted form is tried only for typed passwords longer than eight characters,
            // and trailing NUL characters are stripped from the decrypted text before comparing.
            if ((txtPassword.Length > 8) && (txtPassword == p.TrimEnd('\0')))
            {
                return (true);
            }
            else
            {
                // Fallback for any length: add each character code times its 1-based position,
                // then compare the decimal text with the stored value. For "ab" that is 97*1 +
                // 98*2 = 293, so a stored "293" matches.
                Int32 p1 = 0;
                for (int i = 0; i < txtPassword.Length; i++)
                {
                    char c = txtPassword[i];
                    p1 += (c * (i + 1));
                }
                if (p1.ToString() == dbPassword)
                {
                    return (true);
                }
            }
            return (false);
        }
        public void SetMainPage()
        {
            
            // Device.OnPlatform gives the tab icon on iOS and null on Android and Windows Phone;
            // the offline flag is carried into the main page.
            this.Navigation.PushAsync(new main (m_bOffline) { Title = "Main", Icon = Device.OnPlatform("tab_feed.png", null, null) });
        }
        /// <summary>
        /// Same as the password Completed handler: disable the inputs, then request the version,
        /// with HandleVer handling the reply.
        /// </summary>
        void Login_Tapped(object sender, EventArgs e)
        {
            tbName.IsEnabled = false;
            tbPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;
            App.mp.CallServerFunctionRetry("GetVersion", false, HandleVer, true, "TGetVersion", m_bOffline);
            return;
        }

        /// <summary>
        /// Takes the text between the first two ";;;" markers as the service version. For
        /// "x;;;2.1;;;y", i1 is 1 and i2 is 7, so Substring(4, 3) gives "2.1". It then starts the
        /// user lookup, whose reply goes to HandleReturn.
        /// </summary>
        public bool HandleVer(string szIn)
        {
            if (szIn != null)
            {
                int i1 = szIn.IndexOf(";;;");
                if (i1 >= 0)
                {
                    int i2 = szIn.IndexOf(";;;", i1 + 3);
                    if (i2 >= 0)
                    {
                        szIn = szIn.Substring(i1 + 3, i2 - i1 - 3);
                        App.m_szServiceVer = szIn;
                        // The version is also kept in the application properties under "Ver".
                        Application.Current.Properties["Ver"] = App.m_szServiceVer;
                        // The typed name is encrypted with App.Encrypt before it goes into the
                        // query string.
                        App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt(tbName.Text), false, HandleReturn, true, "TW8NFCUsersByName", m_bOffline);
                        return (true);
                    }
                }
            }
            // Reached on a null reply or one lacking two ";;;" markers: the inputs are re-enabled
            // without an alert, and true is returned as on success.
            tbName.IsEnabled = true;
            tbPassword.IsEnabled = true;
            btnLogin.IsEnabled = true;
            return (true);
        }
        /// <summary>
        /// Shows a "Server not found" alert and returns true; the alert task is not awaited.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            
            DisplayAlert("Communications Problem", "Server not found", "Close");
            
            return (true);
        }

        /// <summary>
        /// Parses the user-list reply and signs in the first user whose name and password match.
        /// Otherwise it shows an alert and re-enables the inputs; this happens when the reply is
        /// null, when it has no "&lt;/USERS&gt;", or when no row matches.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                
                string szXML = szIn;
                int i1 = szXML.IndexOf("</USERS>");
                if (i1 != -1)
                {
                    // Keep everything up to and including the eight characters of "</USERS>",
                    // dropping any text the reply carries after the closing tag; malformed text
                    // before it makes XDocument.Parse throw.
                    szXML = szXML.Substring(0, i1 + 8);
                    XDocument xd = XDocument.Parse(szXML);
                    GetData(xd);
                    if (UserRows != null)
                    {
                        foreach (User ud in UserRows)
                        {
                            // Names are compared case-insensitively through ToLower. The first row
                            // that matches on both name and password wins, so a later row with the
                            // same name is tried only if an earlier one fails the password check.
                            if ((ud.Name.ToLower() == tbName.Text.ToLower()) && (checkPassword(tbPassword.Text, ud.Password)))
                            {
                                // The matched user's DID, as text, becomes the log ID, and the
                                // name is saved so the next login page can prefill it.
                                App.mp.szLogID = ud.DID.ToString();
                                App.mp.m_szLastUser = ud.Name;
                                Application.Current.Properties["User"] = ud.Name;
                                // The password box is cleared, and unlike the failure path the
                                // inputs are left disabled before the main page is pushed.
                                tbPassword.Text = "";
                                Waiter.start();
                                tbName.IsEnabled = false;
                                tbPassword.IsEnabled = false;
                                btnLogin.IsEnabled = false;
                                SetMainPage();
                                return (true);
                            }
                        }
                    }
                }
            }
            // Failure path: the alert task is not awaited, and the inputs are re-enabled so the
            // user can try again.
            DisplayAlert("Password Authority", "Either your username or password has not been recognised - Please check your details are correct and try again", "OK");
            tbName.IsEnabled = true;
            tbPassword.IsEnabled = true;
            btnLogin.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Returns the parsed integer, or 0 when Int32.Parse throws for null, empty, non-numeric or
        /// out-of-range text. Leading and trailing whitespace is accepted, so " 3" gives 3.
        /// </summary>
        Int32 Int32Parse(string szIn)
        {
            try
            {
                return (Int32.Parse(szIn));
            }
            catch
            {
                return (0);
            }
        }
        /// <summary>
        /// Rebuilds UserRows from the parsed reply in three passes over every element below the
        /// root. The first pass counts USER elements, the second fills one User per USER, and the
        /// third copies permissions from each SET into every user that lists the SET's ID.
        /// </summary>
        void GetData(XDocument xd)
        {
            List<string> szSelectArea = new List<string>();
            Int32 totalRecords = 0;

            // A document's Descendants starts with its root element, so ElementAt(0) is the root;
            // an empty document cannot reach here because Parse would have thrown.
            IEnumerable<XNode> R1 = xd.Descendants();
            XNode R2 = R1.ElementAt(0);

            // Descendants yields elements at every depth, not only the root's children, so USER
            // and SET elements are found wherever they are nested.
            IEnumerable<XNode> Rows = ((XElement)R2).Descendants();

            
            // Counting first sizes the array exactly; the second pass walks the same sequence, so
            // it fills every slot in the same order.
            Int32 i = 0;
            foreach (XNode xn in Rows)
            {
                XElement xe = (XElement)xn;
                if (xe.Name == "USER")
                {
                    i++;
                }
            }
            UserRows = new User[i];
            i = 0;
            foreach (XNode xn in Rows)
            {
                XElement xe = (XElement)xn;
                if (xe.Name == "USER")
                {
                    User ud = new User();
                    UserRows[i] = ud;

                    // Attribute names are matched case-sensitively, and only "Online" is mixed
                    // case. Unknown attributes are ignored, and a USER without NAME keeps an empty
                    // name.
                    foreach (XAttribute xa in xe.Attributes())
                    {
                        if (xa.Name == "NAME")
                        {
                            UserRows[i].Name = xa.Value;

                            // Insert into list in name order
                            bool bAdded = false;
                            // Insertion keeps szSelectArea in ascending CompareTo order. For [Ann,
                            // Cy], adding Bo passes Ann and is inserted before Cy at index 1; an
                            // equal name goes after the existing ones.
                            for (Int32 j = 0; j < szSelectArea.Count; j++)
                            {
                                if (UserRows[i].Name.CompareTo(szSelectArea[j]) < 0)
                                {
                                    szSelectArea.Insert(j, xa.Value);
                                    bAdded = true;
                                    break;
                                }
                            }
                            if (!bAdded)
                            {
                                szSelectArea.Add(xa.Value);
                            }

                            // Counts NAME attributes seen, one per named USER.
                            totalRecords++;
                        }
                        else if (xa.Name == "PASSWORD")
                        {
                            UserRows[i].Password = xa.Value;
                        }
                        else if (xa.Name == "ID")
                        {
                            UserRows[i].ID = Int32Parse(xa.Value);
                        }
                        else if (xa.Name == "SETID")
                        {
                            UserRows[i].SETID = xa.Value;
                        }
                        else if (xa.Name == "DID")
                        {
                            UserRows[i].DID = Int32Parse(xa.Value);
                        }
                        else if (xa.Name == "Online")
                        {
                            UserRows[i].Online = xa.Value;
                        }

                    }
                    i++;
                }
            }

            // Third pass: for each SET element, every user is checked for the set's ID, and
            // matching users receive the set's AREA, JOBFUNCTION and PDA permissions.
            foreach (XNode xn in Rows)
            {
                XElement xe = (XElement)xn;
                if (xe.Name == "SET")
                {
                    foreach (XAttribute xa in xe.Attributes())
                    {
                        if (xa.Name == "ID")
                        {
                            string sIn = xa.Value;
                            for (Int32 j = 0; j < UserRows.Length; j++)
                            {
                                // An empty SETID splits into one empty piece, which Int32Parse
                                // turns into 0.
                                string[] ch = UserRows[j].SETID.Split(',');
                                for (Int32 d = 0; d < ch.Length; d++)
                                {
                                    // The comparison is numeric, so pieces such as " 3" or "03"
                                    // match a SET with ID 3. Non-numeric text on either side
                                    // counts as 0.
                                    if (Int32Parse(ch[d]) == Int32Parse(sIn))
                                    {
                                        // Only the SET's direct children are examined; each is
                                        // checked against the three known names in turn.
                                        foreach (XElement xe1 in xe.Elements())
                                        {
                                            if (xe1.Name == "AREA")
                                            {
                                                // AREA looks only at its direct PERMISSION children,
                                                // while the JOBFUNCTION and PDA branches below
                                                // search all depths.
                                                foreach (XElement xe2 in xe1.Elements())
                                                {
                                                    if (xe2.Name == "PERMISSION")
                                                    {
                                                        string szName = "";
                                                        string szValue = "";
                                                        foreach (XAttribute xa1 in xe2.Attributes())
                                                        {
                                                            if (xa1.Name == "NAME")
                                                            {
                                                                szName = xa1.Value;
                                                            }
                                                            if (xa1.Name == "VALUE")
                                                            {
                                                                szValue = xa1.Value;
                                                            }
                                                        }

                                                        // An area name already held by this user, from an
                                                        // earlier set or an earlier element, is skipped
                                                        // along with its nested job functions, so the first
                                                        // occurrence decides the state.
                                                        bool bFound = false;
                                                        for (Int32 e = 0; e < UserRows[j].Area.Count; e++)
                                                        {
                                                            Permission2 p2 = UserRows[j].Area[e];
                                                            if (p2.Name == szName)
                                                            {
                                                                bFound = true;
                                                            }
                                                        }
                                                        if (!bFound)
                                                        {
                                                            Permission2 p2 = new Permission2();
                                                            UserRows[j].Area.Add(p2);
                                                            p2.Name = szName;
                                                            // Only "true", after trimming and ignoring case,
                                                            // sets the state; any other value, including a
                                                            // missing one, leaves it false.
                                                            if (szValue.ToLower().Trim() == "true")
                                                            {
                                                                p2.State = true;
                                                            }
                                                            else
                                                            {
                                                                p2.State = false;
                                                            }

                                                            // Job functions under this area's PERMISSION are
                                                            // collected into the area's own JF list, searching
                                                            // at any depth.
                                                            foreach (XElement xe3 in xe2.Descendants())
                                                            {
                                                                if (xe3.Name == "JOBFUNCTION")
                                                                {
                                                                    foreach (XElement xe4 in xe3.Descendants())
                                                                    {
                                                                        if (xe4.Name == "PERMISSION")
                                                                        {
                                                                            string szName1 = "";
                                                                            string szValue1 = "";
                                                                            string szID1 = "";
                                                                            foreach (XAttribute xa1 in xe4.Attributes())
                                                                            {
                                                                                if (xa1.Name == "NAME")
                                                                                {
                                                                                    szName1 = xa1.Value;
                                                                                }
                                                                                if (xa1.Name == "VALUE")
                                                                                {
                                                                                    szValue1 = xa1.Value;
                                                                                }
                                                                                if (xa1.Name == "ID")
                                                                                {
                                                                                    szID1 = xa1.Value;
                                                                                }
                                                                            }

                                                                            // Reset for the nested duplicate check: a
                                                                            // job-function name already in this area's list
                                                                            // keeps its first values.
                                                                            bFound = false;
                                                                            for (Int32 g = 0; g < p2.JF.Count; g++)
                                                                            {
                                                                                Permission3 jf = p2.JF[g];
                                                                                if (jf.Name == szName1)
                                                                                {
                                                                                    bFound = true;
                                                                                }
                                                                            }
                                                                            if (!bFound)
                                                                            {
                                                                                Permission3 jf = new Permission3();
                                                                                p2.JF.Add(jf);
                                                                                jf.Name = szName1;
                                                                                jf.State = Int32Parse(szValue1);
                                                                                jf.ID = Int32Parse(szID1);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Job functions given directly under the SET go to the
                                            // user's own JF list, again keeping the first entry
                                            // per name.
                                            if (xe1.Name == "JOBFUNCTION")
                                            {
                                                foreach (XElement xe2 in xe1.Descendants())
                                                {
                                                    if (xe2.Name == "PERMISSION")
                                                    {
                                                        string szName = "";
                                                        string szValue = "";
                                                        string szID = "";
                                                        foreach (XAttribute xa1 in xe2.Attributes())
                                                        {
                                                            if (xa1.Name == "NAME")
                                                            {
                                                                szName = xa1.Value;
                                                            }
                                                            if (xa1.Name == "VALUE")
                                                            {
                                                                szValue = xa1.Value;
                                                            }
                                                            if (xa1.Name == "ID")
                                                            {
                                                                szID = xa1.Value;
                                                            }
                                                        }

                                                        bool bFound = false;
                                                        for (Int32 e = 0; e < UserRows[j].JF.Count; e++)
                                                        {
                                                            Permission3 jf = UserRows[j].JF[e];
                                                            if (jf.Name == szName)
                                                            {
                                                                bFound = true;
                                                            }
                                                        }
                                                        if (!bFound)
                                                        {
                                                            Permission3 jf = new Permission3();
                                                            UserRows[j].JF.Add(jf);
                                                            jf.Name = szName;
                                                            jf.State = Int32Parse(szValue);
                                                            jf.ID = Int32Parse(szID);

                                                        }
                                                    }
                                                }
                                            }
                                            // PDA permissions set the user's integer counters.
                                            // Unlike areas and job functions, these are
                                            // overwritten, so the last matching element across all
                                            // matched sets wins.
                                            if (xe1.Name == "PDA")
                                            {
                                                foreach (XElement xe2 in xe1.Descendants())
                                                {
                                                    if (xe2.Name == "PERMISSION")
                                                    {
                                                        string szName = "";
                                                        string szValue = "";
                                                        foreach (XAttribute xa1 in xe2.Attributes())
                                                        {
                                                            if (xa1.Name == "NAME")
                                                            {
                                                                szName = xa1.Value;
                                                            }
                                                            if (xa1.Name == "VALUE")
                                                            {
                                                                szValue = xa1.Value;
                                                            }
                                                        }
                                                        // Names must match exactly, case included; a
                                                        // PERMISSION with any other name is ignored.
                                                        if (szName == "Care Plans")
                                                        {
                                                            UserRows[j].CarePlans = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Risk Assessments")
                                                        {
                                                            UserRows[j].RiskAssessments = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Health Assessments")
                                                        {
                                                            UserRows[j].HealthAssessments = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Body Map")
                                                        {
                                                            UserRows[j].BodyMap = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Social Care")
                                                        {
                                                            UserRows[j].SocialCare = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Readings")
                                                        {
                                                            UserRows[j].Readings = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Staff Details")
                                                        {
                                                            UserRows[j].StaffDetails = Int32Parse(szValue);
                                                        }
                                                        if (szName == "DCM")
                                                        {
                                                            UserRows[j].DCM = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Rota")
                                                        {
                                                            UserRows[j].Rota = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Evaluations")
                                                        {
                                                            UserRows[j].Evaluations = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Messages")
                                                        {
                                                            UserRows[j].Messages = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Optimised")
                                                        {
                                                            UserRows[j].Optimised = Int32Parse(szValue);
                                                        }
                                                        if (szName == "Clients")
                                                        {
                                                            UserRows[j].Clients = Int32Parse(szValue);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

      
        
    }
}

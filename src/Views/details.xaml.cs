/*
 * A maintenance-request page that runs in two modes: a blank form for a new request when the ID is
 * -1, or a read-only view of an existing record. The constructor requests the record, and its
 * callback HandleReturn fills the date and description and then starts four lookup queries. Each
 * lookup callback fills one picker and preselects an entry from the loaded record, or a default
 * when there is none. Saving reads the controls into the parallel szCols/szVals lists, adds any
 * notification emails, and either sends the result to the server or appends it to a queue in
 * application properties when offline.
 */
namespace MaintenanceLog.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Xamarin.Forms;

    using MaintenanceLog.Services;

    public partial class details : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares it, and each new page overwrites it from its
        /// constructor argument. Every server call on this page passes it along.
        /// </summary>
        public static bool m_bOffline;

        /// <summary>
        /// Rows from the record query; row 0 holds columns in SELECT order: 0 service name, 2 date,
        /// 3 location, 4 reporting staff, 5 description. It stays null when the reply has no rows,
        /// which the lookup callbacks use to choose defaults.
        /// </summary>
        private string  [][]   szDetails;

        private string  [][]   szEmployeeDetails;
        private string[][] szLocationDetails;
        private string[][] szAreaDetails;
        private string[][] szPriorityDetails;
        /// <summary>
        /// Email settings rows, read by SendMaintenanceEmails; they are null until
        /// HandleReturnSettings has run.
        /// </summary>
        private string[][] szSettings;

        /// <summary>
        /// Parallel lists filled by GetValues in a fixed order; MaintenanceEmail reads szVals by
        /// position, so the order must not change.
        /// </summary>
        public List<String> szVals;
        public List<String> szCols;

        /// <summary>
        /// Display copies of the date and staff, set by GetValues and reused by the email body and
        /// HandleSave.
        /// </summary>
        private string m_szDate = "";
        private string m_szStaff = "";
        private string m_szArea = "";

        int m_nID = -1;

        public details(int nID, bool bOffline, string szArea)
        {
            this.InitializeComponent();
            m_bOffline = bOffline;

            m_nID = nID;
            m_szArea = szArea;
            //  Prevent the native back button from been displayed.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // A red label marks offline mode; white marks online.
            if (m_bOffline)
            {
                lblOffline.BackgroundColor = Color.Red;
            }
            else
            {
                lblOffline.BackgroundColor = Color.White;
            }

            BrandPage();
            // -1 means a new request: date, time, location and description are editable and
            // default to now, and the child-page buttons are disabled because there is no record
            // yet.
            if (nID == -1)
            {
                //  Form is blank
                DateOccurred.IsEnabled = true;
                TimeOccurred.IsEnabled = true;
                DateTime systemDateTimeNow = DateTime.Now;
                DateOccurred.Date = systemDateTimeNow;
                // Subtracting the midnight of the same day leaves only the time of day, e.g.
                // 14:05:30 becomes a TimeSpan of 14:05:30.
                TimeSpan time = systemDateTimeNow - systemDateTimeNow.Date;
                TimeOccurred.Time = time;
                cbServiceName.IsEnabled = false;
                cbReportingStaff.IsEnabled = false;
                cbLocation.IsEnabled = true;
                tbDescription.IsEnabled = true;
                btnAuthorisation.IsEnabled = false;
                btnJobSheet.IsEnabled = false;
                btnSigning.IsEnabled = false;
            }
            else
            {
                // An existing record is view-only, so Save is disabled; the Authorisation, Job
                // Sheet and Signing buttons stay enabled.
                DateOccurred.IsEnabled = false;
                TimeOccurred.IsEnabled = false;
                cbServiceName.IsEnabled = false;
                cbReportingStaff.IsEnabled = false;
                cbLocation.IsEnabled = false;
                tbDescription.IsEnabled = false;
                btnSave.IsEnabled = false;
            }

            szVals = new List<string>();
            szCols = new List<string>();

            // The record query is sent even for a new form (DOC_ID=-1); HandleReturn runs the
            // lookups whatever the reply contains.
            string szSQL = "select SpMaintenanceNameOfService, DOC_ID, SpMaintenanceDate, SpMaintenanceLocation, SpMaintenanceReportingStaff, SpMaintenanceDescription, SpMaintenancePriority from template_60132 where DOC_ID=" + nID.ToString();
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60132&" + "szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true, null, m_bOffline);
        }

        /// <summary>
        /// Applies the name and hex colour held in App.mp to the header label and all five buttons.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnAuthorisation.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnJobSheet.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSigning.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Save_Tapped(object sender, EventArgs e)
        {
            // The page closes only if validation passed; otherwise SaveData has already shown an
            // alert and the page stays open.
            if (SaveData())
            {
                this.Navigation.PopAsync();
            }
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void Authorisation_Tapped(object sender, EventArgs e)
        {
            // Each child page receives the record ID and a reference back to this page.
            this.Navigation.PushAsync(new MaintenanceLog.Views.authorisation(m_nID, this));
        }

        private void JobSheet_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new MaintenanceLog.Views.jobsheet(m_nID, this));
        }

        private void Signing_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new MaintenanceLog.Views.signing(m_nID, this));
        }

        /// <summary>
        /// Callback for the record query, and the point where the lookup queries start, so they are
        /// issued only after szDetails is set or left null.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                // A reply without the ";;;" row marker is treated as no record: the fields keep
                // their constructor defaults and szDetails stays null.
                if (szIn.Length > 0 && szIn.IndexOf(";;;") != -1)
                {
                    szDetails = App.mp.getReturnedRows(szIn);
                    // Column 2 holds the date and time together; the time part is split off the
                    // same way as in the constructor.
                    DateTime dDate = DateTime.Parse(szDetails[0][2]);
                    DateOccurred.Date = dDate;
                    TimeSpan time = dDate - dDate.Date;
                    TimeOccurred.Time = time;
                    tbDescription.Text = szDetails[0][5];
                }
            }

            // Four independent lookups, each with its own callback and cache key: areas, staff who
            // are not former residents, locations, and email settings.
            string szSQL = "select DOC_ID, AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1004&" + "szSQL=" + App.Encrypt(szSQL), false, HandleReturn1004, true, "T1004", m_bOffline
                );

            string szSQL1 = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA from template_1006 " + "where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&" + "szSQL=" + App.Encrypt(szSQL1), false, HandleReturn1006, true, "T1006", m_bOffline
                );


            string szSQL2 = "select DOC_ID, LocationDescription from template_20021 order by LocationDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=20021&" + "szSQL=" + App.Encrypt(szSQL2), false, HandleReturn20021, true, "T20021", m_bOffline
                );

            string szSQL4 = "select AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo from template_60029";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60029&" + "szSQL=" + App.Encrypt(szSQL4), false, HandleReturnSettings, true, "TSetting", m_bOffline
                );
            return true;
        }

        /// <summary>
        /// Preselects the area from column 0 of the loaded record, or from the area passed to the
        /// constructor for a new form.
        /// </summary>
        public bool HandleReturn1004(string szIn)
        {
            if (szIn != null)
            {
                szAreaDetails = App.mp.getReturnedRows(szIn);
                if (szDetails != null && szDetails.Length > 0)
                {
                    FillAreas(szAreaDetails, szDetails[0][0]);
                }
                else
                {
                    FillAreas(szAreaDetails, m_szArea);
                }
            }
            return true;
        }

        /// <summary>
        /// Location lookup callback; with no loaded record it passes an empty string, so no
        /// location is preselected.
        /// </summary>
        public bool HandleReturn20021(string szIn)
        {
            if (szIn != null)
            {
                szLocationDetails = App.mp.getReturnedRows(szIn);
                if (szDetails != null && szDetails.Length > 0)
                {
                    FillLocations(szLocationDetails, szDetails[0][3]);
                }
                else
                {
                    FillLocations(szLocationDetails, "");
                }
            }
            return true;
        }

        public bool HandleReturn1006(string szIn)
        {
            if (szIn != null)
            {
                szEmployeeDetails = App.mp.getReturnedRows(szIn);
                if (szDetails != null && szDetails.Length > 0)
                {
                    FillEmployees(szEmployeeDetails, szDetails[0][4]);
                }
                else
                {
                    // With no loaded record, the logged-in user's ID is matched against staff
                    // DOC_IDs so the reporter defaults to the current user.
                    FillEmployees(szEmployeeDetails, App.mp.Int32Parse(App.mp.szLogID));
                }
            }
            return true;
        }

        /// <summary>
        /// Matches by display text "Surname, FirstName", e.g. row {"12","Smith","Ann"} shows
        /// "Smith, Ann". If several rows match, the last one stays selected.
        /// </summary>
        public void FillEmployees(string[][] szEmployeeDetails, string szItem)
        {
            int x = 0;
            foreach (string[] values in szEmployeeDetails)
            {
                string szValue = values[1] + ", " + values[2];
                cbReportingStaff.Items.Add(szValue);
                if (szItem == szValue)
                {
                    cbReportingStaff.SelectedIndex = x;
                }
                x++;
            }
        }

        /// <summary>
        /// Same display text, but matches on the DOC_ID in column 0, e.g. nDID 12 selects the row
        /// whose first value is "12".
        /// </summary>
        public void FillEmployees(string[][] szEmployeeDetails, int nDID)
        {
            int x = 0;
            foreach (string[] values in szEmployeeDetails)
            {
                string szValue = values[1] + ", " + values[2];
                cbReportingStaff.Items.Add(szValue);
                if (values[0] == nDID.ToString())
                {
                    cbReportingStaff.SelectedIndex = x;
                }
                x++;
            }
        }

        /// <summary>
        /// Shows column 1 and selects the row whose text equals szItem; no match leaves the picker
        /// without a selection.
        /// </summary>
        public void FillAreas(string[][] szAreasDetails, string szItem)
        {
            int x = 0;
            foreach (string[] values in szAreasDetails)
            {
                string szValue = values[1];
                cbServiceName.Items.Add(szValue);
                if (szItem == values[1])
                {
                    cbServiceName.SelectedIndex = x;
                }
                x++;
            }
        }

        public void FillLocations(string[][] szLocationsDetails, string szItem)
        {
            int x = 0;
            foreach (string[] values in szLocationsDetails)
            {
                string szValue = values[1];
                cbLocation.Items.Add(szValue);
                if (szItem == values[1])
                {
                    cbLocation.SelectedIndex = x;
                }
                x++;
            }
        }

        /// <summary>
        /// Rebuilds both lists from the controls, always adding six entries in this order: date,
        /// description, staff, location, service name, priority. It returns false if the
        /// description, staff or service name is missing; location may be blank.
        /// </summary>
        public bool GetValues()
        {
            bool bOK = true;
            szCols.Clear();
            szVals.Clear();
            szCols.Add("SpMaintenanceDate");
            // The stored value uses year-month-day with a 24-hour time, e.g. "... 14:05"; m_szDate
            // uses day/month/year for the email and for HandleSave.
            szVals.Add(DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString(@"hh\:mm"));
            m_szDate = DateOccurred.Date.ToString("dd/MM/yyyy ") + TimeOccurred.Time.ToString(@"hh\:mm");

            szCols.Add("SpMaintenanceDescription");
            szVals.Add(tbDescription.Text);
            if (string.IsNullOrEmpty(tbDescription.Text))
            {
                bOK = false;
            }

            szCols.Add("SpMaintenanceReportingStaff");
            if (cbReportingStaff.SelectedIndex > -1)
            {
                szVals.Add(cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString());
                m_szStaff = cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString();
            }
            else
            {
                // An empty value keeps the two lists the same length even though validation fails.
                szVals.Add("");
                m_szStaff = "";
                bOK = false;
            }

            szCols.Add("SpMaintenanceLocation");
            if (cbLocation.SelectedIndex > -1)
            {
                szVals.Add(cbLocation.Items[cbLocation.SelectedIndex].ToString());
            }
            else
            {
                szVals.Add("");
            }

            szCols.Add("SpMaintenanceNameOfService");
            if (cbServiceName.SelectedIndex > -1)
            {
                szVals.Add(cbServiceName.Items[cbServiceName.SelectedIndex].ToString());
            }
            else
            {
                szVals.Add("");
                bOK = false;
            }

            szCols.Add("SpMaintenancePriority");
            // Priority is always sent as an empty value; it still fills slot 5, which the email
            // reads.
            szVals.Add("");

            return bOK;
        }

        /// <summary>
        /// GetValues must run first: it fills the lists and the m_szDate and m_szStaff fields that
        /// SendMaintenanceEmails and HandleSave read.
        /// </summary>
        public bool SaveData()
        {
            bool bOK = true;
            bOK = bOK && GetValues();
            if (bOK)
            {
                string szResult = "";
                for (int i = 0; i < szCols.Count; i++)
                {
                    // Builds pairs such as
                    // "SpMaintenanceDate:::...;;;SpMaintenanceDescription:::Leak;;;".
                    szResult += szCols[i] + ":::" + szVals[i] + ";;;";
                }

                string sz = "";

                sz += "AddMaintenanceEx?" + "szSQL=" + App.Encrypt(szResult);

                // Any email entries are appended to the same request string, followed by a closing
                // ":::;;;".
                sz += SendMaintenanceEmails("", "A maintenance request has been created:<br/><br/>", "Maintenance Request") + ":::;;;";

                if (m_bOffline)
                {
                    // Offline requests are concatenated onto whatever is already stored under
                    // "AddIncident", so several saves can queue up.
                    string szProps = "";
                    if (Application.Current.Properties.ContainsKey("AddIncident"))
                    {
                        szProps = Application.Current.Properties["AddIncident"] as string;
                    }
                    szProps += sz;
                    Application.Current.Properties["AddIncident"] = szProps;
                }
                else
                {
                    App.mp.CallServerFunctionRetry(sz, false, HandleSave, false, null, m_bOffline);
                }

                return true;
            }
            {
                // Runs only when validation failed, because the success branch returns before
                // reaching it.
                DisplayAlert("Unable to save", "All red fields must be completed", "OK");
                return false;
            }
        }

        public bool HandleSave(string szIn)
        {
            // The server reply is parsed as the new record's integer ID and passed on with the
            // staff name and date taken from the last GetValues call.
            services.m_Services.AddIncident(m_szStaff, App.mp.Int32Parse(szIn), m_szDate);
            return true;
        }

        public bool HandleReturnSettings(string szIn)
        {
            if (szIn != null)
            {
                szSettings = App.mp.getReturnedRows(szIn);
            }
            return true;
        }

        public string MaintenanceEmail(string szComment)
        {
            // Builds an HTML table after the comment text, reading service name, location and
            // priority from szVals slots 4, 3 and 5, which depend on GetValues' order.
            string szReply = szComment;
            szReply += "<table>";


            szReply += "<tr>";
            szReply += "<td>";
            szReply += "ID:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += "%%%";
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "<tr>";
            szReply += "<td>";
            szReply += "Name of Service:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += szVals[4];
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "<tr>";
            szReply += "<td>";
            szReply += "Location:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += szVals[3];
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "<tr>";
            szReply += "<td>";
            szReply += "Priority:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += szVals[5];
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "<tr>";
            szReply += "<td>";
            szReply += "Reporting Staff:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += m_szStaff;
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "<tr>";
            szReply += "<td>";
            szReply += "Date / Time:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += m_szDate;
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "<tr>";
            szReply += "<td>";
            szReply += "Description of Request:";
            szReply += "</td>";
            szReply += "<td>";
            szReply += tbDescription.Text;
            szReply += "</td>";
            szReply += "</tr>";

            szReply += "</table>";

            return szReply;
        }

        /// <summary>
        /// Returns an empty string when settings have not loaded, as the null check yields an empty
        /// loop.
        /// </summary>
        public string SendMaintenanceEmails(string info, string comment, string subject)
        {
            string szResult = "";
            List<EmailQueue> eql = new List<EmailQueue>();
            bool bShow = false;

            foreach (string[] values in szSettings ?? new string[0][])
            {
                // A settings row with an empty type and the alarm "Maintenance Request" turns
                // sending on; with no such row, the queued emails are dropped.
                if (values[0].Length == 0)
                {
                    if (values[1] == "Maintenance Request")
                    {
                        bShow = true;
                    }
                }
                else
                {
                    // Rows of type 5 whose area matches this page's area add one email each, sent
                    // to the address in column 3.
                    if (App.mp.Int32Parse(values[0]) == 5)
                    {
                        if(values[2] == m_szArea)
                        {
                            EmailQueue eq = new EmailQueue();
                            eq.To = values[3];
                            eq.Status = "New";
                            eq.Subject = subject;
                            eq.Body = MaintenanceEmail(comment + info);
                            eq.Date = DateTime.Now;
                            eql.Add(eq);
                        }
                    }
                }
            }

            if (bShow)
            {
                szResult += SendEmail(eql);
            }
            return szResult;
        }

        /// <summary>
        /// Encodes each email as Name:::Value;;; pairs, encrypts it, and adds a ":::" separated
        /// segment; an empty list gives an empty string.
        /// </summary>
        public string SendEmail(List<EmailQueue> eql)
        {
            string szReply = "";
            string szMain = "";

            foreach (EmailQueue eq in eql)
            {
                szMain = "";
                szMain += "EmailQueueDate" + ":::" + eq.Date.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
                szMain += "EmailQueueTo" + ":::" + eq.To + ";;;";
                szMain += "EmailQueueSubject" + ":::" + eq.Subject + ";;;";
                szMain += "EmailQueueBody" + ":::" + eq.Body + ";;;";
                szMain += "EmailQueueStatus" + ":::" + eq.Status + ";;;";
                szReply += ":::" + "60119" + "szSQL=" + App.Encrypt(szMain);
            }
            return szReply;
        }
    }
}

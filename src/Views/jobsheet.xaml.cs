/*
 * Shows a job-sheet form for one referenced record, lists that record's earlier job sheets and
 * saves a new one. The constructor sets the date and time pickers to now and sends two queries.
 * HandleReturn turns the reply to the job-sheet query, filtered by the reference ID, into
 * JobSheetDisplay rows for cbFollow. HandleReturn1006 stores the staff reply in szEmployeeDetails
 * and loads it into cbName. Tapping a listed sheet copies it into the form and disables saving,
 * and Clear_Tapped restores a blank form. Save_Tapped packs the form into a name:::value;;;
 * string, may append completion email text, and closes the page when the reply arrives.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog.Views {
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class jobsheet : ContentPage {

        /// <summary>
        /// Shared details object; Save_Tapped calls its GetValues and, for completed jobs,
        /// SendMaintenanceEmails.
        /// </summary>
        details m_dtl;
        /// <summary>
        /// Staff rows as [DOC_ID, surname, first name], null until HandleReturn1006 runs;
        /// Clear_Tapped rebuilds the name picker from it.
        /// </summary>
        string[][] szEmployeeDetails;
        /// <summary>
        /// Reference ID that filters the loaded job sheets and is written as SpJobSheetRefId on
        /// save; -1 only until the constructor assigns it.
        /// </summary>
        private int m_nID = -1;

        public jobsheet(int nID, details dtl)
        {
            InitializeComponent();
            m_nID = nID;
            m_dtl = dtl;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            DateTime dt = DateTime.Now;
            DateOccurred.Date = dt;
            // Subtracting midnight gives the time of day, e.g. 14:05:30, so start and end both
            // begin at the current time.
            TimeSpan ts = dt - dt.Date;
            TimeStart.Time = ts;
            TimeEnd.Time = ts;
            string szSQL = "select SpJobSheetDate, SpJobSheetStart, SpJobSheetFinish, SpJobSheetStaffName, SpJobSheetWorkCompleted, SpJobSheetActionStillRequired, SpJobSheetAdditionalConcerns, SpJobSheetComplete, SpJobSheetArchived from template_60136 where SpJobSheetRefId=" + nID.ToString() + " order by DOC_ID ";
            // HandleReturn is given as the handler for this reply, and HandleReturn1006 for the
            // staff query below.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60136&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true, null, false);
            // Former residents and rows with DOC_ID of 0 or less are excluded; sorting by surname
            // then first name sets the picker order.
            szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), false, HandleReturn1006, true, null, false);

        }

        public void BrandPage()
        {
            btnClear.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Resets the form for a new entry and re-enables Save after a listed sheet was shown. The
        /// name picker is rebuilt from the cached staff rows; unlike HandleReturn1006, no first
        /// entry is chosen when no row matches szLogID.
        /// </summary>
        void Clear_Tapped(object sender, EventArgs e)
        {
            btnSave.IsEnabled = true;
            DateTime dt = DateTime.Now;
            DateOccurred.Date = dt;
            TimeSpan ts = dt - dt.Date;
            TimeStart.Time = ts;
            TimeEnd.Time = ts;
            cbName.Items.Clear();
            if (szEmployeeDetails != null)
            {
                foreach (string[] line in szEmployeeDetails)
                {
                    string szName = line[1] + ", " + line[2];
                    cbName.Items.Add(szName);
                    // A staff row whose DOC_ID equals szLogID is preselected and the picker locked
                    // to it.
                    if (App.mp.szLogID == line[0])
                    {
                        cbName.SelectedItem = szName;
                        cbName.IsEnabled = false;
                    }
                }
            }
            tbCompleted.Text = "";
            tbAction.Text = "";
            tbAdditional.Text = "";
            swJobComplete.IsToggled = false;
        }

        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            string szSave = "";

            // Each field is written as name:::value;;;. The date carries a zeroed time, while
            // start and finish join the picked date with hh:mm, e.g. 14:05.
            szSave += "SpJobSheetDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd 00:00:00") + ";;;";
            szSave += "SpJobSheetStart:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeStart.Time.ToString(@"hh\:mm") + ";;;";
            szSave += "SpJobSheetFinish:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeEnd.Time.ToString(@"hh\:mm") + ";;;";
            // A single space is sent when no name is selected; the display text "Surname, First",
            // not the DOC_ID, is what gets saved.
            string szName = " ";
            if (cbName.SelectedIndex > -1)
            {
                szName = cbName.Items[cbName.SelectedIndex];
            }
            szSave += "SpJobSheetStaffName:::" + szName + ";;;";
            szSave += "SpJobSheetWorkCompleted:::" + tbCompleted.Text + ";;;";
            szSave += "SpJobSheetActionStillRequired:::" + tbAction.Text + ";;;";
            szSave += "SpJobSheetAdditionalConcerns:::" + tbAdditional.Text + ";;;";
            string szComplete = "0";
            if (swJobComplete.IsToggled)
            {
                szComplete = "1";
            }
            szSave += "SpJobSheetComplete:::" + szComplete + ";;;";
            szSave += "SpJobSheetRefId:::" + m_nID.ToString() + ";;;";
            string szAPI = "";
            // Only the packed field list is encrypted; the email text or empty marker appended
            // below follows it as is.
            szAPI += "AddJobSheet?szSQL=" + App.Encrypt(szSave);

            // GetValues runs on every save, before SendMaintenanceEmails may be called.
            m_dtl.GetValues();
            if (swJobComplete.IsToggled)
            {
                // Completed jobs append the text returned by SendMaintenanceEmails, followed by
                // the same :::;;; terminator that open jobs send alone.
                szAPI += m_dtl.SendMaintenanceEmails("", "This maintenance request has been marked as complete.<br/><br/>", "Maintenance Request - Completion") + ":::;;;";
            }
            else
            {
                szAPI += ":::;;;";
            }
            App.mp.CallServerFunctionRetry(szAPI, false, HandleSave60136, false, null, false);
        }

        /// <summary>
        /// Closes the page once the save reply arrives, whatever the reply text.
        /// </summary>
        public bool HandleSave60136(string szIn)
        {
            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Builds one JobSheetDisplay per returned row, reading columns by position in the order of
        /// the constructor's select list. A null reply or null row set leaves cbFollow unchanged;
        /// an empty row set binds an empty list.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                // update items
                var aszReturn = App.mp.getReturnedRows(szIn);
                List<JobSheetDisplay> jobSheets = new List<JobSheetDisplay>();
                DataTemplate template = new DataTemplate(typeof(CustomCell));

                if (aszReturn != null)
                {
                    for (int i = 0; i < aszReturn.Length; i++)
                    {
                        JobSheetDisplay ad = new JobSheetDisplay();
                        ad.Date = aszReturn[i][0];
                        ad.Start = aszReturn[i][1];
                        ad.End = aszReturn[i][2];
                        ad.Name = aszReturn[i][3];
                        ad.Completed = aszReturn[i][4];
                        ad.Advice = aszReturn[i][5];
                        ad.Additional = aszReturn[i][6];
                        // A flag of "1" becomes Yes and any other value No;
                        // cbJobSheet_SelectionChanged relies on the Yes text to set the switch.
                        if (aszReturn[i][7] == "1")
                        {
                            ad.Complete = "Yes";
                        }
                        else
                        {
                            ad.Complete = "No";
                        }
                        if (aszReturn[i][8] == "1")
                        {
                            ad.Archived = "Yes";
                        }
                        else
                        {
                            ad.Archived = "No";
                        }
                        jobSheets.Add(ad);
                    }
                    cbFollow.ItemsSource = jobSheets;
                    cbFollow.ItemTemplate = template;
                }
            }
            return true;
        }

        /// <summary>
        /// Caches the staff rows and fills the name picker with "Surname, First" entries. If none
        /// matched szLogID, the first entry is selected and the picker left editable; a null or
        /// empty result leaves the picker empty.
        /// </summary>
        public bool HandleReturn1006(string szIn)
        {
            szEmployeeDetails = App.mp.getReturnedRows(szIn);
            if (szEmployeeDetails == null)
            {
                return true;
            }

            foreach (string[] line in szEmployeeDetails)
            {
                string szName = line[1] + ", " + line[2];
                cbName.Items.Add(szName);
                if (App.mp.szLogID == line[0])
                {
                    cbName.SelectedItem = szName;
                    cbName.IsEnabled = false;
                }
            }

            if (szEmployeeDetails.Length != 0)
            {
                if (cbName.SelectedIndex == -1)
                {
                    cbName.SelectedIndex = 0;
                    cbName.IsEnabled = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Row layout for cbFollow with three equal columns bound to Date, Name and Completed.
        /// Completed is the work-completed text, not the Yes/No Complete flag.
        /// </summary>
        private class CustomCell : ViewCell
        {
            Label dateText;
            Label nameText;
            Label completedText;

            public CustomCell()
            {
                dateText = new Label();
                dateText.VerticalTextAlignment = TextAlignment.Center;
                dateText.HorizontalTextAlignment = TextAlignment.Center;
                dateText.SetBinding(Label.TextProperty, "Date");
                nameText = new Label();
                nameText.VerticalTextAlignment = TextAlignment.Center;
                nameText.HorizontalTextAlignment = TextAlignment.Center;
                nameText.SetBinding(Label.TextProperty, "Name");
                completedText = new Label();
                completedText.VerticalTextAlignment = TextAlignment.Center;
                completedText.HorizontalTextAlignment = TextAlignment.Center;
                completedText.SetBinding(Label.TextProperty, "Completed");

                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(dateText, 0, 0);
                grid.Children.Add(nameText, 1, 0);
                grid.Children.Add(completedText, 2, 0);

                View = grid;
            }
        }
        /// <summary>
        /// Copies a tapped job sheet into the form for viewing and disables Save until Clear_Tapped
        /// runs. The cast requires ItemTappedEventArgs; any other event args throw
        /// InvalidCastException.
        /// </summary>
        private void cbJobSheet_SelectionChanged(object sender, EventArgs e)
        {
            ItemTappedEventArgs te = (ItemTappedEventArgs)e;
            JobSheetDisplay ad = (JobSheetDisplay)te.Item;
            try
            {
                DateOccurred.Date = DateTime.Parse(ad.Date);
                // Characters 11 to 15 hold the hh:mm part of values shaped like yyyy-MM-dd hh:mm.
                // A shorter or unparsable value throws into the empty catch, so parsing stops at
                // the first failure and later pickers keep their previous values.
                TimeStart.Time = TimeSpan.Parse(ad.Start.Substring(11, 5));
                TimeEnd.Time = TimeSpan.Parse(ad.End.Substring(11, 5));
            }
            catch
            {
            }

            // Matches the saved staff name against picker entries; with duplicate names the last
            // match wins, and with no match the current selection stays.
            int nCount = 0;
            foreach (string name in cbName.Items)
            {
                if (name == ad.Name)
                {
                    cbName.SelectedIndex = nCount;
                }
                nCount++;
            }
            tbCompleted.Text = ad.Completed;
            tbAction.Text = ad.Advice;
            tbAdditional.Text = ad.Additional;
            if (ad.Complete == "Yes")
            {
                swJobComplete.IsToggled = true;
            }
            else
            {
                swJobComplete.IsToggled = false;
            }
            btnSave.IsEnabled = false;
        }

        /// <summary>
        /// String-only row model for one job sheet; its property names are the binding paths
        /// CustomCell uses.
        /// </summary>
        private class JobSheetDisplay
        {
            public string Date { get; set; }
            public string Start { get; set; }
            public string End { get; set; }
            public string Name { get; set; }
            public string Completed { get; set; }
            public string Advice { get; set; }
            public string Additional { get; set; }
            public string Complete { get; set; }
            public string Archived { get; set; }
        }
    }
}

/*
 * Shows a page where a user adds an authorisation entry to the record identified by the integer
 * passed in, and lists the entries already recorded for it. The constructor sends three separate
 * server queries. Their callbacks fill the history list, the staff name picker and the role
 * picker, and each handler touches only its own control, so they can finish in any order. Saving
 * packs the chosen values into a field string, appends the email text built by the passed details
 * page, sends both in one server call and closes the page when the reply arrives. The date and
 * time are set to the moment the page opens and cannot be edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class authorisation : ContentPage
    {

        /// <summary>
        /// Record key saved as SpAuthorisationRefId and used to filter the history query; -1 is
        /// only the value held before the constructor assigns it.
        /// </summary>
        int m_nID = -1;
        /// <summary>
        /// Details page this authorisation belongs to; Save_Tapped calls GetValues on it before
        /// asking it for the email part of the request.
        /// </summary>
        details m_dtl;

        public authorisation(int nID, details dtl)
        {

            InitializeComponent();

            m_nID = nID;
            m_dtl = dtl;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();

            DateTime dt = DateTime.Now;

            DateOccurred.Date = dt;
            // Subtracting midnight of the same day leaves the time of day, so opening the page at
            // 14:35:20 gives the time picker a TimeSpan of 14:35:20.
            TimeSpan ts = dt - dt.Date;
            TimeOccurred.Time = ts;


            // History of existing authorisations for this record in DOC_ID order; HandleReturn
            // maps the four columns by position onto AuthorisationDisplay.
            string szSQL = "select SpAuthorisationDate, SpAuthorisationStaffName, SpAuthorisationRole, SpAuthorisationComments from template_60133 where SpAuthorisationRefId=" + nID.ToString() + " order by DOC_ID ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60133&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true, null, false);



            // Staff excluding rows flagged as former, sorted by surname then first name;
            // HandleReturn1006 reads DOC_ID, surname and first name by index.
            string szSQL1006 = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL1006), false, HandleReturn1006, true, null, false);


            string szSQL60134 = "select DOC_ID, SpRoleDescription from template_60134 order by SpRoleDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60134&szSQL=" + App.Encrypt(szSQL60134), false, HandleReturn60134, true, null, false);



            // Both pickers are disabled, so the saved timestamp is always the time the page was
            // opened.
            DateOccurred.IsEnabled = false;
            TimeOccurred.IsEnabled = false;

        }

        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Cancel_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Save_Tapped(object sender, EventArgs e)
        {


            string szFields = "";

            // Each field is written as name:::value followed by ;;;. The TimeSpan hh specifier
            // gives the hours part, so 14:35 is written as 14:35, not 02:35. The trailing space in
            // the date format separates the date from the time.
            szFields = szFields + "SpAuthorisationDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString("hh\\:mm") + ";;;";
           
            // A single space stands in when no staff name is chosen, and the same value goes into
            // the email text.
            string szName = " ";
            if (cbName.SelectedIndex > -1)
            {
                szName = cbName.Items[cbName.SelectedIndex];
            }
            

            szFields = szFields + "SpAuthorisationStaffName:::" + szName + ";;;";

            if (cbRole.SelectedIndex > -1)
            {
                szFields = szFields + "SpAuthorisationRole:::" + cbRole.Items[cbRole.SelectedIndex] + ";;;";
            }
            else
            {
                // Role is still sent, with a single-space value, when none is picked, so the field
                // is always present.
                szFields = szFields + "SpAuthorisationRole::: ;;;";
            }
            szFields = szFields + "SpAuthorisationComments:::" + tbComments.Text + ";;;";
            szFields = szFields + "SpAuthorisationRefId:::" + m_nID.ToString() + ";;;";


            string szFunction = "";

            // The field list is encrypted as one query parameter; the email part returned below is
            // appended after it without encryption.
            szFunction = szFunction + "AddAuthorisation?szSQL=" + App.Encrypt(szFields);

            string szComments = "Name: " + szName + "<br/>";
            szComments = szComments + "Date: " + DateOccurred.Date.ToString("dd/MM/yyyy ") + TimeOccurred.Time.ToString("hh\\:mm") + "<br/>";
            szComments = szComments + "Comments: " + tbComments.Text + "<br/><br/>";

            // GetValues runs first so SendMaintenanceEmails works from the details page's current
            // values; its returned string is appended and closed with :::;;;.
            m_dtl.GetValues();
            szFunction = szFunction + m_dtl.SendMaintenanceEmails(szComments, "An authorisation comment has been added to the below maintenance request.<br/><br/>", "Maintenance Request - Authorisation") + ":::;;;";


            App.mp.CallServerFunctionRetry(szFunction, false, HandleSave60133, false, null, false);


        }

        /// <summary>
        /// The reply text is ignored; the page is popped whatever the save returns.
        /// </summary>
        public bool HandleSave60133(string szIn)
        {
            Navigation.PopAsync();

            return true;
        }


        /// <summary>
        /// A null reply leaves the list untouched. When getReturnedRows yields an array the list is
        /// replaced, so an empty array shows an empty list.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string[][] szArray = App.mp.getReturnedRows(szIn);


                // Complete cbFollow
                List<AuthorisationDisplay> authorisations = new List<AuthorisationDisplay>();
                DataTemplate cellTemplate = new DataTemplate(typeof(CustomCell));



                if (szArray != null)
                {
                    for (int i = 0; i < szArray.Length; i++)
                    {
                        AuthorisationDisplay display = new AuthorisationDisplay();

                        display.Date = szArray[i][0];
                        display.Name = szArray[i][1];
                        display.Role = szArray[i][2];
                        display.Comments = szArray[i][3];


                        authorisations.Add(display);
                    }
                    cbFollow.ItemsSource = authorisations;
                    cbFollow.ItemTemplate = cellTemplate;
                }
            }

            return true;

        }


        public bool HandleReturn1006(string szIn)
        {

            string[][] szArray = App.mp.getReturnedRows(szIn);

            foreach (string[] szRow in szArray)
            {
                // Each staff entry is displayed as "Surname, First". When its DOC_ID equals the
                // logged-in id, that entry is selected and the picker is locked.
                string szName = szRow[1] + ", " + szRow[2];

                cbName.Items.Add(szName);
                if (App.mp.szLogID == szRow[0])
                {
                    cbName.SelectedItem = szName;
                    cbName.IsEnabled = false;
                }
            }

            // Falls back to the first entry only when no row matched the logged-in id, e.g. three
            // rows with no match select index 0. With no rows nothing is selected and Save sends a
            // space.
            if ((szArray.Length >= 1) && (cbName.SelectedIndex == -1))
            {
                cbName.SelectedIndex = 0;
                cbName.IsEnabled = true;
            }

            return true;

        }

        public bool HandleReturn60134(string szIn)
        {

            string[][] szArray = App.mp.getReturnedRows(szIn);

            foreach (string[] szRow in szArray)
            {
                string szRole = szRow[1];

                cbRole.Items.Add(szRole);
            }

            // Roles arrive in description order, and the first one is preselected whenever any
            // exist.
            if ((szArray.Length >= 1))
            {
                cbRole.SelectedIndex = 0;
            }


            return true;

        }

        /// <summary>
        /// Row layout for the history list: one grid row with four equal columns, bound by name to
        /// the Date, Name, Role and Comments properties.
        /// </summary>
        class CustomCell : ViewCell
        {
            Label dateText, nameText, roleText, commentsText;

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


                roleText = new Label();
                roleText.VerticalTextAlignment = TextAlignment.Center;
                roleText.HorizontalTextAlignment = TextAlignment.Center;

                roleText.SetBinding(Label.TextProperty, "Role");


                commentsText = new Label();
                commentsText.VerticalTextAlignment = TextAlignment.Center;
                commentsText.HorizontalTextAlignment = TextAlignment.Center;

                commentsText.SetBinding(Label.TextProperty, "Comments");

                Grid gridLayout = new Grid();

                gridLayout.RowDefinitions.Add(new RowDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());


                gridLayout.Children.Add(dateText, 0, 0);
                gridLayout.Children.Add(nameText, 1, 0);
                gridLayout.Children.Add(roleText, 2, 0);
                gridLayout.Children.Add(commentsText, 3, 0);


                View = gridLayout;

            }
        }

        /// <summary>
        /// Holds one history row as strings, exactly as the server returned them.
        /// </summary>
        class AuthorisationDisplay
        {
            public string Date { set; get; }
            public string Name { set; get; }
            public string Role { set; get; }
            public string Comments { set; get; }

        }

    }
}

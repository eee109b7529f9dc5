/*
 * Records a signing against the item whose id the page is given, and lists the signings already
 * stored for it. The constructor stamps the current date and time into locked pickers. It then
 * starts three server queries, and their callbacks fill the history list, the staff picker and the
 * role picker separately, so they can finish in any order. Save_Tapped turns the pickers, archive
 * switch and id into an encrypted parameter string, calls GetValues on the details page and sends
 * the request. HandleSave60137 then closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class signing
    {
        /// <summary>
        /// Reference id used twice: to filter the existing signings and as SpSigningRefId when
        /// saving.
        /// </summary>
        int                 m_nID = -1;
        /// <summary>
        /// Details page whose GetValues is called just before a signing is saved.
        /// </summary>
        details m_dtl = null;
        public signing (int nID, details dtl)
		{
			InitializeComponent ();
            m_nID = nID;
            m_dtl = dtl;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();

            DateTime d = DateTime.Now;
            DateOccurred.Date = d;
            // Subtracting midnight of the same day leaves the time of day, e.g. 14:35:20 gives a
            // TimeSpan of 14:35:20 for the time picker.
            TimeSpan t = d - d.Date;
            TimeOccurred.Time = t;

            // Rows are ordered by DOC_ID, so the history list shows signings in stored order.
            string szSQL = "select SpSigningDate, SpSigningStaffName, SpSigningRole from template_60137 where SpSigningRefId=" + nID.ToString() + " order by DOC_ID ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60137&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true, null, false);

            string szSQL1006 = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL1006), false, HandleReturn1006, true, null, false);

            string szSQL60134 = "select DOC_ID, SpRoleDescription from template_60134 order by SpRoleDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60134&szSQL=" + App.Encrypt(szSQL60134), false, HandleReturn60134, true, null, false);

            // With both pickers disabled, the saved date and time are the moment this page was
            // built.
            DateOccurred.IsEnabled = false;
            TimeOccurred.IsEnabled = false;
        }

        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }


        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Save_Tapped(object sender, EventArgs e)
        {
            string szParams = "";
            // Each field is written as name:::value;;; and the time uses hh\:mm on a TimeSpan,
            // where the colon must be escaped, so 14:35:20 is written as 14:35.
            szParams += "SpSigningDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString("hh\\:mm") + ";;;";

            // A single space stands in when nothing is selected, so the staff name field is never
            // empty; the role field below does the same.
            string szName = " ";
            if (cbName.SelectedIndex>-1)
                szName = cbName.Items[cbName.SelectedIndex];
            szParams += "SpSigningStaffName:::" + szName + ";;;";

            if (cbRole.SelectedIndex > -1)
                szParams += "SpSigningRole:::" + cbRole.Items[cbRole.SelectedIndex] + ";;;";
            else
                szParams += "SpSigningRole::: ;;;";


            string szArchive = "0";
            if (swArchived.IsToggled)
                szArchive = "1";
            szParams += "SpSigningArchived:::" + szArchive + ";;;";
            szParams += "SpSigningRefId:::" + m_nID.ToString() + ";;;";


            string szAdd = "";
            // The whole field string is encrypted as one value and sent as szSQL.
            szAdd += "AddMaintenanceSigning?szSQL=" + App.Encrypt(szParams) + ":::;;;";

            m_dtl.GetValues();
            App.mp.CallServerFunctionRetry(szAdd, false, HandleSave60137, false, null, false);

        }
        /// <summary>
        /// Closes the page whatever the server returned.
        /// </summary>
        public bool HandleSave60137(String szIn)
        {
            Navigation.PopAsync();
            return true;
        }
        /// <summary>
        /// A null reply leaves the list as it was. Columns 0, 1 and 2 map to Date, Name and Role,
        /// in the order the query selects them.
        /// </summary>
        public bool HandleReturn(String szIn)
        {
            if (szIn != null)
            {
                string[][] szArray = App.mp.getReturnedRows(szIn);
                var signings = new List<SigningDisplay>();
                DataTemplate cellTemplate = new DataTemplate(typeof(CustomCell));
                if (szArray != null)
                {
                    for (int i = 0; i < szArray.Length; i++)
                    {
                        var display = new SigningDisplay();
                        display.Date = szArray[i][0];
                        display.Name = szArray[i][1];
                        display.Role = szArray[i][2];
                        signings.Add(display);
                    }

                    cbFollow.ItemsSource = signings;
                    cbFollow.ItemTemplate = cellTemplate;
                }
            }
            return true;
        }

        public bool HandleReturn1006(String szIn)
        {
            string[][] szArray = App.mp.getReturnedRows(szIn);
            foreach (string[] szTemp in szArray)
            {
                // Entries read "Surname, FirstName", built from columns 1 and 2 of the query.
                string szStaff = szTemp[1] + ", " + szTemp[2];
                cbName.Items.Add(szStaff);

                // When a staff DOC_ID matches the logged-in id, that name is selected and the
                // picker is locked, so the signer is the current user. Later rows are still added.
                if (App.mp.szLogID == szTemp[0])
                {
                    cbName.SelectedItem = szStaff;
                    cbName.IsEnabled = false;
                }
            }

            // With no match, the first staff member is preselected and the picker stays editable.
            if (szArray.Length > 0 && cbName.SelectedIndex == -1)
            {
                cbName.SelectedIndex = 0;
                cbName.IsEnabled = true;
            }
            return true;
        }
        public bool HandleReturn60134(String szIn)
        {
            string[][] szArray = App.mp.getReturnedRows(szIn);
            foreach (string[] szTemp in szArray)
            {
                string szRole = szTemp[1];
                cbRole.Items.Add(szRole);
            }

            // The first role, alphabetically by the query's order, is preselected when any roles
            // exist.
            if (szArray.Length > 0)
            {
                cbRole.SelectedIndex = 0;
            }
            return true;
        }

        /// <summary>
        /// Row template for the history list: three centred labels bound to Date, Name and Role, in
        /// equal-width columns.
        /// </summary>
        class CustomCell : ViewCell
        {
            private Label dateText;
            private Label nameText;
            private Label roleText;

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

                // We define a grid to display a signing record on a ListView
                var rowGrid = new Grid();

                rowGrid.RowDefinitions.Add(new RowDefinition());
                // Three columns of equal width.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Place our label in a grid
                rowGrid.Children.Add(dateText, 0, 0);
                rowGrid.Children.Add(nameText, 1, 0);
                rowGrid.Children.Add(roleText, 2, 0);

                base.View = rowGrid;
            }
        }

        /// <summary>
        /// One history row as plain strings; property names must match the binding paths in
        /// CustomCell.
        /// </summary>
        private class SigningDisplay
        {
            public string Date { get; set; }
            public string Name { get; set; }
            public string Role { get; set; }
        }
    }
}

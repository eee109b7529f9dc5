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

        int m_nID = -1;
        details m_dtl;

        public authorisation(int nID, details dtl)
        {

            InitializeComponent();

            m_nID = nID;
            m_dtl = dtl;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();

            DateTime dt_tmp = DateTime.Now;

            DateOccurred.Date = dt_tmp;
            TimeSpan time_tmp = (TimeSpan)(dt_tmp - dt_tmp.Date);
            TimeOccurred.Time = time_tmp;


            string ap_tmp = "select SpAuthorisationDate, SpAuthorisationStaffName, SpAuthorisationRole, SpAuthorisationComments from template_60133 where SpAuthorisationRefId=" + nID.ToString() + " order by DOC_ID ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60133&szSQL=" + App.Encrypt(ap_tmp), false, HandleReturn, true, null, false);



            string ap_tmp1006 = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(ap_tmp1006), false, HandleReturn1006, true, null, false);


            string ap_tmp60134 = "select DOC_ID, SpRoleDescription from template_60134 order by SpRoleDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60134&szSQL=" + App.Encrypt(ap_tmp60134), false, HandleReturn60134, true, null, false);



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


            string szFields_tmp = "";

            szFields_tmp = szFields_tmp + "SpAuthorisationDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString("hh\\:mm") + ";;;";
           
            string szName_tmp = " ";
            if (cbName.SelectedIndex > -1)
            {
                szName_tmp = (string)cbName.Items[cbName.SelectedIndex];
            }
            

            szFields_tmp = szFields_tmp + "SpAuthorisationStaffName:::" + szName_tmp + ";;;";

            if (cbRole.SelectedIndex > -1)
            {
                szFields_tmp = szFields_tmp + "SpAuthorisationRole:::" + (string)cbRole.Items[cbRole.SelectedIndex] + ";;;";
            }
            else
            {
                szFields_tmp = szFields_tmp + "SpAuthorisationRole::: ;;;";
            }
            szFields_tmp = szFields_tmp + "SpAuthorisationComments:::" + tbComments.Text + ";;;";
            szFields_tmp = szFields_tmp + "SpAuthorisationRefId:::" + m_nID.ToString() + ";;;";


            string szFunction_tmp = "";

            szFunction_tmp = szFunction_tmp + "AddAuthorisation?szSQL=" + App.Encrypt(szFields_tmp);

            string szComments_tmp = "Name: " + szName_tmp + "<br/>";
            szComments_tmp = szComments_tmp + "Date: " + DateOccurred.Date.ToString("dd/MM/yyyy ") + TimeOccurred.Time.ToString("hh\\:mm") + "<br/>";
            szComments_tmp = szComments_tmp + "Comments: " + tbComments.Text + "<br/><br/>";

            m_dtl.GetValues();
            szFunction_tmp = szFunction_tmp + m_dtl.SendMaintenanceEmails(szComments_tmp, "An authorisation comment has been added to the below maintenance request.<br/><br/>", "Maintenance Request - Authorisation") + ":::;;;";


            App.mp.CallServerFunctionRetry(szFunction_tmp, false, HandleSave60133, false, null, false);


        }

        public bool HandleSave60133(string szIn)
        {
            Navigation.PopAsync();

            return true;
        }


        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string[][] myTables_tmp = App.mp.getReturnedRows(szIn);


                // Complete cbFollow
                List<AreaDisplay> areaList_tmp = new List<AreaDisplay>();
                DataTemplate cell_tmp = new DataTemplate(typeof(CustomCell));



                if (myTables_tmp != null)
                {
                    for (int n_tmp = 0; n_tmp < myTables_tmp.Length; n_tmp++)
                    {
                        AreaDisplay area_tmp = new AreaDisplay();

                        area_tmp.Date = myTables_tmp[n_tmp][0];
                        area_tmp.Name = myTables_tmp[n_tmp][1];
                        area_tmp.Role = myTables_tmp[n_tmp][2];
                        area_tmp.Comments = myTables_tmp[n_tmp][3];


                        areaList_tmp.Add(area_tmp);
                    }
                    cbFollow.ItemsSource = areaList_tmp;
                    cbFollow.ItemTemplate = cell_tmp;
                }
            }

            return true;

        }


        public bool HandleReturn1006(string szIn)
        {

            string[][] myTables_tmp = App.mp.getReturnedRows(szIn);

            foreach (string[] sRows_tmp in myTables_tmp)
            {
                string k = sRows_tmp[1] + ", " + sRows_tmp[2];

                cbName.Items.Add(k);
                if (App.mp.szLogID == sRows_tmp[0])
                {
                    cbName.SelectedItem = k;
                    cbName.IsEnabled = false;
                }
            }

            if ((myTables_tmp.Length >= 1) && (cbName.SelectedIndex == -1))
            {
                cbName.SelectedIndex = 0;
                cbName.IsEnabled = true;
            }

            return true;

        }

        public bool HandleReturn60134(string szIn)
        {

            string[][] myTables_tmp = App.mp.getReturnedRows(szIn);

            foreach (string[] sRows_tmp in myTables_tmp)
            {
                string k = sRows_tmp[1];

                cbRole.Items.Add(k);
            }

            if ((myTables_tmp.Length >= 1))
            {
                cbRole.SelectedIndex = 0;
            }


            return true;

        }

        class CustomCell : ViewCell
        {
            Label dateText, nameText, gradeText, adviceText;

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


                gradeText = new Label();
                gradeText.VerticalTextAlignment = TextAlignment.Center;
                gradeText.HorizontalTextAlignment = TextAlignment.Center;

                gradeText.SetBinding(Label.TextProperty, "Role");


                adviceText = new Label();
                adviceText.VerticalTextAlignment = TextAlignment.Center;
                adviceText.HorizontalTextAlignment = TextAlignment.Center;

                adviceText.SetBinding(Label.TextProperty, "Comments");

                Grid gridLayout = new Grid();

                gridLayout.RowDefinitions.Add(new RowDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());


                gridLayout.Children.Add(dateText, 0, 0);
                gridLayout.Children.Add(nameText, 1, 0);
                gridLayout.Children.Add(gradeText, 2, 0);
                gridLayout.Children.Add(adviceText, 3, 0);


                View = gridLayout;

            }
        }

        class AreaDisplay
        {
            public string Date { set; get; }
            public string Name { set; get; }
            public string Role { set; get; }
            public string Comments { set; get; }

        }

    }
}

/*
 * Lists the maintenance records stored for one service area and lets the user open one or start a
 * new one. The constructor builds an SQL query for the area and sends it, encrypted, through
 * App.mp.CallServerFunctionRetry, with HandleReturn as the callback. HandleReturn turns the
 * returned rows into IncidentDisplay items, and CustomCell draws each item in the list. Tapping a
 * row stores its ID and enables the View button. AddIncident appends a row to the same collection
 * without querying again.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class services : ContentPage
    {
        /// <summary>
        /// Raw rows from the last reply: column 0 is staff, 1 is DOC_ID, 2 is the maintenance date,
        /// in the order of the SELECT.
        /// </summary>
        string[][] szServicesRows;
        /// <summary>
        /// Static, so every instance shares one value, and the newest constructor call sets it.
        /// </summary>
        public static bool m_bOffline;
        /// <summary>
        /// Points at the most recently constructed page; each new instance replaces it.
        /// </summary>
        public static services m_Services;
        /// <summary>
        /// ID of the tapped row, passed to details by View_Tapped; it stays 0 until a row is
        /// tapped.
        /// </summary>
        private int m_nID;
        private string m_szArea = "";
        public services(bool bOffline, string szArea)
        {
            InitializeComponent();
            m_bOffline = bOffline;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            if (bOffline)
            {
                lblOffline.BackgroundColor = Color.Red;

            }
            else
            {
                lblOffline.BackgroundColor = Color.White;
            }
            BrandPage();

            m_Services = this;
            m_szArea = szArea;
            lblClient.Text = szArea;
            // Single quotes in the area are doubled so the name stays one SQL literal, so "Men's
            // Ward" becomes 'Men''s Ward'. Records whose DOC_ID has an archived signing row in
            // template_60137 are excluded, and the newest come first.
            string szSQL = "select SpMaintenanceReportingStaff, DOC_ID, SpMaintenanceDate from TEMPLATE_60132 where SpMaintenanceNameOfService='" + (m_szArea ?? "").Replace("'", "''") + "' and DOC_ID not in (select TEMPLATE_60132.DOC_ID from TEMPLATE_60132, template_60137 where template_60137.SpSigningRefId = TEMPLATE_60132.DOC_ID and template_60137.SpSigningArchived=1) order by SpMaintenanceDate DESC";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60132&szSQL=" + App.Encrypt(szSQL),
                false, HandleReturn, true, null, m_bOffline);
            // View stays disabled until cbIncidents_SelectionChanged has stored an ID.
            btnView.IsEnabled= false;
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnView.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        /// <summary>
        /// Draws one list row as a one-row, three-column grid: date on the left, ID in the middle,
        /// staff on the right, filled by binding to the IncidentDisplay property names.
        /// </summary>
        private class CustomCell : ViewCell
        {
            public CustomCell()
            {
                //instantiate each of our views
                var date = new Label();
                var id = new Label();
                var staff = new Label();

                //set bindings
                id.SetBinding(Label.TextProperty, "ID");
                date.SetBinding(Label.TextProperty, "Date");
                staff.SetBinding(Label.TextProperty, "Staff");


                staff.VerticalTextAlignment = TextAlignment.Center;
                id.VerticalTextAlignment = TextAlignment.Center;
                date.VerticalTextAlignment = TextAlignment.Center;

                staff.HorizontalTextAlignment = TextAlignment.Start;
                id.HorizontalTextAlignment = TextAlignment.Center;
                date.HorizontalTextAlignment = TextAlignment.End;

                Grid grid = new Grid
                {
                    RowDefinitions =
                {
                    new RowDefinition(),
                },
                    ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition(),
                    new ColumnDefinition()
                }
                };

                grid.Children.Add(date, 0, 0);
                grid.Children.Add(id, 1, 0);
                grid.Children.Add(staff, 2, 0);


                View = grid;
            }
        }
        /// <summary>
        /// Bound item for a row; its property names must match the CustomCell binding paths.
        /// </summary>
        private class IncidentDisplay
        {
            public string Staff { get; set; }
            public int ID { get; set; }
            public string Date { get; set; }
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Add_Tapped(object sender, EventArgs e)
        {
            // Passes -1 in place of the record ID that View_Tapped supplies from the selection.
            Navigation.PushAsync(new details(-1, m_bOffline, m_szArea));
        }

        private void View_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new details(m_nID, m_bOffline, m_szArea));
        }
        /// <summary>
        /// Returns true whether or not data arrived; a null reply leaves the list unchanged.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                szServicesRows = App.mp.getReturnedRows(szIn);
                ObservableCollection<IncidentDisplay> incidents = new ObservableCollection<IncidentDisplay>();
                DataTemplate cell = new DataTemplate(typeof(CustomCell));

                if (szServicesRows != null)
                {
                    for (int nCount = 0; nCount < szServicesRows.Length; nCount++)
                    {
                        IncidentDisplay incident = new IncidentDisplay();
                        incident.Staff = szServicesRows[nCount][0];

                        try
                        {
                            // A date that DateTime.Parse rejects is shown as an empty string
                            // instead of stopping the whole list from loading.
                            DateTime myDate = DateTime.Parse(szServicesRows[nCount][2]);
                            incident.Date = myDate.ToString("dd/MM/yyyy HH:mm");
                        }
                        catch
                        {
                            incident.Date = "";
                        }
                        incident.ID = App.mp.Int32Parse(szServicesRows[nCount][1]);
                        incidents.Add(incident);
                    }
                    // The list is replaced only when rows were parsed; a null row set leaves the
                    // earlier source and template in place.
                    cbServices.ItemsSource = incidents;
                    cbServices.ItemTemplate = cell;
                }
            }
            return true;
        }
        private void cbIncidents_SelectionChanged(object sender, EventArgs e)
        {
            // The handler reads e as ItemTappedEventArgs, so it relies on being wired to an
            // item-tapped event.
            var item = e as ItemTappedEventArgs;
            IncidentDisplay di = (IncidentDisplay)item.Item;
            this.m_nID = di.ID;
            btnView.IsEnabled = true;

        }
        public void AddIncident(string name,int ID,string date)
        {
            // When nothing is loaded yet, it first runs HandleReturn with an empty reply so that
            // ItemsSource can be set before the cast below.
            if (cbServices.ItemsSource == null)
                HandleReturn("");
            ObservableCollection<IncidentDisplay> incidents = (ObservableCollection<IncidentDisplay>)cbServices.ItemsSource;
            IncidentDisplay incident = new IncidentDisplay();
            incident.Staff = name;
            incident.ID = ID;
            // The date is stored as given, not reformatted the way HandleReturn formats parsed
            // dates.
            incident.Date = date;
            incidents.Add(incident);
            cbServices.ItemsSource = incidents;
        }
    }
}

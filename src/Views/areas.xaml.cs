/*
 * Shows a page of areas fetched from the server, each with a switch, and keeps the shared
 * selectedAreas list and the "Areas" app property in step with the switches. The constructor
 * brands the page, stores itself in a static field and requests "GetAreas". HandleReturn turns the
 * reply into rows, pre-selects rows whose name is already chosen and binds them to cbAreas through
 * CustomCell. Each toggle then adds or removes its area name, drops any chosen name not among the
 * returned rows and writes the joined list back.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using System.Collections.Generic;

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class areas : ContentPage
    {
        /// <summary>
        /// Rows parsed from the GetAreas reply, where column 0 of each row is the area name; set in
        /// HandleReturn and read by every cell's toggle handler through ar.
        /// </summary>
        string[][] szAreaRows;
        /// <summary>
        /// Static so that CustomCell instances, which hold no page reference, can reach the page's
        /// szAreaRows; each newly built page overwrites it.
        /// </summary>
        static areas ar;
        public areas()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            // Set before the server request so the field already points at this page by the time
            // HandleReturn binds cells that read from it.
            ar = this;
            App.mp.CallServerFunctionRetry("GetAreas", false, HandleReturn);
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }




        private void Back_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PopToRootAsync();
        }
        class CustomCell : ViewCell
        {
            Label areaText;
            Switch selectedSwitch;
            public CustomCell()
            {

                areaText = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                areaText.SetBinding(Label.TextProperty, "Name");


                selectedSwitch = new Switch();
                selectedSwitch.Toggled += cbAreas_SelectionChanged;
                selectedSwitch.SetBinding(Switch.IsToggledProperty, "Selected");



                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());


                grid.Children.Add(selectedSwitch, 1, 0);
                grid.Children.Add(areaText, 0, 0);

                View = grid;

            }

            public void cbAreas_SelectionChanged(object sender, EventArgs e)
            {

                // The cast holds because this handler is attached only to Switch.Toggled, whose
                // event args are ToggledEventArgs.
                ToggledEventArgs args = (ToggledEventArgs)e;

                bool isOn = args.Value;
                // A switched-on area is added only when it is not yet in the list, so names never
                // duplicate.
                bool bNotInList = true;
                for (int i = 0; i < App.mp.selectedAreas.Count; i++)
                {
                    string szTest = App.mp.selectedAreas[i];
                    if (szTest == areaText.Text)
                    {
                        // A name that is found while its switch is off gets removed; if the switch
                        // is on, it is left in place.
                        if (!isOn)
                        {
                            App.mp.selectedAreas.RemoveAt(i);
                        }
                        bNotInList = false;
                        break;
                    }
                }
                if (bNotInList && isOn)
                {
                    App.mp.selectedAreas.Add(areaText.Text);
                }
                // Prunes every chosen name that is not column 0 of some row from the latest reply,
                // stepping i back after a removal so the entry that shifts down isn't skipped:
                // with selectedAreas [A, X, B] and rows A and B, X is removed at i=1, i returns to
                // 0, then 1 checks B.
                for (int i = 0; i < App.mp.selectedAreas.Count; i++)
                {
                    bool bFound = false;
                    for (int j = 0; j < ar.szAreaRows.Length; j++)
                    {
                        if (App.mp.selectedAreas[i] == ar.szAreaRows[j][0])
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        App.mp.selectedAreas.RemoveAt(i);
                        i--;
                    }

                }
                // Appends ";;;" after each non-empty name, so [A, B] becomes "A;;;B;;;" with a
                // trailing separator, and null or empty names are left out.
                string szAreas = "";
                foreach (string szArea in App.mp.selectedAreas)
                {
                    if (szArea != null && szArea.Length > 0)
                    {
                        szAreas += szArea + ";;;";
                    }
                }
                
                
                // The whole "Areas" entry is rewritten on each toggle, so after pruning it mirrors
                // selectedAreas.
                Application.Current.Properties["Areas"] = szAreas;
            }


        }
        /// <summary>
        /// Bound item for one area row: Name feeds the cell label through its binding and Selected
        /// feeds the switch.
        /// </summary>
        class AreaDisplay
        {
            public string Name { get; set; }

            public bool Selected { get; set; }

        }
        /// <summary>
        /// A null reply leaves the page unchanged, and rows that parse to null replace szAreaRows
        /// without rebinding the list; true is returned in either case.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                szAreaRows = App.mp.getReturnedRows(szIn);

                List<AreaDisplay> areas = new List<AreaDisplay>();


                DataTemplate ourCellDataTemplate = new DataTemplate(typeof(CustomCell));

                if (szAreaRows != null)
                {

                    for (int i = 0; i < szAreaRows.Length; ++i)
                    {
                        AreaDisplay ad = new AreaDisplay();
                        ad.Name = szAreaRows[i][0];
                        ad.Selected = false;
                        // An area starts switched on if its name appears anywhere in the shared
                        // selectedAreas, so choices already held in App.mp show again.
                        foreach (string szVar in App.mp.selectedAreas)
                        {
                            if (szVar == szAreaRows[i][0])
                            {
                                ad.Selected = true;
                            }
                        }
                        areas.Add(ad);
                    }
                    cbAreas.ItemsSource = areas;
                    cbAreas.ItemTemplate = ourCellDataTemplate;
                }




            }
            return true;
        }
    }
}

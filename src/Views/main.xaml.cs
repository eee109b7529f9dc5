/*
 * Shows a page listing the areas in App.mp.selectedAreas, each drawn by a cell with a centred
 * label bound to its Name. The constructor stores the offline flag in a static field and marks the
 * offline label red when offline or white otherwise. It then applies the company name and colour
 * and builds the list. Tapping an entry opens a services page with that flag and the entry's name,
 * and the log-out button pops back to the root page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLCrypto;

using System.Xml.Linq; // XDocument, XElement
using System.Globalization; // CultureInfo

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class main : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance and holds the flag from the latest
        /// construction; the tap handler reads it when opening the next page.
        /// </summary>
        public static bool m_bOffline;

        public main(bool bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            if(bOffline)
            {
                lblOffline.BackgroundColor = Color.Red;
            }
            else
            {
                lblOffline.BackgroundColor = Color.White;
            }

            // Once we have the name and colour we need to apply it
            BrandPage();

            List<ClientDisplay> clients = new List<ClientDisplay>();
            DataTemplate template = new DataTemplate(typeof(CustomCell));

            // IDs follow the order of selectedAreas starting at 0, so three areas get 0, 1 and 2;
            // an empty collection leaves the list empty.
            int tag = 0;
            foreach(string szArea in App.mp.selectedAreas)
            {
                ClientDisplay client = new ClientDisplay();
                client.Name = szArea;
                client.ID = tag;
                tag = tag + 1;
                clients.Add(client);
                
            }
            

            cbClients.ItemsSource = clients;
            cbClients.ItemTemplate = template;

        }

        private class ClientDisplay
        {
            public string Name { get; set; }
            public int ID { get; set; }
        }

        private class CustomCell : ViewCell
        {
            public CustomCell()
            {
                var label = new Label {
                                          VerticalTextAlignment = TextAlignment.Center,
                                          HorizontalTextAlignment = TextAlignment.Center,
                                      };
                // Binds to the Name of the ClientDisplay the list sets as each row's
                // BindingContext.
                label.SetBinding(Label.TextProperty, "Name");


                var cellWrapper = new Grid();
                cellWrapper.RowDefinitions.Add(new RowDefinition());
                cellWrapper.ColumnDefinitions.Add(new ColumnDefinition());
                cellWrapper.Children.Add(label, 0, 0);

                View = cellWrapper;


            }
        }

        public void BrandPage()
        {
            // Set the label with the name
            lblCompany.Text = App.mp.m_szName;

            // To get the button needs to be in the correct format
            // Colour looks like this : 	"#aabbcc"
            // HEX looks like this     : (string)"#FF3B30";
            btnLogOut.BackgroundColor   = Color.FromHex(App.mp.m_szColour);

        }

        private void LogOut_Tapped(object sender, EventArgs e)
        {
            // Pop the stack back
            this.Navigation.PopToRootAsync();
        }
        private void cbClients_SelectionChanged(object sender, EventArgs e)
        {
            // e must be ItemTappedEventArgs or the cast throws InvalidCastException; its Item is
            // the ClientDisplay behind the tapped row.
            ItemTappedEventArgs item = (ItemTappedEventArgs)e;
            ClientDisplay res = (ClientDisplay)item.Item;

            // We passe the item selected back
            this.Navigation.PushAsync(new services(m_bOffline, res.Name));
        }
    }
}

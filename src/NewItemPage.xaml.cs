/*
 * Page for a new Item, bound to the page itself; Save broadcasts the Item through MessagingCenter
 * as "AddItem" and returns to the navigation root.
 */
using System;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace MaintenanceLog
{
	public partial class NewItemPage : ContentPage
	{
		public Item Item { get; set; }

		public NewItemPage ()
		{
			InitializeComponent ();

			Item = new Item
			{
				Text = "Item name",
				Description = "This is an item description."
			};

			BindingContext = this;
		}

		async void Save_Clicked (object sender, EventArgs e)
		{
			MessagingCenter.Send (this, "AddItem", Item);
			await Navigation.PopToRootAsync ();
		}
	}
}

/*
 * Detail page bound to an ItemDetailViewModel; the parameterless constructor builds a sample Item
 * for it, while the other uses the caller's view model.
 */
using System.ComponentModel;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace MaintenanceLog
{
    public partial class ItemDetailPage : ContentPage
    {
        ItemDetailViewModel viewModel;

        public ItemDetailPage()
        {
			InitializeComponent();

			var item = new Item
			{
				Text = "Item 1",
				Description = "This is an item description."
			};

			viewModel = new ItemDetailViewModel(item);
			BindingContext = viewModel;
		}

        public ItemDetailPage(ItemDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
        }
    }
}

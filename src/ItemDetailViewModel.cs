/*
 * Wraps one Item for a detail view, using its Text as Title.
 */
namespace MaintenanceLog
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }

        public ItemDetailViewModel(Item item)
        {
            Title = item.Text;
            Item = item;
        }
    }
}

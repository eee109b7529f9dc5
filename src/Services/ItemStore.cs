using System.Collections.Generic;
using System.Threading.Tasks;

namespace MaintenanceLog.Services
{
    /// <summary>
    /// Keeps the items in memory for the life of the app; every view model shares one store.
    /// </summary>
    public class ItemStore
    {
        readonly List<Item> items = new List<Item>();

        public Task<bool> AddItemAsync(Item item)
        {
            items.Add(item);
            return Task.FromResult(true);
        }

        public Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh)
        {
            return Task.FromResult<IEnumerable<Item>>(items.ToArray());
        }
    }
}

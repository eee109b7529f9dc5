/*
 * A list entry whose Id defaults to a new GUID string.
 */
using System;

namespace MaintenanceLog
{
    public class Item
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Text { get; set; }
        public string Description { get; set; }
    }
}

/*
 * Shopify inventory level: the quantity available for one inventory item at one location, with its
 * update time and GraphQL API id.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ShopifyInventoryLevel : BaseModel
    {
        public long InventoryItemId { get; set; }
        public long LocationId { get; set; }
        public long Available { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string AdminGraphqlApiId { get; set; }
    }
}

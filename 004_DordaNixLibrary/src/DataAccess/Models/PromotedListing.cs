/*
 * Links an eBay item to a promotional sale under an eBay user id.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class PromotedListing : BaseModel
    {
        public string eBayUserId { get; set; }
        public long PromotionalSaleId { get; set; }
        public string eBayItemId { get; set; }
    }
}

/*
 * An eBay user's promotional sale with its site, name, type, status and discount. The start, end
 * and discount value are nullable, so unknown values stay null instead of defaulting.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class Promotion : BaseModel
    {
        public string eBayUserId { get; set; }
        public long PromotionalSaleId { get; set; }
        public string SiteCode { get; set; }
        public string PromotionalSaleName { get; set; }
        public DateTime? PromotionalSaleStartTime { get; set; }
        public DateTime? PromotionalSaleEndTime { get; set; }
        public string PromotionalSaleType { get; set; }
        public string Status { get; set; }
        public string DiscountType { get; set; }
        public decimal? DiscountValue { get; set; }
    }
}

/*
 * Holds one inventory row for a seller and marketplace: SKU, ASIN, price, quantity and business
 * price, plus five numbered tiers, each a lower bound paired with a price. Every field is
 * nullable, and nothing here orders the tiers or ties them to QuantityPriceType.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznInventory : BaseModel
    {
        public string? SellerId { get; set; }
        public string? MarketplaceId { get; set; }
        public string? Sku { get; set; }
        public string? ASIN { get; set; }
        public decimal? Price { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? BusinessPrice { get; set; }
        public string? QuantityPriceType { get; set; }
        public decimal? QuantityLowerBound1 { get; set; }
        public decimal? QuantityPrice1 { get; set; }
        public decimal? QuantityLowerBound2 { get; set; }
        public decimal? QuantityPrice2 { get; set; }
        public decimal? QuantityLowerBound3 { get; set; }
        public decimal? QuantityPrice3 { get; set; }
        public decimal? QuantityLowerBound4 { get; set; }
        public decimal? QuantityPrice4 { get; set; }
        public decimal? QuantityLowerBound5 { get; set; }
        public decimal? QuantityPrice5 { get; set; }
    }
}

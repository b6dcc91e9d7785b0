/*
 * Holds one seller listing row as a flat set of nullable properties, so a row with missing columns
 * maps with the absent values left null. It has no behaviour of its own beyond what it inherits
 * from BaseModel.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznListing : BaseModel
    {
        public string? SellerId { get; set; }
        public string? MarketplaceId { get; set; }
        public string? ListingId { get; set; }
        public string? ItemName { get; set; }
        public string? ItemDescription { get; set; }
        public string? SellerSKU { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// Quantity and PendingQuantity are decimals, not integers, so callers must round or cast
        /// before using them as counts.
        /// </summary>
        public decimal? Quantity { get; set; }
        public DateTime? OpenDate { get; set; }
        public string? ImageURL { get; set; }
        public string? ItemIsMarketplace { get; set; }
        public string? ProductIdType { get; set; }
        public decimal? ZShopShippingFee { get; set; }
        public string? ItemNote { get; set; }
        public string? ItemCondition { get; set; }
        public string? ZShopCategory1 { get; set; }
        public string? ZShopBrowsePath { get; set; }
        public string? ZShopStoreFrontFeature { get; set; }
        /// <summary>
        /// Three ASIN slots sit side by side, and nothing here ties them together or requires any
        /// of them to be set.
        /// </summary>
        public string? ASIN1 { get; set; }
        public string? ASIN2 { get; set; }
        public string? ASIN3 { get; set; }
        public string? WillShipInternationally { get; set; }
        public string? ExpeditedShipping { get; set; }
        public string? ZShopBoldface { get; set; }
        public string? ProductId { get; set; }
        public string? BidForFeaturedPlacement { get; set; }
        public string? AddDelete { get; set; }
        public decimal? PendingQuantity { get; set; }
        public string? FulfilmentChannel { get; set; }
        public decimal? BusinessPrice { get; set; }
        public string? QuantityPriceType { get; set; }
        /// <summary>
        /// Five numbered pairs follow, each a lower bound with its price. The class does not check
        /// that the bounds rise from 1 to 5, or that a price is set when its bound is.
        /// </summary>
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
        public string? MerchantShippingGroup { get; set; }
    }
}

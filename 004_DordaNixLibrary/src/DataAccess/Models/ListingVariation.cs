/*
 * One variation of a listing with its SKU, price, quantity, product codes and pricing fields. Its
 * variation specifics are held twice: as a raw string and as a NameAndValue list parsed from that
 * string.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class ListingVariation
    {
        private string _variationSpecifics;

        public long VariationId { get; set; }
        public string SKU { get; set; }
        public decimal? StartPrice { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// Json.NET skips this string, so only the parsed list travels in JSON. Setting it rebuilds
        /// NamesAndValues through Helpers, and any edits to that list are not written back here.
        /// </summary>
        [JsonIgnore]
        public string VariationSpecifics
        {
            get
            {
                return _variationSpecifics;
            }
            set
            {
                _variationSpecifics = value;
                NamesAndValues = Helpers.CreateListOfVariationSpecifics(value);
            }
        }
        public int? QuantitySold { get; set; }
        public decimal? UnitCost { get; set; }
        public int? UnitsAvailable { get; set; }
        public string UPC { get; set; }
        public string ISBN { get; set; }
        public string EAN { get; set; }
        public decimal? MadeForOutletComparisonPrice { get; set; }
        public decimal? MinimumAdvertisedPrice { get; set; }
        public string MinimumAdvertisedPriceExposure { get; set; }
        public decimal? OriginalRetailPrice { get; set; }
        public string PricingTreatment { get; set; }
        public bool? SoldOffeBay { get; set; }
        public bool? SoldOneBay { get; set; }
        /// <summary>
        /// Unlike the other prices this one is non-nullable, so it reads 0 when never set.
        /// </summary>
        public decimal MaxRecordedPrice { get; set; }
        public string MPN { get; set; }

        public long? ShopifyVariantId { get; set; }

        /// <summary>
        /// Starts empty and is replaced each time VariationSpecifics is assigned.
        /// </summary>
        public List<NameAndValue> NamesAndValues { get; set; } = [];
    }
}

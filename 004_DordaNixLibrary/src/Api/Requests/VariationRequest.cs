using DordaNix.Library.DataAccess;

namespace DordaNix.Library.Api.Requests
{
    public class VariationRequest
    {
        public long VariationId { get; set; }
        public string SKU { get; set; }
        public decimal? StartPrice { get; set; }
        public int Quantity { get; set; }
        public List<NameAndValue> NamesAndValues { get; set; }
        public decimal? UnitCost { get; set; }
        public string UPC { get; set; }
        public string ISBN { get; set; }
        public string EAN { get; set; }
        public string MPN { get; set; }
        public decimal? OriginalRetailPrice { get; set; }
    }
}

/*
 * Plain record of a rate table with its name, country code and locality; each string starts empty
 * rather than null.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class WLRateTable : BaseModel
    {
        public string RateTableId { get; set; } = string.Empty;
        public string eBayUserId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string CountryCode { get; set; } = string.Empty;
        public string Locality { get; set; } = string.Empty;
    }
}

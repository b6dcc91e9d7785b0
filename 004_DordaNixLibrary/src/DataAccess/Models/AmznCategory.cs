/*
 * Holds one category node record for a marketplace as nullable strings; the fields ending in AsCSV
 * keep lists flattened into one string, which this class neither splits nor checks.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznCategory : BaseModel
    {
        public string? MarketplaceId { get; set; }
        public string? NodeId { get; set; }
        public string? NodeName { get; set; }
        public string? NodeStoreContextName { get; set; }
        public string? PathById { get; set; }
        public string? PathByName { get; set; }
        public string? ProductTypeDefinitions { get; set; }
        public string? ChildNodeIdsAsCSV { get; set; }
        public string? AttributesAsCSV { get; set; }
        public string? RefinementsInformationAsCSV { get; set; }
    }
}

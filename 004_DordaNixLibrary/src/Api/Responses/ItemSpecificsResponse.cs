/*
 * Lists the required and optional item specific names for one site and category, plus names usable
 * for variations.
 */
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Responses
{
    public class ItemSpecificsResponse
    {
        public string? SiteId { get; set; }
        public string? CategoryId { get; set; }
        public List<eBayItemSpecificName> RequiredItemSpecificNames { get; set; } = [];
        public List<eBayItemSpecificName> OptionalItemSpecificNames { get;set; } = [];
        public List<string> AvailableVariationNames { get; set; } = [];
    }
}

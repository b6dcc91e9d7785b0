/*
 * Holds settings for one eBay site: latest category, mapping and feature version strings, reserve
 * price rules, category count and last update time.
 */
namespace DordaNix.Library.DataAccess.Models;

//data related to a eBay site
public class eBaySiteProperty : BaseModel
{
    public string? SiteId { get; set; }

    public string? LatestCategoryVersion { get; set; }

    public string? LatestCategoryMappingsVersion { get; set; }

    public string? LatestCategoryFeaturesVersion { get; set; }

    /// <summary>
    /// Non-nullable, so an unset minimum reads as 0, unlike the nullable reserve flags.
    /// </summary>
    public decimal MinimumReservePrice { get; set; }

    public bool? ReduceReserveAllowed { get; set; }

    public bool? ReservePriceAllowed { get; set; }

    public string? AttributeSystemVersion { get; set; }

    public int CategoryCount { get; set; }

    public DateTime? LastUpdatedOn { get; set; }
}

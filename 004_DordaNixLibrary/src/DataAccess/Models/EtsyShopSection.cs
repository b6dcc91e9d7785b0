namespace DordaNix.Library.DataAccess.Models;

/// <summary>
/// Names use an upper first letter and underscores, which shapes their JSON names.
/// </summary>
public class EtsyShopSection : BaseModel // used only by WL api to Create/Update Etsy Listings
{
    public long Shop_section_id { get; set; }
    public long Shop_id { get; set; }
    public string? Title { get; set; }
    public long? Rank { get; set; }
    public long? User_id { get; set; }
    public long? Active_listing_count { get; set; }
}

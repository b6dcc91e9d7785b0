/*
 * Holds one Etsy property with its optional scale, keeping value_ids and values as single strings,
 * not lists.
 */
namespace DordaNix.Library.DataAccess.Models;

public class EtsyPropertyValue : BaseModel
{
    public long property_id { get; set; }
    public string? property_name { get; set; }
    public long? scale_id { get; set; }
    public string? scale_name { get; set; }
    public string? value_ids { get; set; }
    public string? values { get; set; }
}

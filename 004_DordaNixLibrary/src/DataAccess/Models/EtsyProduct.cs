namespace DordaNix.Library.DataAccess.Models;

public class EtsyProduct : BaseModel
{
    public long product_id { get; set; } // Represents the unique identifier for the product
    public long listing_id { get; set; } // Represents the unique identifier for the listing
    public string? sku { get; set; } // Represents the stock keeping unit of the product
    /// <summary>
    /// property_ids is a single string, not a list.
    /// </summary>
    public string? property_ids { get; set; } // Represents the list of property IDs associated with the product
    public bool? is_deleted { get; set; } // Represents the deletion status of the product
}

namespace DordaNix.Library.DataAccess.Models;

public class EtsyListing : BaseModel
{
    public long listing_id { get; set; } // Represents the unique identifier for the listing
    public string? state { get; set; } // Represents the state of the listing (e.g., active, inactive)
    public long? user_id { get; set; } // Represents the user ID associated with the listing
    public long? category_id { get; set; } // Represents the category ID of the listing
    public string? title { get; set; } // Represents the title of the listing
    public string? description { get; set; } // Represents the description of the listing
    /// <summary>
    /// The *_tsz fields are doubles, not DateTime, and are stored unconverted.
    /// </summary>
    public double? creation_tsz { get; set; } // Represents the creation timestamp of the listing
    public double? ending_tsz { get; set; } // Represents the ending timestamp of the listing
    public double? original_creation_tsz { get; set; } // Represents the original creation timestamp of the listing
    public double? last_modified_tsz { get; set; } // Represents the last modified timestamp of the listing
    /// <summary>
    /// Price is stored as text, so it must be parsed before any arithmetic.
    /// </summary>
    public string? price { get; set; } // Represents the price of the listing
    public string? currency_code { get; set; } // Represents the currency code of the listing
    public long? quantity { get; set; } // Represents the quantity of items in the listing
    /// <summary>
    /// tags, materials and the path fields are single strings, not lists.
    /// </summary>
    public string? tags { get; set; } // Represents the tags associated with the listing
    public string? category_path { get; set; } // Represents the category path of the listing
    public string? category_path_ids { get; set; } // Represents the category path IDs of the listing
    public long? taxonomy_id { get; set; } // Represents the taxonomy ID of the listing
    public long? suggested_taxonomy_id { get; set; } // Represents the suggested taxonomy ID of the listing
    public string? taxonomy_path { get; set; } // Represents the taxonomy path of the listing
    public string? materials { get; set; } // Represents the materials used in the listing
    public long? shop_section_id { get; set; } // Represents the shop section ID of the listing
    public double? state_tsz { get; set; } // Represents the state timestamp of the listing
    public string? url { get; set; } // Represents the URL of the listing
    public long? views { get; set; } // Represents the number of views of the listing
    public long? num_favorers { get; set; } // Represents the number of users who favored the listing
    public long? shipping_template_id { get; set; } // Represents the shipping template ID of the listing
    public long? processing_min { get; set; } // Represents the minimum processing time of the listing
    public long? processing_max { get; set; } // Represents the maximum processing time of the listing
    public string? who_made { get; set; } // Represents the maker of the listing
    public bool? is_supply { get; set; } // Represents whether the listing is supply
    public string? when_made { get; set; } // Represents the time when the listing was made
    /// <summary>
    /// Weight and dimensions are whole numbers; read them with their unit fields.
    /// </summary>
    public long? item_weight { get; set; } // Represents the weight of the item in the listing
    public string? item_weight_units { get; set; } // Represents the units of measurement for the item weight
    public long? item_length { get; set; } // Represents the length of the item in the listing
    public long? item_width { get; set; } // Represents the width of the item in the listing
    public long? item_height { get; set; } // Represents the height of the item in the listing
    public string? item_dimensions_unit { get; set; } // Represents the units of measurement for the item dimensions
    public bool? is_private { get; set; } // Represents whether the listing is private
    public string? recipient { get; set; } // Represents the recipient of the listing
    public string? occasion { get; set; } // Represents the occasion the listing is for
    public string? style { get; set; } // Represents the style of the listing
    public bool? non_taxable { get; set; } // Represents whether the listing is non-taxable
    public bool? is_customizable { get; set; } // Represents whether the listing is customizable
    public bool? is_digital { get; set; } // Represents whether the listing is a digital product
    public string? file_data { get; set; } // Represents the file data of the listing
    public bool? can_write_inventory { get; set; } // Represents whether the listing can write inventory
    public bool? has_variations { get; set; } // Represents whether the listing has variations
    public bool? should_auto_renew { get; set; } // Represents whether the listing should auto-renew
    public string? language { get; set; } // Represents the language of the listing
    /// <summary>
    /// The only property here in PascalCase, so its JSON name differs in style from the rest.
    /// </summary>
    public long? PaymentTemplateId { get; set; } // Represents the payment template ID of the listing
}

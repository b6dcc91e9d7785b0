namespace DordaNix.Library.DataAccess.Models;

public class EtsyListingImage : BaseModel
{
    public long listing_image_id { get; set; } // Represents the unique identifier for the listing image
    /// <summary>
    /// The colour fields are values reported for the image and stored as given.
    /// </summary>
    public string? hex_code { get; set; } // Represents the hexadecimal color code of the image
    public int? red { get; set; } // Represents the red color component of the image
    public int? green { get; set; } // Represents the green color component of the image
    public int? blue { get; set; } // Represents the blue color component of the image
    public int? hue { get; set; } // Represents the hue of the image
    public int? saturation { get; set; } // Represents the saturation of the image
    public int? brightness { get; set; } // Represents the brightness of the image
    public bool? is_black_and_white { get; set; } // Indicates if the image is black and white
    public double? creation_tsz { get; set; } // Represents the timestamp of when the image was created
    public long? listing_id { get; set; } // Represents the unique identifier of the listing associated with the image
    /// <summary>
    /// rank is nullable, so ordering must handle a missing rank.
    /// </summary>
    public int? rank { get; set; } // Represents the rank of the image
    public string? url_75x75 { get; set; } // Represents the URL of the image in 75x75 resolution
    public string? url_170x135 { get; set; } // Represents the URL of the image in 170x135 resolution
    public string? url_570xN { get; set; } // Represents the URL of the image in 570xN resolution
    public string? url_fullxfull { get; set; } // Represents the URL of the image in its full resolution
    public int? full_height { get; set; } // Represents the height of the full resolution image
    public int? full_width { get; set; } // Represents the width of the full resolution image
}

namespace DordaNix.Library.DataAccess.Models;

public class EtsyShippingTemplate : BaseModel
{
    public long shipping_template_id { get; set; } // Represents the unique identifier for the shipping template
    public string? title { get; set; } // Represents the title of the shipping template
    public long? user_id { get; set; } // Represents the user ID associated with the shipping template
    /// <summary>
    /// Processing days are kept as a min and max pair.
    /// </summary>
    public long? min_processing_days { get; set; } // Represents the minimum number of processing days for the shipping template
    public long? max_processing_days { get; set; } // Represents the maximum number of processing days for the shipping template
    public string? processing_days_display_label { get; set; } // Represents the display label for the processing days
    public long? origin_country_id { get; set; } // Represents the origin country ID for the shipping template
}

namespace DordaNix.Library.DataAccess.Models;

/// <summary>
/// Represents an invoice template in the DordaNix application.
/// </summary>
public class InvoiceTemplate : BaseModel
{
    public long TemplateId { get; set; } // Represents the unique identifier for the invoice template
    public string? Title { get; set; } // Represents the title of the invoice template
    public string? HTMLContent { get; set; } // Represents the HTML content of the invoice template
    public bool IsSystem { get; set; } // Represents whether the invoice template is a system template
    /// <summary>
    /// Nothing here keeps only one template marked default.
    /// </summary>
    public bool IsDefault { get; set; } // Represents whether the invoice template is the default template
    public DateTime DateCreated { get; set; } // Represents the date when the invoice template was created
}

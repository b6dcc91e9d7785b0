namespace DordaNix.Library.DataAccess.Models;

public class FolderCount : BaseModel
{
    public string? SiteCode { get; set; } // The site code associated with the folder count

    public string? eBayUserId { get; set; } // The eBay user ID associated with the folder count

    public string? FolderType { get; set; } // The type of folder (eg LiveListings)

    public long FolderId { get; set; } // The unique identifier of the folder

    public bool IsSystem { get; set; } // Indicates whether the folder is a system folder

    /// <summary>
    /// long, so large folders do not overflow int.
    /// </summary>
    public long Count { get; set; } // The number of items in the folder associated with the folder count

    /// <summary>
    /// Not nullable, so an unset value is DateTime.MinValue.
    /// </summary>
    public DateTime UpdatedAt { get; set; } // The date and time when the folder count was last updated
}

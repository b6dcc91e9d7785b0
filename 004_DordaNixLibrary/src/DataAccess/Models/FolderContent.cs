namespace DordaNix.Library.DataAccess.Models;

public class FolderContent : BaseModel
{
    public long FolderId { get; set; }
    public string? ContentId { get; set; }

    /// <summary>
    /// Represents the type of content associated with the FolderContent model.
    /// LN-L stands for eBay Listing-Live; REN-O stands for eBay ReceivableEntry-Order.
    /// </summary>
    public string? ContentType { get; set; }
}

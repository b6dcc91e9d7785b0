namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// A document that belongs to one eBay seller account.
    /// </summary>
    public class TypedObject : BaseModel
    {
        public string eBayUserId { get; set; } = string.Empty;
    }
}

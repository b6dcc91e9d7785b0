/*
 * An eBay user's store category with a nullable Order and ParentCategoryId; the name and user id
 * default to empty strings.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class StoreCategory : BaseModel
    {
        public long CategoryId { get; set; }
        public string eBayUserId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int? Order { get; set; }
        public long? ParentCategoryId { get; set; }
    }
}

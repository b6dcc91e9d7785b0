/*
 * Describes one store category and its nested subcategories, forming a tree also linked through
 * ParentCategoryId.
 */
namespace DordaNix.Library.Api.Responses
{
    public class eBayStoreCategoryResponse
    {
        public long CategoryId { get; set; }
        public string? Name { get; set; }
        public int? Order { get; set; }
        public long? ParentCategoryId { get; set; }

        public List<eBayStoreCategoryResponse> SubCategories { get; set; } = [];
    }
}

/*
 * Joins a listing template to a rule by their two identifiers.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingTemplateRule : BaseModel
    {
        public long ListingTemplateId { get; set; }
        public long RuleId { get; set; }
    }
}

/*
 * Plain name and value item specific of a listing template, with its source and a variations flag.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingTemplateItemSpecific
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Source { get; set; }
        public bool IsUsedByVariations { get; set; }
    }
}

/*
 * Name, value and source strings for one item specific, plus a flag for use by variations.
 */
namespace DordaNix.Library.DataAccess.Models
{
  public class ListingItemSpecific
  {
    public string Name { get; set; }
    public string Value { get; set; }
    public string Source { get; set; }
    public bool IsUsedByVariations {  get; set; }
  }
}

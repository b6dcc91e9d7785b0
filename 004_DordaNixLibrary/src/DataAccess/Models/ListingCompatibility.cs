/*
 * Links a compatibility entry to a listing or template, with setters that keep the template
 * linkage and the parsed values in step.
 */
using System.Collections.Generic;

namespace DordaNix.Library.DataAccess.Models
{
  public class ListingCompatibility : BaseModel
  {
    private long _listingId;
    private long _listingTemplateId;
    public bool IsTemplate { get; set; }
    public long CompatibilityId { get; set; }
    public long ListingId
    {
      get => _listingId;
      set
      {
        _listingId = value;
      }
    }
    /// <summary>
    /// Setting this also sets ListingId to the same value and IsTemplate to true, so 42 gives
    /// ListingId 42. Setting ListingId alone changes neither of the other two.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public long ListingTemplateId
    {
      get => _listingTemplateId;
      set
      {
        _listingTemplateId = value;
        ListingId = value;
        IsTemplate = true;
      }
    }
    private string _compatibilityNamesAndValues;
    /// <summary>
    /// Assigning this rebuilds CompatibilityValues through Helpers.CreateListOfCompatibilityValues,
    /// replacing the previous list.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string CompatibilityNamesAndValues
    {
      get => _compatibilityNamesAndValues;
      set
      {
        _compatibilityNamesAndValues = value;
        CompatibilityValues = Helpers.CreateListOfCompatibilityValues(value);
      }
    }
    public string CompatibilityNotes {  get; set; }
    public List<NameAndValue> CompatibilityValues { get; set; } = new List<NameAndValue> { };
  }
}

using System;

namespace DordaNix.Library.DataAccess.Models
{
  /// <summary>
  ///  The exact same concept as AutoRelistRule but this links the rule to a listing instead because the listing
  ///  has it's own execution time (like tweets).
  /// </summary>
  public class ListingRule : BaseModel
  {
    /// <summary>
    /// One row per listing and rule, each with its own ExecutionTime. eBayItemId stays unset until
    /// creation.
    /// </summary>
    public long ListingId { get; set; }
    public long RuleId { get; set; } //For auto-relist rules
    public DateTime? ExecutionTime { get; set; }
    public string eBayItemId { get; set; } //populated after the listing is created in eBay
    public string ExecutionStatus { get; set; }
  }
}

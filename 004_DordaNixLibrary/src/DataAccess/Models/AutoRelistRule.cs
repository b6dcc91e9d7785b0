/*
 * Settings for one relist rule, derived from BaseModel: flags, an optional price percentage, and
 * optional hour and minute values that stay null when unset.
 */
using System;

namespace DordaNix.Library.DataAccess.Models
{
  public class AutoRelistRule : BaseModel
  {
    public long RuleId { get; set; }
    public string RuleName { get; set; } = string.Empty;
    public bool ExecuteOnlyIfUnsold { get; set; }
    public bool OriginalQuantity { get; set; }
    public bool OriginalPrice { get; set; }
    public decimal? NewPricePercentage { get; set; }
    public bool Immediately { get; set; }
    public int? Hours { get; set; }
    public int? Minutes { get; set; }
    public bool WillBorrow { get; set; }
    public bool IsDisabled { get; set; }
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// Newtonsoft.Json skips MaxPrice and MinPrice in both directions, so JSON never carries them.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public decimal MaxPrice { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public decimal MinPrice { get; set; }
  }
}

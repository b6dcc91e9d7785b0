namespace DordaNix.Library.DataAccess.Models;

using Newtonsoft.Json;
using DordaNix.Library.DataAccess.Models.Shared;


/// <summary>
/// Represents a folder in the inventory system.
/// </summary>
public class Folder : BaseModel
{
    public long FolderId { get; set; }
    public long? ParentFolderId { get; set; }
    public string FolderType { get; set; } = string.Empty;
    public bool IsSystem { get; set; }
    public bool IsRuleBased { get; set; }
    public string Title { get; set; } = string.Empty;
    [JsonIgnoreAttribute]
    public int DisplayOrder { get; set; }
    /// <summary>
    /// The SQL fields are not serialized and never leave the server as JSON.
    /// </summary>
    [JsonIgnoreAttribute]
    public string? SQLStatement { get; set; }
    [JsonIgnoreAttribute]
    public string? CountSQLStatement { get; set; } //instanceof(string) query template holding the SQL query to count the # of listings in the folder
    public DateTime DateCreated { get; set; }
    [JsonIgnoreAttribute]
    public long? BTFolderId { get; set; } //unique number allocated by eBay to this folders
    /// <summary>
    /// Starts empty, never null, so callers can add without a check.
    /// </summary>
    public List<Folder> SubFolders { get; set; } = new List<Folder>();
    public string? FolderGroup { get; set; }
    public bool HideFolderIfCountIsZero { get; set; }
    /// <summary>
    /// Used together with AllRuleConditionsMustBeTrue, which picks all versus any.
    /// </summary>
    public RuleCondition[]? RuleConditions { get; set; }
    public bool AllRuleConditionsMustBeTrue { get; set; }
    public bool SearchWithinFolder { get; set; }
}

/*
 * Describes the folder tree shown to a user, split into user-managed, rule-based and system
 * folders. Each folder kind derives from BaseFolderData, and its constructor fixes IsSystem and
 * IsRuleBased to mark which kind it is. Each kind nests children of its own type through
 * SubFolders. FoldersViewResponse groups the three top-level lists.
 */
using Newtonsoft.Json;
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Responses
{
    public class BaseFolderData
    {
        public long FolderId { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// A negative folder id marks a folder as disabled; zero still counts as enabled.
        /// </summary>
        public bool IsEnabled => FolderId >= 0;
        /// <summary>
        /// Count is text and reads "???" until a real count is assigned.
        /// </summary>
        public string Count { get; set; } = "???";
        public bool Expanded { get; set; } = true;

        public string? FolderType { get; set; }
        public long? ParentFolderId { get; set; }
        public string? FolderGroup { get; set; }
        public bool IsSystem { get; set; }
        public bool IsRuleBased { get; set; }

        public bool HideFolderIfCountIsZero {  get; set; }

        public bool IsSelected { get; set; }
    }

    public class UserManagedFolderData : BaseFolderData
    {
        public UserManagedFolderData()
        {
            IsSystem = false;
            IsRuleBased = false;
        }
        /// <summary>
        /// HasSubFolders also returns false when SubFolders has been set to null.
        /// </summary>
        public bool HasSubFolders => SubFolders != null && SubFolders.Count > 0;
        public List<UserManagedFolderData> SubFolders { get; set; } = [];
    }

    public class RuleBasedFolderData : BaseFolderData
    {
        public RuleBasedFolderData()
        {
            IsSystem = false;
            IsRuleBased = true;
        }
        public bool HasSubFolders => SubFolders != null && SubFolders.Count > 0;
        public bool AllRuleConditionsMustBeTrue { get; set; }
        public bool SearchWithinFolder { get; set; } = false;
        public List<RuleBasedFolderData> SubFolders { get; set; } = [];
        public List<RuleCondition> Conditions { get; set; } = [];
        public List<string> ListOfSearchSqls { get; set; } = [];
    }

    public class SystemFolderData : BaseFolderData
    {
        public SystemFolderData()
        {
            IsSystem = true;
            IsRuleBased = false;
        }

        public bool HasSubFolders => SubFolders != null && SubFolders.Count > 0;

        /// <summary>
        /// Order = 1 places SubFolders after the properties that have no explicit order in
        /// Newtonsoft output.
        /// </summary>
        [JsonProperty(Order = 1)]
        public List<SystemFolderData> SubFolders { get; set; } = [];
    }

    public class FoldersViewResponse
    {
        public List<UserManagedFolderData> UserManagedFolders { get; set; } = [];
        public List<RuleBasedFolderData> RuleBasedFolders { get; set; } = [];
        public List<SystemFolderData> SystemFolders { get; set; } = [];
    }
}

using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Requests
{
    public class EditFolderRequest
    {
        public bool AllRuleConditionsMustBeTrue { get; set; }
        public bool MakeTopLevel { get; set; }
        public long? ParentFolderId { get; set; }
        public RuleCondition[] RuleConditions { get; set; }
        public string Title { get; set; }
        public bool SearchWithinFolder { get; set; }
    }
}

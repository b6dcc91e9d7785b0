using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Requests
{
    public class AddFolderRequest
    {
        public bool AllRuleConditionsMustBeTrue { get; set; }
        public bool IsRuleBased { get; set; }
        public long? ParentFolderId { get; set; }
        public RuleCondition[] RuleConditions { get; set; }
        public string Title { get; set; }
        public ViewTypeEnum ViewType { get; set; }
        public bool SearchWithinFolder { get; set; }
    }
}

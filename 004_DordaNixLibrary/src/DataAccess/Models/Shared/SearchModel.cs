namespace DordaNix.Library.DataAccess.Models.Shared
{
    public class SearchModel
    {
        public bool IsSingleSearch { get; set; }
        public bool MustSatisfyAllConditions { get; set; }
        public List<RuleCondition> SearchConditions { get; set; }
        public bool SearchWithinFolder { get; set; }
    }
}

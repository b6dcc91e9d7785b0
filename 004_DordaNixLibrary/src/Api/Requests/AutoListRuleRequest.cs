namespace DordaNix.Library.Api.Requests
{
    public class AutoListRuleRequest
    {
        public DateTime? EndTime { get; set; }
        public long ExecutionIntervalInDays { get; set; }
        public bool IsDisabled { get; set; }
        public string RuleName { get; set; }
        public DateTime StartTime { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class GetActivityLogsRequest
    {
        public string ActivityType { get; set; }
        public string ContinuationOrLastWatermark { get; set; }
        public string ContinuationToken { get; set; }
        public DateTime? From { get; set; }
        public bool IgnoreQueryString { get; set; }
        public int MaxItemsToFetch { get; set; }
        public bool? OnlyCompleted { get; set; }
        public bool SortAscending { get; set; }
        public string SortColumn { get; set; }
        public DateTime? To { get; set; }
    }
}

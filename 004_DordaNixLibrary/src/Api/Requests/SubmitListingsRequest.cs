namespace DordaNix.Library.Api.Requests
{
    public class SubmitListingsRequest
    {
        public long? IncrementScheduleDateTimeInSecs { get; set; }
        public bool IsTemplate { get; set; }
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
        public DateTime? ScheduleDateTimeUTC { get; set; }
        public bool ScheduleOnWL { get; set; }
    }
}

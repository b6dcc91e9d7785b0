namespace DordaNix.Library.Api.Requests
{
    public class EndListingsRequest
    {
        public string EndReason { get; set; }
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class TweetListingsRequest
    {
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

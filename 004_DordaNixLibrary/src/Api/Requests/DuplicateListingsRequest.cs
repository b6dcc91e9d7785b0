namespace DordaNix.Library.Api.Requests
{
    public class DuplicateListingsRequest
    {
        public int? DuplicationCount { get; set; }
        public bool IsTemplate { get; set; }
        public bool IsUserInitiated { get; set; }
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

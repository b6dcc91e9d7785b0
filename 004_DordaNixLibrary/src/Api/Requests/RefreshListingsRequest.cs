namespace DordaNix.Library.Api.Requests
{
    public class RefreshListingsRequest
    {
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
        public bool UnconditionalRefresh { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class ArchiveOrdersRequest
    {
        public bool IsArchived { get; set; }
        public List<string> OrderIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class ImportListingsRequest
    {
        public string eBayUserId { get; set; }
        public DateTime? EndDateFrom { get; set; }
        public DateTime? EndDateTo { get; set; }
        public bool ImportEndedListingsAlso { get; set; }
        public bool IsUserInitiated { get; set; }
        public DateTime? StartDateFrom { get; set; }
        public DateTime? StartDateTo { get; set; }
    }
}

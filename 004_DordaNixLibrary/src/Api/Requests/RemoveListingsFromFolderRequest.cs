namespace DordaNix.Library.Api.Requests
{
    public class RemoveListingsFromFolderRequest
    {
        public long FolderId { get; set; }
        public bool IsTemplate { get; set; }
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class FindProductsRequest
    {
        public string eBaySiteId { get; set; }
        public string eBayUserId { get; set; }
        public int pageNumber { get; set; }
        public string productIDType { get; set; }
        public string queryKeywords { get; set; }
        public string RunTimeEnvironment { get; set; }
    }
}

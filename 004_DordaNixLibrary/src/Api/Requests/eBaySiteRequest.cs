namespace DordaNix.Library.Api.Requests
{
    public class eBaySiteRequest
    {
        public List<string> Sites { get; set; }
    }
}

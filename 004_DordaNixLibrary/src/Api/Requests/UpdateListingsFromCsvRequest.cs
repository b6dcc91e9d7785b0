namespace DordaNix.Library.Api.Requests
{
    public class UpdateListingsFromCsvRequest
    {
        public bool IsTemplate { get; set; }
        public List<string> Urls { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class CreateListingsFromCsvRequest
    {
        public bool IsTemplate { get; set; }
        public List<string> Urls { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class GenerateInvoicesRequest
    {
        public List<string> OrderIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

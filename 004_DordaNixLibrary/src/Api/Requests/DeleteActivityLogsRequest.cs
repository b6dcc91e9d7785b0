namespace DordaNix.Library.Api.Requests
{
    public class DeleteActivityLogsRequest
    {
        public string[] ActivityIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class ExportTransactionsRequest
    {
        public DateTime EndDate { get; set; }
        public DateTime StartDate { get; set; }
    }
}

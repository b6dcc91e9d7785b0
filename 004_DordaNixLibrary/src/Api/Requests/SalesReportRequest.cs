namespace DordaNix.Library.Api.Requests
{
    public class SalesReportRequest
    {
        public DateTime? EndDate { get; set; }
        public bool? OnlyPaidConsignors { get; set; }
        public string SelectedAccount { get; set; }
        public long? SelectedConsignorId { get; set; }
        public DateTime? StartDate { get; set; }
        public string ConsignorPaidStatus { get; set; }
    }
}

namespace DordaNix.Library.DataAccess.Models
{
    public class SalesReport
    {
        public List<SalesReportLineItem> SalesReportLineItems { get; set; } = new List<SalesReportLineItem>();
        public List<SaleReportSummaryByCurrency> SummaryByCurrency { get; set; } = new List<SaleReportSummaryByCurrency>();
        public List<SaleReportSummaryByRegion> SummaryByRegion { get; set; } = new List<SaleReportSummaryByRegion>();
        public string SelectedAccount { get; set; }
        public long? SelectedConsignorId { get; set; }
    }
}

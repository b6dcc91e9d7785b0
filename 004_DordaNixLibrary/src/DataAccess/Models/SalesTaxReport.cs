namespace DordaNix.Library.DataAccess.Models
{
    public class SalesTaxReport
    {
        public List<SalesTaxReportLineItem> SalesTaxReportLineItems { get; set; } = new List<SalesTaxReportLineItem>();
        public List<SaleTaxReportSummaryByCurrency> SummaryByCurrency { get; set; } = new List<SaleTaxReportSummaryByCurrency>();
    }
}

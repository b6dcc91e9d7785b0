namespace DordaNix.Library.DataAccess.Models
{
    public class SaleTaxReportSummaryByCurrency
    {
        public string Currency { get; set; }
        public decimal SaleAmount { get; set; }
        public decimal SalesTaxAmount { get; set; }
    }
}

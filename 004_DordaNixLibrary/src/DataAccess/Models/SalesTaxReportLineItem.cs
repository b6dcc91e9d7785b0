namespace DordaNix.Library.DataAccess.Models
{
    public class SalesTaxReportLineItem
    {
        public string Currency { get; set; }
        public DateTime Date { get; set; }
        public string ItemId { get; set; }
        public string ItemTitle { get; set; }
        public decimal SaleAmount { get; set; }
        public decimal SalesTaxAmount { get; set; }
        public string TransactionId { get; set; }
    }
}

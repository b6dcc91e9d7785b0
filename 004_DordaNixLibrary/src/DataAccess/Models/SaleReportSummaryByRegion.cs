namespace DordaNix.Library.DataAccess.Models
{
    public class SaleReportSummaryByRegion
    {
        public decimal AmountPayableToConsignor { get; set; }
        public decimal CMP_AdjustmentAmount { get; set; }
        public decimal CMP_FinalValueFee { get; set; }
        public decimal CMP_HandlingCostToSeller { get; set; }
        public decimal CMP_PayPalFees { get; set; }
        public decimal CMP_SalesTaxAmount { get; set; }
        public decimal CMP_ShippingCostToSeller { get; set; }
        public decimal CMP_ShippingServiceCost { get; set; }
        public decimal CMP_TotaleBayFees { get; set; }
        public decimal ConsignorCommission { get; set; }
        public string CountryName { get; set; }
        public string currency { get; set; }
        public decimal ItemCost { get; set; }
        public decimal NetReceipt { get; set; }
        public decimal OrderSubTotal { get; set; }
        public int Quantity { get; set; }
        public string StateOrProvince { get; set; }
        public decimal TotalIn { get; set; }
        public decimal TotalOut { get; set; }
    }
}

using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
    public class SalesReportLineItem : BaseModel
    {
        public decimal AdditionalAmountToChargeForPercentBasedSlabRate { get; set; }
        public decimal AmountPayableToConsignor { get; set; }
        public decimal? AmountToChargeForEachListing { get; set; }
        public string BuyerEmailAddress { get; set; }
        public string CheckoutStatus_Status { get; set; }
        public string CityName { get; set; }
        public decimal CMP_AdjustmentAmount { get; set; }
        public decimal CMP_FinalValueFee { get; set; }
        public decimal CMP_HandlingCostToSeller { get; set; }
        public decimal CMP_PayPalFees { get; set; }
        public decimal CMP_SalesTaxAmount { get; set; }
        public decimal CMP_ShippingCostToSeller { get; set; }
        public decimal CMP_ShippingServiceCost { get; set; }
        public decimal CMP_TotaleBayFees { get; set; }
        public decimal ConsignorCommission { get; set; }
        public long? ConsignorId { get; set; }
        public string ConsignorName { get; set; }
        public long? ConsignorPolicyId { get; set; }
        public string CountryName { get; set; }
        public string Currency { get; set; }
        public bool? IsConsignorPaid { get; set; }
        public bool IsConsignorSale { get; set; }
        public decimal ItemCost { get; set; }
        public string ItemId { get; set; }
        public string ItemTitle { get; set; }
        public string ListingSiteId { get; set; }
        public string Name { get; set; }
        public int NumTimesListed { get; set; }
        public string OrderId { get; set; }
        public string OrderLineItemId { get; set; }
        public decimal OrderSubTotal { get; set; }
        public decimal PercentOrAmount { get; set; }
        public string Phone { get; set; }
        public string PolicyName { get; set; }
        public PolicyTypeEnum PolicyType { get; set; }
        public string PostalCode { get; set; }
        public int Quantity { get; set; }
        public decimal? SaleAmountUsedForCalculatingCommission { get; set; }
        public DateTime SaleDate { get; set; }
        public string SellerEmailAddress { get; set; }
        public string SellerUserId { get; set; }
        public string SKU { get; set; }
        public string StateOrProvince { get; set; }
        public string Street { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        /// <summary>
        /// Receipts: the sale, the buyer-paid shipping, the sales tax and any adjustment.
        /// </summary>
        public decimal TotalIn => OrderSubTotal + CMP_ShippingServiceCost + CMP_SalesTaxAmount + CMP_AdjustmentAmount;
        public decimal TotalInExcludingTaxes => TotalIn - CMP_SalesTaxAmount;
        /// <summary>
        /// Expenses: eBay fees (the final value fee is part of them), PayPal fees, handling and
        /// shipping spent by the seller, and the item cost.
        /// </summary>
        public decimal TotalOut => CMP_TotaleBayFees + CMP_PayPalFees + CMP_HandlingCostToSeller + CMP_ShippingCostToSeller + ItemCost;
        public decimal NetReceipt => TotalIn - TotalOut;
        public string TransactionId { get; set; }
    }
}

/*
 * Holds one order line as flat nullable properties. Grouped values are spread over columns whose
 * names join the group and its member with an underscore, such as ItemPrice_CurrencyCode. Each
 * charge, tax, discount and fee appears as a triple of currency code, amount as text and amount as
 * decimal, and the class does not keep the text and decimal forms in agreement. A final block
 * links the line to a consignor and a policy and records the amount owed.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznOrderItem : BaseModel
    {
        #region Properties
        public string? AmazonOrderId { get; set; }
        public string? AmznOrderItemId { get; set; }
        public string? ASIN { get; set; }
        public string? SellerSKU { get; set; }
        public string? BuyerCustomizedInfo_CustomizedURL { get; set; }
        public string? Title { get; set; }
        public int? QuantityOrdered { get; set; }
        public int? QuantityShipped { get; set; }
        public int? PointsGranted_PointsNumber { get; set; }
        public string? PointsGranted_PointsMonetaryValue_CurrencyCode { get; set; }
        public string? PointsGranted_PointsMonetaryValue_AmountAsString { get; set; }
        public decimal? PointsGranted_PointsMonetaryValue_Amount { get; set; }
        /// <summary>
        /// For a price of 12.50, a filled triple holds the currency code, the text form and 12.50
        /// as a decimal. Each of the three can be null on its own, so totals must allow for a
        /// missing Amount.
        /// </summary>
        public string? ItemPrice_CurrencyCode { get; set; }
        public string? ItemPrice_AmountAsString { get; set; }
        public decimal? ItemPrice_Amount { get; set; }
        public string? ShippingPrice_CurrencyCode { get; set; }
        public string? ShippingPrice_AmountAsString { get; set; }
        public decimal? ShippingPrice_Amount { get; set; }
        public string? GiftWrapPrice_CurrencyCode { get; set; }
        public string? GiftWrapPrice_AmountAsString { get; set; }
        public decimal? GiftWrapPrice_Amount { get; set; }
        public string? ItemTax_CurrencyCode { get; set; }
        public string? ItemTax_AmountAsString { get; set; }
        public decimal? ItemTax_Amount { get; set; }
        public string? ShippingTax_CurrencyCode { get; set; }
        public string? ShippingTax_AmountAsString { get; set; }
        public decimal? ShippingTax_Amount { get; set; }
        public string? GiftWrapTax_CurrencyCode { get; set; }
        public string? GiftWrapTax_AmountAsString { get; set; }
        public decimal? GiftWrapTax_Amount { get; set; }
        public string? ShippingDiscount_CurrencyCode { get; set; }
        public string? ShippingDiscount_AmountAsString { get; set; }
        public decimal? ShippingDiscount_Amount { get; set; }
        public string? PromotionDiscount_CurrencyCode { get; set; }
        public string? PromotionDiscount_AmountAsString { get; set; }
        public decimal? PromotionDiscount_Amount { get; set; }
        /// <summary>
        /// Promotion ids are held as one string rather than a list, so any splitting is done by
        /// callers.
        /// </summary>
        public string? PromotionIdsAsCSV { get; set; }
        public string? CODFee_CurrencyCode { get; set; }
        public string? CODFee_AmountAsString { get; set; }
        public decimal? CODFee_Amount { get; set; }
        public string? CODFeeDiscount_CurrencyCode { get; set; }
        public string? CODFeeDiscount_AmountAsString { get; set; }
        public decimal? CODFeeDiscount_Amount { get; set; }
        public string? GiftMessageText { get; set; }
        public string? GiftWrapLevel { get; set; }
        public string? InvoiceData_InvoiceRequirement { get; set; }
        public string? InvoiceData_BuyerSelectedInvoiceCategory { get; set; }
        public string? InvoiceData_InvoiceTitle { get; set; }
        public string? InvoiceData_InvoiceInformation { get; set; }
        public string? ConditionNote { get; set; }
        public string? ConditionId { get; set; }
        public string? ConditionSubtypeId { get; set; }
        public DateTime? ScheduledDeliveryStartDate { get; set; }
        public DateTime? ScheduledDeliveryEndDate { get; set; }
        public string? PriceDesignation { get; set; }

        /// <summary>
        /// ConsignorId and ConsignorPolicyId are nullable, so a line without a consignor can leave
        /// both null.
        /// </summary>
        public long? ConsignorId { get; set; }
        public long? ConsignorPolicyId { get; set; }
        /// <summary>
        /// ConsignorCommission and AmountPayableToConsignor are not nullable and start at 0, so an
        /// unset value cannot be told apart from a real zero.
        /// </summary>
        public decimal ConsignorCommission { get; set; }
        public decimal AmountPayableToConsignor { get; set; }
        /// <summary>
        /// IsConsignorPaid is a nullable bool, so it has three states: null, false and true.
        /// </summary>
        public bool? IsConsignorPaid { get; set; }
        #endregion Properties
    }
}

using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Responses
{
    public class TransactionResponse
    {
        public decimal ActualHandlingCost { get; set; }
        public decimal ActualShippingCost { get; set; }
        public decimal AmountPayableToConsignor { get; set; }
        public string BuyerUserId { get; set; }
        public string CheckoutStatus_PaymentMethod { get; set; }
        public string CheckoutStatus_Status { get; set; }
        public string CityName { get; set; }
        public decimal ConsignorCommission { get; set; }
        public string CountryName { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedTime { get; set; }
        public string Currency { get; set; }
        public bool? IsMultiLegShipping { get; set; }
        public string Name { get; set; }
        public decimal O_ActualHandlingCost { get; set; }
        public decimal O_ActualShippingCost { get; set; }
        public decimal? O_AdjustmentAmount { get; set; }
        public decimal? O_AmountPaid { get; set; }
        public string OrderId { get; set; }
        public string OrderLineItemId { get; set; }
        public string OrderStatus { get; set; }
        public string PaidTime { get; set; }
        public string Phone { get; set; }
        public int QuantityPurchased { get; set; }
        public decimal? SalesTaxAmount { get; set; }
        public List<TrackingInfo> ShipmentTrackingInfo { get; set; }
        public DateTime? ShippedTime { get; set; }
        public decimal? ShippingServiceCost { get; set; }
        public string ShippingServiceSelected { get; set; }
        public string SiteId { get; set; }
        public string StateOrProvince { get; set; }
        public string Street { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public decimal? Subtotal { get; set; }
        public decimal Taxes_TotalTaxAmount { get; set; }
        public string Title { get; set; }
        public decimal? Total { get; set; }
        public string TransactionId { get; set; }
        public decimal TransactionPrice { get; set; }
        public string ItemId { get; set; }
        public string Sku { get; set; }
        // Named by the Sales grid's Overview layout (MongoDbManager.CreateTransactionViewOverview).
        public bool IsPaid { get; set; }
        public bool IsShipped { get; set; }
        public string SellerUserId { get; set; }
        public string BuyerEmailAddress { get; set; }
        public bool FeedbackLeft { get; set; }
        public bool FeedbackReceived { get; set; }
        public string CancelStatus { get; set; }
        public DateTime? DateLastRefreshed { get; set; }
        public DateTime? InvoiceSentTime { get; set; }
        public decimal ItemCost { get; set; }
    }
}

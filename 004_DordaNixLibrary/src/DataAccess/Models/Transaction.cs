/*
 * A sale record that flattens an eBay transaction into one object. It covers line-item amounts and
 * statuses, a second set of fields prefixed O_ starting with O_OrderId, fees, consignor data,
 * custom fields, pictures and address fields. Custom fields arrive as a raw string whose setter
 * parses them into CustomFields through Helpers. Members marked JsonIgnore are left out of JSON
 * and keep their defaults after deserialization. Most amounts are non-nullable decimals that read
 * 0 when unset, while optional times, flags and keys are nullable.
 */
using Newtonsoft.Json;
using DordaNix.Library.Api.Requests;

namespace DordaNix.Library.DataAccess.Models
{
    public class Transaction : BaseModel
    {
        /// <summary>
        /// Backing fields for the two string properties with explicit accessors; only the
        /// custom-field setter has a side effect.
        /// </summary>
        private string _shipmentTrackingDetails;
        private string _cfNamesAndValues;

        public decimal ActualHandlingCost { get; set; }
        public decimal ActualShippingCost { get; set; }
        public decimal AdjustmentAmount { get; set; }
        public decimal AmountPaid { get; set; }
        public bool? BestOfferSale { get; set; }
        public string BuyerCheckoutMessage { get; set; }
        public string BuyerPaidStatus { get; set; }

        /// <summary>
        /// The converted amounts are JsonIgnore: Json.NET neither writes them nor fills them, so
        /// they stay 0 after deserialization unless code sets them.
        /// </summary>
        [JsonIgnore]
        public decimal ConvertedAdjustmentAmount { get; set; }

        [JsonIgnore]
        public decimal ConvertedAmountPaid { get; set; }

        [JsonIgnore]
        public decimal ConvertedTransactionPrice { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads DateTime.MinValue rather than null; the same holds
        /// for CreatedTime further down.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string DepositType { get; set; }
        public bool FeedbackLeft { get; set; }
        public string FeedbackLeft_CommentText { get; set; }
        public string FeedbackLeft_CommentType { get; set; }
        public bool FeedbackReceived { get; set; }
        public string FeedbackReceived_CommentText { get; set; }
        public string FeedbackReceived_CommentType { get; set; }
        public decimal TotaleBayFees { get; set; }
        public decimal FinalValueFee { get; set; }
        public bool? IntangibleItem { get; set; }
        public DateTime? InvoiceSentTime { get; set; }
        public bool? IsMultiLegShipping { get; set; }

        /// <summary>
        /// Both LCRP_ strings are JsonIgnore and stay null after deserialization.
        /// </summary>
        [JsonIgnore]
        public string LCRP_ProStoresStoreName { get; set; }

        [JsonIgnore]
        public string LCRP_SellerThirdPartyUsername { get; set; }
        /// <summary>
        /// Starts as an empty string, so it needs no null check until something assigns null.
        /// </summary>
        public string OrderLineItemId { get; set; } = string.Empty;
        public string PaisaPayId { get; set; }
        public string Platform { get; set; }
        public int QuantityPurchased { get; set; }
        public decimal RefundAmount { get; set; }
        public bool? SellerContactBuyerByEmail { get; set; }
        public string SellerPaidStatus { get; set; }

        /// <summary>
        /// Plain pass-through to its backing field with no parsing. ShipmentTrackingInfo below is a
        /// separate list that this setter does not touch.
        /// </summary>
        public string ShipmentTrackingDetails
        {
            get
            {
                return _shipmentTrackingDetails;
            }
            set
            {
                _shipmentTrackingDetails = value;
            }
        }
        /// <summary>
        /// Has no initializer, so this list is null until assigned and must be checked before
        /// iterating.
        /// </summary>
        public List<TrackingInfo> ShipmentTrackingInfo { get; set; }

        public bool? Status_BuyerSelectedShipping { get; set; }
        public string Status_CheckoutStatus { get; set; }
        public string Status_CompleteStatus { get; set; }
        public string Status_eBayPaymentStatus { get; set; }
        public DateTime? Status_LastTimeModified { get; set; }
        public string Status_PaymentHoldStatus { get; set; }
        public string Status_PaymentMethodUsed { get; set; }
        public decimal Taxes_TotalTaxAmount { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalTransactionPrice { get; set; }
        public decimal TransactionPrice { get; set; }
        /// <summary>
        /// Variation_ fields hold variation values on the sale. Variation_StartPrice is
        /// non-nullable, while the quantity, unit cost and units available are nullable.
        /// </summary>
        public int? Variation_Quantity { get; set; }
        public string Variation_SKU { get; set; }
        public decimal Variation_StartPrice { get; set; }
        public decimal? Variation_UnitCost { get; set; }
        public int? Variation_UnitsAvailable { get; set; }

        /// <summary>
        /// JsonIgnore, so this nullable key is null after deserialization.
        /// </summary>
        [JsonIgnore]
        public long? BTSaleId { get; set; }
        public string BuyerEmailAddress { get; set; }
        public long? ConsignorId { get; set; }
        public long? ConsignorPolicyId { get; set; }
        /// <summary>
        /// The commission and payable amount are non-nullable while the consignor and policy ids
        /// are nullable. When those ids are null, both amounts still read 0 unless set.
        /// </summary>
        public decimal ConsignorCommission { get; set; }
        public decimal AmountPayableToConsignor { get; set; }
        public string DisputeId { get; set; }
        public bool? IsConsignorPaid { get; set; }
        public string Notes { get; set; }
        public decimal InsuranceCost { get; set; }
        public decimal InsuranceValue { get; set; }
        public decimal ItemCost { get; set; }
        public decimal ShippingCost { get; set; }
        public decimal PaypalFees { get; set; }
        public decimal AdjustmentCost { get; set; }

        /// <summary>
        /// Both rates are JsonIgnore doubles that default to 0 and are not restored from JSON, so
        /// they must be set again after deserialization before use.
        /// </summary>
        [JsonIgnore]
        public double ExchangeRate { get; set; }

        [JsonIgnore]
        public double ExchangeRate2 { get; set; }
        public string SaleStatus { get; set; }
        public long? FolderId { get; set; }

        /// <summary>
        /// Json.NET ignores this raw string, so only the parsed list appears in JSON. Assigning it
        /// replaces CustomFields with the list from Helpers.CreateListOfCustomFields. Editing
        /// CustomFields later does not rewrite this string, and assigning the string again discards
        /// those edits.
        /// </summary>
        [JsonIgnore]
        public string CFNamesAndValues
        {
            get
            {
                return _cfNamesAndValues;
            }
            set
            {
                _cfNamesAndValues = value;
                CustomFields = Helpers.CreateListOfCustomFields(value);
            }
        }
        /// <summary>
        /// The CMP_ amounts are separate non-nullable decimals; nothing in this class derives them
        /// from the unprefixed amounts of the same name.
        /// </summary>
        public decimal CMP_ShippingServiceCost { get; set; }
        /// <summary>
        /// Has no initializer, unlike Pictures, so it is null until CFNamesAndValues is set or a
        /// list is assigned directly.
        /// </summary>
        public List<NameAndValue> CustomFields { get; set; }
        public decimal CMP_AdjustmentAmount { get; set; }
        public decimal CMP_SalesTaxAmount { get; set; }
        public decimal CMP_TotaleBayFees { get; set; }
        public decimal CMP_FinalValueFee { get; set; }
        public decimal CMP_PaypalFees { get; set; }
        public decimal CMP_HandlingCostToSeller { get; set; }
        public decimal CMP_ShippingCostToSeller { get; set; }
        public string VariationSpecifics { get; set; }
        public string CFGroupName { get; set; }
        /// <summary>
        /// These identifier, site, user and currency strings default to empty, so a new record
        /// holds no null in them until one is assigned.
        /// </summary>
        public string ItemId { get; set; } = string.Empty;
        public string TransactionId { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public string Title { get; set; }
        public string Sku { get; set; }
        public string TransactionSiteId { get; set; } = string.Empty;
        public string ListingSiteId { get; set; } = string.Empty;
        public string SellerUserId { get; set; } = string.Empty;
        public string SiteId { get; set; } = string.Empty;
        public string BuyerUserId { get; set; } = string.Empty;
        public string Currency { get; set; } = string.Empty;
        /// <summary>
        /// The O_ fields sit beside similarly named unprefixed ones, such as O_AmountPaid and
        /// AmountPaid. Each pair is stored on its own, and this class copies nothing between them.
        /// </summary>
        public string O_OrderId { get; set; }
        public decimal O_ActualHandlingCost { get; set; }
        public decimal O_ActualShippingCost { get; set; }
        public decimal O_AdjustmentAmount { get; set; }
        public decimal O_AmountPaid { get; set; }
        public decimal AmountSaved { get; set; }
        public string O_BuyerCheckoutMessage { get; set; }
        /// <summary>
        /// The CheckoutStatus_ fields are kept apart from the Status_ fields above, and nothing
        /// here keeps the two in step.
        /// </summary>
        public string CheckoutStatus_eBayPaymentStatus { get; set; }
        public bool? CheckoutStatus_IntegratedMerchantCreditCardEnabled { get; set; }
        public DateTime? CheckoutStatus_LastModifiedTime { get; set; }
        public string CheckoutStatus_PaymentMethod { get; set; }
        public string CheckoutStatus_Status { get; set; }
        public DateTime CreatedTime { get; set; }
        public string CreatingUserRole { get; set; }
        public bool? O_IsMultiLegShipping { get; set; }
        /// <summary>
        /// In the ML_ group the service and total cost are plain values, while the shipping time
        /// range is nullable.
        /// </summary>
        public string ML_ShippingService { get; set; }
        public decimal ML_TotalShippingCost { get; set; }
        public int? ML_ShippingTimeMax { get; set; }
        public int? ML_ShippingTimeMin { get; set; }
        public string OrderStatus { get; set; }
        public DateTime? PaidTime { get; set; }
        public string PaymentHoldStatus { get; set; }
        public string PaymentMethods { get; set; }
        public decimal O_RefundAmount { get; set; }
        public string RefundStatus { get; set; }
        public DateTime? ShippedTime { get; set; }

        /// <summary>
        /// JsonIgnore like the other BT-prefixed members, so it is lost in a JSON round trip while
        /// BillingAddressId is kept.
        /// </summary>
        [JsonIgnore]
        public long? BTAddressId { get; set; }
        public long? BillingAddressId { get; set; }
        public string ShippingServiceSelected { get; set; }
        public decimal ShippingServiceCost { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Total { get; set; }
        public decimal SalesTaxPercent { get; set; }
        public string SalesTaxState { get; set; }
        public bool ShippingIncludedInTax { get; set; }
        public decimal SalesTaxAmount { get; set; }
        public decimal PaymentTotals_Amount { get; set; }
        public decimal PaymentTotals_FeeOrCreditAmount { get; set; }
        public decimal RefundTotals_Amount { get; set; }
        public decimal RefundTotals_FeeOrCreditAmount { get; set; }

        /// <summary>
        /// Not serialized, so it reads false after deserialization.
        /// </summary>
        [JsonIgnore]
        public bool IsPureBTImported { get; set; }
        /// <summary>
        /// These four flags default to false and are stored on their own; nothing here computes
        /// them from PaidTime, ShippedTime or the status strings.
        /// </summary>
        public bool IsPaid { get; set; }
        public bool IsShipped { get; set; }
        public bool IsArchived { get; set; }
        public bool IsReimbursed { get; set; }
        public string O_ListingSiteId { get; set; }
        public DateTime? DateLastRefreshed { get; set; }
        public string CancelStatus { get; set; }
        public long? SellingManagerSalesRecordNumber { get; set; }
        /// <summary>
        /// Starts as an empty list, so pictures can be added without a null check.
        /// </summary>
        public List<Picture> Pictures { get; set; } = [];

        public string InvoiceUrl { get; set; }

        public DateTime? InvoiceGeneratedOn { get; set; }

        /// <summary>
        /// Not serialized, so it stays 0 after deserialization.
        /// </summary>
        [JsonIgnore]
        public long ProductId { get; set; }

        /// <summary>
        /// The address is carried inline from here. It has a numeric AddressId and a string
        /// eBayAddressId, name parts, two phone sets split into country, area and local parts, and
        /// street lines, all independent strings not formatted or validated here.
        /// </summary>
        public long AddressId { get; set; }
        public string eBayAddressId { get; set; }
        public string AddressOwner { get; set; }
        public string CityName { get; set; }
        public string CompanyName { get; set; }
        public string Country { get; set; }
        public string CountryName { get; set; }
        public string County { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string InternationalName { get; set; }
        public string InternationalStateAndCity { get; set; }
        public string InternationalStreet { get; set; }
        public string Phone { get; set; }
        public string PhoneAreaOrCityCode { get; set; }
        public string PhoneCountryCode { get; set; }
        public string PhoneCountryPrefix { get; set; }
        public string PhoneLocalNumber { get; set; }
        public string Phone2 { get; set; }
        public string Phone2AreaOrCityCode { get; set; }
        public string Phone2CountryCode { get; set; }
        public string Phone2CountryPrefix { get; set; }
        public string Phone2LocalNumber { get; set; }
        public string PostalCode { get; set; }
        public string ReferenceId { get; set; }
        public string StateOrProvince { get; set; }
        public string Street { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
    }
}

// eBay REST API models (JSON names as eBay spells them); only the members this library uses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DordaNix.Library.eBayApi.AccountApi
{
    public partial class CategoryType
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("default")] public bool Default { get; set; }
    }

    public partial class Amount
    {
        [JsonProperty("currency")] public string Currency { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
    }

    public partial class TimeDuration
    {
        [JsonProperty("unit")] public string Unit { get; set; }
        [JsonProperty("value")] public int Value { get; set; }
    }

    public partial class PaymentPolicy
    {
        [JsonProperty("categoryTypes")] public List<CategoryType> CategoryTypes { get; set; }
        [JsonProperty("deposit")] public Deposit Deposit { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("fullPaymentDueIn")] public TimeDuration FullPaymentDueIn { get; set; }
        [JsonProperty("immediatePay")] public bool ImmediatePay { get; set; }
        [JsonProperty("marketplaceId")] public string MarketplaceId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("paymentInstructions")] public string PaymentInstructions { get; set; }
        [JsonProperty("paymentMethods")] public List<PaymentMethod> PaymentMethods { get; set; }
        [JsonProperty("paymentPolicyId")] public string PaymentPolicyId { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public partial class Deposit
    {
        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("dueIn")] public TimeDuration DueIn { get; set; }
        [JsonProperty("paymentMethods")] public List<PaymentMethod> PaymentMethods { get; set; }
    }

    public partial class PaymentMethod
    {
        [JsonProperty("brands")] public List<string> Brands { get; set; }
        [JsonProperty("paymentMethodType")] public string PaymentMethodType { get; set; }
        [JsonProperty("recipientAccountReference")] public RecipientAccountReference RecipientAccountReference { get; set; }
    }

    public partial class RecipientAccountReference
    {
        [JsonProperty("referenceId")] public string ReferenceId { get; set; }
        [JsonProperty("referenceType")] public string ReferenceType { get; set; }
    }

    public partial class ReturnPolicy
    {
        [JsonProperty("categoryTypes")] public List<CategoryType> CategoryTypes { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("internationalOverride")] public InternationalReturnOverrideType InternationalOverride { get; set; }
        [JsonProperty("marketplaceId")] public string MarketplaceId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("refundMethod")] public string RefundMethod { get; set; }
        [JsonProperty("returnMethod")] public string ReturnMethod { get; set; }
        [JsonProperty("returnPeriod")] public TimeDuration ReturnPeriod { get; set; }
        [JsonProperty("returnPolicyId")] public string ReturnPolicyId { get; set; }
        [JsonProperty("returnsAccepted")] public bool ReturnsAccepted { get; set; }
        [JsonProperty("returnShippingCostPayer")] public string ReturnShippingCostPayer { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public partial class InternationalReturnOverrideType
    {
        [JsonProperty("returnMethod")] public string ReturnMethod { get; set; }
        [JsonProperty("returnPeriod")] public TimeDuration ReturnPeriod { get; set; }
        [JsonProperty("returnsAccepted")] public bool? ReturnsAccepted { get; set; }
        [JsonProperty("returnShippingCostPayer")] public string ReturnShippingCostPayer { get; set; }
    }

    public partial class FulfillmentPolicy
    {
        [JsonProperty("categoryTypes")] public List<CategoryType> CategoryTypes { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("freightShipping")] public bool FreightShipping { get; set; }
        [JsonProperty("fulfillmentPolicyId")] public string FulfillmentPolicyId { get; set; }
        [JsonProperty("globalShipping")] public bool GlobalShipping { get; set; }
        [JsonProperty("handlingTime")] public TimeDuration HandlingTime { get; set; }
        [JsonProperty("localPickup")] public bool LocalPickup { get; set; }
        [JsonProperty("marketplaceId")] public string MarketplaceId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("pickupDropOff")] public bool? PickupDropOff { get; set; }
        [JsonProperty("shippingOptions")] public List<ShippingOption> ShippingOptions { get; set; }
        [JsonProperty("shipToLocations")] public RegionSet ShipToLocations { get; set; }
    }

    public partial class ShippingOption
    {
        [JsonProperty("costType")] public string CostType { get; set; }
        [JsonProperty("optionType")] public string OptionType { get; set; }
        [JsonProperty("rateTableId")] public string RateTableId { get; set; }
        [JsonProperty("packageHandlingCost")] public Amount PackageHandlingCost { get; set; }
        [JsonProperty("shippingServices")] public List<ShippingService> ShippingServices { get; set; } = new();
    }

    public partial class ShippingService
    {
        [JsonProperty("additionalShippingCost")] public Amount AdditionalShippingCost { get; set; }
        [JsonProperty("freeShipping")] public bool? FreeShipping { get; set; }
        [JsonProperty("shippingCarrierCode")] public string ShippingCarrierCode { get; set; }
        [JsonProperty("shippingCost")] public Amount ShippingCost { get; set; }
        [JsonProperty("shippingServiceCode")] public string ShippingServiceCode { get; set; }
        [JsonProperty("shipToLocations")] public RegionSet ShipToLocations { get; set; }
        [JsonProperty("sortOrder")] public int? SortOrder { get; set; }
    }

    public partial class RegionSet
    {
        [JsonProperty("regionExcluded")] public List<Region> RegionExcluded { get; set; }
        [JsonProperty("regionIncluded")] public List<Region> RegionIncluded { get; set; }
    }

    public partial class Region
    {
        [JsonProperty("regionName")] public string RegionName { get; set; }
        [JsonProperty("regionType")] public string RegionType { get; set; }
    }

    public partial class SetFulfillmentPolicyResponse
    {
        [JsonProperty("fulfillmentPolicyId")] public string FulfillmentPolicyId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }
}

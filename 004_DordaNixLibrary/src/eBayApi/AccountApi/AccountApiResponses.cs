using System.Collections.Generic;
using Newtonsoft.Json;

namespace DordaNix.Library.eBayApi.AccountApi
{
    public partial class SetPaymentPolicyResponse
    {
        [JsonProperty("paymentPolicyId")] public string PaymentPolicyId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }

    public partial class SetReturnPolicyResponse
    {
        [JsonProperty("returnPolicyId")] public string ReturnPolicyId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }

    public partial class PaymentPolicyResponse
    {
        [JsonProperty("paymentPolicies")] public List<PaymentPolicy> PaymentPolicies { get; set; }
    }

    public partial class FulfillmentPolicyResponse
    {
        [JsonProperty("fulfillmentPolicies")] public List<FulfillmentPolicy> FulfillmentPolicies { get; set; }
    }

    public partial class ReturnPolicyResponse
    {
        [JsonProperty("returnPolicies")] public List<ReturnPolicy> ReturnPolicies { get; set; }
    }

    public partial class RateTable
    {
        [JsonProperty("countryCode")] public string CountryCode { get; set; }
        [JsonProperty("locality")] public string Locality { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("rateTableId")] public string RateTableId { get; set; }
    }

    public partial class RateTableResponse
    {
        [JsonProperty("rateTables")] public List<RateTable> RateTables { get; set; }
    }
}

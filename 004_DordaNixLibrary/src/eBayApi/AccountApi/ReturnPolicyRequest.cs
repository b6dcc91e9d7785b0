namespace DordaNix.Library.eBayApi.AccountApi
{
    public class ReturnPolicyRequest
    {
        public IDictionary<string, object> AdditionalProperties { get; set; }
        public List<CategoryType> CategoryTypes { get; set; }
        public string Description { get; set; }
        public InternationalReturnOverrideType InternationalOverride { get; set; }
        public string MarketplaceId { get; set; }
        public string Name { get; set; }
        public string ReturnMethod { get; set; }
        public TimeDuration ReturnPeriod { get; set; }
        public bool? ReturnsAccepted { get; set; }
        public string ReturnShippingCostPayer { get; set; }
    }
}

namespace DordaNix.Library.eBayApi.AccountApi
{
    public class PaymentPolicyRequest
    {
        public IDictionary<string, object> AdditionalProperties { get; set; }
        public List<CategoryType> CategoryTypes { get; set; }
        public Deposit Deposit { get; set; }
        public string Description { get; set; }
        public TimeDuration FullPaymentDueIn { get; set; }
        public bool? ImmediatePay { get; set; }
        public string MarketplaceId { get; set; }
        public string Name { get; set; }
        public string PaymentInstructions { get; set; }
        public List<PaymentMethod> PaymentMethods { get; set; }
    }
}

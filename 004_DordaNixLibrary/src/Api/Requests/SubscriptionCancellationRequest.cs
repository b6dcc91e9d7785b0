namespace DordaNix.Library.Api.Requests
{
    public class SubscriptionCancellationRequest
    {
        public string CancelationReason { get; set; }
        public string Comments { get; set; }
        public string StripeSubscriptionId { get; set; }
    }
}

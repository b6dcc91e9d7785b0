namespace DordaNix.Library.Api.Requests
{
    public class EndTrialRequest
    {
        public string SubscriptionId { get; set; }
    }
}

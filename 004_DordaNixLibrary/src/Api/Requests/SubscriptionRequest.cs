using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class SubscriptionRequest
    {
        public bool IsDesktop { get; set; }
        public string RedirectUri { get; set; }
        public SubscriptionLevelEnum SubscriptionLevel { get; set; }
    }
}

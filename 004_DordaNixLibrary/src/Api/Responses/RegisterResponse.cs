/*
 * Returns a registered customer's identity and contact fields, along with a token, a
 * trial-eligibility flag and two checkout page URLs. CustomerId is a string here, unlike the long
 * CustomerId in the payment record.
 */
namespace DordaNix.Library.Api.Responses
{
    public class RegisterResponse
    {
        public string CustomerId { get; set; }
        public string EmailAddress { get; set; }
        public string InitialSubscriptionLevel { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string CountryCode { get; set; }
        public string TelephoneNumber { get; set; }
        public string StripeCheckoutPageUrl { get; set; }
        public string Token { get; set; }
        public bool IsEligibleForTrial { get; set; }
        public string PayPalCheckoutPageUrl { get; set; }
    }
}

using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class RegisterRequest
    {
        public bool AgreeToTerms { get; set; }
        public string CompanyName { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string InitialSubscriptionLevel { get; set; }
        public bool IsDesktop { get; set; }
        public string LastName { get; set; }
        public string MiddleInitial { get; set; }
        public string Password { get; set; }
        public string Password2 { get; set; }
        public string RedirectUri { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
        public string TelephoneNumber { get; set; }
        public string VerifyEmailAddress { get; set; }
    }
}

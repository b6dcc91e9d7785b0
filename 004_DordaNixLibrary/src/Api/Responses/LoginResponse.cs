/*
 * Holds a token string together with the matching customer's details.
 */
namespace DordaNix.Library.Api.Responses
{
    public class LoginResponse
    {
        public string Token { get; set; }
        public CustomerResponse CustomerDetails { get; set; }
    }
}

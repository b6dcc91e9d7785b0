/*
 * Holds a customer id and an Otp value, both as strings.
 */
namespace DordaNix.Library.Api.Responses
{
    public class ResetPasswordOTPResponse
    {
        public string CustomerId { get; set; }
        public string Otp { get; set; }
    }
}

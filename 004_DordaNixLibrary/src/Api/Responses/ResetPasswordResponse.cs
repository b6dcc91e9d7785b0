/*
 * Returns a new password, a message and a customer id, all as strings.
 */
namespace DordaNix.Library.Api.Responses
{
    public class ResetPasswordResponse
    {
        public string NewPassword { get; set; }
        public string Message { get; set; }
        public string CustomerId { get; set; }
    }
}

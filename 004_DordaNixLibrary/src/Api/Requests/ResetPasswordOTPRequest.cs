namespace DordaNix.Library.Api.Requests
{
    public class ResetPasswordOTPRequest
    {
        public string EmailAddress { get; set; }
    }
}

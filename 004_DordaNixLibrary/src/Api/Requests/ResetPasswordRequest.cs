namespace DordaNix.Library.Api.Requests
{
    public class ResetPasswordRequest
    {
        public string EmailAddress { get; set; }
        public bool IsDesktop { get; set; }
        public string Otp { get; set; }
    }
}

namespace DordaNix.Library.Api.Requests
{
    public class ChangePasswordRequest
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
        public string VerifyNewPassword { get; set; }
    }
}

/*
 * Describes a seller account that needs reauthorisation, with token expiry and account dates;
 * UserId and Site default to empty strings rather than null.
 */
namespace DordaNix.Library.Api.Responses
{
    public class eBaySellerAccountNeedingReauthResponse
    {
        public string UserId { get; set; } = string.Empty;
        public string Site { get; set; } = string.Empty;
        public DateTime? AccessTokenExpiresAt { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public string? Email { get; set; }
        public string? NewUserId { get; set; }
    }
}

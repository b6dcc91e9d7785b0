namespace DordaNix.Library.Api.Responses
{
    public class OAuthApiResponse
    {
        public string AccessToken { get; set; }
        public string ErrorMessage { get; set; }
        public double ExpiresIn { get; set; }
        public string RefreshToken { get; set; }
        public double RefreshTokenExpiresIn { get; set; }
    }
}

/*
 * Holds a Google account's access token, token type and refresh token.
 */
namespace DordaNix.Library.Api.Responses
{
    public class GoogleAccountResponse
    {
        public string? AccessToken { get; set; }
        public string? TokenType { get; set; }
        public string? RefreshToken { get; set; }
    }
}

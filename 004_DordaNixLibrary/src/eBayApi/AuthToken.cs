/*
 * Plain data holder for one eBay authorization: access and refresh tokens with nullable UTC expiry
 * times, the user, site and marketplace, plus refresh and re-authorization flags and error text;
 * it has no logic of its own.
 */
using System;

namespace DordaNix.Library.eBayApi
{
    public class AuthToken
    {
        public bool ForProduction { set; get; }     // sandbox or production?
        public string RegistrationSite { set; get; } = string.Empty;
        public string MarketPlaceId { set; get; } = string.Empty;
        public string AccessToken { set; get; } = string.Empty;
        public DateTime? AccessTokenExpiresAt { set; get; }   // DateTimeKind: Utc
        public string RefreshToken { set; get; } = string.Empty;
        public DateTime? RefreshTokenExpiresAt { set; get; }  // DateTimeKind: Utc
        public string eBayUserId { set; get; } = string.Empty;
        public bool IsAccessTokenRefreshed { set; get; }
        public bool NeedsReAuth { set; get; }
        /// <summary>
        /// Unlike the token and identity strings, which start as string.Empty, Error and
        /// ErrorMessage start as null.
        /// </summary>
        public string Error { set; get; }
        public string ErrorMessage { set; get; }
        public DateTime? LastRefreshedFromeBayAt { set; get; }   // DateTimeKind: Utc
    }
}

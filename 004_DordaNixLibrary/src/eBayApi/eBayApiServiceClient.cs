using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DordaNix.Library.Types;
using Newtonsoft.Json.Linq;

namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// The eBay OAuth token endpoint: code exchange and user token refresh.
    /// </summary>
    public static class eBayApiServiceClient
    {
        private static readonly HttpClient httpClient = new();

        /// <summary>
        /// Posts a form to the token endpoint with the application's basic credentials. Returns the
        /// JSON answer, or the error text (eBay's error_description when given).
        /// </summary>
        internal static async Task<(JObject?, string?)> PostTokenRequestAsync(ApiCredentials apiCredentials, RunTimeEnvironmentEnum runTimeEnvironment,
            Dictionary<string, string> form)
        {
            var isProduction = runTimeEnvironment == RunTimeEnvironmentEnum.Production;
            var appId = isProduction ? apiCredentials.eBayProdAppId : apiCredentials.eBaySboxAppId;
            var certId = isProduction ? apiCredentials.eBayProdCertId : apiCredentials.eBaySboxCertId;
            try
            {
                using var httpRequest = new HttpRequestMessage(HttpMethod.Post,
                    isProduction ? SharedNonUIConstants.PROD_ACCESS_TOKEN_ENDPOINT : SharedNonUIConstants.SBOX_ACCESS_TOKEN_ENDPOINT)
                {
                    Content = new FormUrlEncodedContent(form)
                };
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes($"{appId}:{certId}")));
                using var httpResponse = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);
                var json = JObject.Parse(await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (!httpResponse.IsSuccessStatusCode || json["error"] != null)
                {
                    return (json, (string?)json["error_description"] ?? (string?)json["error"] ?? $"HTTP {(int)httpResponse.StatusCode}");
                }
                return (json, null);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Gets a new access token with the refresh token and stores it in authToken
        /// (IsAccessTokenRefreshed set). A failure is reported in authToken.Error/ErrorMessage;
        /// a refresh token eBay no longer accepts (invalid_grant) sets NeedsReAuth.
        /// </summary>
        public static async Task RefreshAccessTokenAsync(string customerId, AuthToken authToken, ApiCredentials apiCredentials, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            var (json, error) = await PostTokenRequestAsync(apiCredentials, runTimeEnvironment, new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", authToken.RefreshToken },
                { "scope", SharedNonUIConstants.ApiScopes2 }
            }).ConfigureAwait(false);
            if (error != null)
            {
                authToken.Error = (string?)json?["error"] ?? error;
                authToken.ErrorMessage = error;
                authToken.NeedsReAuth = authToken.Error == "invalid_grant";
                return;
            }
            authToken.AccessToken = (string)json!["access_token"]!;
            authToken.AccessTokenExpiresAt = DateTime.UtcNow.AddSeconds((double)json["expires_in"]!);
            authToken.IsAccessTokenRefreshed = true;
            authToken.LastRefreshedFromeBayAt = DateTime.UtcNow;
            authToken.Error = null;
            authToken.ErrorMessage = null;
        }
    }
}

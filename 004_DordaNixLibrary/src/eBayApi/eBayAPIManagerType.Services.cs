using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi.MetadataApi;
using DordaNix.Library.Types;
using eBayApisNetCoreSDK.ProductMetadataService;
using eBayApisNetCoreSDK.ShoppingApi;
using Newtonsoft.Json;

namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// The REST (Sell APIs), Product Metadata service, Shopping API and OAuth calls.
    /// </summary>
    public partial class eBayAPIManagerType
    {
        private const string ProductMetadataNameSpace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services";

        private string RestApiRoot => runTimeEnvironment == RunTimeEnvironmentEnum.Production ? "https://api.ebay.com" : "https://api.sandbox.ebay.com";

        /// <summary>
        /// Sends one REST call with the user token; the JSON answer is read into T. A failed call
        /// leaves ResponseData null and carries eBay's answer (or the exception text) in Error.
        /// </summary>
        internal async Task<eBayRestResponse<T>> ExecuteRestApiRequest<T>(HttpMethod method, string relativeUrl, AuthToken authToken,
            object? body = null, MarketplaceIdEnum? marketplaceId = null)
        {
            var url = RestApiRoot + relativeUrl;
            var apiResponse = new eBayRestResponse<T> { ApiUrl = url };
            try
            {
                using var httpRequest = new HttpRequestMessage(method, url);
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken.AccessToken);
                if (marketplaceId.HasValue)
                {
                    httpRequest.Headers.Add("X-EBAY-C-MARKETPLACE-ID", $"{marketplaceId.Value}");
                }
                if (body != null)
                {
                    httpRequest.Content = new StringContent(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() }),
                        Encoding.UTF8, "application/json");
                }
                using var httpResponse = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);
                var json = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!httpResponse.IsSuccessStatusCode)
                {
                    apiResponse.Error = $"HTTP {(int)httpResponse.StatusCode}: {json}";
                }
                else if (!string.IsNullOrWhiteSpace(json))
                {
                    apiResponse.ResponseData = JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception ex)
            {
                apiResponse.Error = ex.Message;
            }
            return apiResponse;
        }

        /// <summary>
        /// The item condition policies of every category of the site's marketplace (Metadata API).
        /// </summary>
        public Task<eBayRestResponse<ItemConditionPolicyResponse>> GetItemConditionPolicies(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var marketplaceId = GetMarketplaceIdFromSiteCode(eBaySiteId);
            return ExecuteRestApiRequest<ItemConditionPolicyResponse>(HttpMethod.Get,
                $"/sell/metadata/v1/marketplace/{marketplaceId}/get_item_condition_policies", authToken, null, marketplaceId);
        }

        private string ProductMetadataEndpoint => runTimeEnvironment == RunTimeEnvironmentEnum.Production
            ? SharedNonUIConstants.PROD_PRODUCT_METADATA_SERVICE_ENDPOINT
            : SharedNonUIConstants.SBOX_PRODUCT_METADATA_SERVICE_ENDPOINT;

        /// <summary>
        /// The SOA global id of a site, e.g. EBAY-US, EBAY-GB; eBay Motors is EBAY-MOTOR.
        /// </summary>
        private static string GetGlobalId(SiteCodeType siteCode)
        {
            var marketplaceId = GetMarketplaceIdFromSiteCode(siteCode);
            return marketplaceId == MarketplaceIdEnum.EBAY_MOTORS_US ? "EBAY-MOTOR" : $"{marketplaceId}".Replace('_', '-');
        }

        /// <summary>
        /// Sends one Product Metadata service operation (XML); the answer is read into T.
        /// </summary>
        private async Task<ProductMetadataSvcApiResponse> ExecuteProductMetadataRequest<T>(AuthToken authToken, SiteCodeType siteCode,
            string operationName, string requestXml)
        {
            var apiResponse = new ProductMetadataSvcApiResponse();
            try
            {
                using var httpRequest = new HttpRequestMessage(HttpMethod.Post, ProductMetadataEndpoint)
                {
                    Content = new StringContent(requestXml, Encoding.UTF8, "text/xml")
                };
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_SOA_OPERATION_NAME, operationName);
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_SOA_GLOBAL_ID, GetGlobalId(siteCode));
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_SOA_REQUEST_DATA_FORMAT, "XML");
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_SOA_RESPONSE_DATA_FORMAT, "XML");
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_SOA_SECURITY_IAFTOKEN, authToken.AccessToken);
                using var httpResponse = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);
                apiResponse.ResponseUri = httpResponse.RequestMessage?.RequestUri;
                var responseXml = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                apiResponse.Response = await ApiUtils.Deserialize<T>(responseXml, $"{operationName}Response", ProductMetadataNameSpace).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A failed call is reported by a null Response.
            }
            return apiResponse;
        }

        private static string ProductMetadataRequestXml(string operationName, string categoryId, IEnumerable<string>? propertyNames = null, bool? listFormatOnly = null)
        {
            var xml = new StringBuilder($"<?xml version=\"1.0\" encoding=\"utf-8\"?><{operationName}Request xmlns=\"{ProductMetadataNameSpace}\">");
            xml.Append($"<categoryId>{System.Security.SecurityElement.Escape(categoryId)}</categoryId>");
            if (listFormatOnly.HasValue)
            {
                xml.Append($"<listFormatOnly>{(listFormatOnly.Value ? "true" : "false")}</listFormatOnly>");
            }
            foreach (var name in propertyNames ?? [])
            {
                xml.Append($"<propertyName>{System.Security.SecurityElement.Escape(name)}</propertyName>");
            }
            return xml.Append($"</{operationName}Request>").ToString();
        }

        public static bool IsSuccessful(BaseServiceResponse response)
            => response != null && (response.ack == AckValue.Success || response.ack == AckValue.Warning);

        /// <summary>
        /// The error (errors true) or warning messages of a Product Metadata service response.
        /// </summary>
        public static List<string> GetAllMessages(BaseServiceResponse response, bool errors)
            => (response?.errorMessage?.error ?? [])
                .Where(e => string.Equals(e.severity, errors ? "Error" : "Warning", StringComparison.OrdinalIgnoreCase))
                .Select(e => e.message)
                .ToList();

        public Task<ProductMetadataSvcApiResponse> GetCompatibilitySearchDataVersionAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType siteCode, string categoryId)
            => ExecuteProductMetadataRequest<GetProductSearchDataVersionResponse>(authToken, siteCode, "getCompatibilitySearchDataVersion",
                ProductMetadataRequestXml("getCompatibilitySearchDataVersion", categoryId));

        public Task<ProductMetadataSvcApiResponse> GetCompatibilitySearchNamesAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType siteCode, string categoryId)
            => ExecuteProductMetadataRequest<GetProductSearchNamesResponse>(authToken, siteCode, "getCompatibilitySearchNames",
                ProductMetadataRequestXml("getCompatibilitySearchNames", categoryId));

        public Task<ProductMetadataSvcApiResponse> GetCompatibilitySearchValuesBulkAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType siteCode,
            string categoryId, string[] propertyNames, bool listFormatOnly)
            => ExecuteProductMetadataRequest<GetCompatibilitySearchValuesBulkResponse>(authToken, siteCode, "getCompatibilitySearchValuesBulk",
                ProductMetadataRequestXml("getCompatibilitySearchValuesBulk", categoryId, propertyNames, listFormatOnly));

        /// <summary>
        /// Catalog product search (Shopping API FindProducts): by product id when productIDType
        /// is given, otherwise by keywords.
        /// </summary>
        public async Task<ShoppingApiResponse<FindProductsResponseType>> FindProducts(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType siteCode,
            string productIDType, string queryKeywords, int pageNumber)
        {
            var request = new FindProductsRequestType
            {
                PageNumber = new PositiveInteger { Value = pageNumber },
                PageNumberSpecified = true
            };
            if (string.IsNullOrWhiteSpace(productIDType))
            {
                request.QueryKeywords = queryKeywords;
            }
            else
            {
                request.ProductID = queryKeywords;
            }
            var endpoint = runTimeEnvironment == RunTimeEnvironmentEnum.Production
                ? SharedNonUIConstants.PROD_SHOPPING_SERVICE_ENDPOINT
                : SharedNonUIConstants.SBOX_SHOPPING_SERVICE_ENDPOINT;
            var apiResponse = new ShoppingApiResponse<FindProductsResponseType>();
            try
            {
                var requestXml = ApiUtils.SerializeObject(request, "FindProductsRequest", eBLBaseComponentsNameSpace);
                using var httpRequest = new HttpRequestMessage(HttpMethod.Post, endpoint)
                {
                    Content = new StringContent(requestXml, Encoding.UTF8, "text/xml")
                };
                httpRequest.Headers.Add("X-EBAY-API-CALL-NAME", $"{eBayAPICallName.FindProducts}");
                httpRequest.Headers.Add("X-EBAY-API-SITE-ID", $"{GetNumericSiteId(siteCode)}");
                httpRequest.Headers.Add("X-EBAY-API-VERSION", SharedNonUIConstants.EBAY_SHOPPING_SERVICE_VERSION);
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_API_REQUEST_ENCODING, "xml");
                httpRequest.Headers.Add(SharedNonUIConstants.X_EBAY_API_IAF_TOKEN, authToken.AccessToken);
                using var httpResponse = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);
                apiResponse.ResponseUri = httpResponse.RequestMessage?.RequestUri;
                var responseXml = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                apiResponse.Response = await ApiUtils.Deserialize<FindProductsResponseType>(responseXml, "FindProductsResponse", eBLBaseComponentsNameSpace).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                apiResponse.ErrorMessage = ex.Message;
            }
            return apiResponse;
        }

        /// <summary>
        /// Exchanges the authorization code eBay returned after the seller signed in for the user
        /// access and refresh tokens. The environment is the customer's.
        /// </summary>
        public static async Task<OAuthApiResponse> GetAccessTokenAsync(string customerId, string code, ApiCredentials apiCredentials, ActivityLog? activityLog = null)
        {
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            var isProduction = runTimeEnvironment == RunTimeEnvironmentEnum.Production;
            var (json, error) = await eBayApiServiceClient.PostTokenRequestAsync(apiCredentials, runTimeEnvironment, new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", isProduction ? apiCredentials.eBayProdRuName : apiCredentials.eBaySboxRuName }
            }).ConfigureAwait(false);
            var response = new OAuthApiResponse { ErrorMessage = error };
            if (error == null)
            {
                response.AccessToken = (string)json!["access_token"]!;
                response.ExpiresIn = (double)json["expires_in"]!;
                response.RefreshToken = (string)json["refresh_token"]!;
                response.RefreshTokenExpiresIn = (double)json["refresh_token_expires_in"]!;
            }
            else
            {
                activityLog?.Errors.Add(error);
            }
            return response;
        }
    }

    /// <summary>
    /// The answer of a Shopping API call.
    /// </summary>
    public class ShoppingApiResponse<T>
    {
        public T? Response { get; set; }
        public Uri? ResponseUri { get; set; }
        public string? ErrorMessage { get; set; }
    }
}

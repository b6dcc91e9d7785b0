using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DordaNix.Library.Types;

namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// The Trading API transport (XML over HTTP POST, OAuth token in X-EBAY-API-IAF-TOKEN) and the
    /// site/marketplace helpers.
    /// </summary>
    public partial class eBayAPIManagerType
    {
        private const string ProdTradingApiXmlEndpoint = "https://api.ebay.com/ws/api.dll";
        private const string SboxTradingApiXmlEndpoint = "https://api.sandbox.ebay.com/ws/api.dll";

        private static readonly HttpClient httpClient = new();

        private readonly RunTimeEnvironmentEnum runTimeEnvironment;
        private readonly ApiCredentials apiCredentials;

        public eBayAPIManagerType(RunTimeEnvironmentEnum runTimeEnvironment, ApiCredentials apiCredentials)
        {
            this.runTimeEnvironment = runTimeEnvironment;
            this.apiCredentials = apiCredentials;
        }

        public eBayAPIManagerType(ApiCredentials apiCredentials, RunTimeEnvironmentEnum runTimeEnvironment)
            : this(runTimeEnvironment, apiCredentials)
        {
        }

        private string TradingApiEndpoint => runTimeEnvironment == RunTimeEnvironmentEnum.Production
            ? ProdTradingApiXmlEndpoint
            : SboxTradingApiXmlEndpoint;

        /// <summary>
        /// Sends one Trading API call. The request is serialized with the root element
        /// {apiCallName}Request; a transport failure or an unreadable answer is reported in
        /// ErrorMessage with a null Response.
        /// </summary>
        private async Task<TradingApiResponse> ExecuteTradingApiRequest<T>(string customerId, string eBayUserId, AuthToken authToken,
            SiteCodeType eBaySiteId, string apiCallName, AbstractRequestType request, string responseRootElement,
            string responseNamespace, string? itemId = null) where T : AbstractResponseType
        {
            var apiResponse = new TradingApiResponse { ApiUrl = TradingApiEndpoint };
            try
            {
                var requestXml = ApiUtils.SerializeObject(request, $"{apiCallName}Request", eBLBaseComponentsNameSpace);
                using var httpRequest = new HttpRequestMessage(HttpMethod.Post, TradingApiEndpoint)
                {
                    Content = new StringContent(requestXml, Encoding.UTF8, "text/xml")
                };
                httpRequest.Headers.Add("X-EBAY-API-CALL-NAME", apiCallName);
                httpRequest.Headers.Add("X-EBAY-API-SITEID", $"{GetNumericSiteId(eBaySiteId)}");
                httpRequest.Headers.Add("X-EBAY-API-COMPATIBILITY-LEVEL", eBayAPIVersion);
                httpRequest.Headers.Add("X-EBAY-API-IAF-TOKEN", authToken.AccessToken);

                using var httpResponse = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);
                apiResponse.ResponseUri = httpResponse.RequestMessage?.RequestUri;
                var responseXml = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                apiResponse.Response = await ApiUtils.Deserialize<T>(responseXml, responseRootElement, responseNamespace).ConfigureAwait(false);
                if (apiResponse.Response == null)
                {
                    apiResponse.ErrorMessage = $"{apiCallName} for customer {customerId}, eBay user {eBayUserId}"
                                               + (itemId != null ? $", item {itemId}" : string.Empty)
                                               + $": HTTP {(int)httpResponse.StatusCode}, unreadable response";
                }
            }
            catch (Exception ex)
            {
                apiResponse.ErrorMessage = $"{apiCallName} for customer {customerId}, eBay user {eBayUserId}"
                                           + (itemId != null ? $", item {itemId}" : string.Empty) + $": {ex.Message}";
            }
            return apiResponse;
        }

        public Task<TradingApiResponse> GetItemAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId, string itemId)
        {
            var request = new GetItemRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                ItemID = itemId,
                IncludeWatchCount = true,
                IncludeWatchCountSpecified = true,
                IncludeItemSpecifics = true,
                IncludeItemSpecificsSpecified = true
            };
            return ExecuteTradingApiRequest<GetItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetItem}", request, "GetItemResponse", eBLBaseComponentsNameSpace, itemId);
        }

        public static bool IsSuccessful(AbstractResponseType response)
            => response != null && (response.Ack == AckCodeType.Success || response.Ack == AckCodeType.Warning);

        public static bool IsSuccessful(eBayApisNetCoreSDK.ShoppingApi.AbstractResponseType response)
            => response != null && (response.Ack == AckCodeType.Success || response.Ack == AckCodeType.Warning);

        /// <summary>
        /// The error (errors true) or warning messages of a response.
        /// </summary>
        public static List<string> GetAllMessages(AbstractResponseType response, bool errors)
        {
            var severity = errors ? SeverityCodeType.Error : SeverityCodeType.Warning;
            return (response?.Errors ?? [])
                .Where(e => e.SeverityCode == severity)
                .Select(e => string.IsNullOrWhiteSpace(e.LongMessage) ? e.ShortMessage : e.LongMessage)
                .ToList();
        }

        /// <summary>
        /// A failure eBay classes as a system error is worth retrying; request errors are not.
        /// </summary>
        public static bool ShouldRetry(AbstractResponseType response)
            => response?.Errors != null && response.Errors.Any(e => e.ErrorClassification == ErrorClassificationCodeType.SystemError);

        public static int GetNumericSiteId(SiteCodeType siteCode) => siteCode switch
        {
            SiteCodeType.US => 0,
            SiteCodeType.Canada => 2,
            SiteCodeType.UK => 3,
            SiteCodeType.Australia => 15,
            SiteCodeType.Austria => 16,
            SiteCodeType.Belgium_French => 23,
            SiteCodeType.France => 71,
            SiteCodeType.Germany => 77,
            SiteCodeType.eBayMotors => 100,
            SiteCodeType.Italy => 101,
            SiteCodeType.Belgium_Dutch => 123,
            SiteCodeType.Netherlands => 146,
            SiteCodeType.Spain => 186,
            SiteCodeType.Switzerland => 193,
            SiteCodeType.Taiwan => 196,
            SiteCodeType.HongKong => 201,
            SiteCodeType.India => 203,
            SiteCodeType.Ireland => 205,
            SiteCodeType.Malaysia => 207,
            SiteCodeType.CanadaFrench => 210,
            SiteCodeType.Philippines => 211,
            SiteCodeType.Poland => 212,
            SiteCodeType.Russia => 215,
            SiteCodeType.Singapore => 216,
            SiteCodeType.Sweden => 218,
            SiteCodeType.China => 223,
            _ => throw new ArgumentOutOfRangeException(nameof(siteCode), siteCode, null)
        };

        public static MarketplaceIdEnum GetMarketplaceIdFromSiteCode(SiteCodeType siteCode) => siteCode switch
        {
            SiteCodeType.US => MarketplaceIdEnum.EBAY_US,
            SiteCodeType.Canada or SiteCodeType.CanadaFrench => MarketplaceIdEnum.EBAY_CA,
            SiteCodeType.UK => MarketplaceIdEnum.EBAY_GB,
            SiteCodeType.Australia => MarketplaceIdEnum.EBAY_AU,
            SiteCodeType.Austria => MarketplaceIdEnum.EBAY_AT,
            SiteCodeType.Belgium_French or SiteCodeType.Belgium_Dutch => MarketplaceIdEnum.EBAY_BE,
            SiteCodeType.France => MarketplaceIdEnum.EBAY_FR,
            SiteCodeType.Germany => MarketplaceIdEnum.EBAY_DE,
            SiteCodeType.Italy => MarketplaceIdEnum.EBAY_IT,
            SiteCodeType.Netherlands => MarketplaceIdEnum.EBAY_NL,
            SiteCodeType.Spain => MarketplaceIdEnum.EBAY_ES,
            SiteCodeType.Switzerland => MarketplaceIdEnum.EBAY_CH,
            SiteCodeType.Taiwan => MarketplaceIdEnum.EBAY_TW,
            SiteCodeType.eBayMotors => MarketplaceIdEnum.EBAY_MOTORS_US,
            SiteCodeType.HongKong => MarketplaceIdEnum.EBAY_HK,
            SiteCodeType.Singapore => MarketplaceIdEnum.EBAY_SG,
            SiteCodeType.India => MarketplaceIdEnum.EBAY_IN,
            SiteCodeType.Ireland => MarketplaceIdEnum.EBAY_IE,
            SiteCodeType.Malaysia => MarketplaceIdEnum.EBAY_MY,
            SiteCodeType.Philippines => MarketplaceIdEnum.EBAY_PH,
            SiteCodeType.Poland => MarketplaceIdEnum.EBAY_PL,
            SiteCodeType.Russia => MarketplaceIdEnum.EBAY_RU,
            _ => throw new ArgumentOutOfRangeException(nameof(siteCode), siteCode, null)
        };

        /// <summary>
        /// The default category tree of a marketplace; eBay numbers it as the marketplace's site.
        /// </summary>
        public static string GetDefaultCategoryTreeIdForMarketplaceId(MarketplaceIdEnum marketplaceId) => marketplaceId switch
        {
            MarketplaceIdEnum.EBAY_US => "0",
            MarketplaceIdEnum.EBAY_CA => "2",
            MarketplaceIdEnum.EBAY_GB => "3",
            MarketplaceIdEnum.EBAY_AU => "15",
            MarketplaceIdEnum.EBAY_AT => "16",
            MarketplaceIdEnum.EBAY_BE => "23",
            MarketplaceIdEnum.EBAY_FR => "71",
            MarketplaceIdEnum.EBAY_DE => "77",
            MarketplaceIdEnum.EBAY_MOTORS_US => "100",
            MarketplaceIdEnum.EBAY_IT => "101",
            MarketplaceIdEnum.EBAY_NL => "146",
            MarketplaceIdEnum.EBAY_ES => "186",
            MarketplaceIdEnum.EBAY_CH => "193",
            MarketplaceIdEnum.EBAY_TW => "196",
            MarketplaceIdEnum.EBAY_HK => "201",
            MarketplaceIdEnum.EBAY_IN => "203",
            MarketplaceIdEnum.EBAY_IE => "205",
            MarketplaceIdEnum.EBAY_MY => "207",
            MarketplaceIdEnum.EBAY_PH => "211",
            MarketplaceIdEnum.EBAY_PL => "212",
            MarketplaceIdEnum.EBAY_RU => "215",
            MarketplaceIdEnum.EBAY_SG => "216",
            _ => throw new ArgumentOutOfRangeException(nameof(marketplaceId), marketplaceId, null)
        };
    }
}

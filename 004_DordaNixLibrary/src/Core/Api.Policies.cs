using System.Net.Http;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.eBayApi.AccountApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.Core
{
    /// <summary>
    /// Business policies and rate tables through the eBay Account API: each call runs with the
    /// seller account's token, and the fetched policies are stored for the account and site.
    /// </summary>
    public partial class Api
    {
        private const string AccountApiPath = "/sell/account/v1";

        private async Task<(eBayAPIManagerType, AuthToken)> GetApiManagerForAccountAsync(string customerId, string eBayUserId, string runTimeEnvironment)
        {
            var account = await db.GeteBaySellerAccountAsync(customerId, eBayUserId).ConfigureAwait(false)
                          ?? throw new InvalidOperationException(localizer["Invalid eBay User Id: {0}", eBayUserId]);
            var environment = Enum.Parse<RunTimeEnvironmentEnum>(runTimeEnvironment);
            return (new eBayAPIManagerType(environment, apiCredentials), Helpers.GetAuthToken(account, environment));
        }

        private static MarketplaceIdEnum GetMarketplaceId(string siteId)
            => eBayAPIManagerType.GetMarketplaceIdFromSiteCode(Enum.Parse<SiteCodeType>(siteId));

        private static List<string> ErrorsOf<T>(eBayRestResponse<T> response)
            => string.IsNullOrWhiteSpace(response.Error) ? new List<string>() : new List<string> { response.Error };

        private async Task<(List<string>, eBayRestResponse<T>)> ExecuteAccountApiAsync<T>(string customerId, string eBayUserId, string siteId,
            string runTimeEnvironment, HttpMethod method, string relativeUrl, object? body = null)
        {
            var (apiManager, authToken) = await GetApiManagerForAccountAsync(customerId, eBayUserId, runTimeEnvironment).ConfigureAwait(false);
            var response = await apiManager.ExecuteRestApiRequest<T>(method, AccountApiPath + relativeUrl, authToken, body,
                siteId == null ? null : GetMarketplaceId(siteId)).ConfigureAwait(false);
            return (ErrorsOf(response), response);
        }

        public Task<(List<string>, eBayRestResponse<SetPaymentPolicyResponse>)> CreatePaymentPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, PaymentPolicyRequest request)
            => ExecuteAccountApiAsync<SetPaymentPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Post, "/payment_policy", request);

        public Task<(List<string>, eBayRestResponse<SetPaymentPolicyResponse>)> UpdatePaymentPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, string policyId, PaymentPolicyRequest request)
            => ExecuteAccountApiAsync<SetPaymentPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Put, $"/payment_policy/{policyId}", request);

        public Task<(List<string>, eBayRestResponse<object>)> DeletePaymentPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, string policyId)
            => ExecuteAccountApiAsync<object>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Delete, $"/payment_policy/{policyId}");

        public Task<(List<string>, eBayRestResponse<SetFulfillmentPolicyResponse>)> CreateFulfillmentPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, FulfillmentPolicyRequest request)
            => ExecuteAccountApiAsync<SetFulfillmentPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Post, "/fulfillment_policy", request);

        public Task<(List<string>, eBayRestResponse<SetFulfillmentPolicyResponse>)> UpdateFulfillmentPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, string policyId, FulfillmentPolicyRequest request)
            => ExecuteAccountApiAsync<SetFulfillmentPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Put, $"/fulfillment_policy/{policyId}", request);

        public Task<(List<string>, eBayRestResponse<object>)> DeleteFulfillmentPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, string policyId)
            => ExecuteAccountApiAsync<object>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Delete, $"/fulfillment_policy/{policyId}");

        public Task<(List<string>, eBayRestResponse<SetReturnPolicyResponse>)> CreateReturnPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, ReturnPolicyRequest request)
            => ExecuteAccountApiAsync<SetReturnPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Post, "/return_policy", request);

        public Task<(List<string>, eBayRestResponse<SetReturnPolicyResponse>)> UpdateReturnPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, string policyId, ReturnPolicyRequest request)
            => ExecuteAccountApiAsync<SetReturnPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Put, $"/return_policy/{policyId}", request);

        public Task<(List<string>, eBayRestResponse<object>)> DeleteReturnPolicy(string customerId, string eBayUserId, string siteId, string runTimeEnvironment, string policyId)
            => ExecuteAccountApiAsync<object>(customerId, eBayUserId, siteId, runTimeEnvironment, HttpMethod.Delete, $"/return_policy/{policyId}");

        /// <summary>
        /// Fetches the seller's payment policies of the site's marketplace and stores them; stored
        /// policies eBay no longer has are deleted. Returns the errors and the URL of the call.
        /// </summary>
        public async Task<(List<string>, string)> ExecuteGetAllPaymentPoliciesApi(string customerId, string eBayUserId, string siteId, string runTimeEnvironment)
        {
            var (errors, response) = await ExecuteAccountApiAsync<PaymentPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment,
                HttpMethod.Get, $"/payment_policy?marketplace_id={GetMarketplaceId(siteId)}").ConfigureAwait(false);
            if (errors.Count == 0 && response.ResponseData != null)
            {
                var policies = response.ResponseData.PaymentPolicies ?? new List<PaymentPolicy>();
                foreach (var policy in policies)
                {
                    await db.SaveWLPaymentPolicy(customerId, new WLPaymentPolicy { CustomerId = customerId, eBayUserId = eBayUserId, SiteId = siteId, Policy = policy }).ConfigureAwait(false);
                }
                foreach (var stored in await db.GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(customerId, eBayUserId, siteId).ConfigureAwait(false))
                {
                    if (policies.All(p => p.PaymentPolicyId != stored.PolicyId))
                    {
                        await db.DeleteWLPaymentPolicy(customerId, stored).ConfigureAwait(false);
                    }
                }
            }
            return (errors, response.ApiUrl);
        }

        public async Task<(List<string>, string)> ExecuteGetAllFulfillmentPoliciesApi(string customerId, string eBayUserId, string siteId, string runTimeEnvironment)
        {
            var (errors, response) = await ExecuteAccountApiAsync<FulfillmentPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment,
                HttpMethod.Get, $"/fulfillment_policy?marketplace_id={GetMarketplaceId(siteId)}").ConfigureAwait(false);
            if (errors.Count == 0 && response.ResponseData != null)
            {
                var policies = response.ResponseData.FulfillmentPolicies ?? new List<FulfillmentPolicy>();
                foreach (var policy in policies)
                {
                    await db.SaveWLFulfillmentPolicy(customerId, new WLFulfillmentPolicy { CustomerId = customerId, eBayUserId = eBayUserId, SiteId = siteId, Policy = policy }).ConfigureAwait(false);
                }
                foreach (var stored in await db.GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(customerId, eBayUserId, siteId).ConfigureAwait(false))
                {
                    if (policies.All(p => p.FulfillmentPolicyId != stored.PolicyId))
                    {
                        await db.DeleteWLFulfillmentPolicy(customerId, stored).ConfigureAwait(false);
                    }
                }
            }
            return (errors, response.ApiUrl);
        }

        public async Task<(List<string>, string)> ExecuteGetAllReturnPoliciesApi(string customerId, string eBayUserId, string siteId, string runTimeEnvironment)
        {
            var (errors, response) = await ExecuteAccountApiAsync<ReturnPolicyResponse>(customerId, eBayUserId, siteId, runTimeEnvironment,
                HttpMethod.Get, $"/return_policy?marketplace_id={GetMarketplaceId(siteId)}").ConfigureAwait(false);
            if (errors.Count == 0 && response.ResponseData != null)
            {
                var policies = response.ResponseData.ReturnPolicies ?? new List<ReturnPolicy>();
                foreach (var policy in policies)
                {
                    await db.SaveWLReturnPolicy(customerId, new WLReturnPolicy { CustomerId = customerId, eBayUserId = eBayUserId, SiteId = siteId, Policy = policy }).ConfigureAwait(false);
                }
                foreach (var stored in await db.GetAllWLReturnPoliciesForeBayUserIdAndSiteId(customerId, eBayUserId, siteId).ConfigureAwait(false))
                {
                    if (policies.All(p => p.ReturnPolicyId != stored.PolicyId))
                    {
                        await db.DeleteWLReturnPolicy(customerId, stored).ConfigureAwait(false);
                    }
                }
            }
            return (errors, response.ApiUrl);
        }

        /// <summary>
        /// Fetches the seller's shipping rate tables (all countries) and stores them for the account.
        /// </summary>
        public async Task<(List<string>, string)> ExecuteGetAllRateTables(string customerId, string eBayUserId, string runTimeEnvironment)
        {
            var (errors, response) = await ExecuteAccountApiAsync<RateTableResponse>(customerId, eBayUserId, null, runTimeEnvironment,
                HttpMethod.Get, "/rate_table").ConfigureAwait(false);
            if (errors.Count == 0 && response.ResponseData != null)
            {
                var rateTables = response.ResponseData.RateTables ?? new List<RateTable>();
                var storedTables = await db.GetAllWLRateTablesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false);
                foreach (var rateTable in rateTables)
                {
                    var wlRateTable = storedTables.FirstOrDefault(t => t.RateTableId == rateTable.RateTableId)
                                      ?? new WLRateTable { CustomerId = customerId, eBayUserId = eBayUserId, RateTableId = rateTable.RateTableId };
                    wlRateTable.Name = rateTable.Name;
                    wlRateTable.CountryCode = rateTable.CountryCode;
                    wlRateTable.Locality = rateTable.Locality;
                    await db.SaveWLRateTable(customerId, wlRateTable).ConfigureAwait(false);
                }
                foreach (var stored in storedTables.Where(t => rateTables.All(r => r.RateTableId != t.RateTableId)))
                {
                    await db.DeleteWLRateTable(customerId, stored).ConfigureAwait(false);
                }
            }
            return (errors, response.ApiUrl);
        }

        /// <summary>
        /// Opts the seller in to business policies (program SELLING_POLICY_MANAGEMENT).
        /// </summary>
        public async Task<(List<string>, string)> ExecuteOptInToBusinessPoliciesApi(string customerId, string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            var (errors, response) = await ExecuteAccountApiAsync<object>(customerId, eBayUserId, null, $"{runTimeEnvironment}",
                HttpMethod.Post, "/program/opt_in", new { programType = "SELLING_POLICY_MANAGEMENT" }).ConfigureAwait(false);
            return (errors, response.ApiUrl);
        }
    }
}

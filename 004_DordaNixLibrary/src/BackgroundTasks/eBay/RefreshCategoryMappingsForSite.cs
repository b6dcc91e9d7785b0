using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshCategoryMappingsForSite : BaseFunction
    {
        public RefreshCategoryMappingsForSite(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RefreshCategoryMappingsForSite>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

            await RunAsync(qm).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the process to refresh the category mappings for a given eBay site
        /// </summary>
        /// <param name="qm"></param>
        /// <returns></returns>
        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                //ONLY USE try.. catch.. finally in this function - that way we safeguard
                //that the status of the queue message will be updated no matter what

                await Init(qm).ConfigureAwait(false);
                // The finally block still runs on this return, so SetMessageStatusToCompletedAsync
                // receives a null queueMessage.
                if (queueMessage == null)
                    return;

                // Throws rather than returns on failure. The catch then records the exception,
                // while userError set here is still passed to the finally.
                ValidateRequest();

                //convert string to enum
                if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteCode))
                {
                    // Site must match a SiteCodeType member name (or number) exactly for TryParse
                    // to succeed.
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not a valid site"]);
                    return;
                }

                //determine the runtime environment for the customer
                var (customerId, eBayUserId) = (queueMessage.CustomerId, queueMessage.eBayUserId);
                var env = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                // A customer without a resolvable environment gets a substitute customer/eBay user
                // for this site-wide call. The queue message is rewritten so the seller-account
                // lookup and the completion status use the substituted ids.
                if (env == RunTimeEnvironmentEnum.Unknown)
                {
                    (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(null).ConfigureAwait(false);
                    env = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    queueMessage.CustomerId = customerId;
                    queueMessage.eBayUserId = eBayUserId;
                    queueMessage.RunTimeEnvironment = $"{env}";
                }

                //get seller account
                var sellerAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
                // The account lookup uses the possibly substituted ids from the queue message, not
                // the original local values.
                if (sellerAccount == null)
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["System account is invalid"]);
                    return;
                }

                //determine API credentials to use
                await CreateAuthTokenFromAccount(sellerAccount).ConfigureAwait(false);

                var apiManager = new eBayAPIManagerType(env, apiCredentials);

                //get current category mappings version from ebay for the given site
                await Console.Out.WriteLineAsync("Getting category mappings version from eBay...").ConfigureAwait(false);


                var apiResponse = await apiManager.GetCategoryMappingsVersionAsync(
                    queueMessage.CustomerId,
                    queueMessage.eBayUserId,
                    authToken,
                    siteCode).ConfigureAwait(false);
                if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                {
                    //an error occurred when calling the ebay api
                    return;
                }

                // Both the version call and the full mapping call return this response type. Only
                // CategoryVersion is read from the first one.
                var resp = (GetCategoryMappingsResponseType)apiResponse.Response;
                var mappingsVersionPerApi = resp.CategoryVersion;

                //get site properties to see if we have the latest category mapping version from ebay
                var siteProperties = await db.GeteBaySitePropertyForSiteAsync(queueMessage.Site).ConfigureAwait(false);

                // Skips the full mapping download when the stored version already equals eBay's. A
                // missing site property row always forces a refresh. Errors are cleared so the
                // early return still completes the message as successful.
                if (siteProperties != null && siteProperties.LatestCategoryMappingsVersion == mappingsVersionPerApi)
                {
                    //No update needed - we already have the latest category mapping version in db
                    queueMessage.Errors.Clear();
                    return;
                }

                //call ebay api to get current category mappings
                apiResponse = await apiManager.GetCategoryMappingsAsync(
                    queueMessage.CustomerId,
                    queueMessage.eBayUserId,
                    authToken,
                    siteCode).ConfigureAwait(false);
                if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                {
                    //an error occurred when calling the ebay api
                    return;
                }

                resp = (GetCategoryMappingsResponseType)apiResponse.Response;
                // A null mapping list still advances the stored version below.
                if (resp.CategoryMapping != null)
                {
                    //save category mappings
                    var tasks = new List<Task>();
                    foreach (var categoryMapping in resp.CategoryMapping)
                    {
                        // Mappings are keyed by site and old category id. Only ids with no stored
                        // row are inserted, and existing rows are never updated even if eBay now
                        // maps them to a different new id. The lookups run one at a time; only the
                        // saves are collected and awaited together.
                        var existingMapping = await db.GeteBayCategoryMappingByIdAsync(queueMessage.Site, categoryMapping.oldID).ConfigureAwait(false);
                        if (existingMapping == null)
                        {
                            var newMapping = new eBayCategoryMapping()
                            {
                                SiteId = queueMessage.Site,
                                OldCategoryId = categoryMapping.oldID,
                                NewCategoryId = categoryMapping.id
                            };
                            tasks.Add(db.SaveeBayCategoryMapping(newMapping));
                        }
                    }

                    // All inserts must finish before the version is saved. If any save faults,
                    // WhenAll throws, the version is not advanced, and the next run retries the
                    // whole set.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }

                //change version number of siteProperies in DB
                if (siteProperties == null)
                {
                    siteProperties = new eBaySiteProperty();
                }

                // The version is written last, after the mappings, so a failure midway leaves the
                // old version and a rerun repeats the work.
                siteProperties.SiteId = queueMessage.Site;
                siteProperties.LatestCategoryMappingsVersion = mappingsVersionPerApi;
                siteProperties.LastUpdatedOn = DateTime.UtcNow;
                await db.SaveeBaySiteProperty(siteProperties).ConfigureAwait(false);

                queueMessage.Errors.Clear();
            }
            catch (Exception ex)
            {
                // The log calls run after HandleException, so a throw inside it skips logging but
                // the finally still runs.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
                _log?.LogError("Exception: {ex}", ex);
                _log?.LogError("Stack trace: {stackTrace}", ex.StackTrace);
            }
            finally
            {
                //make sure the queue progress is updated irrespective of errors or not
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        void ValidateRequest()
        {
            // Both checks run before throwing, so when both fields are blank only the last error
            // is kept in userError.
            if (String.IsNullOrWhiteSpace(queueMessage.Site))
                userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not specified"]);

            if (String.IsNullOrWhiteSpace(queueMessage.eBayUserId))
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);

            if (userError != null)
                throw new Exception(localizer["Validation failed"]);
        }
    }
}

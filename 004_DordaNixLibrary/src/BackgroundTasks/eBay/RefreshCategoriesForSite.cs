/*
 * Synchronizes the stored eBay category list for one site with what eBay reports. The run
 * validates the message, resolves the runtime environment and seller account, and builds an auth
 * token. It then compares eBay's current category version with the version saved in the site
 * properties, and a match ends the run early. Otherwise the full list is fetched and upserted in
 * batches of 100, categories no longer returned are deleted, and the site properties record the
 * new version, count and update time. Every path ends in finally, which marks the queue message
 * completed with the recorded user or coding error.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using System.Collections.Generic;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.BackgroundTasks;
using DordaNix.Library.Core;
using DordaNix.Library.Types;
using DordaNix.Library.eBayApi;
using System.Linq;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshCategoriesForSite : BaseFunction
    {
        /// <summary>
        /// Upsert batch size: 250 returned categories are saved as 100, then 100, then the
        /// remaining 50.
        /// </summary>
        private readonly int MAX_CATEGORIES_PER_BATCH = 100;

        public RefreshCategoriesForSite(IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager,
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<RefreshCategoriesForSite>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            QueueMessage queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(queueMessage).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                await Init(qm).ConfigureAwait(continueOnCapturedContext: false);

                if (queueMessage == null)
                {
                    return;
                }

                ValidateRequest();

                // Site must name a SiteCodeType member; Enum.TryParse here is case sensitive and
                // also accepts numeric strings. On failure a user error is recorded and the run
                // returns, and finally still completes the message.
                if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteCode))
                {
                    userError = UtilsType.CreateUserError(queueMessage, $"{localizer["Site is not a valid site"]}");
                    return;
                }

                string customerId = queueMessage.CustomerId;
                string userId = queueMessage.eBayUserId;

                RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                if (runTimeEnvironment == RunTimeEnvironmentEnum.Unknown)
                {
                    // if user id, seller id was not available with queue message
                    (customerId, userId) = await DetermineUserIdToUseForeBaySpecificApiCall(null).ConfigureAwait(continueOnCapturedContext: false);
                    // The environment is recomputed from the substitute customer id, and the
                    // message is rewritten so that the account lookup and the API calls below use
                    // that identity.
                    runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                    queueMessage.CustomerId = customerId;
                    queueMessage.eBayUserId = userId;
                    queueMessage.RunTimeEnvironment = $"{runTimeEnvironment}";
                }

                _log?.LogInformation("Started RefreshCategoriesForSite: {siteCode}", siteCode);

                eBaySellerAccount account = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(continueOnCapturedContext: false);

                if (account == null)
                {
                    userError = UtilsType.CreateUserError(queueMessage, $"{localizer["System account is invalid"]}");
                    return;
                }

                // Sets the inherited authToken used by both API calls below;
                // SaveTokenInDbIfRequired runs after each call, before its response is inspected.
                await CreateAuthTokenFromAccount(account).ConfigureAwait(continueOnCapturedContext: false);

                eBayAPIManagerType apiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);
                TradingApiResponse apiResponse = await apiManager.GetCategoriesVersion(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode).ConfigureAwait(continueOnCapturedContext: false);
                await SaveTokenInDbIfRequired().ConfigureAwait(continueOnCapturedContext: false);
                // The call URL is recorded on the message before the null check, so it is kept
                // even when eBay returns no response.
                AddApiCallUrl(queueMessage, apiResponse);

                if (apiResponse.Response == null)
                {
                    throw new NullResposeFromeBay("There was no response from eBay");
                }

                // When ProcessApiResponse reports false, the run stops before any category is read
                // or written.
                if (!await ProcessApiResponse(apiResponse, new string[] { }).ConfigureAwait(continueOnCapturedContext: false)) { return; }

                GetCategoriesResponseType getCategoriesVersionResponseType = (GetCategoriesResponseType)apiResponse.Response;
                string? versionPerAPI = getCategoriesVersionResponseType.CategoryVersion;

                eBaySiteProperty siteProperties = await db.GeteBaySitePropertyForSiteAsync(queueMessage.Site).ConfigureAwait(continueOnCapturedContext: false);
                // The full download is skipped only when stored properties exist and their version
                // string equals eBay's; two nulls also count as equal. With no stored properties,
                // the categories are always fetched.
                if (siteProperties != null && siteProperties.LatestCategoryVersion == versionPerAPI)
                {
                    // No need to fetch categories as we already have the latest version
                    queueMessage.Errors.Clear();
                    return;
                }

                _log?.LogInformation("Executing eBay API GetCategories for site: {siteCode}", siteCode);
                apiResponse = await apiManager.GetCategoriesAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode, false, false).ConfigureAwait(continueOnCapturedContext: false);
                await SaveTokenInDbIfRequired().ConfigureAwait(continueOnCapturedContext: false);
                AddApiCallUrl(queueMessage, apiResponse);

                if (apiResponse.Response == null)
                {
                    throw new NullResposeFromeBay("There was no response from eBay");
                }

                GetCategoriesResponseType getCategoriesResponseType = (GetCategoriesResponseType)apiResponse.Response;
                // An unsuccessful response stores the messages from GetAllMessages with true as
                // the user error and those with false as its warnings, leaving the database
                // untouched.
                if (!eBayAPIManagerType.IsSuccessful(getCategoriesResponseType))
                {
                    userError = UtilsType.CreateUserError(queueMessage, eBayAPIManagerType.GetAllMessages(getCategoriesResponseType, true));
                    userError.Warnings = eBayAPIManagerType.GetAllMessages(getCategoriesResponseType, false);

                    return;
                }

                // With a null CategoryArray nothing is saved, deleted or versioned, yet the errors
                // are still cleared below.
                if (getCategoriesResponseType.CategoryArray != null)
                {
                    HashSet<string> uniqueSetOfCategoryIds = new HashSet<string>();
                    Dictionary<string, CategoryType> mapOfCategoryById = new Dictionary<string, CategoryType>();
                    foreach (CategoryType eBayCategoryTemp in getCategoriesResponseType.CategoryArray)
                    {
                        // Dictionary.Add throws on a CategoryID repeated within the current batch,
                        // which aborts the run through the catch. The HashSet keeps every id
                        // across batches for the delete step, while the dictionary is cleared
                        // after each save.
                        mapOfCategoryById.Add(eBayCategoryTemp.CategoryID, eBayCategoryTemp);
                        uniqueSetOfCategoryIds.Add(eBayCategoryTemp.CategoryID);
                        if (mapOfCategoryById.Count == MAX_CATEGORIES_PER_BATCH)
                        {
                            await SaveCategoriesInDbAsync(queueMessage.Site, mapOfCategoryById).ConfigureAwait(false);
                            mapOfCategoryById.Clear();
                        }
                    }

                    if (mapOfCategoryById.Count > 0)
                    {
                        await SaveCategoriesInDbAsync(queueMessage.Site, mapOfCategoryById).ConfigureAwait(false);
                    }

                    // Delete extra categories which doesnot exist anymore in latest version
                    await DeleteCategoriesExtraInDbAsync(queueMessage.Site, uniqueSetOfCategoryIds).ConfigureAwait(continueOnCapturedContext: false);

                    // The version is written only after all saves and deletes finish, so a failure
                    // midway leaves the old version in place and the next run downloads again.
                    if (siteProperties == null)
                    {
                        siteProperties = new eBaySiteProperty();
                    }

                    siteProperties.SiteId = queueMessage.Site;
                    siteProperties.LatestCategoryVersion = versionPerAPI;                    
                    // The count falls back to 0 when eBay did not specify it.
                    siteProperties.CategoryCount = getCategoriesResponseType.CategoryCountSpecified ? getCategoriesResponseType.CategoryCount : 0;
                    siteProperties.LastUpdatedOn = DateTime.UtcNow;

                    await db.SaveeBaySiteProperty(siteProperties).ConfigureAwait(continueOnCapturedContext: false);

                }

                // Clears errors gathered earlier in the run, so a successful refresh completes
                // without them.
                queueMessage.Errors.Clear();

            }
            catch (Exception ex)
            {
                // HandleException produces the coding error stored in finally; the exception and
                // its stack trace are also logged.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(continueOnCapturedContext: false);
                _log?.LogError("Exception: {ex}", ex);
                _log?.LogError("Stack trace: {stackTrace}", ex.StackTrace);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Upserts one batch. Existing rows for the batch's ids are loaded; a matching row is
        /// reused or a new one is created, its fields are overwritten from eBay's data, and all
        /// saves start at once and are awaited together.
        /// </summary>
        private async Task SaveCategoriesInDbAsync(string site, Dictionary<string, CategoryType> mapOfeBayCategoryById)
        {
            List<eBayCategory> categoryListTemp = await db.GeteBayCategoriesByIds(site, mapOfeBayCategoryById.Keys.ToList()).ConfigureAwait(continueOnCapturedContext: false);
            Dictionary<string, eBayCategory> mapOfEbayCategoryByIdTemp = new Dictionary<string, eBayCategory>();
            foreach (eBayCategory eBayCategoryTemp in categoryListTemp)
            {
                // A CategoryId returned twice by the database makes Add throw, which aborts the
                // batch before any save starts.
                mapOfEbayCategoryByIdTemp.Add(eBayCategoryTemp.CategoryId, eBayCategoryTemp);
            }

            List<Task> tasks = new List<Task>();
            foreach (string categoryId in mapOfeBayCategoryById.Keys)
            {
                CategoryType eBayCategoryType = mapOfeBayCategoryById[categoryId];
                eBayCategory eBayCategory;
                if (mapOfEbayCategoryByIdTemp.ContainsKey(categoryId))
                {
                    eBayCategory = mapOfEbayCategoryByIdTemp[categoryId];
                }
                else
                {
                    eBayCategory = new eBayCategory();
                }

                eBayCategory.SiteId = site;
                eBayCategory.CategoryId = categoryId;
                // Each flag is true only when eBay both specified it and set it true; an
                // unspecified flag is stored as false.
                eBayCategory.AutoPayEnabled = eBayCategoryType.AutoPayEnabledSpecified && eBayCategoryType.AutoPayEnabled;
                eBayCategory.B2BVATEnabled = eBayCategoryType.B2BVATEnabledSpecified && eBayCategoryType.B2BVATEnabled;
                eBayCategory.BestOfferEnabled = eBayCategoryType.BestOfferEnabledSpecified && eBayCategoryType.BestOfferEnabled;
                // An unspecified level defaults to 1.
                eBayCategory.CategoryLevel = eBayCategoryType.CategoryLevelSpecified ? eBayCategoryType.CategoryLevel : 1;
                eBayCategory.CategoryName = eBayCategoryType.CategoryName;
                // The parent id is the last entry of CategoryParentID, or an empty string when the
                // array is null or empty; for example, ["10", "25"] gives "25". The full array is
                // stored on the next line.
                eBayCategory.CategoryParentId = eBayCategoryType.CategoryParentID != null && eBayCategoryType.CategoryParentID.Length > 0 ? eBayCategoryType.CategoryParentID[eBayCategoryType.CategoryParentID.Length - 1] : string.Empty;
                eBayCategory.CategoryParentIds = eBayCategoryType.CategoryParentID;
                eBayCategory.Expired = eBayCategoryType.ExpiredSpecified && eBayCategoryType.Expired;
                eBayCategory.IntlAutosFixedCat = eBayCategoryType.IntlAutosFixedCatSpecified && eBayCategoryType.IntlAutosFixedCat;
                eBayCategory.LeafCategory = eBayCategoryType.LeafCategorySpecified && eBayCategoryType.LeafCategory;
                eBayCategory.LSD = eBayCategoryType.LSDSpecified && eBayCategoryType.LSD;
                eBayCategory.ORPA = eBayCategoryType.ORPASpecified && eBayCategoryType.ORPA;
                eBayCategory.ORRA = eBayCategoryType.ORRASpecified && eBayCategoryType.ORRA;
                eBayCategory.SellerGuaranteeEligible = eBayCategoryType.SellerGuaranteeEligibleSpecified && eBayCategoryType.SellerGuaranteeEligible;
                eBayCategory.Virtual = eBayCategoryType.VirtualSpecified && eBayCategoryType.Virtual;

                // Saves are not awaited one by one; Task.WhenAll below waits for all of them and
                // rethrows if any fails.
                tasks.Add(db.SaveeBayCategory(eBayCategory));
            }

            await Task.WhenAll(tasks).ConfigureAwait(continueOnCapturedContext: false);


        }

        /// <summary>
        /// Removes every stored category of the site whose id was not in eBay's latest list. Each
        /// missing id is reloaded one at a time, and only a row that still exists is deleted; the
        /// deletes run concurrently and are awaited together.
        /// </summary>
        private async Task DeleteCategoriesExtraInDbAsync(string site, HashSet<string> uniqueSetOfCategoryIds)
        {
            List<Task> deleteTasks = new List<Task>();
            List<string> categoryIdsInDbTemp = await db.GetAlleBayCategoryIds(site).ConfigureAwait(continueOnCapturedContext: false);
            foreach (string categoryId in categoryIdsInDbTemp)
            {
                if (!uniqueSetOfCategoryIds.Contains(categoryId))
                {
                    eBayCategory eBayCategoryTemp = await db.GeteBayCategoryByIdAsync(site, categoryId).ConfigureAwait(continueOnCapturedContext: false);
                    if (eBayCategoryTemp != null)
                    {
                        deleteTasks.Add(db.DeleteeBayCategory(eBayCategoryTemp));
                    }
                }
            }

            await Task.WhenAll(deleteTasks).ConfigureAwait(continueOnCapturedContext: false);

        }

        /// <summary>
        /// Recursive: loads the category's children, queues its own delete, then descends depth
        /// first into each child. The delete tasks go into the caller's list without being awaited,
        /// so the caller must await that list; uniqueSetOfCategoryIds is passed down unchanged.
        /// </summary>
        private async Task DeleteCategoryAndChildrenAsync(eBayCategory category, string site, HashSet<string> uniqueSetOfCategoryIds, List<Task> deleteTasks)
        {
            List<eBayCategory> listOfChildCategories = await db.GetAllChildreneBayCategoriesForSiteAsync(site, category.CategoryId).ConfigureAwait(continueOnCapturedContext: false);
            deleteTasks.Add(db.DeleteeBayCategory(category));
            foreach (eBayCategory categoryTemp in listOfChildCategories)
            {
                await DeleteCategoryAndChildrenAsync(categoryTemp, site, uniqueSetOfCategoryIds, deleteTasks).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        /// <summary>
        /// Both checks run before throwing. When Site and eBayUserId are both blank, the second
        /// message replaces the first, so only the eBayUserId error is kept. Throwing sends the run
        /// to the catch in RunAsync with userError already set.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.Site))
            {
                userError = UtilsType.CreateUserError(queueMessage, $"{localizer["Site is not specified"]}");
            }
            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, $"{localizer["eBayUserId is not specified"]}");
            }

            if (userError != null)
            {
                throw new Exception($"{localizer["Validation failed"]}");
            }
        }
    }
}

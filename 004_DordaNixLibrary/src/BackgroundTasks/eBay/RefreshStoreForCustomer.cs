/*
 * Handles a queued request to sync a customer's eBay store categories into the database. The JSON
 * message is deserialized and passed through Init and validation. The Trading API GetStore call
 * then runs for each eligible seller account. Each returned category tree is flattened and
 * compared with the stored rows, then saved or deleted. Errors are turned into a coding error, and
 * the message is marked completed in the finally block whatever the outcome.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.ServiceModel.Channels;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using SiteCodeType = DordaNix.Library.SiteCodeType;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshStoreForCustomer : BaseFunction
    {
        public RefreshStoreForCustomer(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory? loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RefreshStoreForCustomer>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            // The deserialized message goes straight to the typed overload, so both entry points
            // share the same error handling and completion step.
            QueueMessage qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                // Init sets up the queueMessage field from qm, and every later step reads that
                // field. If it is still null, the method returns, but the finally block still
                // runs.
                await Init(qm).ConfigureAwait(false);
                if (queueMessage == null)
                {
                    return;
                }

                // A userError recorded during Init is turned into an exception here. That sends
                // the flow to the catch block instead of calling eBay.
                ValidateRequest();
                await RefreshStoreFromeBayAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                CodingError ce = await HandleException(queueMessage, exception).ConfigureAwait(false);
                // The handled error is kept in codingError so the finally block can store it with
                // the message status.
                codingError = ce;
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        private void ValidateRequest()
        {
            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }

        private async Task RefreshStoreFromeBayAsync()
        {
            _log?.LogInformation("Reading list of all eBay accounts");

            List<eBaySellerAccount> sellerAccounts = await db.GetAlleBaySellerAccounts(queueMessage.CustomerId).ConfigureAwait(false);
            // The environment is worked out once per customer and reused for every account in the
            // loop.
            RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
            
            foreach (eBaySellerAccount account in sellerAccounts)
            {
                // Accounts flagged for re-authorisation are skipped silently, with no info message
                // added.
                if (account.NeedsReAuth)
                {
                    continue;
                }

                // A blank eBayUserId in the message means every account is refreshed. Otherwise
                // only the account with that exact UserId is refreshed.
                if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId) || account.UserId == queueMessage.eBayUserId)
                {
                    if (!account.StoreOwner)
                    {
                        queueMessage.InfoMessages.Add("eBay user Id: " + account.UserId + " does not have a store");
                        continue;
                    }

                    _log?.LogInformation("Getting store categories for eBay for account: {userId}",account.UserId);
                    eBayApi.TradingApiResponse apiResponse = await GetStoreForSpecificeBaySellerIdFromeBayAsync(queueMessage.CustomerId, runTimeEnvironment, account).ConfigureAwait(false);
                    if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                    {
                        // A failed response ends the whole refresh. Accounts later in the list are
                        // not processed for this message.
                        return;
                    }
                    // The cast is only reached after ProcessApiResponse returned true.
                    GetStoreResponseType response = (GetStoreResponseType)apiResponse.Response;
                    await UpdateDatabaseAsync(queueMessage.CustomerId, account.UserId, response).ConfigureAwait(false);
               }
            }          
        }

        private async Task<eBayApi.TradingApiResponse> GetStoreForSpecificeBaySellerIdFromeBayAsync(string customerId, RunTimeEnvironmentEnum runTimeEnvironment, eBaySellerAccount account)
        {
            eBayApi.eBayAPIManagerType _apiManager = new eBayApi.eBayAPIManagerType(runTimeEnvironment, apiCredentials);
            // account.Site must match a SiteCodeType member name. Enum.Parse throws otherwise, and
            // RunAsync's catch block handles it.
            SiteCodeType siteCode = (SiteCodeType)Enum.Parse(typeof(SiteCodeType), account.Site);
            // The token preparation is awaited before GetStoreAsync, which reads the authToken
            // field.
            await CreateAuthTokenFromAccount(account).ConfigureAwait(false);
            eBayApi.TradingApiResponse apiResponse = await _apiManager.GetStoreAsync(customerId, account.UserId, authToken, siteCode).ConfigureAwait(false);
            await ProcessApiResponse(apiResponse).ConfigureAwait(false);
            return apiResponse;
        }

        private async Task UpdateDatabaseAsync(string customerId, string eBayUserId, GetStoreResponseType response)
        {
            // A missing store or category list returns without changes, so stored categories are
            // kept rather than deleted.
            if (response.Store == null)
            {
                return;
            }

            if (response.Store.CustomCategories == null)
            {
                return;
            }

            List<StoreCategory> toDelete = new List<StoreCategory>();

            List<StoreCategory> currentStoreCategories = await db.GetAllStoreCategoriesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false);
            List<StoreCategory> storeCategoriesFromeBay = BuildStoreCategoriesFromResponse(customerId, eBayUserId, response);

            // hack to remove duplicates if we have them
            Dictionary<long, StoreCategory> d = new Dictionary<long, StoreCategory>();
            // Only the first stored row per CategoryId is kept in d. Any later row with the same
            // id is queued for deletion.
            foreach (StoreCategory str in currentStoreCategories)
            {
                if (!d.ContainsKey(str.CategoryId))
                {
                    d.Add(str.CategoryId, str);
                }
                else
                {
                    toDelete.Add(str);
                }
            }

            Dictionary<long, StoreCategory> uniqStoreCategoriesFromeBay = new Dictionary<long, StoreCategory>();
            foreach (StoreCategory str in storeCategoriesFromeBay)
            {
                // Dictionary.Add throws ArgumentException if the response has the same CategoryId
                // twice.
                uniqStoreCategoriesFromeBay.Add(str.CategoryId, str);
            }

            List<StoreCategory> modified = new List<StoreCategory>();

            // build the update list
            foreach (StoreCategory ct in currentStoreCategories)
            {
                // Stored rows whose id no longer comes from eBay are deleted. Rows with a matching
                // id are passed to BaseModel.UpdateModel, and a false result puts them in
                // modified.
                if (!uniqStoreCategoriesFromeBay.ContainsKey(ct.CategoryId))
                {
                    toDelete.Add(ct);
                }
                else if (!BaseModel.UpdateModel(ct, uniqStoreCategoriesFromeBay[ct.CategoryId]))
                {
                    // check to see if we updated the category and it was updated
                    modified.Add(ct);
                }
            }

            // build create list.
            foreach (StoreCategory ct in storeCategoriesFromeBay)
            {
                // Categories from eBay whose id is not stored yet are added to the save list as
                // new rows.
                if (!d.ContainsKey(ct.CategoryId))
                {
                    currentStoreCategories.Add(ct);
                }
            }

            // After these removals, the save list holds the new categories plus the stored rows
            // for which UpdateModel returned true. For example, with stored ids {2,3} and eBay ids
            // {2,4}: 3 is deleted, 4 is created, and 2 is saved only if UpdateModel returned true.
            foreach (StoreCategory ct in toDelete)
            {
                currentStoreCategories.Remove(ct);
            }

            foreach (StoreCategory ct in modified)
            {
                currentStoreCategories.Remove(ct);
            }

            // make save/update and delete tasks.
            List<Task> l = new List<Task>();
            foreach (StoreCategory sc in currentStoreCategories)
            {
                l.Add(db.SaveStoreCategory(customerId, sc));
            }

            foreach (StoreCategory sc in toDelete)
            {
                l.Add(db.DeleteStoreCategory(customerId, sc));
            }
            // Saves and deletes run at the same time, and the method does not finish until all of
            // them are done.
            await Task.WhenAll(l).ConfigureAwait(false);
        }

        private List<StoreCategory> BuildStoreCategoriesFromResponse(string customerId, string eBayUserId, GetStoreResponseType response)
        {
            List<StoreCategory> allCategorys = new List<StoreCategory>();
            // Every top-level category starts a depth-first walk, so the flat list has each parent
            // just before its descendants.
            foreach (StoreCustomCategoryType sct in response.Store.CustomCategories)
            {
                CreateModelFromStoreCategory(customerId, eBayUserId, null, sct, allCategorys);
            }
            return allCategorys;
        }

        private List<StoreCategory> CreateModelFromStoreCategory(string customerId, string eBayUserId, StoreCategory? parentModel, StoreCustomCategoryType storeCategory, List<StoreCategory> storeCategories)
        {
            StoreCategory sc = new StoreCategory()
            {
                CustomerId = customerId,
                Type = DocumentTypeEnum.StoreCategory.ToString(),
                eBayUserId = eBayUserId,
                CategoryId = storeCategory.CategoryID,
                Name = storeCategory.Name,
                Order = storeCategory.Order
            };

            // Top-level categories get no ParentCategoryId. Each child gets the CategoryId of the
            // model created one level up.
            if (parentModel != null)
            {
                sc.ParentCategoryId = parentModel.CategoryId;
            }
            storeCategories.Add(sc);

            if (storeCategory.ChildCategory != null)
            {
                foreach (StoreCustomCategoryType child in storeCategory.ChildCategory)
                {
                    // The recursive calls add to the same list passed in, so their return value is
                    // not needed.
                    CreateModelFromStoreCategory(customerId, eBayUserId, sc, child, storeCategories);
                }
            }
            return storeCategories;
        }
    }
}

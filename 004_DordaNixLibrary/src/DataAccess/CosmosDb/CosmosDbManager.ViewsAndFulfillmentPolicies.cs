/*
 * Reads and writes per-customer documents in the CustomerData collection: lookup lists for sites,
 * consignors, consignor policies and seller accounts, Twitter accounts, grid views and fulfillment
 * policies. Queries are built as SQL text that filters on a partition key from MakePartitionKey,
 * and free-text values are passed through EscapeQueryValue first. User views are stored documents,
 * while each "Overview" view is built in memory and never read from the database. Fulfillment
 * policy reads check three cache levels (customer, customer plus eBayUserId, and those plus
 * siteId) before querying, and a save clears all three. Each save or delete first calls a
 * SetStandardFields overload to stamp the customer id, type and id.
 */
using Microsoft.Azure.Cosmos;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        /// <summary>
        /// Builds the list of selected sites from the comma-separated SelectedSites setting, keyed
        /// and valued by the site code. If no setting exists, the list is empty. Duplicates are
        /// dropped, and the setting is rewritten when any were found.
        /// </summary>
        private async Task<SortedList<string, object>> PopulateSitesAsync(string customerId)
        {
            SortedList<string, object> availableValues = new SortedList<string, object>();

            Setting selectedSites = await GetSettingByNameAsync(customerId, SettingNameEnum.SelectedSites).ConfigureAwait(false);
            if (selectedSites != null)
            {
                bool changed = false;
                // RemoveEmptyEntries skips blanks without marking the setting as changed. For
                // example, "US,,UK" gives UK and US but is not saved back.
                foreach (string s in selectedSites.SettingValue.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (availableValues.ContainsKey(s) == false)
                    {
                        availableValues.Add(s, s);
                    }
                    else
                    {
                        // Only a repeated site triggers the rewrite. For example, "US,UK,US" gives
                        // the keys {UK, US} and saves "UK,US". A value that is only out of order
                        // is left as stored.
                        changed = true;
                    }
                }
                if (changed)
                {
                    // persist the fix
                    selectedSites.SettingValue = string.Join(",", availableValues.Keys);
                    await SaveSettingAsync(customerId, selectedSites).ConfigureAwait(false);
                }
            }

            return availableValues;
        }

        /// <summary>
        /// Maps each consignor policy's name to its id for use as a lookup list. Names must be
        /// unique, because SortedList.Add throws ArgumentException on a repeated key, unlike the
        /// duplicate handling in PopulateSitesAsync.
        /// </summary>
        private async Task<SortedList<string, object>> PopulateConsignorPoliciesAsync(string customerId)
        {
            SortedList<string, object> availableValues = new SortedList<string, object>();

            List<ConsignorPolicy> consignorPolicies = await GetAllConsignorPolicies(customerId).ConfigureAwait(false);
            foreach (ConsignorPolicy consignorPolicy in consignorPolicies)
            {
                availableValues.Add(consignorPolicy.PolicyName, consignorPolicy.ConsignorPolicyId);
            }

            return availableValues;
        }

        /// <summary>
        /// Maps consignor names to consignor ids. A repeated ConsignorName makes Add throw, because
        /// SortedList keys must be unique.
        /// </summary>
        private async Task<SortedList<string, object>> PopulateConsignorsAsync(string customerId)
        {
            SortedList<string, object> availableValues = new SortedList<string, object>();

            List<Consignor> consignors = await GetAllConsignors(customerId).ConfigureAwait(false);
            foreach (Consignor consignor in consignors)
            {
                availableValues.Add(consignor.ConsignorName, consignor.ConsignorId);
            }

            return availableValues;
        }

        /// <summary>
        /// Uses UserId as both key and value, so the list serves as a sorted set of seller user
        /// ids. A repeated UserId makes Add throw.
        /// </summary>
        private async Task<SortedList<string, object>> PopulateAvailableSellerAccountsAsync(string customerId)
        {
            SortedList<string, object> availableValues = new SortedList<string, object>();

            List<eBaySellerAccount> eBaySellerAccounts = await GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
            foreach (eBaySellerAccount eBaySellerAccount in eBaySellerAccounts)
            {
                availableValues.Add(eBaySellerAccount.UserId, eBaySellerAccount.UserId);
            }

            return availableValues;
        }

        #region TwitterAccount
        /// <summary>
        /// Returns every Twitter account document for the customer by matching only the
        /// TwitterAccount partition key.
        /// </summary>
        public async Task<List<TwitterAccount>> GetAllTwitterAccountsAsync(string customerId)
        {
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{CosmosDbConstants.PK} = '{MakePartitionKey(customerId, DocumentTypeEnum.TwitterAccount)}'"
                ;

            return await ExecuteSQLAsync<TwitterAccount>(sql, CollectionIds.CustomerData);
        }

        /// <summary>
        /// Looks up one account by AccountName within the customer's TwitterAccount partition. It
        /// returns the first match, or null when the query yields null or nothing.
        /// </summary>
        public async Task<TwitterAccount> GetTwitterAccountByNameAsync(string customerId, string accountName)
        {
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{CosmosDbConstants.PK} = '{MakePartitionKey(customerId, DocumentTypeEnum.TwitterAccount)}' AND " +
                $"c.{CosmosDbConstants.AccountName} = '{EscapeQueryValue(accountName)}'";

            List<TwitterAccount> accounts = await ExecuteSQLAsync<TwitterAccount>(sql, CollectionIds.CustomerData);
            if ((accounts != null) && (accounts.Count > 0))
            {
                return accounts[0];
            }

            return null;
        }

        /// <summary>
        /// Stamps the customer, type and id before saving, so the document id comes from the
        /// account name and saving the same name again targets the same document.
        /// </summary>
        public Task<bool> SaveTwitterAccount(string customerId, TwitterAccount model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        /// <summary>
        /// Stamps the same fields as the save path, so the delete targets the id the save produced.
        /// </summary>
        public Task<bool> DeleteTwitterAccount(string customerId, TwitterAccount model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        /// <summary>
        /// The id is the type name and AccountName joined by an underscore. For example,
        /// AccountName "shop" gives "TwitterAccount_shop".
        /// </summary>
        private static void SetStandardFields(string customerId, TwitterAccount model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.TwitterAccount.ToString();
            model.id = model.Type + "_" + model.AccountName;
        }
        #endregion

        #region WatchLister Views
        /// <summary>
        /// systemOnly selects the source. True returns only system views, false returns only this
        /// customer's views, and null merges both and re-sorts them. viewType null means every view
        /// type.
        /// </summary>
        public async Task<List<View>> GetAllViewsForViewTypeAsync(string customerId, ViewTypeEnum? viewType, bool? systemOnly)
        {
            if (systemOnly != null)
            {
                if (systemOnly == true)
                {
                    return await GetAllSystemViewsAsync(viewType).ConfigureAwait(false);
                }
                else
                {
                    return await GetAllUserViewsAsync(customerId, viewType).ConfigureAwait(false);
                }
            }
            else
            {
                List<View> systemViews = await GetAllSystemViewsAsync(viewType).ConfigureAwait(false);
                List<View> userViews = await GetAllUserViewsAsync(customerId, viewType).ConfigureAwait(false);
                // The user views are appended onto the system list. The combined list is then
                // ordered by the ViewType string and then by ViewName, replacing the per-query
                // ViewName order.
                systemViews.AddRange(userViews);
                systemViews = systemViews.OrderBy(o => o.ViewType).ThenBy(o => o.ViewName).ToList();
                return systemViews;
            }
        }

        /// <summary>
        /// Returns a view by type and name. The name "Overview" is always answered from the
        /// in-memory builders, so a stored user view with that name is only reachable through
        /// GetUserViewDetailsAsync.
        /// </summary>
        public async Task<View> GetViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName)
        {
            if (viewName == "Overview")
            {
                if (viewType == ViewTypeEnum.ListingView)
                {
                    return await CreateListingViewOverview().ConfigureAwait(false);
                }
                else if (viewType == ViewTypeEnum.TransactionView)
                {
                    return await CreateTransactionViewOverview().ConfigureAwait(false);
                }
                // Any other view type falls back to the listing Overview.
                return await CreateListingViewOverview().ConfigureAwait(false);
            }
            else
            {
                // as at R5.5.0 there are only two types of view - Listing Views & Transaction Views
                // User View are stored in Cosmos Db, System Views are created in code
                // Overview is the only System View & created in code (see CreateListingViewOverview & CreateTransactionViewOverview
                DocumentTypeEnum documentType = DocumentTypeEnum.UserView;
                // viewType is interpolated as its enum name, which is the same string the
                // View.ViewType property holds when views are built in this file.
                string sql = $"SELECT * FROM c where " +
                    $"c.{CosmosDbConstants.PK} = '{MakePartitionKey(customerId, documentType)}' AND " +
                    $"c.{CosmosDbConstants.ViewType} = '{viewType}' AND " +
                    $"c.{CosmosDbConstants.ViewName} = '{EscapeQueryValue(viewName)}'";

                List<View> views = await ExecuteSQLAsync<View>(sql, CollectionIds.CustomerData).ConfigureAwait(false);
                View model = null;
                if ((views != null) && (views.Count > 0))
                {
                    model = views[0];
                    // Marking the view as not system matters when it is saved again, because
                    // SetStandardFields derives the document type from IsSystem and would
                    // otherwise file it as a SystemView.
                    model.IsSystem = false;
                    // Reorders the columns by DisplayIndex ascending, the same order the Overview
                    // builders assign.
                    model.Columns.Sort(delegate (ViewColumn p1, ViewColumn p2) { return p1.DisplayIndex < p2.DisplayIndex ? -1 : 1; });
                }

                return model;
            }
        }
        /// <summary>
        /// Returns the first stored user view matching the type and name, or null. Unlike
        /// GetViewDetailsAsync, it does not treat "Overview" specially.
        /// </summary>
        public async Task<View> GetUserViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName)
        {
            // as at R5.5.0 there are only two types of view - Listing Views & Transaction Views
            // User View are stored in Cosmos Db, System Views are created in code
            // Overview is the only System View & created in code (see CreateListingViewOverview & CreateTransactionViewOverview
            DocumentTypeEnum documentType = DocumentTypeEnum.UserView;
            string sql = $"SELECT * FROM c where " +
                $"c.{CosmosDbConstants.PK} = '{MakePartitionKey(customerId, documentType)}' AND " +
                $"c.{CosmosDbConstants.ViewType} = '{viewType}' AND " +
                $"c.{CosmosDbConstants.ViewName} = '{EscapeQueryValue(viewName)}'";

            List<View> views = await ExecuteSQLAsync<View>(sql, CollectionIds.CustomerData).ConfigureAwait(false);
            View model = null;
            if ((views != null) && (views.Count > 0))
            {
                model = views[0];
                model.IsSystem = false;
                model.Columns.Sort(delegate (ViewColumn p1, ViewColumn p2) { return p1.DisplayIndex < p2.DisplayIndex ? -1 : 1; });
            }

            return model;
        }

        /// <summary>
        /// System views come from a partition keyed by "0" instead of a customer id, so the result
        /// does not depend on the customer. Adding the optional ViewType filter before ORDER BY
        /// keeps the clause order valid.
        /// </summary>
        private async Task<List<View>> GetAllSystemViewsAsync(ViewTypeEnum? viewType)
        {
            string pk = "0";
            string sql = $"SELECT * FROM c where " +
                $"c.{CosmosDbConstants.PK} = '{MakePartitionKey(pk, DocumentTypeEnum.SystemView)}'";
            if (viewType != null)
            {
                sql += $" AND c.{CosmosDbConstants.ViewType} = '{viewType}'";
            }
            sql += $" ORDER BY c.{CosmosDbConstants.ViewName}";
            // Passes partitionKey as null explicitly, unlike the fulfillment-policy queries, which
            // pass the pk they filter on.
            List<View> views = await ExecuteSQLAsync<View>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: null).ConfigureAwait(false);
            return views;
        }

        /// <summary>
        /// Same query shape as the system lookup, but against the customer's UserView partition,
        /// ordered by ViewName.
        /// </summary>
        private async Task<List<View>> GetAllUserViewsAsync(string customerId, ViewTypeEnum? viewType)
        {
            string sql = $"SELECT * FROM c where " +
                $"c.{CosmosDbConstants.PK} = '{MakePartitionKey(customerId, DocumentTypeEnum.UserView)}'";
            if (viewType != null)
            {
                sql += $" AND c.{CosmosDbConstants.ViewType} = '{viewType}'";
            }
            sql += $" ORDER BY c.{CosmosDbConstants.ViewName}";
            List<View> views = await ExecuteSQLAsync<View>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: null).ConfigureAwait(false);
            return views;
        }

        /// <summary>
        /// Builds the listing Overview in memory: 25 columns from the Listing table, with
        /// DisplayIndex set from 0 to 24 in the order added. For example, "Sku" is 0 and
        /// "DateLastRefreshed" is 24.
        /// </summary>
        public static Task<View> CreateListingViewOverview()
        {
            // as at R5.5.0 System View named "Overview" is created in code in order to allow greater controller over the columns
            // particularly for those columns taken from different sources e.g. Listings & WatchingListings
            // it's not envisaged that users will create their own Overview, so this will be the System View.

            List<string> columns = new List<string>(25);
            columns.Add("Sku");
            columns.Add("Title");
            columns.Add("ListingType");
            columns.Add("ListingStatus");
            columns.Add("QuantitySold");
            columns.Add("QuantityAvailable");
            columns.Add("StartPrice");
            columns.Add("CurrentPrice");
            columns.Add("BuyItNowPrice");
            columns.Add("ReservePrice");
            columns.Add("OriginalPrice");
            columns.Add("HasUnansweredQuestions");
            columns.Add("BidCount");
            columns.Add("HitCount");
            columns.Add("WatchCount");
            columns.Add("BestOfferCount");
            columns.Add("StartTime");
            columns.Add("EndTime");
            columns.Add("ScheduleTime");
            columns.Add("Site");
            columns.Add("Currency");
            columns.Add("ListingDuration");
            columns.Add("eBayItemId");
            columns.Add("ListingId");
            columns.Add("DateLastRefreshed");

            // The post-increment gives the current column i and then advances it, so indexes start
            // at 0 and match list positions.
            int i = 0;
            List<ViewColumn> viewColumns = new List<ViewColumn>();
            foreach (string column in columns)
            {
                viewColumns.Add(new ViewColumn()
                {
                    TableName = DocumentTypeEnum.Listing.ToString(),
                    ColumnName = column,
                    DisplayIndex = i++
                });
            }

            View view = new View()
            {
                ViewType = ViewTypeEnum.ListingView.ToString(),
                ViewName = "Overview",
                IsSystem = true,   // Overview is a built-in view. Users can't delete it.
                NumOfFrozenColumns = 0,
                Columns = viewColumns
            };

            return Task.FromResult<View>(view);
        }

        /// <summary>
        /// Stamps type and id from the view's own fields before saving, so the document id changes
        /// if ViewName or ViewType changes.
        /// </summary>
        public Task<bool> SaveViewAsync(string customerId, View model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        /// <summary>
        /// Must see the same IsSystem, ViewType and ViewName as the save for the derived id to
        /// match the stored document.
        /// </summary>
        public Task<bool> DeleteView(string customerId, View model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        private static void SetStandardFields(string customerId, View model)
        {
            model.CustomerId = customerId;
            model.Type = model.IsSystem ? DocumentTypeEnum.SystemView.ToString() : DocumentTypeEnum.UserView.ToString();
            // For example, a user listing view named "Mine" gets the id
            // "UserView_ListingView_Mine".
            model.id = $"{model.Type}_{model.ViewType}_{model.ViewName}";
        }

        // as at R5.5.0 System View "Overview" is created in code in order to allow greater controller over the columns
        // particularly for those columns taken from different sources e.g. Transactions & Orders
        // it's not envisaged that users will create their own Overview, so this will be the System View.
        private static Task<View> CreateTransactionViewOverview()
        {

            // Builds the transaction Overview with 33 columns from the Transaction table. The
            // capacity of 25 is only an initial size, and the list grows past it. DisplayIndex
            // runs from 0 to 32.
            List<string> columns = new List<string>(25);
            columns.Add("Name");
            columns.Add("Title");
            columns.Add("ActualShippingCost");
            columns.Add("BuyerUserId");
            columns.Add("OrderStatus");
            columns.Add("CancelStatus");
            columns.Add("Currency");
            columns.Add("DateLastRefreshed");
            columns.Add("IsMultiLegShipping");
            columns.Add("IsPaid");
            columns.Add("IsShipped");
            columns.Add("PaidTime");
            columns.Add("SellerUserId");
            columns.Add("ShippedTime");
            columns.Add("SiteId");
            columns.Add("Sku");
            columns.Add("BuyerEmailAddress");
            columns.Add("CMP_FinalValueFee");
            columns.Add("CMP_HandlingCostToSeller");
            columns.Add("CMP_PaypalFees");
            columns.Add("CMP_SalesTaxAmount");
            columns.Add("CMP_ShippingCostToSeller");
            columns.Add("CMP_ShippingServiceCost");
            columns.Add("CMP_TotaleBayFees");
            columns.Add("CreatedDate");
            columns.Add("FeedbackLeft");
            columns.Add("FeedbackReceived");
            columns.Add("InvoiceSentTime");
            columns.Add("ItemCost");
            columns.Add("ItemId");
            columns.Add("OrderId");
            columns.Add("QuantityPurchased");
            columns.Add("TransactionPrice");

            int i = 0;
            List<ViewColumn> viewColumns = new List<ViewColumn>();
            foreach (string column in columns)
            {
                viewColumns.Add(new ViewColumn()
                {
                    TableName = DocumentTypeEnum.Transaction.ToString(),
                    ColumnName = column,
                    DisplayIndex = i++
                });
            }

            View view = new View()
            {
                ViewType = ViewTypeEnum.TransactionView.ToString(),
                ViewName = "Overview",
                IsSystem = true,   // Overview is a built-in view. Users can't delete it.
                NumOfFrozenColumns = 0,
                Columns = viewColumns
            };

            return Task.FromResult<View>(view);
        }
        #endregion
        #region DordaNix WLFulfillmentPolicy

        /// <summary>
        /// Returns all of the customer's fulfillment policies ordered by PolicyName. It serves them
        /// from the customer-wide cache when present, and otherwise queries and fills that cache.
        /// </summary>
        public async Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPolicies(string customerId)
        {
            if (CachingService != null)
            {
                string cachedWLFulfillmentPolicies = await CachingService.GetStringAsync(customerId, availableWLFulfillmentPoliciesForCustomerCacheKey).ConfigureAwait(false);
                if (cachedWLFulfillmentPolicies != null)
                {
                    // A cached empty list serializes as "[]", which is not null, so an empty
                    // result is also served from the cache without a query.
                    return JsonSerializer.Deserialize<List<WLFulfillmentPolicy>>(cachedWLFulfillmentPolicies);
                }
            }

            string pk = MakePartitionKey(customerId, DocumentTypeEnum.WLFulfillmentPolicy);

            string sql = $"SELECT * FROM c WHERE " +
                $"c.{CosmosDbConstants.PK} = '{pk}' " +
                $"ORDER BY c.{CosmosDbConstants.PolicyName}";
            List<WLFulfillmentPolicy> models = await ExecuteSQLAsync<WLFulfillmentPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: pk).ConfigureAwait(false);

            if (CachingService != null)
            {
                // Stores the list in PolicyName order, so callers that filter this cached list
                // keep that order.
                await CachingService.SetStringAsync(customerId, availableWLFulfillmentPoliciesForCustomerCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Answers from the broadest cached data available. It filters the customer-wide list by
        /// eBayUserId, then tries the per-user entry, and only then queries. A query result is
        /// cached under the per-user key only.
        /// </summary>
        public async Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserId(string customerId,
            string eBayUserId)
        {
            if (CachingService != null)
            {
                string cacheData = await CachingService.GetStringAsync(customerId, availableWLFulfillmentPoliciesForCustomerCacheKey).ConfigureAwait(false);
                if (cacheData != null)
                {
                    // FindAll keeps the cached order, so the result stays sorted by PolicyName, as
                    // in a direct query.
                    return JsonSerializer.Deserialize<List<WLFulfillmentPolicy>>(cacheData)
                        .FindAll(x => x.eBayUserId == eBayUserId);
                }
                cacheData = await CachingService.GetStringAsync(customerId, eBayUserId, availableWLFulfillmentPoliciesForeBayUserIdCacheKey).ConfigureAwait(false);
                if (cacheData != null)
                {
                    return JsonSerializer.Deserialize<List<WLFulfillmentPolicy>>(cacheData);
                }
            }

            string pk = MakePartitionKey(customerId, DocumentTypeEnum.WLFulfillmentPolicy);

            string sql = $"SELECT * FROM c WHERE " +
                $"c.{CosmosDbConstants.PK} = '{pk}' AND " +
                $"c.{CosmosDbConstants.eBayUserId} = '{EscapeQueryValue(eBayUserId)}' " +
                $"ORDER BY c.{CosmosDbConstants.PolicyName}";
            List<WLFulfillmentPolicy> models = await ExecuteSQLAsync<WLFulfillmentPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: pk).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, eBayUserId, availableWLFulfillmentPoliciesForeBayUserIdCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Tries the three cache levels through the helper, where null means a miss. It then
        /// queries with both filters and caches the result under the most specific key.
        /// </summary>
        public async Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(string customerId,
            string eBayUserId, string siteId)
        {
            List<WLFulfillmentPolicy> cacheData = await GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (cacheData != null)
            {
                return cacheData;
            }

            string pk = MakePartitionKey(customerId, DocumentTypeEnum.WLFulfillmentPolicy);

            string sql = $"SELECT * FROM c WHERE " +
                $"c.{CosmosDbConstants.PK} = '{pk}' AND " +
                $"c.{CosmosDbConstants.eBayUserId} = '{EscapeQueryValue(eBayUserId)}' AND " +
                $"c.{CosmosDbConstants.SiteId} = '{EscapeQueryValue(siteId)}' " +
                $"ORDER BY c.{CosmosDbConstants.PolicyName}";
            List<WLFulfillmentPolicy> models = await ExecuteSQLAsync<WLFulfillmentPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: pk).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, eBayUserId, siteId, availableWLFulfillmentPoliciesForeBayUserIdAndSiteIdCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }
        /// <summary>
        /// Checks the caches from broadest to narrowest and applies whichever filters the found
        /// entry does not already cover. For example, a per-user entry is filtered only by SiteId.
        /// It returns null when there is no caching service or every level misses.
        /// </summary>
        private async Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteIdFromCache(string customerId, string eBayUserId, string siteId)
        {
            if (CachingService != null)
            {
                string cacheData = await CachingService.GetStringAsync(customerId, availableWLFulfillmentPoliciesForCustomerCacheKey).ConfigureAwait(false);
                if (cacheData != null)
                {
                    return JsonSerializer.Deserialize<List<WLFulfillmentPolicy>>(cacheData).FindAll(x => x.SiteId == siteId && x.eBayUserId == eBayUserId);
                }
                cacheData = await CachingService.GetStringAsync(customerId, eBayUserId, availableWLFulfillmentPoliciesForeBayUserIdCacheKey).ConfigureAwait(false);
                if (cacheData != null)
                {
                    return JsonSerializer.Deserialize<List<WLFulfillmentPolicy>>(cacheData).FindAll(x => x.SiteId == siteId);
                }
                cacheData = await CachingService.GetStringAsync(customerId, eBayUserId, siteId, availableWLFulfillmentPoliciesForeBayUserIdAndSiteIdCacheKey).ConfigureAwait(false);
                if (cacheData != null)
                {
                    return JsonSerializer.Deserialize<List<WLFulfillmentPolicy>>(cacheData);
                }
            }
            return null;
        }

        /// <summary>
        /// When any cache level holds a list, the answer comes only from that list. A policy
        /// missing from it returns null without reading the database.
        /// </summary>
        public async Task<WLFulfillmentPolicy> GetWLFulfillmentPolicyById(string customerId, string eBayUserId, string siteId,
            string policyId)
        {
            List<WLFulfillmentPolicy> cacheData = await GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (cacheData != null)
            {
                return cacheData.FirstOrDefault(x=> x.PolicyId == policyId);
            }

            // On a cache miss, the document is read by an id formed from the user, site and policy
            // id. For example, "seller1", "US" and "77" give "seller1_US_77".
            string id = $"{eBayUserId}_{siteId}_{policyId}";
            return await GetByIdAsync<WLFulfillmentPolicy>(customerId, DocumentTypeEnum.WLFulfillmentPolicy, id).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same cache-first rule as the lookup by id, matching PolicyName against
        /// profileName. On a miss, it queries all four fields and returns the first match or null.
        /// </summary>
        public async Task<WLFulfillmentPolicy> GetWLFulfillmentPolicyByName(string customerId, string eBayUserId, string siteId,
            string profileName)
        {
            List<WLFulfillmentPolicy> cacheData = await GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (cacheData != null)
            {
                return cacheData.FirstOrDefault(x=> x.PolicyName == profileName);
            }

            string pk = MakePartitionKey(customerId, DocumentTypeEnum.WLFulfillmentPolicy);
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{CosmosDbConstants.PK} = '{pk}' AND " +
                $"c.{CosmosDbConstants.eBayUserId} = '{EscapeQueryValue(eBayUserId)}' AND " +
                $"c.{CosmosDbConstants.SiteId} = '{EscapeQueryValue(siteId)}' AND " +
                $"c.{CosmosDbConstants.PolicyName} = '{EscapeQueryValue(profileName)}'";

            List<WLFulfillmentPolicy> models = await ExecuteSQLAsync<WLFulfillmentPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: pk).ConfigureAwait(false);
            if ((models != null) && (models.Count > 0))
            {
                return models[0];
            }

            return null;
        }


        /// <summary>
        /// Clears every cache entry that could contain this policy before saving: the customer-wide
        /// list, this user's list, and this user and site's list. The next read then repopulates
        /// from the database. Entries for other users or sites do not hold this policy and are left
        /// alone.
        /// </summary>
        public Task<bool> SaveWLFulfillmentPolicy(string customerId, WLFulfillmentPolicy model)
        {
            CachingService?.Remove(customerId, availableWLFulfillmentPoliciesForCustomerCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, availableWLFulfillmentPoliciesForeBayUserIdCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, model.SiteId, availableWLFulfillmentPoliciesForeBayUserIdAndSiteIdCacheKey);

            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }


        #endregion

        /// <summary>
        /// Escapes a value for a single-quoted literal in query text. Backslashes are doubled
        /// before quotes get a backslash; in the reverse order, the backslash added for each quote
        /// would be doubled again. For example, O'Brien becomes O\'Brien and a\b becomes a\\b. A
        /// null value is returned as null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}

/*
 * Data access for one customer's Twitter accounts, grid views and fulfillment policies, plus a
 * purge of everything a customer owns. Reads build a dictionary of property name to value and pass
 * it to the shared SearchAsync or GetAllAsync helpers, sometimes with a sort definition. Saves
 * stamp the caller's customerId onto the model before writing. Deletes first load that customer's
 * records and go ahead only if the model's id is among them. The built-in "Overview" views are
 * never stored: they are built in memory on each request, and user views live in the UserView
 * collection.
 */
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        #region TwitterAccount related methods

        /// <summary>
        /// Passes null as the sort definition, so the accounts come back in whatever order
        /// GetAllAsync returns without a sort.
        /// </summary>
        public Task<List<TwitterAccount>> GetAllTwitterAccountsAsync(string customerId)
        {
            return this.GetAllAsync<TwitterAccount>(MongoCollectionNames.TwitterAccount,
               customerId, null);
        }

        public async Task<TwitterAccount> GetTwitterAccountByNameAsync(string customerId, string accountName)
        {
            // Keys come from nameof, so the filter names always match the model's property names
            // if those properties are renamed.
            var columnValues = new Dictionary<string, object>
            {
                { nameof(TwitterAccount.CustomerId), customerId },
                { nameof(TwitterAccount.AccountName), accountName }
            };

            var accounts = await this.SearchAsync<TwitterAccount>(
                MongoCollectionNames.TwitterAccount,
                columnValues)
                .ConfigureAwait(false);

            // Yields the first match, or null when the customer has no account with that name.
            return accounts.FirstOrDefault();
        }

        public Task<bool> SaveTwitterAccount(string customerId, TwitterAccount model)
        {
            // Overwrites the model's CustomerId with the caller's, so the record is saved under
            // the customer passed in, whatever the model held before.
            SetStandardFields(customerId, model);
            return this.SaveAsync(MongoCollectionNames.TwitterAccount, model);
        }

        public async Task<bool> DeleteTwitterAccount(string customerId, TwitterAccount model)
        {
            // Runs before the ownership check, so the caller's model has its CustomerId changed
            // even when the delete is then refused.
            SetStandardFields(customerId, model);
            var accounts = await GetAllTwitterAccountsAsync(customerId).ConfigureAwait(false);
            // Ownership guard: the id must belong to one of this customer's accounts. For example,
            // if customer A passes an account id owned by customer B, that id is not in A's list,
            // so the method returns false and nothing is deleted. The static Equals also copes
            // with null ids.
            if (accounts == null || !accounts.Any(a => Equals(a.id, model.id)))
            {
                return false;
            }
            return await this.DeleteAsync<TwitterAccount>(MongoCollectionNames.TwitterAccount, model.id).ConfigureAwait(false);
        }

        /// <summary>
        /// Only CustomerId is stamped; an overload with the same name handles View models further
        /// down.
        /// </summary>
        private static void SetStandardFields(string customerId, TwitterAccount model)
        {
            model.CustomerId = customerId;
        }

        #endregion

        /// <summary>
        /// Purges a customer by running one delete per collection listed in MongoCollectionNames,
        /// all with the same CustomerId filter. The deletes run concurrently rather than one after
        /// another.
        /// </summary>
        public async Task DeleteAllDataForCustomer(string customerId)
        {
            var filterColDict = new Dictionary<string, object>
            {
                { nameof(BaseModel.CustomerId), customerId }
            };
            // Built once on BaseModel and reused for every collection, so every stored type is
            // matched on the same CustomerId field name.
            var filter = CreateFilterDefinition<BaseModel>(filterColDict);

            var deleteTasks = new List<Task>();
            // Each enum name is parsed back to its member, so every member of MongoCollectionNames
            // gets exactly one delete.
            foreach (var mongoCollName in Enum.GetNames<MongoCollectionNames>())
            {
                deleteTasks.Add(DeleteAsync(
                    Enum.Parse<MongoCollectionNames>(mongoCollName),
                    filter));

                // Caps the deletes in flight at 1000 by awaiting the batch and starting a new one.
                // With fewer collections than that, all deletes finish in the final WhenAll.
                if (deleteTasks.Count >= 1000)
                {
                    await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                    deleteTasks.Clear();
                }
            }
            // Awaits the remaining batch; if any delete faults, WhenAll rethrows after the others
            // have finished.
            await Task.WhenAll(deleteTasks).ConfigureAwait(false);
            deleteTasks.Clear();
        }

        #region Views

        /// <summary>
        /// systemOnly true returns only the built-in view, false returns only the customer's stored
        /// views, and null returns both merged.
        /// </summary>
        public async Task<List<View>> GetAllViewsForViewTypeAsync(string customerId, ViewTypeEnum? viewType, bool? systemOnly)
        {
            if (systemOnly.HasValue)
            {
                if (systemOnly.Value)
                {
                    return await GetAllSystemViewsAsync(viewType).ConfigureAwait(false);
                }

                return await GetAllUserViewsAsync(customerId, viewType).ConfigureAwait(false);
            }

            // When viewType is null, the system part is the transaction overview alone (see
            // GetAllSystemViewsAsync), while the user part holds views of every type.
            var systemViews = await GetAllSystemViewsAsync(viewType).ConfigureAwait(false);
            var userViews = await GetAllUserViewsAsync(customerId, viewType).ConfigureAwait(false);
            systemViews.AddRange(userViews);

            var sortedView = new List<View>();
            // Re-sorts the merged list by ViewType string, then ViewName, so the built-in
            // "Overview" sits among the user views of its type in name order rather than first.
            sortedView.AddRange(systemViews.OrderBy(o => o.ViewType)
                .ThenBy(o => o.ViewName));
            systemViews = sortedView;

            return systemViews;
        }

        public async Task<View> GetViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName)
        {
            // Exact, case-sensitive match. An "Overview" request for a type other than the three
            // handled here falls through to the stored-view search below.
            if (viewName == "Overview")
            {
                if (viewType == ViewTypeEnum.ListingView)
                {
                    return await CreateListingViewOverview(false).ConfigureAwait(false);
                }
                if(viewType == ViewTypeEnum.ListingTemplateView)
                {
                    return await CreateListingViewOverview(true).ConfigureAwait(false);
                }
                if (viewType == ViewTypeEnum.TransactionView)
                {
                    return await CreateTransactionViewOverview().ConfigureAwait(false);
                }
            }

            var columnValues = new Dictionary<string, object>
            {
                { nameof(View.CustomerId), customerId },
                { nameof(View.ViewType), viewType },
                { nameof(View.ViewName), viewName }
            };

            // Searches only UserView, and only under this customer, so views are never shared
            // across customers.
            var views = await this.SearchAsync<View>(MongoCollectionNames.UserView,
               columnValues).ConfigureAwait(false);

            View retModel = null;
            if (views != null && views.Count > 0)
            {
                // Only the first match is used if several share a name. IsSystem is forced to
                // false, and the columns are sorted in place by ascending DisplayIndex before the
                // view is returned.
                retModel = views[0];
                retModel.IsSystem = false;
                retModel.Columns.Sort((p1, p2) => (p1.DisplayIndex < p2.DisplayIndex)
                                                          ? -1 : 1);
            }
            return retModel;
        }

        /// <summary>
        /// Same lookup as GetViewDetailsAsync but without the "Overview" shortcut, so it returns
        /// only stored views and null when none match.
        /// </summary>
        public async Task<View> GetUserViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName)
        {
            var columnValues = new Dictionary<string, object>
            {
                { nameof(View.CustomerId), customerId },
                { nameof(View.ViewType), viewType },
                { nameof(View.ViewName), viewName }
            };

            var views = await this.SearchAsync<View>(MongoCollectionNames.UserView,
               columnValues).ConfigureAwait(false);

            View retModel = null;
            if (views != null && views.Count > 0)
            {
                retModel = views[0];
                retModel.IsSystem = false;
                retModel.Columns.Sort((p1, p2) => (p1.DisplayIndex < p2.DisplayIndex)
                                                          ? -1 : 1);
            }
            return retModel;
        }

        private async Task<List<View>> GetAllSystemViewsAsync(ViewTypeEnum? viewType)
        {
            View systemView;
            // Null, TransactionView or any other type falls to the else branch, so those all get
            // the transaction overview.
            if (viewType == ViewTypeEnum.ListingView)
            {
                systemView = await CreateListingViewOverview(false).ConfigureAwait(false);
            }
            else if(viewType == ViewTypeEnum.ListingTemplateView)
            {
                systemView = await CreateListingViewOverview(true).ConfigureAwait(false);
            }
            else
            {
                systemView = await CreateTransactionViewOverview().ConfigureAwait(false);
            }
            // Returned as a mutable List because GetAllViewsForViewTypeAsync appends user views to
            // it with AddRange.
            return new List<View>(1) { systemView };
        }

        private Task<List<View>> GetAllUserViewsAsync(string customerId, ViewTypeEnum? viewType)
        {
            var columnValues = new Dictionary<string, object>
            {
                { nameof(View.CustomerId), customerId }
            };

            // Without a viewType, no type filter is added and the customer's views of every type
            // are returned.
            if (viewType.HasValue)
            {
                columnValues.Add(nameof(View.ViewType), viewType);
            }

            // Results are ordered by ViewName ascending; GetAllViewsForViewTypeAsync re-sorts only
            // in its merged case.
            var sortFields = new List<SortField>(1) {
                    new SortField() { FieldName = nameof(View.ViewName), IsAscending = true }
            };
            var sortDefinition = CreateSortDefinition<View>(sortFields);
            return this.SearchAsync<View>(MongoCollectionNames.UserView,
                columnValues, sortDefinition);
        }

        /// <summary>
        /// Builds the listing or listing-template overview in memory with no database access, so
        /// Task.FromResult completes at once. Each call creates new objects, so callers may change
        /// the returned view freely.
        /// </summary>
        public static Task<View> CreateListingViewOverview(bool isTemplate)
        {
            var columns = new List<string>(26)
            {
                nameof(Listing.Sku),
                nameof(Listing.Title),
                nameof(Listing.ListingType),
                nameof(Listing.ListingStatus),
                nameof(Listing.QuantitySold),
                nameof(Listing.QuantityAvailable),
                nameof(Listing.StartPrice),
                nameof(Listing.CurrentPrice),
                nameof(Listing.BuyItNowPrice),
                nameof(Listing.ReservePrice),
                nameof(Listing.OriginalPrice),
                nameof(Listing.HasUnansweredQuestions),
                nameof(Listing.BidCount),
                nameof(Listing.HitCount),
                nameof(Listing.WatchCount),
                nameof(Listing.BestOfferCount),
                nameof(Listing.StartTime),
                nameof(Listing.EndTime),
                nameof(Listing.ScheduleTime),
                nameof(Listing.eBayUserId),
                nameof(Listing.Site),
                nameof(Listing.Currency),
                nameof(Listing.ListingDuration),
                nameof(Listing.eBayItemId),
                nameof(Listing.ListingId),
                nameof(Listing.DateLastRefreshed)
            };

            // The post-increment numbers columns in list order: Sku gets 0, Title gets 1 and
            // DateLastRefreshed gets 25. Reordering the list therefore changes the display order.
            int displayIndex = 0;
            var viewColumns = new List<ViewColumn>();
            foreach (var column in columns)
            {
                viewColumns.Add(
                    new ViewColumn
                    {
                        TableName = DocumentTypeEnum.Listing.ToString(),
                        ColumnName = column,
                        DisplayIndex = displayIndex++
                    }
                );
            }

            // The two variants differ only in ViewType; the 26 columns and the name "Overview" are
            // identical.
            return Task.FromResult(
                new View()
                {
                    ViewType = isTemplate ? ViewTypeEnum.ListingTemplateView.ToString() : ViewTypeEnum.ListingView.ToString(),
                    ViewName = "Overview",
                    IsSystem = true,
                    NumOfFrozenColumns = 0,
                    Columns = viewColumns
                });
        }

        /// <summary>
        /// Transaction counterpart of CreateListingViewOverview. Its 33 columns receive
        /// DisplayIndex 0 to 32 and TableName Transaction. It has no access modifier, so it is
        /// private.
        /// </summary>
        static Task<View> CreateTransactionViewOverview()
        {
            var columns = new List<string>(33)
            {
                nameof(Transaction.Name),
                nameof(Transaction.Title),
                nameof(Transaction.CreatedDate),
                nameof(Transaction.IsPaid),
                nameof(Transaction.IsShipped),
                nameof(Transaction.QuantityPurchased),
                nameof(Transaction.Currency),
                nameof(Transaction.TransactionPrice),
                nameof(Transaction.ActualShippingCost),
                nameof(Transaction.ItemCost),
                nameof(Transaction.CMP_FinalValueFee),
                nameof(Transaction.CMP_HandlingCostToSeller),
                nameof(Transaction.CMP_PaypalFees),
                nameof(Transaction.CMP_SalesTaxAmount),
                nameof(Transaction.CMP_ShippingCostToSeller),
                nameof(Transaction.CMP_ShippingServiceCost),
                nameof(Transaction.CMP_TotaleBayFees),
                nameof(Transaction.OrderStatus),
                nameof(Transaction.CancelStatus),
                nameof(Transaction.IsMultiLegShipping),
                nameof(Transaction.PaidTime),
                nameof(Transaction.ShippedTime),
                nameof(Transaction.DateLastRefreshed),
                nameof(Transaction.SellerUserId),
                nameof(Transaction.SiteId),
                nameof(Transaction.Sku),
                nameof(Transaction.BuyerUserId),
                nameof(Transaction.BuyerEmailAddress),
                nameof(Transaction.FeedbackLeft),
                nameof(Transaction.FeedbackReceived),
                 nameof(Transaction.InvoiceSentTime),
                nameof(Transaction.ItemId),
                nameof(Transaction.OrderId)
            };

            // Same numbering as the listing overview: Name gets 0 and OrderId gets 32.
            int displayIndex = 0;
            var viewColumns = new List<ViewColumn>();
            foreach (var column in columns)
            {
                viewColumns.Add(
                    new ViewColumn
                    {
                        TableName = DocumentTypeEnum.Transaction.ToString(),
                        ColumnName = column,
                        DisplayIndex = displayIndex++
                    }
                );
            }

            return Task.FromResult(
                new View()
                {
                    ViewType = ViewTypeEnum.TransactionView.ToString(),
                    ViewName = "Overview",
                    IsSystem = true,
                    NumOfFrozenColumns = 0,
                    Columns = viewColumns
                });
        }

        public Task<bool> SaveViewAsync(string customerId, View model)
        {
            // "Overview" is reserved for built-in views, so any casing ("overview", "OVERVIEW") is
            // refused with false and nothing is written. ViewName must not be null here or the
            // Equals call throws.
            if (model.ViewName.Equals("Overview", StringComparison.InvariantCultureIgnoreCase))
            {
                return Task.FromResult(false);
            }

            // Resolves to the View overload of SetStandardFields, which stamps the caller's
            // customerId.
            SetStandardFields(customerId, model);
            return this.SaveAsync(MongoCollectionNames.UserView, model);
        }

        public async Task<bool> DeleteView(string customerId, View model)
        {
            SetStandardFields(customerId, model);
            // Loads the customer's user views of every type (null viewType), so the ownership
            // check covers all types before deleting by id.
            var views = await GetAllUserViewsAsync(customerId, null).ConfigureAwait(false);
            // Same guard as for Twitter accounts: an id not found among this customer's views
            // returns false. Built-in overviews are never stored, so they always fail this check.
            if (views == null || !views.Any(v => Equals(v.id, model.id)))
            {
                return false;
            }
            return await this.DeleteAsync<View>(MongoCollectionNames.UserView, model.id).ConfigureAwait(false);
        }

        private static void SetStandardFields(string customerId, View model)
        {
            model.CustomerId = customerId;
        }

        #endregion

        #region WLFulfillmentPolicy related methods

        /// <summary>
        /// Returns all of the customer's policies sorted by PolicyName ascending.
        /// </summary>
        public Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPolicies(string customerId)
        {
            var sortFields = new List<SortField>(1) {
                    new SortField() { FieldName = nameof(WLFulfillmentPolicy.PolicyName), IsAscending = true }
            };

            var sortDefinition = CreateSortDefinition<WLFulfillmentPolicy>(sortFields);

            return this.GetAllAsync<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy,
               customerId, sortDefinition);
        }

        /// <summary>
        /// Narrows the policies to one eBay user. All dictionary entries must match, with the same
        /// PolicyName order.
        /// </summary>
        public Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserId(string customerId, string eBayUserId)
        {
            var columnValues = new Dictionary<string, object>
            {
                { nameof(WLFulfillmentPolicy.CustomerId), customerId },
                { nameof(WLFulfillmentPolicy.eBayUserId), eBayUserId }
            };

            var sortFields = new List<SortField>(1) {
                    new SortField() { FieldName = nameof(WLFulfillmentPolicy.PolicyName), IsAscending = true }
            };

            var sortDefinition = CreateSortDefinition<WLFulfillmentPolicy>(sortFields);

            return this.SearchAsync<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy,
               columnValues, sortDefinition);
        }

        /// <summary>
        /// Adds SiteId to the filter, so a policy must match the customer, the eBay user and the
        /// site.
        /// </summary>
        public Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId)
        {
            var columnValues = new Dictionary<string, object>
            {
                { nameof(WLFulfillmentPolicy.CustomerId), customerId },
                { nameof(WLFulfillmentPolicy.eBayUserId), eBayUserId },
                { nameof(WLFulfillmentPolicy.SiteId), siteId }
            };

            var sortFields = new List<SortField>(1) {
                    new SortField() { FieldName = nameof(WLFulfillmentPolicy.PolicyName), IsAscending = true }
            };

            var sortDefinition = CreateSortDefinition<WLFulfillmentPolicy>(sortFields);

            return this.SearchAsync<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy,
               columnValues, sortDefinition);
        }

        #endregion
    }
}

/*
 * Builds MongoDB filters over the Transaction collection for a customer's sales view, and runs
 * finds, saves, deletes and counts with them. GetCountOfOrdersAsync drives the main path.
 * BuildWhereClauseAsync starts from a customer filter and adds search conditions taken from the
 * request or from a rule-based folder. It then narrows by a system folder's fixed criteria or a
 * user folder's listed line items, and by seller and listing site. For rule-based folders
 * BuildWhereClauseAsync writes the folder's rules into request.SearchParams, so the caller's
 * request changes as a side effect.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Both date bounds are inclusive (Gte and Lte on CreatedDate), and unlike
        /// GetAllPaidNotShippedOrderIds this query does not exclude cancelled or cancel-pending
        /// order statuses.
        /// </summary>
        public Task<List<Transaction>> GetAllUnpaidTransactionsBetweenDates(string customerId, DateTime minSaleDate, DateTime maxSaleDate)
        {
            var filter = CreateFilterDefinition<Transaction>(new Dictionary<string, object> { { "CustomerId", customerId }, { "IsArchived", false }, { "IsPaid", false }, { "IsShipped", false } });
            // The date range is ANDed onto the equality conditions, so a transaction must satisfy
            // every one of them to match.
            filter = filter & Builders<Transaction>.Filter.Gte(t => t.CreatedDate, minSaleDate) & Builders<Transaction>.Filter.Lte(t => t.CreatedDate, maxSaleDate);
            return SearchAsync<Transaction>(MongoCollectionNames.Transaction, filter);
        }

        /// <summary>
        /// Returns each OrderId once, even when an order has several matching line items; cancelled
        /// and cancel-pending statuses are left out.
        /// </summary>
        public async Task<List<string>> GetAllPaidNotShippedOrderIds(string customerId)
        {
            var filter = CreateFilterDefinition<Transaction>(new Dictionary<string, object> { { "CustomerId", customerId }, { "IsArchived", false }, { "IsPaid", true }, { "IsShipped", false } });
            filter = filter &
                Builders<Transaction>.Filter.Ne(t => t.OrderStatus, OrderStatusCodeType.Cancelled.ToString()) &
                Builders<Transaction>.Filter.Ne(t => t.OrderStatus, OrderStatusCodeType.CancelPending.ToString());
            var transactions = await SearchAsync<Transaction>(MongoCollectionNames.Transaction, filter).ConfigureAwait(false);
            // The set collapses duplicates: line items from orders A, A and B give two ids, A and
            // B, in no guaranteed order.
            var results = new HashSet<string>();
            foreach (var transaction in transactions)
                results.Add(transaction.OrderId);
            return new List<string>(results);
        }

        public async Task<bool> SaveTransaction(string customerId, Transaction model)
        {
            var existing = await GetTransactionByOrderLineItemIdAsync(customerId, model.OrderLineItemId).ConfigureAwait(false);
            if (null != existing)
            {
                // Reusing the stored id means the save is made under the existing record's id
                // rather than the incoming model's, keeping one record per line item for this
                // customer.
                model.id = existing.id;
            }

            // The caller's customerId always overwrites whatever CustomerId the model carried, and
            // this happens after the lookup.
            SetStandardFields(customerId, model);
            return await SaveAsync(MongoCollectionNames.Transaction, model).ConfigureAwait(false);
        }

        public Task<bool> DeleteTransaction(string customerId, Transaction model)
        {
            SetStandardFields(customerId, model);
            // Only model.id reaches DeleteAsync; the customer id is written onto the model but is
            // not passed to the delete.
            return DeleteAsync<Transaction>(MongoCollectionNames.Transaction, model.id);
        }

        private static void SetStandardFields(string customerId, Transaction model)
        {
            // This mutates the caller's object, and CustomerId is the only field it sets.
            model.CustomerId = customerId;
        }

        public async Task<(long count, string? idsSql)> GetCountOfOrdersAsync(string customerId, ShowSalesRequest request)
        {
            // One filter feeds both the count and the ids query, so both describe the same set of
            // line items.
            var filter = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);
            var transactionCollection = GetCollection<Transaction>(MongoCollectionNames.Transaction);
            // The count is computed by the server, so no documents are loaded.
            var count = await transactionCollection.Find(filter).CountDocumentsAsync().ConfigureAwait(false);
            // The ids query comes back encrypted as the request's Query, from which GetAllIds
            // selects the same order line items.
            return (count, GetIdsSql(MongoCollectionNames.Transaction, filter));
        }

        private async Task<FilterDefinition<Transaction>> BuildWhereClauseAsync(string customerId, ShowSalesRequest request)
        {
            // Every path through this method keeps this customer restriction, including the early
            // return for a missing folder.
            var filter = Builders<Transaction>.Filter.Eq(t => t.CustomerId, customerId);
            if (request.IsRuleBasedFolder)
            {
                // FolderId must hold a value on this path, since .Value is read without a check.
                var folder = await GetUserFolderByIdAsync(customerId, request.FolderId.Value).ConfigureAwait(false);
                // A missing folder, or one without rule conditions, returns just the customer
                // filter, so no folder, seller or site restriction applies.
                if (null == folder || null == folder.RuleConditions)
                    return filter;

                // Any search params the caller sent are replaced by the folder's rules, copied
                // into a new list.
                request.SearchParams = new SearchModel
                {
                    MustSatisfyAllConditions = folder.AllRuleConditionsMustBeTrue,
                    SearchConditions = new List<RuleCondition>(folder.RuleConditions)
                };
            }

            // With at least one condition, the search filter is always applied, but the folder,
            // seller and site filters only when SearchWithinFolder is set. For example, conditions
            // with SearchWithinFolder false and eBayUserId "X" ignore the seller entirely.
            if (null != request.SearchParams && null != request.SearchParams.SearchConditions && request.SearchParams.SearchConditions.Count > 0)
            {
                filter = filter & BuildWhereClauseForTransactionsSearch(request.SearchParams, request.IncludeArchived);
                if (request.SearchParams.SearchWithinFolder)
                {
                    // Anything other than true takes the user-managed folder path.
                    if (request.IsSystemFolder == true)
                        filter = filter & await GetTransactionsWhereClauseForSystemFolderAsync(customerId, request.FolderId.Value).ConfigureAwait(false);
                    else
                        filter = filter & await GetTransactionsWhereClauseForUserManagedFolderAsync(customerId, request).ConfigureAwait(false);

                    // A blank value or exactly "All" adds no restriction; the comparison is
                    // case-sensitive.
                    if (!string.IsNullOrWhiteSpace(request.eBayUserId) && request.eBayUserId != "All")
                        filter = filter & Builders<Transaction>.Filter.Eq(t => t.SellerUserId, request.eBayUserId);
                    if (!string.IsNullOrWhiteSpace(request.eBaySiteId) && request.eBaySiteId != "All")
                        filter = filter & Builders<Transaction>.Filter.Eq(t => t.ListingSiteId, request.eBaySiteId);
                }
                // Returning here keeps the folder, seller and site filters below from being
                // applied a second time.
                return filter;
            }

            // Without search conditions, the folder filter is always applied. Here too a value of
            // "All" means no seller or site restriction.
            if (request.IsSystemFolder == true)
                filter = filter & await GetTransactionsWhereClauseForSystemFolderAsync(customerId, request.FolderId.Value).ConfigureAwait(false);
            else
                filter = filter & await GetTransactionsWhereClauseForUserManagedFolderAsync(customerId, request).ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(request.eBayUserId) && request.eBayUserId != "All")
                filter = filter & Builders<Transaction>.Filter.Eq(t => t.SellerUserId, request.eBayUserId);
            if (!string.IsNullOrWhiteSpace(request.eBaySiteId) && request.eBaySiteId != "All")
                filter = filter & Builders<Transaction>.Filter.Eq(t => t.ListingSiteId, request.eBaySiteId);

            return filter;
        }

        /// <summary>
        /// Matches only transactions whose OrderLineItemId is listed as SL content in the request's
        /// folder.
        /// </summary>
        private async Task<FilterDefinition<Transaction>> GetTransactionsWhereClauseForUserManagedFolderAsync(string customerId, ShowSalesRequest request)
        {
            // An empty starting filter adds no condition when combined with &.
            var filter = Builders<Transaction>.Filter.Empty;
            var orderLineItemIds = new List<string>();
            var folderContents = await GetAllFolderContentsInFolderAsync(customerId, request.FolderId!.Value, ContentTypeEnum.SL).ConfigureAwait(false);
            foreach (var content in folderContents)
                orderLineItemIds.Add(content.ContentId);

            // An empty folder gets an In clause over no ids, so it matches no sales.
            if (orderLineItemIds.Count > 0)
                filter = filter & Builders<Transaction>.Filter.In(t => t.OrderLineItemId, orderLineItemIds);
            else
                filter = filter & Builders<Transaction>.Filter.In(t => t.OrderLineItemId, Array.Empty<string>());
            return filter;
        }

        /// <summary>
        /// Maps a fixed system folder id to a filter. Nothing is awaited, so the result is wrapped
        /// with Task.FromResult. An id with no case, such as 1006 or 2001, leaves just the customer
        /// filter, which matches all of the customer's transactions, archived ones included.
        /// </summary>
        private static Task<FilterDefinition<Transaction>> GetTransactionsWhereClauseForSystemFolderAsync(string customerId, long systemFolderId)
        {
            var filter = Builders<Transaction>.Filter.Empty;
            filter = filter & Builders<Transaction>.Filter.Eq(t => t.CustomerId, customerId);

            // All three base filters require IsArchived false and exclude Cancelled and
            // CancelPending. They differ only in their paid and shipped flags: unpaid and
            // unshipped, paid and unshipped, and paid and shipped.
            var isArchivedUnpaidShippedFilter = Builders<Transaction>.Filter.Empty;
            isArchivedUnpaidShippedFilter = isArchivedUnpaidShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsArchived, false);
            isArchivedUnpaidShippedFilter = isArchivedUnpaidShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsPaid, false);
            isArchivedUnpaidShippedFilter = isArchivedUnpaidShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsShipped, false);
            // Nin names the field by string, and under MongoDB's $nin semantics a document with no
            // OrderStatus field also passes.
            isArchivedUnpaidShippedFilter = isArchivedUnpaidShippedFilter & Builders<Transaction>.Filter.Nin<string>("OrderStatus", new[] { OrderStatusCodeType.Cancelled.ToString(), OrderStatusCodeType.CancelPending.ToString() });

            var isArchivedPaidNotShippedFilter = Builders<Transaction>.Filter.Empty;
            isArchivedPaidNotShippedFilter = isArchivedPaidNotShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsArchived, false);
            isArchivedPaidNotShippedFilter = isArchivedPaidNotShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsPaid, true);
            isArchivedPaidNotShippedFilter = isArchivedPaidNotShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsShipped, false);
            isArchivedPaidNotShippedFilter = isArchivedPaidNotShippedFilter & Builders<Transaction>.Filter.Nin<string>("OrderStatus", new[] { OrderStatusCodeType.Cancelled.ToString(), OrderStatusCodeType.CancelPending.ToString() });

            var isArchivedPaidShippedFilter = Builders<Transaction>.Filter.Empty;
            isArchivedPaidShippedFilter = isArchivedPaidShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsArchived, false);
            isArchivedPaidShippedFilter = isArchivedPaidShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsPaid, true);
            isArchivedPaidShippedFilter = isArchivedPaidShippedFilter & Builders<Transaction>.Filter.Eq(t => t.IsShipped, true);
            isArchivedPaidShippedFilter = isArchivedPaidShippedFilter & Builders<Transaction>.Filter.Nin<string>("OrderStatus", new[] { OrderStatusCodeType.Cancelled.ToString(), OrderStatusCodeType.CancelPending.ToString() });


            // All cutoffs come from one UtcNow reading so the windows line up exactly: at noon on
            // a given day, sevenDaysAgo is noon seven days earlier.
            var utcNow = DateTime.UtcNow;
            var sevenDaysAgo = utcNow.AddDays(-7);
            var fourteenDaysAgo = utcNow.AddDays(-14);
            var twentyOneDaysAgo = utcNow.AddDays(-21);
            var twentyEightDaysAgo = utcNow.AddDays(-28);

            // Ids 1008 to 1012 bucket unpaid unshipped sales by age (under 7 days, 7 to 14, 14 to
            // 21, 21 to 28, over 28), and 2002 to 2006 do the same for paid unshipped ones. A sale
            // created 10 days ago is older than sevenDaysAgo and newer than fourteenDaysAgo, so it
            // lands in 1009 or 2003. Both bounds are strict, so a sale created exactly at a cutoff
            // instant falls into neither neighbouring bucket.
            switch (systemFolderId)
            {
                // 1001 and 1002 split on the archived flag alone, with no paid, shipped or status
                // condition.
                case 1001:
                    filter = filter & Builders<Transaction>.Filter.Eq(t => t.IsArchived, false);
                    break;
                case 1002:
                    filter = filter & Builders<Transaction>.Filter.Eq(t => t.IsArchived, true);
                    break;
                // 1003 to 1005 apply a base filter with no age window.
                case 1003:
                    filter = filter & isArchivedUnpaidShippedFilter;
                    break;
                case 1004:
                    filter = filter & isArchivedPaidNotShippedFilter;
                    break;
                case 1005:
                    filter = filter & isArchivedPaidShippedFilter;
                    break;
                case 1008:
                    filter = filter & isArchivedUnpaidShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, sevenDaysAgo);
                    break;
                case 1009:
                    filter = filter & isArchivedUnpaidShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, sevenDaysAgo);
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, fourteenDaysAgo);
                    break;
                case 1010:
                    filter = filter & isArchivedUnpaidShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, fourteenDaysAgo);
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, twentyOneDaysAgo);
                    break;
                case 1011:
                    filter = filter & isArchivedUnpaidShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, twentyOneDaysAgo);
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, twentyEightDaysAgo);
                    break;
                case 1012:
                    filter = filter & isArchivedUnpaidShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, twentyEightDaysAgo);
                    break;
                case 2002:
                    filter = filter & isArchivedPaidNotShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, sevenDaysAgo);
                    break;
                case 2003:
                    filter = filter & isArchivedPaidNotShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, sevenDaysAgo);
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, fourteenDaysAgo);
                    break;
                case 2004:
                    filter = filter & isArchivedPaidNotShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, fourteenDaysAgo);
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, twentyOneDaysAgo);
                    break;
                case 2005:
                    filter = filter & isArchivedPaidNotShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, twentyOneDaysAgo);
                    filter = filter & Builders<Transaction>.Filter.Gt(t => t.CreatedDate, twentyEightDaysAgo);
                    break;
                case 2006:
                    filter = filter & isArchivedPaidNotShippedFilter;
                    filter = filter & Builders<Transaction>.Filter.Lt(t => t.CreatedDate, twentyEightDaysAgo);
                    break;
            }

            return Task.FromResult(filter);
        }
    }
}

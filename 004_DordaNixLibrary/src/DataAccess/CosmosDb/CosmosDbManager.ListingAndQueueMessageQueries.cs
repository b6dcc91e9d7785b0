/*
 * Builds Cosmos DB SQL text for listing, queue-message and activity-log queries inside one
 * customer's partition, and generates SKUs that no existing listing uses. Each query method starts
 * from a partition-key filter made by MakePartitionKey, appends AND clauses only for the filters
 * supplied, and passes the text to ExecuteSQLAsync or ExecuteCountSQLAsync. Free-text values go
 * through EscapeSqlValue, while property and sort names must match safeIdentifierRegex because
 * they are spliced in as identifiers. Dates are written in round-trip "O" format, so they compare
 * as ISO 8601 strings against the stored values.
 */
using Microsoft.Azure.Cosmos;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using DocumentTypeEnum = DordaNix.Library.DataAccess.DocumentTypeEnum;
using MessageService = DordaNix.Library.MessageService;
using DordaNix.Library.eBayApi;
using Listing = DordaNix.Library.DataAccess.Models.Listing;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        /// <summary>
        /// Stamps the customer and the document type, then builds the id from the type name,
        /// eBayUserId, SiteId and PolicyId joined by underscores, so the same user, site and policy
        /// always produce the same id.
        /// </summary>
        private static void SetStandardFields(string customerId, WLReturnPolicy model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.WLReturnPolicy.ToString();
            model.id = $"{model.Type}_{model.eBayUserId}_{model.SiteId}_{model.PolicyId}";
        }

        private static readonly SemaphoreLocker _getNextIdLocker = new SemaphoreLocker();
      
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        private static MessageService messageService = null;
        private static readonly SemaphoreSlim customerIdLocker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Accepts only ASCII letters, digits and underscores, so a name that passes can follow
        /// "c." unquoted; dotted paths, brackets and spaces are rejected.
        /// </summary>
        private static readonly Regex safeIdentifierRegex = new Regex("^[A-Za-z0-9_]+$");

        public async Task<(List<JObject>, long)> GetListingsAsync(string customerId, bool isTemplate, DownloadListingStatusEnum listingStatus, DateTime? fromDate,
            string eBayUserId, string eBaySiteId, bool excludeVariationListings, bool onlyUnsold, bool onlyFixedPrice,
            List<string> propertiesToFetch, PaginationOption paginationOption)
        {
            var selectList = new StringBuilder();
            if (propertiesToFetch != null && propertiesToFetch.Count > 0)
            {
                bool first = true;
                foreach (string property in propertiesToFetch)
                {
                    // Null or rejected property names are skipped without any error.
                    if (property == null || !safeIdentifierRegex.IsMatch(property))
                        continue;

                    // A comma goes before every accepted name except the first, so skipped entries
                    // leave no stray commas.
                    if (first)
                        first = false;
                    else
                        selectList.Append(',');

                    selectList.Append($"c.{property}");
                }
            }

            // If nothing survived (null list, empty list or every name rejected), the query falls
            // back to returning whole documents.
            if (selectList.Length == 0)
                selectList.Append('*');

            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Listing);
            // bool.ToString gives "True", and Cosmos SQL needs the lowercase literal.
            string sql = $"SELECT {selectList} FROM c WHERE " +
                         $"c.PartitionKey = '{partitionKey}' AND " +
                         $"c.IsTemplate = {isTemplate.ToString().ToLowerInvariant()}";

            if (fromDate.HasValue)
            {
                // For Ended, fromDate filters on EndTime; for any other status, a match on any one
                // of the three timestamps is enough.
                if (listingStatus == DownloadListingStatusEnum.Ended)
                {
                    sql += $" AND c.EndTime >= '{fromDate.Value:O}'";
                }
                else
                {
                    sql += $" AND (" +
                           $"c.DateCreated >= '{fromDate.Value:O}' OR " +
                           $"c.DateLastModifiedByWL >= '{fromDate.Value:O}' OR " +
                           $"c.DateLastRefreshed >= '{fromDate.Value:O}'" + ")";
                }
            }

            if (!string.IsNullOrWhiteSpace(eBayUserId))
                sql += $" AND c.eBayUserId = '{EscapeSqlValue(eBayUserId)}'";

            if (!string.IsNullOrWhiteSpace(eBaySiteId))
                sql += $" AND c.Site = '{EscapeSqlValue(eBaySiteId)}'";

            if (excludeVariationListings)
                sql += " AND c.NumVariations = 0";

            // Templates skip every status, unsold and fixed-price filter; listingStatus still
            // picks the date branch above.
            if (!isTemplate)
            {
                if (listingStatus == DownloadListingStatusEnum.Active)
                {
                    sql += " AND c.ListingStatus = 'Active'";
                }
                else if (listingStatus == DownloadListingStatusEnum.Ended)
                {
                    // Ended also matches Completed; statuses other than Active and Ended add no
                    // status clause.
                    sql += " AND (c.ListingStatus = 'Ended' OR c.ListingStatus = 'Completed')";
                    if (onlyUnsold)
                        sql += " AND c.QuantityAvailable > 0";
                }

                if (onlyFixedPrice)
                    sql += " AND c.ListingType = 'FixedPriceItem'";
            }

            // Reuses the WHERE clause by cutting off the select prefix before ORDER BY is added,
            // e.g. "SELECT c.a,c.b FROM c WHERE …" becomes "SELECT VALUE COUNT(1) FROM c WHERE …".
            string countSql = "SELECT VALUE COUNT(1)" + sql.Substring($"SELECT {selectList}".Length);
            sql += " ORDER BY c.ListingId";

            // A null option caps the fetch at 1000 items, and a blank continuation token is
            // replaced with null.
            if (paginationOption == null)
                paginationOption = new PaginationOption { MaxItemsToFetch = 1000 };
            else if (string.IsNullOrWhiteSpace(paginationOption.ContinuationToken))
                paginationOption.ContinuationToken = null;

            // The count covers every match regardless of paging, so totalCount can exceed the
            // number of listings returned.
            long totalCount = await ExecuteCountSQLAsync(countSql, CollectionIds.CustomerData, null).ConfigureAwait(false);
            List<JObject> listings = await ExecuteSQLAsync<JObject>(sql, CollectionIds.CustomerData, paginationOption, partitionKey, false).ConfigureAwait(false);

            return (listings, totalCount);
        }

        public async Task<List<QueueMessage>> GetQueueMessagesAsync(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to,
            string eBayUserId, string messageType, string status, string sortColumn, bool sortAscending, PaginationOption paginationOption)
        {
            string sql = "SELECT * FROM c WHERE ";
            string where = $"c.PartitionKey = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}'";

            // true keeps the two completed statuses, false keeps in-progress or queued, and null
            // adds no status clause.
            if (onlyCompleted.HasValue)
            {
                if (onlyCompleted.Value)
                    where += $" AND (c.Status = '{ProcessingStatusEnum.CompletedSuccessfully}' OR c.Status = '{ProcessingStatusEnum.CompletedWithErrors}')";
                else
                    where += $" AND (c.Status = '{ProcessingStatusEnum.InProgress}' OR c.Status = '{ProcessingStatusEnum.Queued}')";
            }

            // Both CreatedAt bounds are exclusive.
            if (from.HasValue)
                where += $" AND c.CreatedAt > '{from.Value:O}'";

            if (to.HasValue)
                where += $" AND c.CreatedAt < '{to.Value:O}'";

            if (!string.IsNullOrWhiteSpace(eBayUserId))
                where += $" AND c.eBayUserId = '{EscapeSqlValue(eBayUserId)}'";

            if (!string.IsNullOrWhiteSpace(messageType))
                where += $" AND c.MessageType = '{EscapeSqlValue(messageType)}'";

            // This is ANDed with the onlyCompleted clause, so a status outside that pair returns
            // nothing.
            if (!string.IsNullOrWhiteSpace(status))
                where += $" AND c.Status = '{EscapeSqlValue(status)}'";

            // With no sort column the order is id descending; an invalid column falls back to id
            // but keeps the requested direction.
            if (string.IsNullOrWhiteSpace(sortColumn))
            {
                sortColumn = "id";
                sortAscending = false;
            }
            else if (!safeIdentifierRegex.IsMatch(sortColumn))
            {
                sortColumn = "id";
            }

            // An empty direction leaves Cosmos's default ascending order.
            string sortDirection = sortAscending ? string.Empty : "DESC";
            sql = sql + where + " ORDER BY c." + sortColumn + " " + sortDirection;

            return await ExecuteSQLAsync<QueueMessage>(sql, CollectionIds.CustomerData, paginationOption, null, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the count of user-initiated entries and, for all matching entries, the SQL text
        /// of an id query rather than its results.
        /// </summary>
        public async Task<(int, string)> GetActivityLogCountAndIdQueryAsync(string customerId, string activityType, DateTime? from, DateTime? to, bool? onlyCompleted)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ActivityLog);
            string fromClause = $"FROM c WHERE c.PartitionKey = '{partitionKey}'";

            if (onlyCompleted.HasValue)
            {
                if (onlyCompleted.Value)
                    fromClause += $" AND (c.Status = '{ProcessingStatusEnum.CompletedSuccessfully}' OR c.Status = '{ProcessingStatusEnum.CompletedWithErrors}')";
                else
                    fromClause += $" AND (c.Status = '{ProcessingStatusEnum.InProgress}' OR c.Status = '{ProcessingStatusEnum.Queued}')";
            }

            // Narrows the window to one UTC day: a "to" of 15:30 moves to 00:00 of the next day,
            // and dayStart is 00:00 of the original day.
            if (!to.HasValue)
                to = DateTime.UtcNow;

            to = to.Value.AddDays(1);
            to = new DateTime(to.Value.Year, to.Value.Month, to.Value.Day);
            // new DateTime drops the Kind, so the value is relabelled UTC without any time-zone
            // conversion.
            to = DateTime.SpecifyKind(to.Value, DateTimeKind.Utc);
            DateTime dayStart = to.Value.AddDays(-1);

            // An earlier "from" is raised to dayStart, and a later one is kept, so the window
            // never spans more than that day.
            if (from.HasValue)
            {
                if (from < dayStart)
                    from = dayStart;
            }
            else
            {
                from = dayStart;
            }

            if (from.HasValue)
                fromClause += $" AND c.ProcessingStartTime > '{from.Value:O}'";

            if (to.HasValue)
                fromClause += $" AND c.ProcessingStartTime < '{to.Value:O}'";

            if (!string.IsNullOrWhiteSpace(activityType))
                fromClause += $" AND c.ActivityType = '{EscapeSqlValue(activityType)}'";

            // Only the count is limited to user-initiated entries; the id query covers all of
            // them.
            string userInitiatedClause = fromClause + " AND c.IsUserInitiated = true";
            string countSql = "SELECT VALUE COUNT(1) " + userInitiatedClause;
            string idSql = "SELECT VALUE c.id " + fromClause;

            // A VALUE COUNT query yields a single number, read as the first element.
            List<int> counts = await ExecuteSQLAsync<int>(countSql, CollectionIds.CustomerData, null, partitionKey, false).ConfigureAwait(false);

            return (counts[0], idSql);
        }

        public async Task<string> GenerateUniqueSkuAsync(string customerId)
        {
            string sku;
            do
            {
                // Random.Next excludes its upper bound, so SKUs run from WL-100000000 to
                // WL-999999998.
                sku = $"{"WL-"}{new Random().Next(100000000, 999999999)}";
            }
            while (await GetListingByIdAsync(customerId, 0L, false, sku, null, null, true) != null);

            return sku;
        }
    }
}

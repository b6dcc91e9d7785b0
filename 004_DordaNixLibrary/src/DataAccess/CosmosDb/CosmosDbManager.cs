/*
 * Reads and writes per-customer documents in the CustomerData Cosmos DB container for account
 * entries, activity logs, auto-list and auto-relist rules, cancellation feedback and CIS
 * name/value pairs. Each query first builds a partition key from the customer id and document type
 * with MakePartitionKey, then runs through the base-class helpers ExecuteSQLAsync,
 * ExecuteCountSQLAsync or GetByIdAsync scoped to that partition. Saves and deletes pass the model
 * through a SetStandardFields overload that stamps CustomerId, Type and the document id. A delete
 * only reaches the stored document if that id is rebuilt exactly as it was at save time. Reading
 * activity logs also works out completion state from related queue messages and writes back logs
 * found to be finished.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        #region Cache

        /// <summary>
        /// Fixed key names for cached lookups; each constant's text must stay distinct from the
        /// others, or two lookups would share one cache entry.
        /// </summary>
        private const string availableConsignorsCacheKey = "AvailableConsignors";
        private const string availableConsignorPoliciesCacheKey = "AvailableConsignorPolicies";

        private const string _databaseId = "wlcustomerdb";

        private readonly IMemoryCache _cache;

        private readonly CachingService CachingService;

        private const string availableCustomFieldsByTypeCacheKey = "AvailableCustomFieldsByType";
        private const string availableDescriptionTemplatesCacheKey = "AvailableDescriptionTemplates";
        private const string availableRooteBayCategoriesForSiteCacheKey = "AvailableRooteBayCategoriesForSite";
        private const string eBayCategoryCacheKey = "eBayCategory";
        private const string childereBayCategoriesCacheKey = "ChildereBayCategories";
        private const string availableConditionDescriptorsCacheKey = "AvailableConditionDescriptors";
        private const string AlleBayCategoryFeaturesForSiteCacheKey = "AlleBayCategoryFeaturesForSite";
        private const string eBayCategoryFeatureForSiteAndCategoryCacheKey = "eBayCategoryFeatureForSiteAndCategory";
        private const string availableCompatibleVehicleTypesForSiteCacheKey = "availableCompatibleVehicleTypesForSite";
        private const string allItemSpecificsForSiteAndCategoryCacheKey = "AllItemSpecificsForSiteAndCategory";
        private const string preferencesCacheKey = "Preferences";
        private const string availableeBaySitesConfiguredCacheKey = "AvailableeBaySitesConfigured";
        private const string availableStorageLocationsCacheKey = "AvailableStorageLocations";
        private const string allStoreCategoriesForeBayUserIdCacheKey = "AllStoreCategoriesForeBayUserId";
        private const string allStoreCategoriesForCustomerCacheKey = "AllStoreCategoriesForCustomer";
        private const string availableWLFulfillmentPoliciesForCustomerCacheKey = "AvailableWLFulfillmentPoliciesForCustomer";
        private const string availableWLFulfillmentPoliciesForeBayUserIdCacheKey = "AvailableWLFulfillmentPoliciesForeBayUserId";
        private const string availableWLFulfillmentPoliciesForeBayUserIdAndSiteIdCacheKey = "AvailableWLFulfillmentPoliciesForeBayUserIdAndSiteId";
        private const string wlItemConditionPolicyCacheKey = "WLItemConditionPolicy";
        private const string availableWLPaymentPoliciesForCustomerCacheKey = "AvailableWLPaymentPoliciesForCustomer";
        private const string availableWLPaymentPoliciesForeBayUserIdCacheKey = "AvailableWLPaymentPoliciesForeBayUserId";
        private const string availableWLPaymentPoliciesForeBayUserIdAndSiteIdCacheKey = "AvailableWLPaymentPoliciesForeBayUserIdAndSiteId";
        private const string availableWLReturnPoliciesForCustomerCacheKey = "AvailableWLReturnPoliciesForCustomer";
        private const string availableWLReturnPoliciesForeBayUserIdCacheKey = "AvailableWLReturnPoliciesForeBayUserId";
        private const string availableWLReturnPoliciesForeBayUserIdAndSiteIdCacheKey = "AvailableWLReturnPoliciesForeBayUserIdAndSiteId";

        #endregion Cache

        #region AccountEntry

        /// <summary>
        /// Parameterised query that returns every account entry for one item within the customer's
        /// account-entry partition, with no page limit beyond MaxPaginationOption.
        /// </summary>
        public Task<List<AccountEntry>> GetAllAccountEntriesForItem(string customerId, string itemId)
        {
            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.AccountEntry);
            var parameters = new Dictionary<string, object>()
            {
                { "@pk", partitionKey },
                { "@itemId", itemId }
            };
            var sql = "SELECT * FROM c WHERE c.PartitionKey = @pk AND c.ItemId = @itemId";

            return ExecuteSQLAsync<AccountEntry>(sql, parameters, CollectionIds.CustomerData,
                PaginationOption.MaxPaginationOption, partitionKey);
        }

        /// <summary>
        /// Matches on every field that SetStandardFields uses to build an account entry id, so at
        /// most one document is expected; the first hit is returned.
        /// </summary>
        public async Task<AccountEntry> GetAccountEntryByRefNumber(string customerId, DateTime date,
            string entryType, string itemId, string refNumber, string memo)
        {
            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.AccountEntry);
            var parameters = new Dictionary<string, object>()
            {
                { "@pk", partitionKey },
                { "@date", date },
                { "@entryType", entryType },
                { "@itemId", itemId },
                { "@refNumber", refNumber },
                { "@memo", memo }
            };
            var sql = "SELECT * FROM c WHERE c.PartitionKey = @pk AND c.Date = @date AND c.EntryType = @entryType " +
                "AND c.ItemId = @itemId AND c.RefNumber = @refNumber AND c.Memo = @memo";

            var results = await ExecuteSQLAsync<AccountEntry>(sql, parameters, CollectionIds.CustomerData,
                PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
            // No match gives null rather than an exception, unlike GetActivityLogById.
            if (results != null && results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        public Task<bool> SaveAccountEntry(string customerId, AccountEntry model)
        {
            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }

        public Task<bool> DeleteAccountEntry(string customerId, AccountEntry model)
        {
            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }

        /// <summary>
        /// The id is built entirely from the entry's content. For example, Date ticks
        /// 638000000000000000, EntryType "Sale", ItemId "42", RefNumber "R1" and Memo "x" give
        /// "AccountEntry_638000000000000000_Sale_42_R1_x". Editing any of those fields yields a
        /// different id, which no longer addresses the document saved before. A null field becomes
        /// an empty segment.
        /// </summary>
        private static void SetStandardFields(string customerId, AccountEntry model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.AccountEntry.ToString();
            model.id = $"{model.Type}_{model.Date.Ticks}_{model.EntryType}_{model.ItemId}_{model.RefNumber}_{model.Memo}";
        }

        /// <summary>
        /// SetStandardFields runs synchronously for each entry as its task is created, and all
        /// saves then run concurrently. The bool result of each save is not inspected: true is
        /// returned once all tasks finish, and an exception from any save surfaces through
        /// Task.WhenAll.
        /// </summary>
        public async Task<bool> SaveAccountEntriesAsync(string customerId, List<AccountEntry> accountEntries)
        {
            var tasks = new List<Task>();
            foreach (var accountEntry in accountEntries)
            {
                tasks.Add(SaveAccountEntry(customerId, accountEntry));
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);

            return true;
        }

        #endregion AccountEntry

        #region ActivityLog

        /// <summary>
        /// Builds a filtered, sorted query over the customer's activity-log partition. For each log
        /// not yet marked complete, it then recomputes status, times and errors from related queue
        /// messages, and saves the logs that turn out finished before returning them.
        /// </summary>
        public async Task<List<ActivityLog>> GetAllActivityLogsForCustomer(string customerId,
            bool? onlyCompleted, DateTime? from, DateTime? to, string activityType, string sortColumn, bool? sortAscending,
            PaginationOption paginationOption)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ActivityLog);
            var parameters = new Dictionary<string, object>()
            {
                { "@pk", partitionKey }
            };
            string sql = $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = @pk";
            // A null onlyCompleted adds no status filter. True keeps CompletedSuccessfully and
            // CompletedWithErrors, false keeps InProgress and Queued; the enum names are written
            // into the SQL as literals.
            if (onlyCompleted != null)
            {
                if (onlyCompleted.Value)
                {
                    sql += $" AND (c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.CompletedSuccessfully}' OR c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.CompletedWithErrors}')";
                }
                else
                {
                    sql += $" AND (c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.InProgress}' OR c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.Queued}')";
                }
            }

            if (to == null)
            {
                to = DateTime.UtcNow;
            }
            // Add a day and use the date in UTC
            to = to.Value.AddDays(1);
            // Dropping the time part after adding a day rounds the upper bound up to the midnight
            // that starts the following day. For example, a to of 15:30 on some day becomes 00:00
            // of the next day.
            to = new DateTime(to.Value.Year, to.Value.Month, to.Value.Day);
            // SpecifyKind relabels the value as UTC without converting it, so a caller-supplied to
            // is treated as already being in UTC.
            to = DateTime.SpecifyKind(to.Value, DateTimeKind.Utc);
            // The lower bound defaults to, and is clamped to no earlier than, the midnight that
            // starts the requested day. So the query never spans more than one calendar day, and a
            // from later than that midnight is kept as given.
            var defaultFrom = to.Value.AddDays(-1);
            if (from == null || from < defaultFrom)
            {
                from = defaultFrom;
            }
            if (from != null)
            {
                // The O format writes ISO 8601 round-trip text, so the bounds are compared against
                // ProcessingStartTime as text within the query.
                sql += $" AND c.{nameof(ActivityLog.ProcessingStartTime)} > '{from.Value:O}'";
            }
            if (to != null)
            {
                sql += $" AND c.{nameof(ActivityLog.ProcessingStartTime)} < '{to.Value:O}'";
            }
            if (!String.IsNullOrWhiteSpace(activityType))
            {
                sql += $" AND c.{nameof(ActivityLog.ActivityType)} = @activityType";
                parameters.Add("@activityType", activityType);
            }

            // Only logs with IsUserInitiated set to true are returned.
            sql += $" AND c.{nameof(ActivityLog.IsUserInitiated)} = true";

            // The sort column is spliced into the SQL text rather than bound, so only
            // identifier-shaped names pass. Something like "a.b" or an empty value falls back to
            // sorting by id, and that fallback also forces descending order.
            if (String.IsNullOrWhiteSpace(sortColumn) || !Regex.IsMatch(sortColumn, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                sortColumn = "id";
                sortAscending = false;
            }
            // Only an explicit false gives DESC; a null sortAscending leaves the default ascending
            // order.
            var ascDescString = sortAscending == false ? "DESC" : "";
            sql += $" ORDER BY c.{sortColumn} {ascDescString}";

            var activityLogs = await ExecuteSQLAsync<ActivityLog>(sql, parameters, CollectionIds.CustomerData, paginationOption,
                partitionKey).ConfigureAwait(false);

            foreach (var activityLog in activityLogs)
            {
                // If the activityLog isn't completed, try to update the status based on the queue messages that have the activityLog id as a parent id
                if (!activityLog.IsCompleted)
                {
                    // Two reconciliation paths exist. Logs without QueueMessageIds look up
                    // messages whose parent is the log itself. Logs with QueueMessageIds gather
                    // the child messages of each listed message as background tasks.
                    if (activityLog.QueueMessageIds.Count == 0)
                    {
                        var qMessages = await GetAllMessagesForActivityLogId(customerId, activityLog.id)
                            .ConfigureAwait(false);
                        if (qMessages.Count > 0)
                        {
                            // Start and end times are cleared so they are rebuilt only from the
                            // messages. incompleteCount counts messages still Queued or
                            // InProgress.
                            int incompleteCount = 0;
                            activityLog.ProcessingStartTime = null;
                            activityLog.ProcessingEndTime = null;
                            foreach (var qMessage in qMessages)
                            {
                                if (qMessage != null)
                                {
                                    if (qMessage.Status == $"{ProcessingStatusEnum.Queued}" ||
                                        qMessage.Status == $"{ProcessingStatusEnum.InProgress}")
                                    {
                                        incompleteCount++;
                                    }
                                    // Take the earliest start time
                                    if (!activityLog.ProcessingStartTime.HasValue)
                                    {
                                        // A null start on an early message is replaced by the next
                                        // message that has one. For example, starts of null, 10:05
                                        // and 10:01 give null, then 10:05, then 10:01, so the
                                        // earliest known start wins.
                                        activityLog.ProcessingStartTime = qMessage.ProcessingStartTime;
                                    }
                                    else if (qMessage.ProcessingStartTime.HasValue &&
                                        qMessage.ProcessingStartTime.Value < activityLog.ProcessingStartTime.Value)
                                    {
                                        activityLog.ProcessingStartTime = qMessage.ProcessingStartTime;
                                    }
                                    // Take the latest end time
                                    if (!activityLog.ProcessingEndTime.HasValue)
                                    {
                                        activityLog.ProcessingEndTime = qMessage.ProcessingEndTime;
                                    }
                                    else if (qMessage.ProcessingEndTime.HasValue &&
                                        qMessage.ProcessingEndTime.Value > activityLog.ProcessingEndTime.Value)
                                    {
                                        activityLog.ProcessingEndTime = qMessage.ProcessingEndTime;
                                    }
                                    // Message errors and info messages are appended to whatever
                                    // the loaded log already holds.
                                    if (qMessage.Errors != null && qMessage.Errors.Count > 0)
                                    {
                                        activityLog.Errors.AddRange(qMessage.Errors);
                                    }
                                    if (qMessage.InfoMessages != null && qMessage.InfoMessages.Count > 0)
                                    {
                                        activityLog.InfoMessages.AddRange(qMessage.InfoMessages);
                                    }
                                }
                            }
                            // The log becomes complete only when no message is still queued or in
                            // progress. Otherwise the rebuilt times and errors exist only in the
                            // returned object, because nothing is saved.
                            if (incompleteCount == 0)
                            {
                                // Set the status to complete
                                activityLog.IsCompleted = true;
                                activityLog.HasErrors = activityLog.Errors.Count > 0;
                            }
                        }
                        else
                        {
                            // A log with no related messages at all is treated as finished, and
                            // its end time falls back to its start time when none is recorded.
                            activityLog.IsCompleted = true;
                            activityLog.HasErrors = activityLog.Errors.Count > 0;
                            if (activityLog.ProcessingEndTime == null)
                            {
                                activityLog.ProcessingEndTime = activityLog.ProcessingStartTime;
                            }
                        }
                        if (activityLog.IsCompleted)
                        {
                            // Saved as worked out above: SaveActivityLog would stamp the current
                            // time over the end time.
                            await SaveAsync(activityLog).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // isCompleted starts true and hasErrors false, so a log whose listed
                        // messages have no children counts as completed without errors.
                        bool isCompleted = true;
                        bool hasErrors = false;
                        foreach (var qMessageId in activityLog.QueueMessageIds)
                        {
                            // Children of each listed message are added onto any BackgroundTasks
                            // the stored log already carries.
                            activityLog.BackgroundTasks.AddRange(await GetAllMessagesByParentId(customerId, qMessageId)
                                .ConfigureAwait(false));
                        }
                        foreach (var backgroundTask in activityLog.BackgroundTasks)
                        {
                            // Once both an error and an unfinished task have been seen, neither
                            // flag can change, so the scan stops early.
                            if (!isCompleted && hasErrors)
                            {
                                // We already know we have errors and it isn't completed, so no need to keep checking the rest
                                break;
                            }
                            // For example, tasks with statuses CompletedSuccessfully,
                            // CompletedWithErrors and Queued set hasErrors on the second and clear
                            // isCompleted on the third. Any status other than Queued or InProgress
                            // counts as finished.
                            if (backgroundTask.Status == $"{ProcessingStatusEnum.CompletedWithErrors}")
                            {
                                hasErrors = true; // keep going to determine isCompleted
                            }
                            else if (backgroundTask.Status != $"{ProcessingStatusEnum.Queued}" &&
                                backgroundTask.Status != $"{ProcessingStatusEnum.InProgress}")
                            {
                                // keep going
                            }
                            else
                            {
                                isCompleted = false;
                            }
                        }
                        activityLog.IsCompleted = isCompleted;
                        activityLog.HasErrors = hasErrors;
                        // Tasks are ordered by CreatedAt ascending. The end time is taken from the
                        // earliest-created task, or from the current UTC time when there are no
                        // tasks or that task has no end time.
                        activityLog.BackgroundTasks.Sort((x, y) => x.CreatedAt.CompareTo(y.CreatedAt));
                        activityLog.ProcessingEndTime = (activityLog.BackgroundTasks.Count > 0
                            ? activityLog.BackgroundTasks[0].ProcessingEndTime : null) ?? DateTime.UtcNow;
                        foreach (var backgroundTask in activityLog.BackgroundTasks)
                        {
                            activityLog.Errors.AddRange(backgroundTask.Errors);
                        }
                        if (isCompleted)
                        {
                            // Saved through SaveAsync directly for the same reason as in the
                            // branch above, so the end time set here is kept.
                            await SaveAsync(activityLog).ConfigureAwait(false);
                        }
                    }
                }
            }

            return activityLogs;
        }

        /// <summary>
        /// The count runs first so nothing is fetched when no log started more than seven days ago.
        /// The seven-day cutoff is computed again here, so it is slightly later than the one the
        /// count used.
        /// </summary>
        public async Task<List<ActivityLog>> GetAllActivityLogsThatCanBeDeletedForCustomer(string customerId, int maxNbrToFetch)
        {
            var countToDelete = await GetCountOfAllActivityLogsThatCanBeDeletedForCustomer(customerId).ConfigureAwait(false);
            if (countToDelete > 0)
            {
                var fromDate = DateTime.UtcNow.AddDays(-7);
                string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ActivityLog);
                string sql = $"SELECT * FROM c WHERE " +
                    $"c.PartitionKey = '{partitionKey}'";
                sql += $" AND c.{nameof(ActivityLog.ProcessingStartTime)} < '{fromDate:O}'";

                // MaxItemsToFetch caps how many logs one call returns, letting callers delete in
                // batches.
                PaginationOption paginationOption = new PaginationOption()
                {
                    MaxItemsToFetch = maxNbrToFetch
                };
                return await ExecuteSQLAsync<ActivityLog>(sql, CollectionIds.CustomerData, paginationOption,
                    partitionKey).ConfigureAwait(false);
            }
            else
            {
                return new List<ActivityLog>();
            }
        }

        /// <summary>
        /// Counts the customer's activity logs whose ProcessingStartTime text sorts before the
        /// point seven days before the current UTC time.
        /// </summary>
        public Task<long> GetCountOfAllActivityLogsThatCanBeDeletedForCustomer(string customerId)
        {
            var fromDate = DateTime.UtcNow.AddDays(-7);
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ActivityLog);
            string sql = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                $"c.PartitionKey = '{partitionKey}'";
            sql += $" AND c.{nameof(ActivityLog.ProcessingStartTime)} < '{fromDate:O}'";

            return ExecuteCountSQLAsync(sql, CollectionIds.CustomerData, partitionKey);
        }

        /// <summary>
        /// Looks up one activity log by its document id within the customer's partition and throws
        /// NotFoundException when it is absent.
        /// </summary>
        public async Task<ActivityLog> GetActivityLogById(string customerId, string activityId)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ActivityLog);
            var parameters = new Dictionary<string, object>()
            {
                { "@pk", partitionKey },
                { "@id", activityId }
            };
            string sql = "SELECT * FROM c WHERE c.PartitionKey = @pk AND " +
                "c.id = @id";
            var results = await ExecuteSQLAsync<ActivityLog>(sql, parameters, CollectionIds.CustomerData,
                PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
            if (results != null && results.Count > 0)
            {
                return results[0];
            }

            throw new NotFoundException("NotFound, Activity Log Id: " + activityId);
        }

        /// <summary>
        /// A null model returns false without touching the store. A model that already has an id
        /// keeps it, so the save addresses the same document.
        /// </summary>
        public Task<bool> SaveActivityLog(ActivityLog model)
        {
            if (model == null)
            {
                return Task.FromResult(false);
            }

            SetStandardFields(model.CustomerId, model);

            return SaveAsync(model);
        }

        /// <summary>
        /// Deletes the activity log item, all of its background tasks, and all queue messages with the ActivityLog ID as the ParentId
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="activityIds"></param>
        /// <returns></returns>
        public async Task<bool> DeleteActivityLogs(string customerId, List<string> activityIds)
        {
            // Lookups and message reads are awaited one id at a time, while the deletes are only
            // collected and then awaited together at the end.
            var tasks = new List<Task>();
            foreach (var activityId in activityIds)
            {
                // GetActivityLogById throws NotFoundException instead of returning null. An
                // unknown id is treated as null and skipped.
                ActivityLog activityLog;
                try
                {
                    activityLog = await GetActivityLogById(customerId, activityId).ConfigureAwait(false);
                }
                catch (NotFoundException)
                {
                    activityLog = null;
                }
                if (activityLog != null)
                {
                    // Deleted through DeleteAsync directly, so the loaded log is removed under its
                    // stored id without passing through SetStandardFields.
                    tasks.Add(DeleteAsync(activityLog));
                    // When the log already has a list, message ids are added to that same list on
                    // the loaded model. Both sources feed one DeleteMessages call per log.
                    var qMessageIds = activityLog.QueueMessageIds ?? new List<string>();
                    var qMessages = await GetAllMessagesForActivityLogId(customerId, activityId).ConfigureAwait(false);
                    if (qMessages != null)
                    {
                        foreach(var qMessage in qMessages)
                        {
                            qMessageIds.Add(qMessage.id);
                        }
                    }
                    if (qMessageIds.Count > 0)
                    {
                        tasks.Add(DeleteMessages(customerId, qMessageIds));
                    }
                }
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Goes through SetStandardFields, so a model with a blank id gets a newly allocated id
        /// before the delete is attempted.
        /// </summary>
        public Task<bool> DeleteActivityLog(ActivityLog model)
        {
            SetStandardFields(model.CustomerId, model);

            return DeleteAsync(model);
        }

        private void SetStandardFields(string customerId, ActivityLog model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.ActivityLog.ToString();
            // Every save through here, and every delete, stamps the end time with the current UTC
            // time. The end time worked out from messages or tasks (ProcessActivityLogs) is saved
            // without coming here.
            model.ProcessingEndTime = DateTime.UtcNow;

            if (String.IsNullOrWhiteSpace(model.id))
            {
                // The id is only the text of the number returned by GetNextId, with no type
                // prefix, unlike the rule documents below.
                model.id = GetNextId(customerId, DocumentTypeEnum.ActivityLog).ToString();
            }
        }

        #endregion ActivityLog

        #region AutoListRule

        /// <summary>
        /// Returns all of the customer's auto-list rules ordered by RuleName.
        /// </summary>
        public Task<List<AutoListRule>> GetAllAutoListRules(string customerId)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.AutoListRule);
            string sql = $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{partitionKey}' " +
                $"ORDER BY c.{nameof(AutoListRule.RuleName)}";
            return ExecuteSQLAsync<AutoListRule>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption,
                partitionKey);
        }

        public Task<AutoListRule> GetAutoListRuleById(string customerId, long ruleId)
        {
            return GetByIdAsync<AutoListRule>(customerId, DocumentTypeEnum.AutoListRule,
                ruleId.ToString());
        }

        /// <summary>
        /// Names are not forced to be unique, so this returns a list, which is empty when no rule
        /// has the name.
        /// </summary>
        public Task<List<AutoListRule>> GetAutoListRulesByName(string customerId, string ruleName)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.AutoListRule);
            var parameters = new Dictionary<string, object>()
            {
                { "@pk", partitionKey },
                { "@ruleName", ruleName }
            };
            string sql = $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = @pk AND " +
                $"c.{nameof(AutoListRule.RuleName)} = @ruleName";
            return ExecuteSQLAsync<AutoListRule>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption,
                partitionKey);
        }

        public Task<bool> SaveAutoListRule(string customerId, AutoListRule model)
        {
            // Only saves may allocate a rule id. A delete of a model with RuleId 0 targets
            // "AutoListRule_0" instead of reserving a new id.
            SetStandardFields(customerId, model, true);

            return SaveAsync(model);
        }

        public Task<bool> DeleteAutoListRule(string customerId, AutoListRule model)
        {
            SetStandardFields(customerId, model, false);

            return DeleteAsync(model);
        }

        private void SetStandardFields(string customerId, AutoListRule model, bool genNextId = false)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.AutoListRule.ToString();
            // For example, saving a new rule with RuleId 0 takes the value from GetNextId, say 17,
            // and the document id becomes "AutoListRule_17". A non-zero RuleId is kept, so
            // re-saving updates that same id.
            if (genNextId && model.RuleId == 0)
            {
                model.RuleId = GetNextId(customerId, DocumentTypeEnum.AutoListRule);
            }
            model.id = $"{model.Type}_{model.RuleId}";
        }

        #endregion

        #region AutoRelistRule

        public Task<List<AutoRelistRule>> GetAllAutoRelistRules(string customerId)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.AutoRelistRule);
            string sql = $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{partitionKey}' " +
                $"ORDER BY c.{nameof(AutoRelistRule.RuleName)}";
            return ExecuteSQLAsync<AutoRelistRule>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption,
                partitionKey);
        }

        public Task<AutoRelistRule> GetAutoRelistRuleById(string customerId, long ruleId)
        {
            return GetByIdAsync<AutoRelistRule>(customerId, DocumentTypeEnum.AutoRelistRule,
                ruleId.ToString());
        }

        public Task<List<AutoRelistRule>> GetAutoRelistRulesByName(string customerId, string ruleName)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.AutoRelistRule);
            var parameters = new Dictionary<string, object>()
            {
                { "@pk", partitionKey },
                { "@ruleName", ruleName }
            };
            string sql = $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = @pk AND " +
                $"c.{nameof(AutoRelistRule.RuleName)} = @ruleName";
            return ExecuteSQLAsync<AutoRelistRule>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption,
                partitionKey);
        }

        /// <summary>
        /// Unlike auto-list rules, both save and delete here can allocate a new RuleId when it is
        /// 0, because this overload has no flag.
        /// </summary>
        public Task<bool> SaveAutoRelistRule(string customerId, AutoRelistRule model)
        {
            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }

        public Task<bool> DeleteAutoRelistRule(string customerId, AutoRelistRule model)
        {
            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }

        private void SetStandardFields(string customerId, AutoRelistRule model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.AutoRelistRule.ToString();
            if (model.RuleId == 0)
            {
                model.RuleId = GetNextId(customerId, DocumentTypeEnum.AutoRelistRule);
            }
            model.id = $"{model.Type}_{model.RuleId}";
        }

        #endregion

        #region CancellationFeedback

        public Task<bool> SaveCancellationReason(string customerId, CancellationFeedbackModel model)
        {
            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }

        private static void SetStandardFields(string customerId, CancellationFeedbackModel model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CancellationFeedback.ToString();
            // The id is the StripeSubscriptionId, so every save for the same subscription reuses
            // one document id.
            model.id = model.StripeSubscriptionId;
        }

        #endregion CancellationFeedback

        #region CISNameAndValue

        public async Task<List<CISNameAndValue>> GetAllCISNamesAndValuesAsync(string customerId)
        {
            // Returns every CIS name/value document in the customer's partition; the third
            // argument is passed as null.
            return await GetAllAsync<CISNameAndValue>(customerId, DocumentTypeEnum.CISNameAndValue, null);
        }

        public async Task<CISNameAndValue> GetCISNameAndValueByIdAsync(string customerId, string id)
        {
            return await GetByIdAsync<CISNameAndValue>(customerId, DocumentTypeEnum.CISNameAndValue, id);
        }

        public Task<bool> SaveCISNameAndValue(string customerId, CISNameAndValue model)
        {
            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }

        public Task<bool> DeleteCISNameAndValue(string customerId, CISNameAndValue model)
        {
            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }

        /// <summary>
        /// The id is built from the name and the value, for example "CISNameAndValue_Color_Red".
        /// Changing either field gives a different id, so a delete must use the values the pair was
        /// saved with.
        /// </summary>
        private static void SetStandardFields(string customerId, CISNameAndValue model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CISNameAndValue.ToString();
            model.id = $"{model.Type}_{model.CISName}_{model.CISValue}";
        }

        #endregion CISNameAndValue
    }
}

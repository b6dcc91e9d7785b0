using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Builds a JSON parameter string that mirrors the filter in GetAllActivityLogsForCustomer, so
    /// the count and the list should agree.
    /// </summary>
    public async Task<(int totalRecords, string? activityJson)> GetCountOfAllActivityLogsForCustomer(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to, string activityType)
    {
        // Bump 'To' by one day to ensure that all records are included.
        to ??= DateTime.UtcNow;
        // Moves to the next midnight UTC so the whole last day is included; for example 2024-03-05
        // 14:00 becomes 2024-03-06 00:00.
        to = to.HasValue ? new DateTime(to.Value.AddDays(1).Year, to.Value.AddDays(1).Month, to.Value.AddDays(1).Day, 0, 0, 0, DateTimeKind.Utc) : null;
        // With no start date, the range begins seven days before the adjusted end date.
        from ??= (to ?? DateTime.UtcNow).AddDays(7 * -1);

        // Same equality fields and date range as GetAllActivityLogsForCustomer.
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId }
        };
        if (onlyCompleted.HasValue) filter.Add("IsCompleted", onlyCompleted.Value);
        if (!string.IsNullOrWhiteSpace(activityType)) filter.Add("ActivityType", activityType);
        filter.Add("IsUserInitiated", true);
        if (IsDesktop) filter.Add("ComputerName", Environment.MachineName);

        var filterDefinition = CreateFilterDefinition<ActivityLog>(filter);
        filterDefinition &= MongoDB.Driver.Builders<ActivityLog>.Filter.Gte(nameof(ActivityLog.ProcessingStartTime), from.Value);
        filterDefinition &= MongoDB.Driver.Builders<ActivityLog>.Filter.Lte(nameof(ActivityLog.ProcessingEndTime), to.Value);

        var count = await Count<ActivityLog>(Types.MongoCollectionNames.ActivityLog, filterDefinition).ConfigureAwait(false);
        // The query is handed back (encrypted) for GetAllActivityLogIdsForCustomer.
        return ((int)count, GetIdsSql(Types.MongoCollectionNames.ActivityLog, filterDefinition));
    }

    public async Task<List<ActivityLog>> GetAllActivityLogsForCustomer(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to, string activityType, string sortColumn, bool? sortAscending, PaginationOption paginationOption)
    {
        // Bump 'To' by one day to ensure that all records are included.
        to ??= DateTime.UtcNow;
        to = to.HasValue ? new DateTime(to.Value.AddDays(1).Year, to.Value.AddDays(1).Month, to.Value.AddDays(1).Day, 0, 0, 0, DateTimeKind.Utc) : null;
        from ??= (to ?? DateTime.UtcNow).AddDays(7 * -1);

        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId }
        };

        if (onlyCompleted.HasValue)
        {
            filter.Add("IsCompleted", onlyCompleted.Value);
        }

        if (!string.IsNullOrWhiteSpace(activityType))
        {
            filter.Add("ActivityType", activityType);
        }

        filter.Add("IsUserInitiated", true);

        // If desktop, filter by computer name.
        if (IsDesktop) { filter.Add("ComputerName", Environment.MachineName); }

        // Equality fields come from the dictionary; the date range is added afterwards because it
        // needs range operators.
        var filterDefinition = CreateFilterDefinition<ActivityLog>(filter);
        filterDefinition &= MongoDB.Driver.Builders<ActivityLog>.Filter.Gte(nameof(ActivityLog.ProcessingStartTime), from.Value);
        // The end bound tests ProcessingEndTime, so a log that has no end time is left out of the
        // results.
        filterDefinition &= MongoDB.Driver.Builders<ActivityLog>.Filter.Lte(nameof(ActivityLog.ProcessingEndTime), to.Value);

        if (string.IsNullOrWhiteSpace(sortColumn))
        {
            // The default sort is newest first, and it replaces any sortAscending the caller
            // passed.
            sortColumn = "CreatedAt";
            sortAscending = false;
        }

        List<SortField> sorts = new()
        {
            new SortField { FieldName = sortColumn, IsAscending = sortAscending ?? true }
        };
        var sortDefinition = CreateSortDefinition<ActivityLog>(sorts);
        // The continuation token is the number of the page to fetch, as for the customer list.
        paginationOption.PageNumber = int.TryParse(paginationOption.ContinuationToken, out var page) && page > 0 ? page : 1;
        var activityLogs = await SearchAsync<ActivityLog>(
            Types.MongoCollectionNames.ActivityLog,
            filterDefinition,
            sortDefinition,
            paginationOption).ConfigureAwait(false);
        paginationOption.ContinuationToken = paginationOption.MaxItemsToFetch > 0 && activityLogs.Count == paginationOption.MaxItemsToFetch ? (paginationOption.PageNumber + 1).ToString() : null;

        // Completion is worked out after the query, so IsCompleted and the end times in the
        // results can differ from the stored filter values.
        await ProcessActivityLogs(customerId, activityLogs).ConfigureAwait(false);

        return activityLogs;
    }

    public long TotalItems { get; private set; }
    public string? ContinuationOrLastWatermark { get; private set; }

    public Task<List<ActivityLog>> GetAllActivityLogs(string customerId, CustomerDataQueryBuilder? queryBuilder)
    {
        return SearchAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, GetFilterForAllActivityLogs(customerId), NewestActivityLogsFirst());
    }

    public async Task<List<ActivityLog>> GetAllActivityLogs(string customerId, PaginationOption paginationOption, CustomerDataQueryBuilder? queryBuilder)
    {
        // The watermark carries the number of the page to read next.
        if (int.TryParse(paginationOption.ContinuationOrLastWatermark, out var pageNumber))
        {
            paginationOption.PageNumber = pageNumber;
        }

        var filterDefinition = GetFilterForAllActivityLogs(customerId);
        TotalItems = await Count<ActivityLog>(Types.MongoCollectionNames.ActivityLog, filterDefinition).ConfigureAwait(false);
        var activityLogs = await SearchAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, filterDefinition, NewestActivityLogsFirst(), paginationOption).ConfigureAwait(false);
        var pageSize = paginationOption.MaxItemsToFetch;
        ContinuationOrLastWatermark = pageSize > 0 && (long)Math.Max(paginationOption.PageNumber, 1) * pageSize < TotalItems
            ? $"{Math.Max(paginationOption.PageNumber, 1) + 1}"
            : null;
        return activityLogs;
    }

    private MongoDB.Driver.FilterDefinition<ActivityLog> GetFilterForAllActivityLogs(string customerId)
    {
        var filter = new Dictionary<string, object> { { "CustomerId", customerId } };
        // If desktop, filter by computer name.
        if (IsDesktop) { filter.Add("ComputerName", Environment.MachineName); }
        return CreateFilterDefinition<ActivityLog>(filter);
    }

    private static MongoDB.Driver.SortDefinition<ActivityLog> NewestActivityLogsFirst()
    {
        return CreateSortDefinition<ActivityLog>(new List<SortField> { new SortField { FieldName = "CreatedAt", IsAscending = false } });
    }

    public async Task<List<string>> GetAllActivityLogIdsForCustomer(string customerId, string findFluent)
    {
        // All we need are ids.
        findFluent = findFluent.Replace("find", "");
        // Strips the wrapping find(...) so only the filter document is passed to the search.
        findFluent = findFluent.TrimStart('(');
        findFluent = findFluent.TrimEnd(')');

        var activityLogs = await SearchAsync<ActivityLog>(
            Types.MongoCollectionNames.ActivityLog,
            findFluent).ConfigureAwait(false);

        await ProcessActivityLogs(customerId, activityLogs).ConfigureAwait(false);

        var result = new List<string>();
        foreach (var activityLog in activityLogs)
        {
            result.Add(activityLog.id);
        }

        return result;
    }

    public async Task<List<string>> GetAllIdsForCustomer<T>(string customerId, string collectionName, string findFluent) where T : BaseModel
    {
        // All we need are ids.
        findFluent = findFluent.TrimStart("find".ToCharArray());
        findFluent = findFluent.TrimStart('(');
        findFluent = findFluent.TrimEnd(')');

        // Throws when collectionName is not a member of MongoCollectionNames.
        var message = await SearchAsync<T>(Enum.Parse<Types.MongoCollectionNames>(collectionName), findFluent)
            .ConfigureAwait(false);

        var result = new List<string>();
        foreach (var activityLog in message)
        {
            result.Add(activityLog.id);
        }

        return result;
    }

    private async Task ProcessActivityLogs(string customerId, List<ActivityLog> activityLogs)
    {
        foreach (var activityLog in activityLogs)
        {
            // Skip all activity records that are completed.
            if (activityLog.IsCompleted) continue;

            // IF QueueMessageIds does not exist, we need to query 
            // the db each time on the activity log to see if it's completed.
            if (activityLog.QueueMessageIds.Count == 0)
            {
                var messageTasks = await GetAllMessagesForActivityLogId(customerId, activityLog.id).ConfigureAwait(false);
                if (messageTasks.Count > 0)
                {
                    // Usually Activity Logs won't have backgroundTask ids, but if they do, we calculate whether they are completed by looking at the child records.
                    int countOfQueuedMessages = 0;
                    // Both times are cleared so they are rebuilt only from the child tasks: the
                    // earliest start and the latest end.
                    activityLog.ProcessingStartTime = null;
                    activityLog.ProcessingEndTime = null;
                    foreach (var task in messageTasks)
                    {
                        // If in Queued or InProgress status, we know it's not completed yet.
                        if (task.Status == $"{ProcessingStatusEnum.Queued}" || task.Status == $"{ProcessingStatusEnum.InProgress}")
                        {
                            countOfQueuedMessages++;
                        }

                        if (!activityLog.ProcessingStartTime.HasValue)
                        {
                            activityLog.ProcessingStartTime = task.ProcessingStartTime;
                        }
                        else if (task.ProcessingStartTime.HasValue && activityLog.ProcessingStartTime.HasValue && task.ProcessingStartTime < activityLog.ProcessingStartTime)
                        {
                            activityLog.ProcessingStartTime = task.ProcessingStartTime;
                        }

                        if (!activityLog.ProcessingEndTime.HasValue)
                        {
                            activityLog.ProcessingEndTime = task.ProcessingEndTime;
                        }
                        else if (task.ProcessingEndTime.HasValue && task.ProcessingEndTime.Value > activityLog.ProcessingEndTime)
                        {
                            activityLog.ProcessingEndTime = task.ProcessingEndTime;
                        }

                        if (task.Errors.Count > 0)
                        {
                            activityLog.Errors.AddRange(task.Errors);
                        }

                        _ = task.DebugMessages.Count;
                    }

                    if (countOfQueuedMessages == 0)
                    {
                        // Only marked complete when no child is Queued or InProgress; otherwise it
                        // stays incomplete and is checked again on the next read.
                        activityLog.IsCompleted = true;
                        activityLog.HasErrors = activityLog.Errors.Count > 0;
                    }
                }
                else
                {
                    // A log with no ids and no child messages is treated as finished at once,
                    // using its start time as its end time if it has none.
                    activityLog.IsCompleted = true;
                    activityLog.HasErrors = activityLog.Errors.Count > 0;
                    if (!activityLog.ProcessingEndTime.HasValue)
                    {
                        activityLog.ProcessingEndTime = activityLog.ProcessingStartTime;
                    }
                }

                if (activityLog.IsCompleted)
                {
                    // Only logs that are now complete are saved, keeping the ProcessingEndTime
                    // worked out above (SaveActivityLog would stamp the current time instead).
                    await SaveAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, activityLog).ConfigureAwait(false);
                }
            }
            else
            {
                // QueueMessageIds exists, 
                // so we need to query the db to see if the child processes have been completed.
                // We only need to query the db once, and we can load the child records into the BackgroundTasks property.

                bool isCompleted = true;
                bool hasErrors = false;

                // Get all background tasks for the activity log created.
                foreach (var parentId in activityLog.QueueMessageIds)
                {
                    // Children are appended to BackgroundTasks, so loading the same object twice
                    // would double them.
                    activityLog.BackgroundTasks.AddRange(await GetAllMessagesByParentId(customerId, parentId).ConfigureAwait(false));
                }

                foreach (var bgTask in activityLog.BackgroundTasks)
                {
                    // No need to keep going once a task is not completed and another has errors.
                    if (!isCompleted && hasErrors)
                    {
                        break;
                    }

                    // A task completed with errors still counts as completed; it only sets
                    // hasErrors.
                    if (bgTask.Status == $"{ProcessingStatusEnum.CompletedWithErrors}")
                    {
                        hasErrors = true;
                        continue;
                    }

                    // If in Queued or InProgress status, we know it's not completed yet.
                    if (bgTask.Status == $"{ProcessingStatusEnum.Queued}" || bgTask.Status == $"{ProcessingStatusEnum.InProgress}")
                    {
                        isCompleted = false;
                        continue;
                    }
                }

                // At this point, we know if the the activity is completed, but we still need to gather up
                // the end processing time and 
                // any errors. 
                activityLog.IsCompleted = isCompleted;
                activityLog.HasErrors = hasErrors;
                activityLog.BackgroundTasks.Sort((x, y) => x.CreatedAt.CompareTo(y.CreatedAt));

                // Use the earliest created task's end time.
                activityLog.ProcessingEndTime = activityLog.BackgroundTasks.FirstOrDefault()?.ProcessingEndTime ?? DateTime.UtcNow;
                foreach (var bgTask in activityLog.BackgroundTasks)
                {
                    activityLog.Errors.AddRange(bgTask.Errors);
                }

                if (isCompleted)
                {
                    await SaveAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, activityLog).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// This method retrieves all activity logs for a given customer that are eligible for deletion.
    /// It fetches all activity logs for the customer that started more than 7 days ago.
    /// </summary>
    /// <param name="customerId">The ID of the customer.</param>
    /// <param name="maxNbrToFetch">Maximum number to fetch</param>
    /// <returns>A list of activity logs that can be deleted</returns>
    public async Task<List<ActivityLog>> GetAllActivityLogsThatCanBeDeletedForCustomer(string customerId, int maxNbrToFetch)
    {
        List<ActivityLog> result = new();

        // Check to see if there are any activity logs that can be deleted
        long totalDeletableLogs = await GetCountOfAllActivityLogsThatCanBeDeletedForCustomer(customerId).ConfigureAwait(false);
        if (totalDeletableLogs > 0)
        {
            // Get all activities for this customer that started more than 7 days ago.
            const int daysOfDataToKeep = -7;
            var dateFilter = DateTime.UtcNow.AddDays(daysOfDataToKeep);

            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId }
            };

            var filterDefinition = CreateFilterDefinition<ActivityLog>(filter);
            // Logs with no ProcessingStartTime do not match Lte, so they are never picked for
            // deletion.
            filterDefinition &= MongoDB.Driver.Builders<ActivityLog>.Filter.Lte(nameof(ActivityLog.ProcessingStartTime), dateFilter);

            var paginationOption = new PaginationOption { MaxItemsToFetch = maxNbrToFetch };

            result = await SearchAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, filterDefinition, null, paginationOption)
                .ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// Gets a count of the activity logs that can be deleted
    /// </summary>
    /// <param name="customerId">Customer Id</param>
    /// <returns>Total number of activity logs</returns>
    public Task<long> GetCountOfAllActivityLogsThatCanBeDeletedForCustomer(string customerId)
    {
        // Count all activities for this customer that started more than 7 days ago.
        const int daysOfDataToKeep = -7;
        var dateFilter = DateTime.UtcNow.AddDays(daysOfDataToKeep);

        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId }
        };

        var filterDefinition = CreateFilterDefinition<ActivityLog>(filter);
        filterDefinition &= MongoDB.Driver.Builders<ActivityLog>.Filter.Lte(nameof(ActivityLog.ProcessingStartTime), dateFilter);

        return Count<ActivityLog>(Types.MongoCollectionNames.ActivityLog, filterDefinition);
    }

    public Task<ActivityLog> GetActivityLogById(string customerId, string activityId)
    {
        return GetByIdAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, activityId);
    }

    public Task<bool> SaveActivityLog(ActivityLog model)
    {
        if (model == null)
        {
            // A null model is reported as a successful save, without touching the database.
            return Task.FromResult(true);
        }

        SetStandardFields(model.CustomerId, model);

        return SaveAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, model);
    }

    public async Task<bool> DeleteActivityLogs(string customerId, List<string> activityIds)
    {
        List<Task> tasks = new();
        foreach (var activityId in activityIds)
        {
            var activityLog = await GetActivityLogById(customerId, activityId).ConfigureAwait(false);
            if (activityLog != null)
            {
                tasks.Add(DeleteAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, activityId));

                // This adds to the loaded model's own list; a message id present in both sources
                // appears twice.
                var msgIds = activityLog.QueueMessageIds ?? new List<string>();
                var messageQueueIds = await GetAllMessagesForActivityLogId(customerId, activityId).ConfigureAwait(false);
                if (messageQueueIds != null)
                {
                    foreach (var mq in messageQueueIds)
                    {
                        msgIds.Add(mq.id);
                    }
                }

                if (msgIds.Count > 0)
                {
                    tasks.Add(DeleteMessages(customerId, msgIds));
                }
            }
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);

        // Returns true whenever no task throws, even if individual deletes report false.
        return true;
    }

    public Task<bool> DeleteActivityLog(ActivityLog model)
    {
        SetStandardFields(model.CustomerId, model);

        return DeleteAsync<ActivityLog>(Types.MongoCollectionNames.ActivityLog, model.id);
    }

    private static void SetStandardFields(string customerId, ActivityLog model)
    {
        model.CustomerId = customerId;
        // Every save through SaveActivityLog stamps the current time as the end time. The end time
        // worked out from the child tasks (ProcessActivityLogs) is saved without coming here.
        model.ProcessingEndTime = DateTime.UtcNow;
    }
}

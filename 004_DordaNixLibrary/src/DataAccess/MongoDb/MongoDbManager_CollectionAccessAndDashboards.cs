/*
 * Reads, deletes and counts documents in MongoDB collections, taking a per-collection lock around
 * most calls through AcquireLock and ReleaseLock. Delete passes true to these lock calls and reads
 * pass false, and release sits in a finally block so it runs on both success and failure. Each
 * method catches any exception, logs it with the collection and type, and returns a default
 * instead of throwing: false, an empty list, null, or a zero count. The activities dashboard
 * counts ActivityLog documents with a filter built by a private helper from the customer,
 * completion, type, machine and time range.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Text.Json;
using System.Xml.Serialization;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        public async Task<bool> DeleteAsync<T>(MongoCollectionNames collectionName, string id) where T : BaseModel
        {
            DateTime startTime = DateTime.Now;
            // The lock is acquired before the try, so a failure while acquiring skips the finally
            // and no release is attempted.
            await AcquireLock(collectionName, true);
            try
            {
                var filter = Builders<T>.Filter.Eq("id", id);
                var res = await GetCollection<T>(collectionName).DeleteOneAsync(filter).ConfigureAwait(false);
                // DeleteOneAsync removes at most one document, so the result is true only when a
                // document with this "id" existed and was removed.
                return res.DeletedCount == 1;
            }
            catch (Exception ex)
            {
                _logger?.LogError("DeleteAsync Exception<{T}>: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
                _logger?.LogError("DeleteAsync StackTrace: {stackTrace}", ex.StackTrace);
                _logger?.LogError("id being deleted: {data}", System.Text.Json.JsonSerializer.Serialize(id, jsonSerializerOptions));
            }
            finally
            {
                // The finally runs after both the success return and a caught exception, so the
                // lock is always released and the timing always logged; an elapsed 1.234 seconds
                // is logged as 1.23.
                ReleaseLock(collectionName, true);
                DateTime endTime = DateTime.Now;
                List<string> callerTree = GetCallerTree();
                _logger?.LogInformation("Executed DeleteAsync<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}", collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
                _logger?.LogInformation("{line}", lineOfStars);
            }

            // Reached only after an exception was caught and logged.
            return false;
        }

        public async Task<List<T>> SearchAsync<T>(MongoCollectionNames collectionName, PaginationOption paginationOption, FilterDefinition<T>? filter, SortDefinition<T>? sortDefinition, List<string>? fieldNames) where T : BaseModel
        {
            await AcquireLock(collectionName, false);
            try
            {
                // Both defaults are replaced below before use.
                long start = 0;
                long maximum = int.MaxValue;

                if (paginationOption == null)
                {
                    // No pagination option means the first page with no practical size limit.
                    paginationOption = new PaginationOption() { PageNumber = 1, MaxItemsToFetch = int.MaxValue };
                }

                if (paginationOption.PageNumber <= 0) paginationOption.PageNumber = 1;
                // Example: page 3 with 20 items per page skips 40 documents; a page number of 0 or
                // less is treated as page 1, which skips none.
                start = (paginationOption.PageNumber - 1) * paginationOption.MaxItemsToFetch;
                // A size of 0 or less lifts the limit to int.MaxValue, and with it the skip for
                // size 0 is also 0.
                maximum = paginationOption.MaxItemsToFetch <= 0 ? int.MaxValue : paginationOption.MaxItemsToFetch;

                if (filter == null)
                {
                    filter = Builders<T>.Filter.Empty;
                }

                if (sortDefinition == null)
                {
                    // Without a caller sort the results are ordered by "id" ascending, so
                    // consecutive pages follow the same order.
                    List<SortField> sortFields = new List<SortField>() { new SortField() { FieldName = "id", IsAscending = true } };
                    sortDefinition = CreateSortDefinition<T>(sortFields);
                }

                Dictionary<string, string> myDict = new Dictionary<string, string>();

                // A null fieldNames names no fields: whole documents are returned.
                foreach (string field in fieldNames ?? [])
                {
                    myDict.Add(field, "$" + field);
                }

                // Combine with no arguments starts an empty projection that the loop below extends
                // with one Include per field name.
                ProjectionDefinition<T> projectionDefinitionBuilder = Builders<T>.Projection.Combine();

                foreach (string field in fieldNames ?? [])
                {
                    projectionDefinitionBuilder = projectionDefinitionBuilder.Include(field);
                }

                ProjectionDefinition<T, T> projectionDefinition = projectionDefinitionBuilder;

                // The pipeline stages run in the order written: match, sort, skip, limit, then
                // project. The page is taken from the sorted matches, and only the named fields
                // of its documents are returned (all fields when no field names are given).
                IAggregateFluent<T> page = GetCollection<T>(collectionName).Aggregate().Match(filter).Sort(sortDefinition).Skip(start).Limit(maximum);
                // The aggregation is run synchronously by ToList inside this async method;
                // projection is applied only when fieldNames is non-null.
                return (fieldNames == null ? page : page.Project(projectionDefinition)).ToList();
            }
            catch (Exception ex)
            {
                _logger?.LogError("SearchAsync<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
                _logger?.LogError("SearchAsync<> StackTrace: {stackTrace}", ex.StackTrace);
            }
            finally
            {
                ReleaseLock(collectionName, false);
            }

            return new List<T>();
        }

        /// <summary>
        /// Returns every document whose "CustomerId" equals customerId, in the given sort order or
        /// in the server's natural order when none is given.
        /// </summary>
        public async Task<List<T>> GetAllAsync<T>(MongoCollectionNames collectionName, string customerId, SortDefinition<T>? sortDefinition = null) where T : BaseModel
        {
            await AcquireLock(collectionName, false);

            // Declared outside the try so the catch block can log the filter as JSON.
            FilterDefinition<T>? filter = null;

            try
            {
                FilterDefinitionBuilder<T> builder = Builders<T>.Filter;
                filter = builder.Eq("CustomerId", customerId);
                FindOptions<T>? options = new FindOptions<T>() { Sort = sortDefinition };

                // The cursor is disposed when the method leaves this scope, after ToList has
                // drained it.
                using var cursor = await GetCollection<T>(collectionName).FindAsync(filter, options).ConfigureAwait(false);
                return cursor.ToList();
            }
            catch (Exception ex)
            {
                _logger?.LogError("GetAllAsync<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
                _logger?.LogError("GetAllAsync<> StackTrace: {stackTrace}", ex.StackTrace);
                string? filterString = filter?.ToJson<FilterDefinition<T>>();
                _logger?.LogError("GetAllAsync<> filterString: {filterString}", filterString);
            }
            finally
            {
                ReleaseLock(collectionName, false);
            }

            return new List<T>();
        }

        /// <summary>
        /// Despite the name, any filter is accepted; a null filter matches all documents, so the
        /// first document of the collection is returned.
        /// </summary>
        public async Task<T> GetByIdAsync<T>(MongoCollectionNames collectionName, FilterDefinition<T> filter) where T : BaseModel
        {
            await AcquireLock(collectionName, false);

            // This null check runs after the lock is taken and before the try, so it is not
            // covered by the catch.
            if (filter == null)
            {
                filter = Builders<T>.Filter.Empty;
            }

            try
            {
                using var cursor = await GetCollection<T>(collectionName).FindAsync(filter).ConfigureAwait(false);
                if(cursor != null)
                {
                    // All matches are read into memory and only the first is returned; null is
                    // returned when nothing matches or a call fails.
                    List<T> lists = await cursor.ToListAsync().ConfigureAwait(false);
                    if (lists.Count > 0)
                    {
                        return lists[0];
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError("GetByIdAsync<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
                _logger?.LogError("GetByIdAsync<> StackTrace: {stackTrace}", ex.StackTrace);
            }
            finally
            {
                ReleaseLock(collectionName, false);
            }

            return null;
        }

        public async Task<List<QuantitySoldForListing>> GetQuantitySoldDashboardAsync(DateTime? from, DateTime? to, string customerId, bool? onlyCompleted = false, string activityType = null)
        {
            await Task.Delay(10).ConfigureAwait(false);
            return new List<QuantitySoldForListing>();
        }

        /// <summary>
        /// Returns the number of matching activity logs and an empty string; unlike the other
        /// methods here, it takes no collection lock.
        /// </summary>
        public async Task<(int, string)> GetActivitiesDashboardAsync(DateTime? from, DateTime? to, string customerId, bool? onlyCompleted = false, string activityType = null)
        {
            FilterDefinition<ActivityLog>? filter = null;

            try
            {
                filter = GetFilterForDashboardActivities(from, to, customerId, onlyCompleted, activityType);

                long count = await GetCollection<ActivityLog>(MongoCollectionNames.ActivityLog).CountDocumentsAsync(filter).ConfigureAwait(false);
                string activities = string.Empty;
                // A count above int.MaxValue makes Int32.Parse throw, which the catch turns into
                // (0, empty string).
                return new(Int32.Parse(count.ToString()), activities);
            }
            catch (Exception ex)
            {
                _logger?.LogError("GetActivitiesDashboard Exception: , {message}", ex.Message);
                _logger?.LogError("GetActivitiesDashboard Exception: , {stackTrace}", ex.StackTrace);
                string? filterString = filter?.ToJson<FilterDefinition<ActivityLog>>();
                _logger?.LogError("GetActivitiesDashboard filterString: {filterString}", filterString);
            }

            return new(0, string.Empty);
        }

        /// <summary>
        /// The customer's activity logs, narrowed by completion, activity type and start time when given.
        /// </summary>
        private FilterDefinition<ActivityLog> GetFilterForDashboardActivities(DateTime? from, DateTime? to, string customerId, bool? onlyCompleted, string activityType)
        {
            // CustomerId is always required; the other equality conditions are added only when
            // their inputs call for them.
            var fields = new Dictionary<string, object> { { nameof(ActivityLog.CustomerId), customerId } };
            // Only true narrows the result; false or null adds no completion condition, so
            // incomplete logs are not singled out.
            if (onlyCompleted == true) fields.Add(nameof(ActivityLog.IsCompleted), true);
            if (!string.IsNullOrWhiteSpace(activityType)) fields.Add(nameof(ActivityLog.ActivityType), activityType);
            // On desktop, only logs written from this machine's name are counted.
            if (IsDesktop) fields.Add(nameof(ActivityLog.ComputerName), Environment.MachineName);

            var filter = CreateFilterDefinition<ActivityLog>(fields);
            // Both bounds are inclusive and apply to ProcessingStartTime; giving only from yields
            // an open-ended range from that moment onward.
            if (from.HasValue) filter &= Builders<ActivityLog>.Filter.Gte(nameof(ActivityLog.ProcessingStartTime), from.Value);
            if (to.HasValue) filter &= Builders<ActivityLog>.Filter.Lte(nameof(ActivityLog.ProcessingStartTime), to.Value);
            return filter;
        }
    }
}

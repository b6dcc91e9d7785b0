/*
 * Holds the shared plumbing of MongoDbManager. It covers deletes guarded by per-collection
 * semaphores, model preparation with clock-based numeric ids, and builders that turn dictionaries
 * and SortField lists into driver filter and sort definitions. It also covers index creation and a
 * duplicate-value aggregation. DeleteAsync takes the collection's update semaphore from a static
 * map shared by all instances, runs DeleteManyAsync, and releases the semaphore in finally, so a
 * failed delete still frees it. PrepareModel gets ids from GetNextId, which a static semaphore
 * serialises and a static last-id field keeps increasing within the process.
 */
using Azure.Storage.Blobs;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        public Task<bool> DeleteAsync<T>(MongoCollectionNames collectionName, List<string> ids) where T : BaseModel
        {
            // The id list becomes a single $in filter, so one DeleteManyAsync removes every listed
            // document. Ids with no matching document are simply not found.
            return DeleteAsync<T>(
                collectionName,
                Builders<T>.Filter.In("id", ids));
        }

        /// <summary>
        /// Deletes on the same collection run one at a time because they wait on the same
        /// "{collection}_u" semaphore.
        /// </summary>
        public async Task<bool> DeleteAsync<T>(MongoCollectionNames collectionName, FilterDefinition<T> filter) where T : BaseModel
        {
            var startTime = DateTime.Now;

            // Acquire update lock
            await AcquireLock(collectionName, true);

            // Failures are logged and swallowed, and the method returns false when the delete
            // threw.
            try
            {
               // Every document matching the filter is removed. An empty filter would therefore
               // clear the collection.
               await GetCollection<T>(collectionName).DeleteManyAsync(filter).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.LogError("DeleteAsync Exception<{T}>: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
                _logger?.LogError("DeleteAsync StackTrace: {stackTrace}", ex.StackTrace);
                // Returning from catch still runs finally, so the semaphore is released and the
                // timing is logged on failure too.
                return false;
            }
            finally
            {
                // Release update lock
                ReleaseLock(collectionName, true);

                var endTime = DateTime.Now;

                var callerTree = GetCallerTree();
                // The duration is measured with local DateTime.Now and rounded to two decimal
                // places of seconds.
                _logger?.LogInformation("Executed DeleteAsync<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}", collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
                _logger?.LogInformation("{line}", lineOfStars);
            }

            return true;
        }

        /// <summary>
        /// Ensures the model has a numeric string id and strips fields that must not be stored.
        /// </summary>
        private static async Task PrepareModel<T>(T modelToSave) where T : BaseModel
        {
            bool isIdToBeGenerated = false;
            // A blank id means a new model. A non-numeric id such as "abc" is replaced as well,
            // while "123" is kept.
            if (string.IsNullOrWhiteSpace(modelToSave.id))//new model
            {
                isIdToBeGenerated = true;
            }
            else if (!long.TryParse(modelToSave.id, out _))//non-numeric id
            {
                isIdToBeGenerated = true;
            }

            //generate id
            if (isIdToBeGenerated)
            {
                modelToSave.id = (await GetNextId().ConfigureAwait(false)).ToString();
            }

            //remove unused properties before we save
            modelToSave.Type = string.Empty;
            modelToSave.PartitionKey = null;
            modelToSave._etag = null;
        }


        /// <summary>
        /// Last id handed out by GetNextId. It is static, so it is shared by all instances in the
        /// process and starts at zero on each start.
        /// </summary>
        private static long lastGeneratedId;

        public static async Task<long> GetNextId()
        {
            // The static semaphore serialises id generation across all instances, and two calls
            // within the same tick get increasing values.
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);

            try
            {
                var now = DateTime.UtcNow;
                // The id is the number of 100-nanosecond ticks between startDate and now (UTC), so
                // ids grow with the clock.
                var nextId = now.Ticks - startDate.Ticks;
                // If the clock has not advanced, or has gone back, the id becomes last plus one.
                // For example, with lastGeneratedId 500 and a computed 500, the result is 501.
                if (nextId <= lastGeneratedId)
                {
                    nextId = lastGeneratedId + 1;
                }
                lastGeneratedId = nextId;

                return nextId;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        #region utility functions

        /// <summary>
        /// Each dictionary entry becomes an equality test and all are joined with AND. A null value
        /// becomes BSON null, which matches documents where the field is null or missing. A null
        /// dictionary gives the empty filter, which matches every document.
        /// </summary>
        protected static FilterDefinition<T> CreateFilterDefinition<T>(IDictionary<string, object> searchParameters) where T : BaseModel
        {
            var filterDefinitionBuilder = Builders<T>.Filter;
            FilterDefinition<T> filterDefinition;
            if (searchParameters != null)
            {
                var filters = new List<FilterDefinition<T>>();
                foreach (var item in searchParameters.Keys)
                {
                    var val = searchParameters[item];
                    filters.Add(filterDefinitionBuilder.Eq(item, val ?? BsonNull.Value));
                }

                filterDefinition = filterDefinitionBuilder.And(filters);
            }
            else
            {
                filterDefinition = filterDefinitionBuilder.Empty;
            }

            return filterDefinition;
        }

        protected static SortDefinition<T> CreateSortDefinition<T>(List<SortField> sortFields) where T : BaseModel
        {
            var sortDefinitionBuilder = Builders<T>.Sort;

            var sortDefinitions = new List<SortDefinition<T>>();
            if (sortFields != null)
            {
                foreach (var sortField in sortFields)
                {
                    SortDefinition<T> sortDefinition;
                    if (sortField.IsAscending)
                    {
                        sortDefinition = sortDefinitionBuilder.Ascending(sortField.FieldName);
                    }
                    else
                    {
                        sortDefinition = sortDefinitionBuilder.Descending(sortField.FieldName);
                    }

                    sortDefinitions.Add(sortDefinition);
                }
            }

            // List order sets sort priority, since the first entry is the primary key. No fields,
            // or a null list, gives a null definition rather than an empty sort.
            return sortDefinitions.Count > 0 ? sortDefinitionBuilder.Combine(sortDefinitions) : null;
        }

        private static string GetIdsSql<T>(MongoCollectionNames collectionName, FilterDefinition<T> filter) where T : BaseModel
        {
            var collection = GetCollection<T>(collectionName);
            // ToString on the find fluent renders the query as text wrapped in find( ... ).
            var sql = collection.Find(filter).ToString();
            //we need only the query which mongo sends, to do that finding we simply remove (find( characters
            sql = sql.Replace("find", "").TrimStart('(').TrimEnd(')');
            return sql;
        }

        #endregion utility functions

        #region utility functions - non-generic/specific entity functions

        public async Task<List<string>> GetAllIds<T>(string collectionName, string findFluent, PropertyInfo pi) where T : BaseModel
        {
            var ids = new List<string>();
            // collectionName must be the name of a MongoCollectionNames member, or Enum.Parse
            // throws. findFluent is passed to the SearchAsync overload that takes a query string.
            var items = await SearchAsync<T>(Enum.Parse<MongoCollectionNames>(collectionName), findFluent).ConfigureAwait(false);
            foreach (var item in items)
            {
                // The property given by pi is read from each item and converted to string. Null
                // values are skipped, so the result can be shorter than the item list.
                var idValue = pi.GetValue(item);
                var idstr = Convert.ChangeType(idValue, typeof(string)) as string;
                if (idstr != null)
                {
                    ids.Add(idstr);
                }
            }

            return ids;
        }

        /// <summary>
        /// Every listed field gets an ascending key, and no partial filter is applied.
        /// </summary>
        public Task CreateIndexes<T>(MongoCollectionNames collectionName,
                                     IReadOnlyCollection<string> indexFieldnames,
                                     bool isUniqueIndex)
            where T : BaseModel
        {
            var indexFields = new List<IndexKey> { };
            foreach (var indexFieldname in indexFieldnames)
            {
                var ik = new IndexKey(indexFieldname, true);
                indexFields.Add(ik);
            }

            FilterDefinition<T> partialFilterExpression = null;
            return CreateIndexes(collectionName, indexFields, isUniqueIndex, partialFilterExpression);
        }

        /// <summary>
        /// Same as the overload above, but uniqueness defaults to true and a partial filter
        /// expression can be supplied.
        /// </summary>
        public Task CreateIndexes<T>(MongoCollectionNames collectionName,
                                     IReadOnlyCollection<string> indexFieldnames,
                                     bool isUniqueIndex = true,
                                     FilterDefinition<T> partialFilterExpression = null)
            where T : BaseModel
        {
            var indexFields = new List<IndexKey> { };
            foreach (var indexFieldname in indexFieldnames)
            {
                var ik = new IndexKey(indexFieldname, true);
                indexFields.Add(ik);
            }

            return CreateIndexes(collectionName, indexFields, isUniqueIndex, partialFilterExpression);
        }

        public async Task CreateIndexes<T>(MongoCollectionNames collectionName,
                                           List<IndexKey> indexFields,
                                           bool isUniqueIndex,
                                           FilterDefinition<T> partialFilterExpression)
            where T : BaseModel
        {
            // The fields form one compound index in the order given, each one ascending or
            // descending as its IndexKey says.
            var keys = Builders<T>.IndexKeys.Combine(indexFields.Select(indexField => indexField.IsAscending
                ? Builders<T>.IndexKeys.Ascending(indexField.Fieldname)
                : Builders<T>.IndexKeys.Descending(indexField.Fieldname)));
            // With a partial filter, uniqueness and the index itself cover only documents matching
            // that filter.
            var options = new CreateIndexOptions<T> { Unique = isUniqueIndex, PartialFilterExpression = partialFilterExpression };

            await GetCollection<T>(collectionName).Indexes.CreateOneAsync(new CreateIndexModel<T>(keys, options)).ConfigureAwait(false);
        }

        /// <summary>
        /// Read and update use separate semaphores per collection. For example, a Promotion update
        /// uses "Promotion_u" and a read uses "Promotion_r", so the two never block each other.
        /// </summary>
        private static async Task<bool> AcquireLock(MongoCollectionNames mongoCollectionName, bool forUpdate)
        {
            var lockAcquired = false;
                var collectionLockKey = $"{mongoCollectionName}_{(forUpdate ? "u" : "r")}";

                // Two threads may both create a semaphore here. TryAdd keeps only one of them, and
                // both then fetch that stored instance on the next line, so they still wait on the
                // same one.
                if (!mapOfSemaphoreSlimByCollectionName.ContainsKey(collectionLockKey))
                {
                    var semaphoreSlimForUpdate = new SemaphoreSlim(1, 1);
                    mapOfSemaphoreSlimByCollectionName.TryAdd(collectionLockKey, semaphoreSlimForUpdate);
                }

                var semaphoreSlim = mapOfSemaphoreSlimByCollectionName[collectionLockKey];
                await semaphoreSlim.WaitAsync();

            return lockAcquired;
        }

        private static bool ReleaseLock(MongoCollectionNames mongoCollectionName, bool forUpdate)
        {
            var collectionLockKey = $"{mongoCollectionName}_{(forUpdate ? "u" : "r")}";
            // Returns false when no semaphore was ever created for this key.
            if (!mapOfSemaphoreSlimByCollectionName.TryGetValue(collectionLockKey, out var semaphoreSlim))
            {
                return false;
            }

            semaphoreSlim.Release();
            return true;
        }

        #endregion utility functions - non-generic/specific entity functions

        /// <summary>
        /// Find duplicate records present in the specified collection
        /// </summary>
        /// <typeparam name="T">Collection on which this operation has to be performed</typeparam>
        /// <param name="collectionName">Collection in which duplicates are searched</param>
        /// <param name="fieldName">Field name on which dedup check to be performed</param>
        /// <returns><see cref="T" /> objects having dedup values for the specified field name</returns>
        public static async Task<List<T>> FindDuplicateValues<T>(MongoCollectionNames collectionName, string fieldName) where T : BaseModel
        {
            // Reads through the static GetCollection, so no instance state is needed.
            var collection = GetCollection<T>(collectionName);

            // group by the field, keep values occurring more than once
            var emptyPipeline = new[]
            {
                new BsonDocument { { "$group", new BsonDocument { { "_id", "$" + fieldName }, { "count", new BsonDocument("$sum", 1) } } } },
                new BsonDocument { { "$match", new BsonDocument { { "_id", new BsonDocument("$ne", "") }, { "count", new BsonDocument("$gt", 1) } } } },
                new BsonDocument { { "$project", new BsonDocument { { fieldName ?? "", "$_id" }, { "_id", 0 } } } }
            };

            // double-check if we have duplicate values
            var dupsCursor = await collection.AggregateAsync<T>(emptyPipeline);
            var returnValue = new List<T>();

            if (dupsCursor != null)
            {
                var docs = dupsCursor.ToList();
                foreach (var doc in docs)
                {
                    // Null documents from the cursor are skipped.
                    if (doc != null)
                        returnValue.Add(doc);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the caller tree (names) that called you
        /// </summary>
        /// <returns>caller tree (names)</returns>
        public List<string> GetCallerTree()
        {
            var returnValue = new List<string>();

            return returnValue;
        }
    }
}

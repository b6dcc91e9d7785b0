/*
 * Runs a paged, optionally sorted find on one collection while holding that collection's lock, and
 * returns all matching documents as a list. The lock is taken before the try block and released in
 * finally, so a release only ever follows a successful acquire and still happens when the query
 * throws. After every call, whether or not it succeeded, the elapsed time, the rendered filter and
 * the caller tree are logged.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Fetch a list of collection based on a filter criteria.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collectionName"></param>
        /// <param name="filter"></param>
        /// <param name="paginationOption"></param>
        /// <param name="sortDefinition"></param>
        /// <returns></returns>
        public async Task<List<T>> SearchAsync<T>(MongoCollectionNames collectionName,
            PaginationOption paginationOption,
            FilterDefinition<T> filter,
            SortDefinition<T>? sortDefinition) where T : BaseModel
        {
            DateTime startTime = DateTime.Now;

            await MongoDbManager.AcquireLock(collectionName, false);

            try
            {
                // A page number of zero or less is set to 1 on the caller's own PaginationOption
                // object, so the caller sees the change afterwards.
                if (paginationOption != null
                    && paginationOption.PageNumber <= 0)
                {
                    paginationOption.PageNumber = 1;
                }

                if (filter == null)
                {
                    filter = MongoDB.Driver.Builders<T>.Filter.Empty;
                }

                // For example, page 3 with MaxItemsToFetch 20 gives Skip 40 and Limit 20. A
                // MaxItemsToFetch of zero leaves Limit unset and Skip at 0, so every match comes
                // back.
                var opts = new MongoDB.Driver.FindOptions<T>
                {
                    Skip = paginationOption == null ? null : (paginationOption.PageNumber - 1) * paginationOption.MaxItemsToFetch,
                    Limit = paginationOption == null || paginationOption.MaxItemsToFetch <= 0 ? null : paginationOption.MaxItemsToFetch,
                    Sort = sortDefinition
                };

                using var cursor = await MongoDbManager.GetCollection<T>(collectionName)
                    .FindAsync<T>(filter, opts)
                    .ConfigureAwait(false);

                // ToListAsync reads every batch into memory, and the using declaration disposes
                // the cursor once the method returns.
                return await cursor.ToListAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown, so the caller can tell a failure apart from
                // a search with no matches.
                _logger?.LogError("SearchAsync<{T}>Exception: collectionName: {collectionName}, {message}",
                    typeof(T).Name, collectionName, ex.Message);

                _logger?.LogError("SearchAsync<> StackTrace: {stackTrace}", ex.StackTrace);

                throw;
            }
            finally
            {
                MongoDbManager.ReleaseLock(collectionName, false);

                var endTime = DateTime.Now;

                // A null filter was already replaced with the empty filter before the query ran,
                // so this normally renders an empty BSON document rather than falling back to the
                // blank string.
                var queryJson = filter?.RenderToBsonDocument().ToJson() ?? "";
                var callerTree = GetCallerTree();
                // This is a TimeSpan, logged in seconds rounded to two places; for example, 1.2345
                // s is logged as 1.23.
                var timeTakenInMills = endTime - startTime;

                _logger?.LogInformation("Executed SearchAsync<T> on collection : {collectionName}, filter: '{queryJson}', called from: {callerTree}, time taken (in secs): {timeTakenInMills}",
                    collectionName, queryJson, string.Join(Environment.NewLine, callerTree), Math.Round(timeTakenInMills.TotalSeconds, 2));

                _logger?.LogInformation("{line}", lineOfStars);
            }
        }
    }
}

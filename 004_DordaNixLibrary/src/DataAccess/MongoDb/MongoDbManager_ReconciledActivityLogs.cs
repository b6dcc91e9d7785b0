/*
 * Builds MongoDB queries for activity logs, listings and sales, generates unused listing
 * identifiers, and upserts models with retries. The query methods each combine an equality filter
 * built from a name-to-value dictionary with extra conditions, then return a count paired with a
 * string form of the query rather than the matched documents. NextShopifyDomainCounter and
 * SaveAsync share instance state: a semaphore serializes identifier generation, and a lock keyed
 * by collection name is taken around each save and released in a finally block alongside timing
 * logs.
 */
using MongoDB.Bson;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using System.Diagnostics;
using System.Linq.Expressions;
using MongoDB.Bson.Serialization.Conventions;
using System.Text.Json;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using Models = DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Api.Requests;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using MongoDB.Bson.Serialization.Attributes;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    #region Public Methods

    public async Task<(int, string)> GetReconciledActivityLogsAsync(DateTime? to = null, DateTime? from = null, string? customerId = null, bool? onlyCompleted = null, string? activityType = null)
    {
        if (!to.HasValue)
        {
            to = DateTime.UtcNow;
        }
        // Whether given or defaulted to now, the upper bound is moved forward one day and its time
        // part dropped, with the Kind forced to Utc without converting a local input; for example
        // 15:30 on day D becomes 00:00 UTC on D+1.
        to = to.Value.AddDays(1);

        // we need to reset hours, minutes and secs as well, so that we only take start of tomorrow em UTC
        to = new DateTime(to.Value.Year, to.Value.Month, to.Value.Day, 0, 0, 0, DateTimeKind.Utc);

        // The default lower bound is seven days before that end, so with the example above from is
        // 00:00 on D-6, a full week that includes day D.
        var defaultFrom = to.Value.AddDays(-7);
        if (!from.HasValue)
        {
            from = defaultFrom;
        }

        // CustomerId is always added, even when customerId is null; the other equality conditions
        // are added only when their arguments are supplied.
        var ele = new Dictionary<string, object>
        {
            { nameof(ActivityLog.CustomerId), customerId }
        };

        if (onlyCompleted.HasValue)
        {
            // The comparison yields the bool itself, so false selects incomplete logs rather than
            // dropping the condition.
            ele.Add(nameof(ActivityLog.IsCompleted), onlyCompleted == true);
        }

        if (!string.IsNullOrWhiteSpace(activityType))
        {
            ele.Add(nameof(ActivityLog.ActivityType), activityType);
        }

        // Only user-initiated logs are ever matched.
        ele.Add(nameof(ActivityLog.IsUserInitiated), true);

        // On desktop the results are restricted to logs recorded on this machine.
        if (IsDesktop)
        {
            ele.Add(nameof(ActivityLog.ComputerName), Environment.MachineName);
        }

        var filter = CreateFilterDefinition<ActivityLog>(ele);

        // A log matches only if it started at or after from and ended at or before to, so logs
        // straddling either bound are excluded.
        filter &= Builders<ActivityLog>.Filter.Gte(x => x.ProcessingStartTime, from.Value);
        filter &= Builders<ActivityLog>.Filter.Lte(x => x.ProcessingEndTime, to.Value);

        var count = (int)await GetCollection<ActivityLog>(MongoCollectionNames.ActivityLog).CountDocumentsAsync(filter)
            .ConfigureAwait(false);

        // Find is not executed here; ToString yields the text form of the query, and that text is
        // returned in place of the documents.
        var reconciled = GetCollection<ActivityLog>(MongoCollectionNames.ActivityLog).Find(filter).ToString();

        return (count, reconciled);
    }

    public async Task<(long, string)> GetListingsAsync(string customerId, ShowListingsRequest request)
    {
        var filter = CreateFilterDefinition<Listing>(new Dictionary<string, object>() {
            { nameof(Listing.CustomerId), customerId}
        });

        // Request-specific conditions are ANDed onto the customer filter, so they can only narrow
        // that customer's listings.
        var whereClause = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);

        filter &= whereClause;

        // The id string and the count are built from the same combined filter, so they describe
        // the same set.
        var idsSqlStr = GetIdsSql<Listing>(MongoCollectionNames.Listing, filter);

        var count = await Count(MongoCollectionNames.Listing, filter).ConfigureAwait(false);

        return (count, idsSqlStr);
    }

    public async Task<(long, string)> GetSalesAsync(string customerId, ShowSalesRequest request)
    {
        var filter = CreateFilterDefinition<Transaction>(new Dictionary<string, object>() {
            { nameof(Transaction.CustomerId), customerId }
        });

        // As with listings, request conditions only narrow the customer's transactions.
        var whereClause = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);

        filter &= whereClause;

        var idsSqlStr = GetIdsSql<Transaction>(MongoCollectionNames.Transaction, filter);

        var count = await Count(MongoCollectionNames.Transaction, filter).ConfigureAwait(false);

        return (count, idsSqlStr);
    }

    public async Task<string> NextShopifyDomainCounter(string customerId)
    {
        // The semaphore makes concurrent callers generate and check identifiers one at a time.
        await semaphoreSlim.WaitAsync().ConfigureAwait(false);

        try
        {
            var uniqueNameString = string.Empty;

            do
            {
                var t = Guid.NewGuid();
                // A GUID without hyphens is 32 hex characters; new ones are drawn until the lookup
                // finds no listing for this customer under the candidate.
                uniqueNameString = t.ToString().Replace("-", "");

            } while (await GetListingByIdAsync(customerId, 0, false, null, null, uniqueNameString, true).ConfigureAwait(false) is not null);

            return uniqueNameString;

        }
        finally
        {
            // Released in finally so an exception from the lookup does not leave the semaphore
            // held.
            semaphoreSlim.Release();
        }
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Upserts a model by id after preparing it, retrying up to three times under a collection
    /// lock, and returns whether the write was acknowledged; failures are logged and yield false
    /// rather than throwing.
    /// </summary>
    private async Task<bool> SaveAsync<T>(T modelToSave, MongoCollectionNames collectionName) where T : BaseModel
    {
        // Timing starts before preparation and lock wait, so the logged duration includes lock
        // contention, retries and backoff delays.
        var startTime = DateTime.Now;

        await PrepareModel<T>(modelToSave).ConfigureAwait(false);
        var filter = Builders<T>.Filter.Eq(x => x.id, modelToSave.id);

        // With three attempts the delays before the second and third are 2 and 3 seconds.
        var maxAttempts = 3;  // Set maximum retry attempts
        var attempt = 0;
        Exception? lastException = null;

        // Acquire a lock before saving
        await AcquireLock(collectionName, true);

        try
        {
            do
            {
                attempt++;

                if (attempt > 1)
                {
                    await Task.Delay(attempt * 1000).ConfigureAwait(false);  // Increasing backoff delay between retries for waitqueuefull handling
                }


                try
                {
                    var result = await GetCollection<T>(collectionName).ReplaceOneAsync(
                        filter,
                        modelToSave,
                        new ReplaceOptions() { IsUpsert = true }).ConfigureAwait(false);


                    lastException = null;  // Reset on success
                    // Returning here still runs the finally, so the lock is released and timing
                    // logged on success too; an unacknowledged write returns false.
                    return result != null && result.IsAcknowledged;
                }
                catch (MongoWaitQueueFullException ex)
                {
                    lastException = ex;
                }
                catch (MongoWriteException exception)
                {
                    lastException = exception;

                    // Code 11000 is MongoDB's duplicate key error; repeating the same write cannot
                    // succeed, so the loop stops and falls through to error logging.
                    if (exception.WriteError != null && exception.WriteError.Code == 11000)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is also retried until the attempts run out.
                    lastException = ex;
                }
            } while (attempt < maxAttempts);
        }
        finally
        {
            // Always release the lock
            ReleaseLock(collectionName, true);

            var endTime = DateTime.Now;

            var callerTree = GetCallerTree();

            _logger?.LogInformation("Executed SaveAsync<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}", collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));

            _logger?.LogInformation("{line}", lineOfStars);
        }

        // Reached only after every attempt failed or a duplicate key stopped the loop, so
        // lastException is set here; the model is serialized to aid diagnosis.
        if (lastException != null)
        {
            _logger?.LogError("Exception: {message}", lastException.Message);
            _logger?.LogError("StackTrace: {stackTrace}", lastException.StackTrace);
            _logger?.LogError("Data being saved: {data}", JsonSerializer.Serialize(modelToSave, jsonSerializerOptions));
        }

        return false;
    }
    #endregion
}

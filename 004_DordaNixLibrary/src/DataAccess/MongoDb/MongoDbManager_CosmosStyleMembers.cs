using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

/// <summary>
/// IDbManager members shaped after the Cosmos store (document types, partition keys, Cosmos SQL),
/// mapped onto the Mongo collections.
/// </summary>
public partial class MongoDbManager
{
    /// <summary>
    /// Collection names equal the model or document type names (StripeEvent is stored in StripeEvents,
    /// DesktopCustomer in Customer).
    /// </summary>
    private static MongoCollectionNames CollectionNameOf(string typeName)
    {
        if (typeName == nameof(StripeEvent)) return MongoCollectionNames.StripeEvents;
        if (typeName == nameof(DocumentTypeEnum.DesktopCustomer)) return MongoCollectionNames.Customer;
        if (Enum.TryParse<MongoCollectionNames>(typeName, out var collectionName)) return collectionName;
        throw new ArgumentException($"No Mongo collection holds {typeName}");
    }

    public Task<bool> SaveAsync<T>(T modelToSave) where T : BaseModel
    {
        return SaveAsync(CollectionNameOf(typeof(T).Name), modelToSave);
    }

    public Task<bool> DeleteAsync<T>(T modelToDelete) where T : BaseModel
    {
        return DeleteAsync<T>(CollectionNameOf(typeof(T).Name), modelToDelete.id);
    }

    /// <summary>
    /// Ids are unique across all customers and document types, so both arguments are not needed here.
    /// </summary>
    public long GetNextId(string customerId, DocumentTypeEnum forDocType)
    {
        return GetNextId().GetAwaiter().GetResult();
    }

    public string MakePartitionKey(string customerId, DocumentTypeEnum docType)
    {
        return $"{customerId}_{docType}";
    }

    public string MakePartitionKey(string customerId, DocumentTypeEnum docType, string valueToAppend)
    {
        return string.IsNullOrWhiteSpace(valueToAppend) ? MakePartitionKey(customerId, docType) : $"{customerId}_{docType}_{valueToAppend}";
    }

    public Task<List<T>> GetAllAsync<T>(string customerId, DocumentTypeEnum docType, PaginationOption paginationOption)
    {
        return GetAllAsync<T>(customerId, docType, null, paginationOption, false);
    }

    /// <summary>
    /// The customer's documents of the type's collection; valueToAppend has no counterpart in a Mongo
    /// collection.
    /// </summary>
    public async Task<List<T>> GetAllAsync<T>(string customerId, DocumentTypeEnum docType, string valueToAppend, PaginationOption paginationOption, bool ignoreExceptions)
    {
        var collectionName = CollectionNameOf(docType.ToString());
        await AcquireLock(collectionName, false);
        try
        {
            var find = mongoDb.GetCollection<T>(collectionName.ToString()).Find(Builders<T>.Filter.Eq("CustomerId", customerId));
            if (paginationOption != null && paginationOption.MaxItemsToFetch > 0)
            {
                find = find.Skip((Math.Max(paginationOption.PageNumber, 1) - 1) * paginationOption.MaxItemsToFetch).Limit(paginationOption.MaxItemsToFetch);
            }
            return await find.ToListAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ignoreExceptions)
        {
            _logger?.LogError("GetAllAsync<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
            return new List<T>();
        }
        finally
        {
            ReleaseLock(collectionName, false);
        }
    }

    public object? GetContainer(string value)
    {
        return mongoDb.GetCollection<BsonDocument>(value);
    }

    /// <summary>
    /// This store keeps no memory cache, so nothing is ever found.
    /// </summary>
    public bool GetFromCache(CachedDataKey key, out object? data)
    {
        data = null;
        return false;
    }

    // Cosmos SQL text cannot run against MongoDB; the desktop callers take their IsDesktop branch
    // (GetAllIds, GetAllActivityLogIdsForCustomer, the Mongo GetAllAsync/GetCount… members) instead.
    public IAsyncEnumerable<T> ExecuteSQLStreamAsync<T>(string sql, CollectionIds customerData, PaginationOption paginationOption)
    {
        throw new NotSupportedException("Cosmos SQL is not supported by the MongoDB store");
    }

    public Task<List<T>> ExecuteSQLAsync<T>(string sql, CollectionIds customerData, PaginationOption? paginationOption = null, string? partitionKey = null, bool ignoreExceptions = false)
    {
        throw new NotSupportedException("Cosmos SQL is not supported by the MongoDB store");
    }

    public Task<long> ExecuteCountSQLAsync(string sql, CollectionIds customerData, string? partitionKey = null)
    {
        throw new NotSupportedException("Cosmos SQL is not supported by the MongoDB store");
    }
}

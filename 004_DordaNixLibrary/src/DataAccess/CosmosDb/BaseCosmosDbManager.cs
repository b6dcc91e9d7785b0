/*
 * Wraps one Cosmos DB database behind a single CosmosClient and gives derived managers container
 * setup, SQL queries, counts and item writes. Item reads and writes go to the CustomerData
 * container. Documents are grouped by partition keys of the form customerId_docType, with an
 * optional suffix, and single documents are looked up by ids of the form docType_id, so every
 * caller must build keys the same way. Query methods page through a feed iterator and write each
 * continuation token back into the caller's PaginationOption so a later call can resume. A query
 * whose request charge passes a threshold is reported to support by email. Queries and writes make
 * up to three attempts in their own loops, on top of the SDK's rate-limit retries, before the last
 * exception is thrown.
 */
using System.Net;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using CollectionIds = DordaNix.Library.Types.CollectionIds;

namespace DordaNix.Library.DataAccess.CosmosDb;

/// <summary>
/// Abstract, so each derived manager passes its own database id, endpoint and key to the base
/// constructor; all instances in the process share the static id counter used by GetNextId.
/// </summary>
public abstract class BaseCosmosDbManager
{
    /// <summary>
    /// Kept after construction, but the client is built from these values once, so changing them
    /// later does not rebuild CosmosClient.
    /// </summary>
    protected string EndpointUri;
    protected string PrimaryKey;
    private readonly string DatabaseId;
    /// <summary>
    /// Throughput given only when CreateContainerAsync has to create the database; an existing
    /// database keeps its current throughput.
    /// </summary>
    private const int DEFAULT_AUTO_SCALE_THROUGHPUT = 4000;
    protected readonly CosmosClient CosmosClient;
    /// <summary>
    /// Threshold in request units. Query methods compare the total charge divided by the item count
    /// against it, and the count method compares the total charge itself.
    /// </summary>
    protected const int MinRUChangeToTriggerEmail = 300;
    protected readonly IStringLocalizer<LocalizedMessages> localizer;
    protected readonly ILogger<BaseCosmosDbManager> _logger;

    protected BaseCosmosDbManager(string databaseId, string endpointUri, string primaryKey, IStringLocalizer<LocalizedMessages> localizer, ILoggerFactory loggerFactory)
    {
        DatabaseId = databaseId;
        this.EndpointUri = endpointUri;
        this.PrimaryKey = primaryKey;
        this.localizer = localizer;

        // The SDK retries rate-limited (429) requests itself, up to 100 times or 300 seconds of
        // waiting, so the retry loops below only see a throttling error once that budget is used
        // up. Bulk execution is enabled for the whole client.
        var options = new CosmosClientOptions
        {
            AllowBulkExecution = true,
            ConnectionMode = ConnectionMode.Direct,
            MaxRetryAttemptsOnRateLimitedRequests = 100,
            MaxRetryWaitTimeOnRateLimitedRequests = TimeSpan.FromSeconds(300),
            PortReuseMode = Microsoft.Azure.Cosmos.PortReuseMode.PrivatePortPool,
            IdleTcpConnectionTimeout = TimeSpan.FromMinutes(30)
        };
        // One client per manager instance; every container reference, query and write below goes
        // through it.
        this.CosmosClient = new CosmosClient(EndpointUri, PrimaryKey, options);

        // Without a factory _logger stays null, which is why SendHighRUChargeEmailAsync logs
        // through a null-conditional call.
        if (loggerFactory != null)
        {
            _logger = loggerFactory.CreateLogger<BaseCosmosDbManager>();
        }
    }

    /// <summary>
    /// Ensures the database and then the container exist, and returns the SDK's container response
    /// typed as object. The container is named after the enum member's name and partitioned on
    /// partitionKeyPath.
    /// </summary>
    public async Task<object> CreateContainerAsync(CollectionIds collectionId, string partitionKeyPath, List<string> uniqueKeyPaths, List<string> indexedFields)
    {
        // Creates the database on first use with the throughput constant; later calls return the
        // existing database.
        Database database = (Database)await this.CosmosClient.CreateDatabaseIfNotExistsAsync(DatabaseId, ThroughputProperties.CreateManualThroughput(BaseCosmosDbManager.DEFAULT_AUTO_SCALE_THROUGHPUT)).ConfigureAwait(false);

        var containerProperties =
            new ContainerProperties(collectionId.ToString(), partitionKeyPath);

        // Each list entry is one composite unique key given as comma-separated paths, e.g. "/a,
        // /b" becomes a single key with paths "/a" and "/b", while a second entry "/c" adds a
        // separate key.
        if (uniqueKeyPaths != null && uniqueKeyPaths.Count > 0)
        {
            var uniqueKeyPolicy = new UniqueKeyPolicy();
            foreach (string uniqueKeyPath in uniqueKeyPaths)
            {
                var fields = uniqueKeyPath.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // An entry made only of commas or blanks yields no fields and adds no key.
                if (fields is { Length: > 0 })
                {
                    var uniqueKey = new UniqueKey();
                    foreach (var field in fields)
                    {
                        uniqueKey.Paths.Add(field.Trim());
                    }

                    uniqueKeyPolicy.UniqueKeys.Add(uniqueKey);
                }
            }

            containerProperties.UniqueKeyPolicy = uniqueKeyPolicy;
        }

        // Consistent mode updates the index together with each write, so queries see new items
        // right away.
        containerProperties.IndexingPolicy.IndexingMode = IndexingMode.Consistent;
        if (indexedFields != null && indexedFields.Count > 0)
        {
            // Add Indexes on specific fields  
            foreach (string indexedField in indexedFields)
            {
                var includedPaths = new IncludedPath { Path = indexedField };
                containerProperties.IndexingPolicy.IncludedPaths.Add(includedPaths);
            }
        }

        var excludedPaths = new ExcludedPath { Path = "/*" };
        containerProperties.IndexingPolicy.ExcludedPaths.Add(excludedPaths);
        // An existing container with this id is returned as is; the unique keys and indexing
        // policy above apply only when the container is created.
        return await database.CreateContainerIfNotExistsAsync(containerProperties).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds a client-side reference without checking that the container exists; a missing
    /// container surfaces as an error on the first operation.
    /// </summary>
    public object GetContainer(string containerId)
    {
        return this.CosmosClient.GetContainer(DatabaseId, containerId);
    }

    public async Task<ContainerResponse> DeleteContainerAsync(string containerId)
    {
        return await CosmosClient.GetContainer(DatabaseId, containerId).DeleteContainerAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Reads every document in one customer's docType partition; with no pagination given, the
    /// MaxPaginationOption settings decide how many items come back. The partition is chosen by the
    /// WHERE filter, not by request options.
    /// </summary>
    public async Task<List<T>> GetAllAsync<T>(string customerId, DocumentTypeEnum docType, PaginationOption? paginationOption = null)
    {
        paginationOption ??= PaginationOption.MaxPaginationOption;

        var query = new QueryDefinition($"SELECT * FROM c WHERE c.{nameof(BaseModel.PartitionKey)} = @partitionKey")
            .WithParameter("@partitionKey", MakePartitionKey(customerId, docType));
        return await ExecuteQueryAsync<T>(query, CollectionIds.CustomerData, paginationOption, null, false).ConfigureAwait(false);
    }
    public async Task<List<T>> GetAllAsync<T>(string customerId, DocumentTypeEnum docType, string valueToAppend, PaginationOption? paginationOption = null, bool ignoreExceptions = false)
    {
        paginationOption ??= PaginationOption.MaxPaginationOption;
        QueryDefinition query;
        // ListingCompatibility documents are matched by CustomerId and Type fields instead of by
        // partition key, so valueToAppend is ignored and the query can span partitions.
        if (docType == DocumentTypeEnum.ListingCompatibility)
        {
            query = new QueryDefinition($"SELECT * FROM c WHERE c.{nameof(BaseModel.CustomerId)} = @customerId AND c.{nameof(BaseModel.Type)} = @docType")
                .WithParameter("@customerId", customerId)
                .WithParameter("@docType", docType.ToString());
        }
        else
        {
            // Other types use the suffixed key, e.g. customer "c1", ListingCompatibility-style
            // name "T" and suffix "x" give "c1_T_x"; an empty suffix falls back to "c1_T".
            query = new QueryDefinition($"SELECT * FROM c WHERE c.{nameof(BaseModel.PartitionKey)} = @partitionKey")
                .WithParameter("@partitionKey", MakePartitionKey(customerId, docType, valueToAppend));
        }
        return await ExecuteQueryAsync<T>(query, CollectionIds.CustomerData, paginationOption, null, ignoreExceptions).ConfigureAwait(false);
    }

    /// <summary>
    /// Fetches one document by its short id, which is stored as docType_id, e.g. id "42" is looked
    /// up as "&lt;docType&gt;_42".
    /// </summary>
    protected async Task<T> GetByIdAsync<T>(string customerId, DocumentTypeEnum docType, string id)
    {
        var partitionKey = MakePartitionKey(customerId, docType);
        var query = new QueryDefinition($"SELECT * FROM c WHERE " +
                  $"c.{nameof(BaseModel.PartitionKey)} = @partitionKey AND " +
                  $"c.id = @id")
            .WithParameter("@partitionKey", partitionKey)
            .WithParameter("@id", $"{docType}_{id}");
        // Passing the partition key also scopes the request to that single partition, not just the
        // WHERE clause.
        var docs = await ExecuteQueryAsync<T>(query, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey, false).ConfigureAwait(false);
        if (docs is { Count: > 0 })
        {
            return docs[0];
        }

        // No match returns default, which is null for reference types.
        return default;
    }

    /// <summary>
    /// Runs raw SQL with no parameters, so any values must already be in the text.
    /// </summary>
    public async Task<List<T>> ExecuteSQLAsync<T>(string sql, CollectionIds containerId, PaginationOption? paginationOption = null, string? partitionKey = null, bool ignoreExceptions = false)
    {
        return await ExecuteQueryAsync<T>(new QueryDefinition(sql), containerId, paginationOption, partitionKey, ignoreExceptions).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared query engine for the read methods. It pages through the iterator, stops once
    /// MaxItemsToFetch items are collected, emails support on a high charge, and retries the whole
    /// query on any exception.
    /// </summary>
    private async Task<List<T>> ExecuteQueryAsync<T>(QueryDefinition queryDefinition, CollectionIds containerId, PaginationOption? paginationOption, string? partitionKey, bool ignoreExceptions)
    {
        var sql = queryDefinition.QueryText;
        var items = new List<T>();
        Exception exception = null;

        // The counter starts at 1 and is raised before each try, so the loop makes three attempts
        // and waits 1, 2 and then 3 seconds after the first, second and third failure.
        int retryCnt = 1;
        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                // A null option becomes a fresh one with a limit of 100; the caller's variable is
                // not replaced, so that caller cannot read the new token.
                paginationOption ??= new PaginationOption { MaxItemsToFetch = 100, ContinuationToken = null };

                var container = (Container)GetContainer(containerId.ToString());
                
                var container1 = container;
                var query = queryDefinition;
                var requestContinuationToken = paginationOption.ContinuationToken;
                var requestOptions = new QueryRequestOptions();
                // Caps the page size at 250. For a limit of 1000 the loop below reads four pages
                // of 250 before stopping.
                requestOptions.MaxItemCount = paginationOption.MaxItemsToFetch <= 250 ? paginationOption.MaxItemsToFetch : 250;
                var setIndexMetrics = true;
                requestOptions.PopulateIndexMetrics = setIndexMetrics;
                
                // With a partition key the query runs against one partition; without one it may
                // fan out across partitions.
                if (!string.IsNullOrWhiteSpace(partitionKey))
                {
                    requestOptions.PartitionKey = new PartitionKey(partitionKey);
                }
                using FeedIterator<T> feedIterator = container1.GetItemQueryIterator<T>(query,
                    requestContinuationToken, requestOptions);
                bool highRUEmailDataSet = false;
                double totalRUCharge = 0;
                int numFetches = 0;
                string diag = null;
                string indexMetrics = null;
                while (feedIterator.HasMoreResults)
                {
                    numFetches++;
                    var response = await feedIterator.ReadNextAsync().ConfigureAwait(false);
                    if (response is null)
                    {
                        break;
                    }
                    totalRUCharge += response.RequestCharge;
                    
                    // Diagnostics and index metrics are taken from the first page only, to go into
                    // a possible high-charge email.
                    if (!highRUEmailDataSet)
                    {
                        diag = response.Diagnostics.ToString();
                        try
                        {
                            // Re-indents the diagnostics when they parse as JSON; otherwise the
                            // raw string is kept.
                            var obj1 = Newtonsoft.Json.JsonConvert.DeserializeObject(diag);
                            diag = Newtonsoft.Json.JsonConvert.SerializeObject(obj1, Newtonsoft.Json.Formatting.Indented);
                        }
                        catch (Exception ex1)
                        {
                            //ignore, not a big deal
                        }
                        try
                        {
                            // If reading the metrics throws, the exception message goes into the
                            // email in their place.
                            indexMetrics = response.IndexMetrics;
                        }
                        catch (Exception ex2)
                        {
                            indexMetrics = ex2.Message;
                        }

                        highRUEmailDataSet = true;
                    }

                    // Saved after every page, so the caller's option ends up holding the token for
                    // the page after the last one read, or null at the end.
                    paginationOption.ContinuationToken = response.ContinuationToken;
                    items.AddRange(response);
                    // A negative limit skips this check and reads every page; otherwise whole
                    // pages are added, so the result can exceed the limit by up to one page.
                    if (paginationOption.MaxItemsToFetch >= 0 &&
                        items.Count >= paginationOption.MaxItemsToFetch)
                    {
                        break;
                    }
                }

                // Divides the total charge by the number of items, or uses the total when nothing
                // came back. For example, 7000 RU over 20 items gives 350, which is above 300 and
                // sends the email.
                var averageRUPerPage = items.Count > 0 ? totalRUCharge / items.Count : totalRUCharge;
                if (averageRUPerPage > MinRUChangeToTriggerEmail)
                {
                    await SendHighRUChargeEmailAsync(sql, totalRUCharge, numFetches, items.Count, diag, indexMetrics).ConfigureAwait(false);
                }

                // Success leaves the retry loop; only the catch path goes on to another attempt.
                break;
            }
            catch (Exception ex)
            {
                // transient failure on ExecuteQuery. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                exception = ex;
            }
        }

        // The wrapper adds the SQL text and partition key to the message. With ignoreExceptions
        // the failure is swallowed and whatever items were collected are returned.
        if (exception != null && !ignoreExceptions)
        {
            throw new Exception(exception.Message + ", " + Environment.NewLine + "SQL: " + sql + ", " + Environment.NewLine + "PK: " + partitionKey, exception);
        }
        return items;
    }

    /// <summary>
    /// Streams items as they arrive, with no retries and no charge check. Page size is
    /// MaxItemsToFetch uncapped, and the token is written back after each page.
    /// </summary>
    public async IAsyncEnumerable<T> ExecuteSQLStreamAsync<T>(string sql, CollectionIds containerId, PaginationOption? paginationOption = null)
    {
        paginationOption ??= new PaginationOption { MaxItemsToFetch = 100, ContinuationToken = null };

        var container = (Container)GetContainer(containerId.ToString());
        using var feedIterator = container.GetItemQueryIterator<T>(
            sql,
            continuationToken: paginationOption.ContinuationToken,
            requestOptions: new QueryRequestOptions
            {
                MaxItemCount = paginationOption.MaxItemsToFetch
            });

        int cnt = 0;
        while (feedIterator.HasMoreResults)
        {
            var response = await feedIterator.ReadNextAsync().ConfigureAwait(false);
            paginationOption.ContinuationToken = response.ContinuationToken;
            foreach (var item in response)
            {
                cnt++;
                // The counter runs across pages, so no more than MaxItemsToFetch items are yielded
                // in total.
                if (cnt > paginationOption.MaxItemsToFetch) break;
                yield return item;
            }

        }
    }

    public async Task<List<T>> ExecuteSQLAsync<T>(string sql, Dictionary<string, object> parameterValues, CollectionIds containerId, PaginationOption? paginationOption = null, string? partitionKey = null)
    {
        var items = new List<T>();
        Exception exception = null;

        int retryCnt = 1;
        var query = new QueryDefinition(sql);
        // parameterValues must not be null; its entries are bound once, before the retry loop, and
        // reused on every attempt.
        foreach (string key in parameterValues.Keys)
        {
            query.WithParameter(key, parameterValues[key]);
        }

        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                paginationOption ??= new PaginationOption { MaxItemsToFetch = 100, ContinuationToken = null };

                var container = (Container)GetContainer(containerId.ToString());
                var container1 = container;
                var query1 = query;
                var requestContinuationToken = paginationOption.ContinuationToken;
                var requestOptions = new QueryRequestOptions();
                requestOptions.MaxItemCount = paginationOption.MaxItemsToFetch <= 250 ? paginationOption.MaxItemsToFetch : 250;
                using FeedIterator<T> feedIterator = container1.GetItemQueryIterator<T>(query1,
                    requestContinuationToken, requestOptions);

                bool highRUEmailDataSet = false;
                double totalRUCharge = 0;
                int numFetches = 0;
                string diag = null;
                string indexMetrics = null;
                while (feedIterator.HasMoreResults)
                {
                    numFetches++;
                    var response = await feedIterator.ReadNextAsync().ConfigureAwait(false);
                    if (response is null)
                    {
                        break;
                    }
                    totalRUCharge += response.RequestCharge;
                    
                    if (!highRUEmailDataSet)
                    {
                        diag = response.Diagnostics.ToString();
                        try
                        {
                            var obj1 = Newtonsoft.Json.JsonConvert.DeserializeObject(diag);
                            diag = Newtonsoft.Json.JsonConvert.SerializeObject(obj1, Newtonsoft.Json.Formatting.Indented);
                        }
                        catch (Exception ex1)
                        {
                            //ignore, not a big deal
                        }
                        try
                        {
                            indexMetrics = response.IndexMetrics;
                        }
                        catch (Exception ex2)
                        {
                            indexMetrics = ex2.Message;
                        }
                        highRUEmailDataSet = true;
                    }

                    paginationOption.ContinuationToken = response.ContinuationToken;
                    foreach (var item in response)
                    {
                        items.Add(item);
                    }
                    // There is no sign check here, so a negative limit stops after the first page
                    // instead of reading them all.
                    if (items.Count >= paginationOption.MaxItemsToFetch)
                    {
                        break;
                    }
                }

                var averageRUPerPage = items.Count > 0 ? totalRUCharge / items.Count : totalRUCharge;
                if (averageRUPerPage > MinRUChangeToTriggerEmail)
                {
                    await SendHighRUChargeEmailAsync(sql, totalRUCharge, numFetches, items.Count, diag, indexMetrics).ConfigureAwait(false);
                }

                break;
            }
            catch (Exception ex)
            {
                // transient failure on ExecuteQuery. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                exception = ex;
            }
        }

        // Rethrows the last exception as is, without the SQL text; the retry delays have already
        // run.
        if (exception != null)
        {
            throw exception;
        }
        return items;
    }

    /// <summary>
    /// Runs a query that returns a single number, such as SELECT VALUE COUNT(1), and returns that
    /// number as a long.
    /// </summary>
    public async Task<long> ExecuteCountSQLAsync(string sql, CollectionIds containerId, string partitionKey = null)
    {
        var result = (long)0;
        Exception exception = null;

        int retryCnt = 1;
        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                // No partition key is set on the request options, so the query is not scoped to
                // one partition by this method.
                FeedIterator<int> feedIterator = ((Container)GetContainer(containerId.ToString()))
                    .GetItemQueryIterator<int>(queryText: sql, continuationToken: null, new QueryRequestOptions());

                bool highRUEmailDataSet = false;
                double totalRUCharge = 0;
                int numFetches = 0;
                string diag = null;
                string indexMetrics = null;
                while (feedIterator.HasMoreResults)
                {
                    numFetches++;
                    var response = await feedIterator.ReadNextAsync().ConfigureAwait(false);
                    if (response is null)
                    {
                        break;
                    }
                    totalRUCharge += response.RequestCharge;
                    
                    if (!highRUEmailDataSet)
                    {
                        diag = response.Diagnostics.ToString();
                        try
                        {
                            var obj1 = Newtonsoft.Json.JsonConvert.DeserializeObject(diag);
                            diag = Newtonsoft.Json.JsonConvert.SerializeObject(obj1, Newtonsoft.Json.Formatting.Indented);
                        }
                        catch (Exception ex1)
                        {
                            //ignore, not a big deal
                        }
                        try
                        {
                            indexMetrics = response.IndexMetrics;
                        }
                        catch (Exception ex2)
                        {
                            indexMetrics = ex2.Message;
                        }
                        highRUEmailDataSet = true;
                    }

                    // Only the first value of the first page is used; both loops break straight
                    // after it.
                    foreach (var item in response)
                    {
                        result += item;
                        break;
                    }
                    break;
                }

                // Unlike the list queries, this compares the total charge directly and reports one
                // item.
                if (totalRUCharge > MinRUChangeToTriggerEmail)
                {
                    await SendHighRUChargeEmailAsync(sql, totalRUCharge, numFetches, 1, diag, indexMetrics).ConfigureAwait(false);
                }

                break;
            }
            catch (Exception ex)
            {
                // transient failure on ExecuteQuery. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                exception = ex;
            }
        }

        if (exception != null)
        {
            throw exception;
        }
        return result;
    }

    /// <summary>
    /// Upserts the model into CustomerData under its PartitionKey and returns true on OK or
    /// Created. A stale etag throws at once; other failures are retried.
    /// </summary>
    public async Task<bool> SaveAsync<T>(T modelToSave) where T : BaseModel
    {
        bool isSuccess = false;
        //  Retry up to 3 times when we encounter transient failure.
        Exception exception = null;
        ItemResponse<T> itemResponse = null;
        int retryCnt = 1;
        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                CollectionIds collectionId = CollectionIds.CustomerData;
                var container = (Container)GetContainer(collectionId.ToString());
                // When the model carries an etag, the write only succeeds if the stored document
                // still has that etag, giving optimistic concurrency.
                var requestOptions = new ItemRequestOptions { IfMatchEtag = modelToSave._etag };
                itemResponse = await container
                    .UpsertItemAsync(modelToSave, new PartitionKey(modelToSave.PartitionKey), requestOptions)
                    .ConfigureAwait(false);

                // Storing the new etag lets the next save of the same object pass the check.
                modelToSave._etag = itemResponse.ETag;

                exception = null;
                break;
            }
            catch (CosmosException ex)
            {
                // Cosmos errors other than 412 are retried right away, without the delay used for
                // other exceptions.
                exception = ex;
                // 412 means another writer changed the document since it was read; retrying would
                // fail the same way, so the loop stops and the exception is thrown.
                if (ex.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    //concurrency issues
                    break;
                }
            }
            catch (Exception ex)
            {
                // transient failure on CreateDocumentAsync. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                // Non-Cosmos exceptions wait 1, 2 or 3 seconds before the next attempt.
                exception = ex;
            }
        }

        if (exception != null)
        {
            throw exception;
        }

        if (itemResponse is not null)
        {
            // Upsert returns OK when it replaced a document and Created when it made a new one;
            // both count as success.
            if (itemResponse.StatusCode == HttpStatusCode.OK || itemResponse.StatusCode == HttpStatusCode.Created)
            {
                isSuccess = true;
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Creates a new document and fails if the id already exists in that partition. That conflict
    /// is a Cosmos error, so it is retried and finally thrown.
    /// </summary>
    protected async Task<bool> InsertAsync<T>(T modelToSave) where T : BaseModel
    {
        bool isSuccess = false;
        //  Retry up to 3 times when we encounter transient failure.
        Exception exception = null;
        ItemResponse<T> itemResponse = null;
        int retryCnt = 1;
        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                CollectionIds collectionId = CollectionIds.CustomerData;
                itemResponse = await ((Container)GetContainer(collectionId.ToString()))
                    .CreateItemAsync(modelToSave, new PartitionKey(modelToSave.PartitionKey))
                    .ConfigureAwait(false);

                // Stores the server etag so a later SaveAsync can use it as its concurrency check.
                modelToSave._etag = itemResponse.ETag;

                exception = null;
                break;
            }
            catch (CosmosException ex)
            {
                exception = ex;
                if (ex.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    //concurrency issues
                    break;
                }
            }
            catch (Exception ex)
            {
                // transient failure on CreateDocumentAsync. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                exception = ex;
            }
        }

        if (exception != null)
        {
            throw exception;
        }

        if (itemResponse is not null)
        {
            if (itemResponse.StatusCode == HttpStatusCode.OK || itemResponse.StatusCode == HttpStatusCode.Created)
            {
                isSuccess = true;
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Replaces an existing document by id with no etag condition, so it overwrites whatever is
    /// stored. Every exception, Cosmos ones included, is retried with the delay, and the model's
    /// _etag is left unchanged.
    /// </summary>
    protected async Task<bool> UpdateAsync<T>(T modelToSave) where T : BaseModel
    {
        bool isSuccess = false;
        //  Retry up to 3 times when we encounter transient failure.
        Exception exception = null;
        ItemResponse<T> itemResponse = null;
        int retryCnt = 1;
        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                CollectionIds collectionId = CollectionIds.CustomerData;
                itemResponse = await ((Container)GetContainer(collectionId.ToString()))
                    .ReplaceItemAsync(modelToSave, modelToSave.id, new PartitionKey(modelToSave.PartitionKey))
                    .ConfigureAwait(false);

                exception = null;
                break;
            }
            catch (Exception ex)
            {
                // transient failure on CreateDocumentAsync. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                exception = ex;
            }
        }

        if (exception != null)
        {
            throw exception;
        }

        if (itemResponse is not null)
        {
            if (itemResponse.StatusCode == HttpStatusCode.OK || itemResponse.StatusCode == HttpStatusCode.Created)
            {
                isSuccess = true;
            }
        }
        return isSuccess;
    }

    /// <summary>
    /// Deletes by id and partition key, returning true on OK or NoContent. Any Cosmos error, such
    /// as a missing document, ends the loop without an exception and returns false.
    /// </summary>
    public async Task<bool> DeleteAsync<T>(T modelToDelete) where T : BaseModel
    {
        bool isSuccess = false;
        //  Retry up to 3 times when we encounter transient failure.
        Exception exception = null;
        ItemResponse<T> itemResponse = null;
        int retryCnt = 1;
        while (retryCnt <= 3)
        {
            retryCnt++;
            exception = null;
            try
            {
                CollectionIds collectionId = CollectionIds.CustomerData;
                // Asks for the deleted content in the response along with the status.
                itemResponse = await ((Container)GetContainer(collectionId.ToString()))
                    .DeleteItemAsync<T>(modelToDelete.id, new PartitionKey(modelToDelete.PartitionKey),
                        new ItemRequestOptions { EnableContentResponseOnWrite = true }).ConfigureAwait(false);

                exception = null;
                break;
            }
            catch (CosmosException)
            {
                //Sometimes this can happen due to timing issues.  just ignore and carry on.
                break;
            }
            catch (Exception ex)
            {
                // transient failure on CreateDocumentAsync. 
                await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                exception = ex;
            }
        }

        if (exception != null)
        {
            throw exception;
        }

        if (itemResponse is not null)
        {
            if (itemResponse.StatusCode == HttpStatusCode.OK || itemResponse.StatusCode == HttpStatusCode.NoContent)
            {
                isSuccess = true;
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Joins the customer id and the enum name with an underscore, e.g. "c1" and type T give
    /// "c1_T".
    /// </summary>
    public string MakePartitionKey(string customerId, DocumentTypeEnum docType)
    {
        return $"{customerId}_{docType}";
    }

    /// <summary>
    /// A null, empty or whitespace suffix gives the same key as the two-argument overload, so both
    /// address the same partition.
    /// </summary>
    public string MakePartitionKey(string customerId, DocumentTypeEnum docType, string valueToAppend)
    {
        if (string.IsNullOrWhiteSpace(valueToAppend))
        {
            return $"{customerId}_{docType}";
        }

        return $"{customerId}_{docType}_{valueToAppend}";
    }

    /// <summary>
    /// The id is the number of ticks since 1 Jan 2001 in local time (100 ns units); the arguments
    /// are unused, and a value not above the last id issued by this process is raised to the next one.
    /// </summary>
    public long GetNextId(string customerId,DocumentTypeEnum forDocType)
    {
        DateTime dtFrom = new DateTime(2001, 1, 1, 0, 0, 0);
        long newId = DateTime.Now.Ticks - dtFrom.Ticks;

        // The lock and counter are static, so ids are unique across all manager instances in the
        // process. Two calls in the same tick get N and N+1.
        lock (_nextIdLock)
        {
            if (newId <= _lastIssuedId)
            {
                newId = _lastIssuedId + 1;
            }
            _lastIssuedId = newId;
        }

        return newId;
    }

    private static readonly object _nextIdLock = new object();
    private static long _lastIssuedId;

    /// <summary>The support email is informational; failing to send it does not fail the query.</summary>
    private async Task SendHighRUChargeEmailAsync(string sql, double totalRUCharge, int numFetches, int numItems, string diagnostics, string indexMetrics)
    {
        try
        {
            await UtilsType.SendHighRUChargeForQueryEmailToSupport(sql, totalRUCharge, numFetches, numItems, diagnostics, indexMetrics).ConfigureAwait(false);
        }
        catch (Exception emailEx)
        {
            // The warning is only written when a logger factory was passed to the constructor.
            _logger?.LogWarning(emailEx, "Sending the high request charge email failed.");
        }
    }
}

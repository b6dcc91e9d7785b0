/*
 * Provides the Cosmos DB data access for client settings, coding errors, compatibility sets,
 * consignors, consignor policies, CSV maps and customers, plus a bulk delete of one customer's
 * data. Each entity's Save and Delete first pass the model through a type-specific
 * SetStandardFields overload. That overload stamps CustomerId, Type and the document id, drawing a
 * numeric id from GetNextId when the model's id is 0, and then the shared SaveAsync or DeleteAsync
 * is called. Reads go through GetAllAsync, GetByIdAsync or hand-built SQL run by ExecuteSQLAsync,
 * with string inputs passed through EscapeSqlLiteral. Client settings are held in an in-process
 * MemoryCache, while consignors and consignor policies are cached as JSON lists in the optional
 * CachingService, which their Save and Delete clear first.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {

        /// <summary>
        /// Customer id used for records shared by all customers; customer documents are read from
        /// the partition built from this value and the Customer type.
        /// </summary>
        private readonly string customerIdForCollection = "0";
        private readonly SemaphoreLocker _storageLocationLocker = new SemaphoreLocker();

        /// <summary>
        /// Binds the base manager to the database named wlcustomerdb. Because SizeLimit is set,
        /// every entry added to _cache must declare a size. With a limit of 8192 and the default
        /// size of 1024 used by SaveInCache, eight default-sized entries fit at once.
        /// </summary>
        public CosmosDbManager(string cosmosDbEndpointUri,
           string cosmosDbPrimaryKey,
           IStringLocalizer<LocalizedMessages> localizer,
           ILoggerFactory loggerFactory = null,
           CachingService cachingService = null) : base("wlcustomerdb", cosmosDbEndpointUri, cosmosDbPrimaryKey, localizer, loggerFactory)
        {
            // CachingService may be null; the consignor and consignor policy methods check for
            // that and read from the database instead.
            CachingService = cachingService;
            _cache = new MemoryCache(new MemoryCacheOptions
            {
                SizeLimit = 8192L
            });
        }

        /// <summary>
        /// Makes a value fit to embed in a single-quoted Cosmos SQL literal. Backslashes are
        /// doubled before quotes are escaped, otherwise the backslash added for each quote would
        /// itself be doubled: a\b'c becomes a\\b\'c. A null value returns null, which string
        /// interpolation renders as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #region MemoryCache

        public bool GetFromCache(CachedDataKey key, out object data)
        {
            return _cache.TryGetValue(key, out data);
        }

        /// <summary>
        /// An entry expires after slidingExpiringTimeInSecs without access, and each read restarts
        /// that window. The size counts against the 8192 limit set in the constructor.
        /// </summary>
        public void SaveInCache(CachedDataKey key, object data, double slidingExpiringTimeInSecs = 60.0, long size = 1024L)
        {
            MemoryCacheEntryOptions options = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromSeconds(slidingExpiringTimeInSecs)).SetSize(size);
            _cache.Set(key, data, options);
        }

        #endregion

        /// <summary>
        /// Deletes every document of customerId for each document type not listed in
        /// documentTypesToIgnore. For each type it counts the matching documents. It then
        /// repeatedly fetches a page of up to 100 and deletes that page concurrently, until the
        /// number of issued deletes reaches the count or a page comes back empty.
        /// </summary>
        public async Task DeleteAllDataForCustomer(string customerId)
        {
            PaginationOption paginationOption = new PaginationOption() { MaxItemsToFetch = 100 };
            List<DocumentTypeEnum> documentTypesToIgnore = new List<DocumentTypeEnum>(19)
            {
                DocumentTypeEnum.CancellationFeedback,
                DocumentTypeEnum.Customer,
                DocumentTypeEnum.DataDeletionRequest,
                DocumentTypeEnum.eBayCategory,
                DocumentTypeEnum.eBayCategoryFeature,
                DocumentTypeEnum.eBayCategoryMapping,
                DocumentTypeEnum.eBayCompatibilitySearchDataVersion,
                DocumentTypeEnum.eBayCompatibilitySearchName,
                DocumentTypeEnum.eBayCompatibilitySearchValue,
                DocumentTypeEnum.eBayDescTemplate,
                DocumentTypeEnum.eBayDescTemplateGroup,
                DocumentTypeEnum.eBayDetail,
                DocumentTypeEnum.eBayItemSpecificName,
                DocumentTypeEnum.eBayListingDuration,
                DocumentTypeEnum.IpnMessage,
                DocumentTypeEnum.PaymentReceived,
                DocumentTypeEnum.PaypalSubscription,
                DocumentTypeEnum.StripeEvents,
                DocumentTypeEnum.StripeSubscription
            };
            foreach (DocumentTypeEnum documentType in Enum.GetValues<DocumentTypeEnum>())
            {
                if (!documentTypesToIgnore.Contains(documentType))
                {
                    string countSql = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                        $"c.{nameof(BaseModel.Type)} = '{documentType.ToString()}' AND " +
                        $"c.{nameof(BaseModel.CustomerId)} = '{EscapeSqlLiteral(customerId)}'";
                    long nbrOfDocs = await ExecuteCountSQLAsync(countSql, CollectionIds.CustomerData).ConfigureAwait(false);
                    // Types with no documents for this customer are skipped without running the
                    // page query.
                    if (nbrOfDocs != 0L)
                    {
                        int nbrDeleted = 0;
                        do
                        {
                            List<Task> tasks = new List<Task>();
                            // The continuation token is cleared on each pass so the query starts
                            // from the beginning again. Documents deleted in the previous pass no
                            // longer match, so the first page holds the next batch. For example,
                            // 250 matching documents take passes of 100, 100 and 50, after which
                            // nbrDeleted is 250 and the loop ends.
                            paginationOption.ContinuationToken = null;
                            string qry = $"SELECT * FROM c WHERE " +
                                        $"c.{nameof(BaseModel.Type)} = '{documentType.ToString()}' AND " +
                                        $"c.{nameof(BaseModel.CustomerId)} = '{EscapeSqlLiteral(customerId)}'";
                            if (documentType == DocumentTypeEnum.ListingCompatibility)
                            {
                                List<ListingCompatibility> models = (await ExecuteSQLAsync<ListingCompatibility>(qry, CollectionIds.CustomerData, paginationOption, null, false).ConfigureAwait(false));
                                // An empty page ends the loop even if fewer deletes than the count
                                // were issued, for instance when documents were removed elsewhere
                                // in the meantime.
                                if (models.Count == 0)
                                    break;
                                foreach (ListingCompatibility model in models)
                                {
                                    // Listing compatibility documents are deleted with their
                                    // PartitionKey extended by an underscore and the ListingId, so
                                    // a key P with listing 42 becomes P_42.
                                    model.PartitionKey += $"_{model.ListingId}";
                                    tasks.Add(DeleteAsync(model));
                                }
                            }
                            else
                            {
                                List<BaseModel> models = (await ExecuteSQLAsync<BaseModel>(qry, CollectionIds.CustomerData, paginationOption, null, false).ConfigureAwait(false));
                                if (models.Count == 0)
                                    break;
                                foreach (BaseModel model in models)
                                    tasks.Add(DeleteAsync(model));
                            }
                            // Every delete of a page completes before the next query runs, so the
                            // re-query does not return documents whose delete is still in flight.
                            await Task.WhenAll(tasks).ConfigureAwait(false);
                            // Counts deletes issued, not confirmed successes; this total is
                            // compared against the initial count.
                            nbrDeleted += tasks.Count;
                        }
                        while (nbrDeleted < nbrOfDocs);
                    }
                }
            }
        }


        #region ClientSetting Methods

        /// <summary>
        /// Client settings are shared by all customers, so one cached list serves every caller.
        /// </summary>
        public async Task<List<ClientSetting>> GetAllClientSettingsAsync()
        {
            // Since the client settings are the same for every customer we use '0' as a partitionKey.
            string customerId = "0";
            // A cache hit returns the same list instance to every caller. On a miss the list is
            // loaded and kept with a sliding expiry of 3600 seconds.
            if (!GetFromCache(CachedDataKey.ClientSettings, out object data))
            {
                data = await GetAllAsync<ClientSetting>(customerId, DocumentTypeEnum.ClientSetting);
                SaveInCache(CachedDataKey.ClientSettings, data, 3600.0, 1024L);
            }
            return (List<ClientSetting>)data;
        }

        public Task<bool> SaveClientSetting(ClientSetting model)
        {
            SetStandardFields(model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteClientSetting(string customerId, ClientSetting model)
        {
            SetStandardFields(model);
            return DeleteAsync(model);
        }

        /// <summary>
        /// Client settings always live under customer id 0. The document id is Type plus SettingId,
        /// so SettingId 5 yields ClientSetting_5, and saving another model with SettingId 5
        /// addresses that same id.
        /// </summary>
        private static void SetStandardFields(ClientSetting model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.ClientSetting.ToString();
            model.id = model.Type + "_" + model.SettingId;
        }

        #endregion


        #region CodingError Methods

        public Task<bool> SaveCodingErrorAsync(string customerId, CodingError model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        /// <summary>
        /// Coding errors from every customer share the partition 0_CodingError, while CustomerId
        /// still records the reporting customer. A fresh id is drawn from customer 0's CodingError
        /// sequence on every call, so each save gets a new document id.
        /// </summary>
        private void SetStandardFields(string customerId, CodingError model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CodingError.ToString();
            string customerIdForCollection = "0";
            model.PartitionKey = customerIdForCollection + "_" + model.Type;
            model.id = this.GetNextId(customerIdForCollection, DocumentTypeEnum.CodingError).ToString();
        }

        #endregion


        #region CompatibilitySet Methods


        /// <summary>
        /// Returns one set per Name. The first set seen for a Name is kept, and every later one
        /// with that Name is deleted from the database, one awaited delete at a time, so this read
        /// can also write.
        /// </summary>
        public async Task<List<CompatibilitySet>> GetAllCompatibilitySetsAsync(string customerId)
        {
            List<CompatibilitySet> models = await GetAllAsync<CompatibilitySet>(customerId, DocumentTypeEnum.CompatibilitySet).ConfigureAwait(false);

            Dictionary<string, CompatibilitySet> uniqueNames = new Dictionary<string, CompatibilitySet>();
            foreach (CompatibilitySet model in models)
            {
                if (!uniqueNames.ContainsKey(model.Name))
                {
                    uniqueNames.Add(model.Name, model);
                }
                else
                {
                    await DeleteCompatibilitySet(customerId, model).ConfigureAwait(false);
                }
            }
            // The surviving sets are copied into a new list, which replaces the loaded one as the
            // result.
            Dictionary<string, CompatibilitySet>.ValueCollection values = uniqueNames.Values;
            List<CompatibilitySet> list = new List<CompatibilitySet>(values.Count);
            list.AddRange(values);
            models = list;
            return models;
        }

        public Task<CompatibilitySet> GetCompatibilitySetById(string customerId, long csId)
        {
            return GetByIdAsync<CompatibilitySet>(customerId, DocumentTypeEnum.CompatibilitySet, csId.ToString());
        }

        /// <summary>
        /// Scoped to the customer's CompatibilitySet partition with an exact Name match. This can
        /// return several sets, since duplicates are removed only when GetAllCompatibilitySetsAsync
        /// runs.
        /// </summary>
        public Task<List<CompatibilitySet>> GetCompatibilitySetByName(string customerId, string name)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.CompatibilitySet);
            string sql = $"SELECT * FROM c WHERE c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}' AND " +
                            $"c.{nameof(CompatibilitySet.Name)} = '{EscapeSqlLiteral(name)}'";
            return ExecuteSQLAsync<CompatibilitySet>(sql, CollectionIds.CustomerData, null, partitionKey);
        }

        public Task<bool> SaveCompatibilitySet(string customerId, CompatibilitySet model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteCompatibilitySet(string customerId, CompatibilitySet model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        /// <summary>
        /// A CSId of 0 marks a new set and draws the customer's next id. An existing CSId is kept,
        /// so the document id, e.g. CompatibilitySet_12, stays the same across saves and deletes.
        /// </summary>
        private void SetStandardFields(string customerId, CompatibilitySet model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CompatibilitySet.ToString();
            if (model.CSId == 0L)
            {
                model.CSId = this.GetNextId(customerId, DocumentTypeEnum.CompatibilitySet);
            }
            model.id = model.Type + "_" + model.CSId;
        }

        #endregion


        #region Consignor Methods

        /// <summary>
        /// Cache-aside read: a cached JSON list for the customer is returned as is. Otherwise the
        /// list is loaded from the database and written back to the cache. When CachingService is
        /// null, every call hits the database.
        /// </summary>
        public async Task<List<Consignor>> GetAllConsignors(string customerId)
        {
            if (CachingService != null)
            {
                string json = await CachingService.GetStringAsync(customerId, availableConsignorsCacheKey).ConfigureAwait(false);
                if (json != null)
                {
                    return System.Text.Json.JsonSerializer.Deserialize<List<Consignor>>(json);
                }
            }

            var models = await GetAllAsync<Consignor>(customerId, DocumentTypeEnum.Consignor).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, availableConsignorsCacheKey, System.Text.Json.JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }
            return models;
        }

        /// <summary>
        /// When a cached list exists, the consignor is looked up only in it, and null is returned
        /// if it is absent there. The database is read only when nothing is cached.
        /// </summary>
        public async Task<Consignor> GetConsignorById(string customerId, long consignorId)
        {
            if (CachingService != null)
            {
                string json = await CachingService.GetStringAsync(customerId, availableConsignorsCacheKey).ConfigureAwait(false);
                if (json != null)
                {
                    return System.Text.Json.JsonSerializer.Deserialize<List<Consignor>>(json).FirstOrDefault(x => x.ConsignorId == consignorId);
                }
            }

            return await GetByIdAsync<Consignor>(customerId, DocumentTypeEnum.Consignor, consignorId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// The cached path matches ConsignorName with ordinal string equality. The database path
        /// queries the customer's Consignor partition using the maximum page size.
        /// </summary>
        public async Task<List<Consignor>> GetConsignorByName(string customerId, string consignorName)
        {
            if (CachingService != null)
            {
                string json = await CachingService.GetStringAsync(customerId, availableConsignorsCacheKey).ConfigureAwait(false);
                if (json != null)
                {
                    return System.Text.Json.JsonSerializer.Deserialize<List<Consignor>>(json).FindAll(x => x.ConsignorName == consignorName);
                }
            }

            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Consignor);
            string sql = $"SELECT * FROM c WHERE c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}' AND c.{nameof(Consignor.ConsignorName)} = '{EscapeSqlLiteral(consignorName)}'";
            return await ExecuteSQLAsync<Consignor>(sql,CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
        }

        public Task<bool> SaveConsignor(string customerId, Consignor model)
        {
            // The cached list is removed before the write, so the next read reloads from the
            // database and sees this change.
            CachingService?.Remove(customerId, availableConsignorsCacheKey);
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteConsignor(string customerId, Consignor model)
        {
            CachingService?.Remove(customerId, availableConsignorsCacheKey);
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        /// <summary>
        /// A ConsignorId of 0 marks a new consignor and draws the customer's next id. The document
        /// id then becomes Consignor_ followed by that id.
        /// </summary>
        private void SetStandardFields(string customerId, Consignor model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.Consignor.ToString();
            if (model.ConsignorId == 0L)
            {
                model.ConsignorId = GetNextId(customerId, DocumentTypeEnum.Consignor);
            }

            model.id = model.Type + "_" + model.ConsignorId;
        }

        #endregion


        #region ConsignorPolicy Methods

        /// <summary>
        /// Same cache-aside pattern as consignors, under a separate cache key, so the two lists are
        /// cached and cleared independently.
        /// </summary>
        public async Task<List<ConsignorPolicy>> GetAllConsignorPolicies(string customerId)
        {
            if (CachingService != null)
            {
                string json = await CachingService.GetStringAsync(customerId, availableConsignorPoliciesCacheKey).ConfigureAwait(false);
                if (json != null)
                {
                    return System.Text.Json.JsonSerializer.Deserialize<List<ConsignorPolicy>>(json);
                }
            }

            var models = await GetAllAsync<ConsignorPolicy>(customerId, DocumentTypeEnum.ConsignorPolicy).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, availableConsignorPoliciesCacheKey, System.Text.Json.JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }
            return models;
        }

        /// <summary>
        /// With a cached list present, a missing id yields null rather than a database read.
        /// </summary>
        public async Task<ConsignorPolicy> GetConsignorPolicyById(string customerId, long consignorPolicyId)
        {
            if (CachingService != null)
            {
                string json = await CachingService.GetStringAsync(customerId, availableConsignorPoliciesCacheKey).ConfigureAwait(false);
                if (json != null)
                {
                    return System.Text.Json.JsonSerializer.Deserialize<List<ConsignorPolicy>>(json).FirstOrDefault(x => x.ConsignorPolicyId == consignorPolicyId);
                }
            }

            return await GetByIdAsync<ConsignorPolicy>(customerId, DocumentTypeEnum.ConsignorPolicy, consignorPolicyId.ToString()).ConfigureAwait(false);
        }

        public async Task<List<ConsignorPolicy>> GetConsignorPolicyByName(string customerId, string policyName)
        {
            if (CachingService != null)
            {
                string json = await CachingService.GetStringAsync(customerId, availableConsignorPoliciesCacheKey).ConfigureAwait(false);
                if (json != null)
                {
                    return System.Text.Json.JsonSerializer.Deserialize<List<ConsignorPolicy>>(json).FindAll(x => x.PolicyName == policyName);
                }
            }

            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ConsignorPolicy);
            string sql = $"SELECT * FROM c WHERE c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}' AND c.{nameof(ConsignorPolicy.PolicyName)} = '{EscapeSqlLiteral(policyName)}'";
            return await ExecuteSQLAsync<ConsignorPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
        }

        public Task<bool> SaveConsignorPolicy(string customerId, ConsignorPolicy model)
        {
            // Clearing the cached policy list before the write makes the next read reload it.
            CachingService?.Remove(customerId, availableConsignorPoliciesCacheKey);
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteConsignorPolicy(string customerId, ConsignorPolicy model)
        {
            CachingService?.Remove(customerId, availableConsignorPoliciesCacheKey);
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        /// <summary>
        /// A ConsignorPolicyId of 0 draws the next id for this customer; otherwise the existing id
        /// is kept in the document id.
        /// </summary>
        private void SetStandardFields(string customerId, ConsignorPolicy model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.ConsignorPolicy.ToString();
            if (model.ConsignorPolicyId == 0L)
            {
                model.ConsignorPolicyId = GetNextId(customerId, DocumentTypeEnum.ConsignorPolicy);
            }

            model.id = model.Type + "_" + model.ConsignorPolicyId;
        }

        #endregion

        #region CSVMap

        public Task<List<CSVMap>> GetAllCSVMapsAsync(string customerId)
        {
            return GetAllAsync<CSVMap>(customerId, DocumentTypeEnum.CSVMap);
        }


        /// <summary>
        /// The filter names the customer's CSVMap partition, but no partition key is passed to
        /// ExecuteSQLAsync. The first match is returned, or null when the result is null or empty.
        /// </summary>
        public async Task<CSVMap> GetCSVMapByNameAsync(string customerId, string mapName)
        {
            string sql = $"SELECT * FROM c WHERE c.{nameof(BaseModel.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.CSVMap)}' AND c.{nameof(CSVMap.MapName)} = '{EscapeSqlLiteral(mapName)}'";
            List<CSVMap> maps = await ExecuteSQLAsync<CSVMap>(sql, CollectionIds.CustomerData, null, null, false);
            if (maps != null && maps.Count > 0)
            {
                return maps[0];
            }

            return null;
        }

        public Task<bool> SaveCSVMap(string customerId, CSVMap model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteCSVMapAsync(string customerId, CSVMap model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        /// <summary>
        /// The document id is built from MapName, so the name Orders gives CSVMap_Orders, and two
        /// maps with the same name for one customer share one id.
        /// </summary>
        private static void SetStandardFields(string customerId, CSVMap model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CSVMap.ToString();
            model.id = model.Type + "_" + model.MapName;
        }

        #endregion

        #region Customer

        /// <summary>
        /// Customer documents are stored under the shared 0 partition, so one partition-scoped
        /// query returns every CustomerId. The HashSet drops repeats: a, b, a gives two ids. The
        /// returned order follows the set, not the query.
        /// </summary>
        public async Task<List<string>> GetAllUniqueCustomerIds()
        {
            string partitionKey = MakePartitionKey("0", DocumentTypeEnum.Customer);
            string sql = $"SELECT value(c.{nameof(Customer.CustomerId)}) FROM c where " +
                            $"c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}'";
            var customerIds = await ExecuteSQLAsync<string>(sql,CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
            HashSet<string> set = new HashSet<string>();
            foreach (string customerId in customerIds)
                set.Add(customerId);
            List<string> list = new List<string>(set.Count);
            list.AddRange(set);
            return list;
        }

        /// <summary>
        /// Same as GetAllUniqueCustomerIds, over the DesktopCustomer partition.
        /// </summary>
        public async Task<List<string>> GetAllUniqueDesktopCustomerIds()
        {
            string partitionKey = MakePartitionKey("0", DocumentTypeEnum.DesktopCustomer);
            string sql = $"SELECT value(c.{nameof(Customer.CustomerId)}) FROM c where " +
                            $"c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}'";
            var customerIds = await ExecuteSQLAsync<string>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
            HashSet<string> set = new HashSet<string>();
            foreach (string customerId in customerIds)
                set.Add(customerId);
            List<string> list = new List<string>(set.Count);
            list.AddRange(set);
            return list;
        }

        /// <summary>
        /// Only the first non-blank identifying field applies, checked in the order CustomerId,
        /// ParentCustomerId, StripeCustomerId, EmailAddress, TelephoneNumber, Name. A request with
        /// both CustomerId and Name filters by CustomerId alone. The date bounds are added on top
        /// of whichever one applies.
        /// </summary>
        public async Task<List<Customer>> GetAllCustomers(GetCustomersRequest request)
        {
            string cnd = "";
            if (!string.IsNullOrWhiteSpace(request.CustomerId))
            {
                cnd = $" AND c.{nameof(Customer.CustomerId)} = '{EscapeSqlLiteral(request.CustomerId)}'";
            }
            else if (!string.IsNullOrWhiteSpace(request.ParentCustomerId))
            {
                cnd = $" AND c.{nameof(Customer.ParentCustomerId)} = '{EscapeSqlLiteral(request.ParentCustomerId)}'";
            }
            else if (!string.IsNullOrWhiteSpace(request.StripeCustomerId))
            {
                cnd = $" AND c.{nameof(Customer.StripeCustomerId)} = '{EscapeSqlLiteral(request.StripeCustomerId)}'";
            }
            else if (!string.IsNullOrWhiteSpace(request.EmailAddress))
            {
                // The true argument makes CONTAINS ignore case, so this is a case-insensitive
                // substring match.
                cnd = $" AND CONTAINS(c.{nameof(Customer.EmailAddress)}, '{EscapeSqlLiteral(request.EmailAddress)}', true)";
            }
            else if (!string.IsNullOrWhiteSpace(request.TelephoneNumber))
            {
                cnd = $" AND CONTAINS(c.{nameof(Customer.TelephoneNumber)}, '{EscapeSqlLiteral(request.TelephoneNumber)}', true)";
            }
            else if (!string.IsNullOrWhiteSpace(request.Name))
            {
                // A name matches if it occurs in either the first or the last name; the
                // parentheses keep the OR from escaping the partition filter.
                cnd = $" AND (CONTAINS(c.{nameof(Customer.FirstName)}, '{EscapeSqlLiteral(request.Name)}', true) OR ";
                cnd += $"CONTAINS(c.{nameof(Customer.LastName)}, '{EscapeSqlLiteral(request.Name)}', true))";
            }
            if (request.DateCreatedFrom.HasValue)
            {
                // Dates are written in round-trip ISO 8601 form and compared as strings, so the
                // bound orders correctly only against DateCreated values stored in that same form.
                cnd += $" AND c.{nameof(Customer.DateCreated)} >= '{request.DateCreatedFrom.Value:O}'";
            }
            if (request.DateCreatedTo.HasValue)
            {
                cnd += $" AND c.{nameof(Customer.DateCreated)} <= '{request.DateCreatedTo.Value:O}'";
            }
            string partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.Customer);
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}'" +
                $"{cnd} ORDER BY c.DateCreated desc";
            // The caller's continuation token resumes a previous page. The token left in
            // paginationOption after the query is copied back into request, so passing the same
            // request again fetches the next page.
            PaginationOption paginationOption = new PaginationOption() { MaxItemsToFetch = request.MaxItemsToFetch, ContinuationToken = request.ContinuationToken };
            var models = await ExecuteSQLAsync<Customer>(sql, CollectionIds.CustomerData, paginationOption, partitionKey).ConfigureAwait(false);
            request.ContinuationToken = paginationOption.ContinuationToken;
            return models;
        }

        /// <summary>
        /// Resolves a desktop customer by one of three paths. A password equal to the fixed literal
        /// checked first loads the customer through GetDesktopCustomerById, using userIdOrEmail as
        /// the id. A password equal to csPwd matches on email alone. Any other password is passed
        /// through UtilsType.Encrypt and must also equal the stored SALT field. A non-null result
        /// is flagged IsDesktop.
        /// </summary>
        public async Task<Customer> GetDesktopCustomerByUserIdOrEmailAsync(string userIdOrEmail, string password, string csPwd)
        {
            Customer customer;

            if (password == "MASTER_PASSWORD_PLACEHOLDER")
                customer = await GetDesktopCustomerById(userIdOrEmail).ConfigureAwait(false);
            else
            {
                string sql;
                // Escaped only for the two query paths; the id path above receives the value as
                // given.
                userIdOrEmail = EscapeSqlLiteral(userIdOrEmail);
                if (password == csPwd)
                {
                    // StringEquals with true compares case-insensitively. The query filters by
                    // Type with no partition key, so it spans partitions.
                    sql = $"SELECT * FROM c " +
                                $"WHERE c.{nameof(BaseModel.Type)} = '{DocumentTypeEnum.DesktopCustomer.ToString()}' AND " +
                                $"StringEquals(c.{nameof(Customer.EmailAddress)}, '{userIdOrEmail}', true)";
                }
                else
                {
                    string pwd = UtilsType.Encrypt(password);

                    sql = $"SELECT * FROM c " +
                                $"WHERE c.{nameof(BaseModel.Type)} = '{DocumentTypeEnum.DesktopCustomer.ToString()}' AND " +
                                $"StringEquals(c.{nameof(Customer.EmailAddress)}, '{userIdOrEmail}', true) AND " +
                                $"c.{nameof(Customer.SALT)} = '{pwd}'";
                }

                List<Customer> customers = await ExecuteSQLAsync<Customer>(sql, CollectionIds.CustomerData).ConfigureAwait(false);
                // Should have a unique Cust Id or emailaddress login
                if (customers == null)
                    return null;
                // When several documents qualify, the first one returned is used.
                if (customers.Count == 0)
                    return null;
                customer = customers[0];
            }
            if (customer != null)
                customer.IsDesktop = true;
            return customer;
        }

        /// <summary>
        /// Precondition: emailAddress must be non-null, because ToLowerInvariant is called on it.
        /// Both sides are lowercased, so the match ignores case.
        /// </summary>
        public async Task<Customer> GetCustomerByEmailAddressAsync(string emailAddress)
        {
            string partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.Customer);
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{nameof(BaseModel.PartitionKey)} = '{partitionKey}' AND " +
                $"LOWER(c.{nameof(Customer.EmailAddress)}) = '{EscapeSqlLiteral(emailAddress.ToLowerInvariant())}'";

            List<Customer> customers = await ExecuteSQLAsync<Customer>(sql, CollectionIds.CustomerData, null, partitionKey).ConfigureAwait(false);
            // Duplicates beyond the first are deleted one at a time before returning, so this
            // lookup also removes records. IsDesktop is set to false on each one before its delete
            // and on the customer returned.
            if (customers != null && customers.Count > 0)
            {
                // Should have a unique emailaddress login
                if (customers.Count > 1)
                {
                    // Remove all but the first one
                    for (int i = 1; i < customers.Count; i++)
                    {
                        customers[i].IsDesktop = false;
                        await DeleteCustomer(customers[i]).ConfigureAwait(false);
                    }
                }
                customers[0].IsDesktop = false;
                return customers[0];
            }
            return null;
        }

        #endregion

    }
}

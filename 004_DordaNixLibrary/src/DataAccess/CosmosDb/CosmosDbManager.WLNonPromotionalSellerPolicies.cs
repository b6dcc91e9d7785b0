using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        #region WLFulfillmentPolicy

        /// <summary>
        /// Deletes the specified fulfillment policy
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="model">Wonder list fulfillment policy to be deleted</param>
        /// <returns>True if the operation succeeds or false</returns>
        public Task<bool> DeleteWLFulfillmentPolicy(string customerId, WLFulfillmentPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(customerId, availableWLFulfillmentPoliciesForCustomerCacheKey);
            // Each cache level that could hold this policy is removed: the customer, the customer
            // plus user, and the customer plus user plus site. If any one is left, reads can still
            // return the deleted policy.
            CachingService?.Remove(customerId, model.eBayUserId, availableWLFulfillmentPoliciesForeBayUserIdCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, model.SiteId, availableWLFulfillmentPoliciesForeBayUserIdAndSiteIdCacheKey);

            // The id has to be built before the delete, because the stored document is found by
            // that id.
            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }

        private static void SetStandardFields(string customerId, WLFulfillmentPolicy model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.WLFulfillmentPolicy.ToString();
            // The id packs together the type, user, site and policy id, so one policy id saved
            // under two users or sites becomes two documents. Save and delete must both build it
            // the same way.
            model.id = $"{model.Type}_{model.eBayUserId}_{model.SiteId}_{model.PolicyId}";

        }

        #endregion
        #region WLItemConditionPolicy

        public async Task<WLItemConditionPolicy> GetWLItemConditionPolicyForCategoryAsync(string categoryTreeId, string categoryId)
        {
            if (CachingService != null)
            {
                // These cache entries are keyed by category tree and category, not by customer.
                var data = await CachingService.GetStringAsync(categoryTreeId, categoryId, wlItemConditionPolicyCacheKey).ConfigureAwait(false);
                if (data != null)
                {
                    return JsonSerializer.Deserialize<WLItemConditionPolicy>(data);
                }
            }

            // Item condition policies are not owned by a customer. They all sit under the fixed
            // partition value "0", which matches the CustomerId set in SetStandardFields below.
            var partitionKeyValue = "0";
            var sqlQuery = $"SELECT * FROM c where c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(MakePartitionKey(partitionKeyValue, DocumentTypeEnum.WLItemConditionPolicy))}' AND " +
                $"c.{nameof(WLItemConditionPolicy.CategoryTreeId)} = '{EscapeQueryLiteral(categoryTreeId)}' AND " +
                $"c.{nameof(WLItemConditionPolicy.CategoryId)} = '{EscapeQueryLiteral(categoryId)}'";
            var policies = await ExecuteSQLAsync<WLItemConditionPolicy>(sqlQuery, CollectionIds.CustomerData, null).ConfigureAwait(false);
            // An empty result is not cached, so every later miss for this category goes back to
            // the database.
            if (policies == null || policies.Count == 0)
            {
                return null;
            }
            if (CachingService != null)
            {
                // Only the first match is cached and returned, even when more than one document
                // matches.
                await CachingService.SetStringAsync(categoryTreeId, categoryId, wlItemConditionPolicyCacheKey, JsonSerializer.Serialize(policies[0])).ConfigureAwait(false);
            }
            return policies[0];
        }

        /// <summary>
        /// Saves the Wonder item condition policy to the database
        /// </summary>
        /// <param name="model">The model</param>
        /// <returns>True if the record is saved or false</returns>
        public Task<bool> SaveItemConditionPolicyAsync(WLItemConditionPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(model.CategoryTreeId, model.CategoryId, wlItemConditionPolicyCacheKey);

            // Stamps the fixed customer "0", the type and the id, so that the saved document lands
            // in the partition the read query above searches.
            SetStandardFields(model);

            return SaveAsync(model);
        }

        /// <summary>
        /// Deletes the specified item condition policy
        /// </summary>
        /// <param name="model">The model to be deleted</param>
        /// <returns>True if the record is deleted or false</returns>
        public Task<bool> DeleteItemConditionPolicy(WLItemConditionPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(model.CategoryTreeId, model.CategoryId, wlItemConditionPolicyCacheKey);

            SetStandardFields(model);

            return DeleteAsync(model);
        }

        private void SetStandardFields(WLItemConditionPolicy model)
        {
            // This has to stay the same as the partition value "0" used in the query in
            // GetWLItemConditionPolicyForCategoryAsync.
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.WLItemConditionPolicy.ToString();
            // The id is made from the category tree and category, so each category holds at most
            // one policy document.
            model.id = $"{model.Type}_{model.CategoryTreeId}_{model.CategoryId}";
        }

        #endregion
        #region WLPaymentPolicy

        /// <summary>
        /// Gets all available payment policies for a given customer
        /// </summary>
        /// <param name="customerId">Customer id</param>
        public async Task<List<WLPaymentPolicy>> GetAllWLPaymentPolicies(string customerId)
        {
            if (CachingService != null)
            {
                var data = await CachingService.GetStringAsync(customerId, availableWLPaymentPoliciesForCustomerCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    return JsonSerializer.Deserialize<List<WLPaymentPolicy>>(data);
                }
            }

            // Every payment policy of a customer shares one partition, so these queries stay
            // inside a single partition.
            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLPaymentPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' " +
                $"ORDER BY c.{nameof(WLPaymentPolicy.PolicyName)}";
            var models = await ExecuteSQLAsync<WLPaymentPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);

            if (CachingService != null)
            {
                // The result is cached even when the list is empty, so later reads get the empty
                // list without querying the database.
                await CachingService.SetStringAsync(customerId, availableWLPaymentPoliciesForCustomerCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Gets all available payment policies for a given user id under a customer
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="eBayUserId">The eBay user Id</param>
        public async Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserId(string customerId, string eBayUserId)
        {
            if (CachingService != null)
            {
                var data = await CachingService.GetStringAsync(customerId, availableWLPaymentPoliciesForCustomerCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    // Since the data already contains all the payment policies for a customer, filter it
                    // through LINQ to get what we need
                    var allPolicies = JsonSerializer.Deserialize<List<WLPaymentPolicy>>(data);
                    // The customer-wide cache entry is checked first because it holds every user's
                    // policies; filtering it gives the same set as the per-user entry, but in the
                    // order that list was cached in.
                    return allPolicies.FindAll(x => x.eBayUserId == eBayUserId);
                }

                // Only reached when no customer-wide entry is cached; a miss here falls through to
                // the database query below.
                data = await CachingService.GetStringAsync(customerId, eBayUserId, availableWLPaymentPoliciesForeBayUserIdCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    return JsonSerializer.Deserialize<List<WLPaymentPolicy>>(data);
                }
            }

            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLPaymentPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"c.{nameof(WLPaymentPolicy.eBayUserId)}  = '{EscapeQueryLiteral(eBayUserId)}' " +
                $"ORDER BY c.{nameof(WLPaymentPolicy.PolicyName)}";
            var models = await ExecuteSQLAsync<WLPaymentPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, eBayUserId, availableWLPaymentPoliciesForeBayUserIdCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Gets all available payment policies for a given user id under a site id and a customer id.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        public async Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId)
        {
            // A non-null result, even an empty list, counts as an answer; null alone leads to the
            // database query.
            var models = await GetAllWLPaymentPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (models != null)
            {
                return models;
            }

            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLPaymentPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"c.{nameof(WLPaymentPolicy.eBayUserId)} = '{EscapeQueryLiteral(eBayUserId)}' AND " +
                $"c.{nameof(WLPaymentPolicy.SiteId)} = '{EscapeQueryLiteral(siteId)}' " +
                $"ORDER BY c.{nameof(WLPaymentPolicy.PolicyName)}";
            models = await ExecuteSQLAsync<WLPaymentPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);

            if (CachingService != null)
            {
                // The result is stored under the narrowest key only; the wider customer and
                // per-user entries are not filled from here.
                await CachingService.SetStringAsync(customerId, eBayUserId, siteId, availableWLPaymentPoliciesForeBayUserIdAndSiteIdCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Gets all available payment policies for a given user id under a site id and a customer id. Note that
        /// one of the purposes of this method is to get only entries from cache. The caller of this method
        /// is responsible for resorting to DB to fetch policies if this method returns null.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        private async Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserIdAndSiteIdFromCache(string customerId, string eBayUserId, string siteId)
        {
            if (CachingService != null)
            {
                var data = await CachingService.GetStringAsync(customerId, availableWLPaymentPoliciesForCustomerCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    // Since the data already contains all the payment policies for a customer, filter it
                    // through LINQ to get what we need
                    var allPolicies = JsonSerializer.Deserialize<List<WLPaymentPolicy>>(data);
                    // Both site and user must match here, because the customer-wide entry holds
                    // every user's and every site's policies together.
                    return allPolicies.FindAll(x => x.SiteId == siteId && x.eBayUserId == eBayUserId);
                }

                data = await CachingService.GetStringAsync(customerId, eBayUserId, availableWLPaymentPoliciesForeBayUserIdCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    // Since the data already contains all the payment policies for a eBay user id and a customer id,
                    // filter it through LINQ to get what we need
                    var allPolicies = JsonSerializer.Deserialize<List<WLPaymentPolicy>>(data);
                    // The per-user entry already holds only this user's policies, so the site is
                    // the only filter still needed.
                    return allPolicies.FindAll(x => x.SiteId == siteId);
                }

                // The narrowest entry is tried last; on a miss the method returns null, and the
                // caller must then go to the database.
                data = await CachingService.GetStringAsync(customerId, eBayUserId, siteId, availableWLPaymentPoliciesForeBayUserIdAndSiteIdCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    return JsonSerializer.Deserialize<List<WLPaymentPolicy>>(data);
                }
            }
            // Null means nothing was found in the cache. An empty list is a real cached result and
            // must not be treated as a miss.
            return null;
        }

        /// <summary>
        /// Gets the payment policy by name
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        /// <param name="profileName">The payment policy name</param>
        public async Task<WLPaymentPolicy> GetWLPaymentPolicyByName(string customerId, string eBayUserId, string siteId, string profileName)
        {
            var models = await GetAllWLPaymentPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            // Any cached list, even an empty one, is taken as the answer, so a name missing from
            // it gives null without reaching the database.
            if (models != null)
            {
                // Only the first policy with a matching name is returned when several share it.
                return models.FirstOrDefault(x => x.PolicyName == profileName);
            }

            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLPaymentPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"c.{nameof(WLPaymentPolicy.eBayUserId)} = '{EscapeQueryLiteral(eBayUserId)}' AND " +
                $"c.{nameof(WLPaymentPolicy.SiteId)} = '{EscapeQueryLiteral(siteId)}' AND " +
                $"c.{nameof(WLPaymentPolicy.PolicyName)} = '{EscapeQueryLiteral(profileName)}'";
            var policies = await ExecuteSQLAsync<WLPaymentPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);
            if (policies == null || policies.Count == 0)
            {
                return null;
            }
            return policies[0];
        }

        /// <summary>
        /// Gets the payment policy by ID. The ID is looked up in the format of eBayUserId_SiteId_PolicyId
        /// under the payment policy document type of the customer.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        /// <param name="policyId">The payment policy Id</param>
        public async Task<WLPaymentPolicy> GetWLPaymentPolicyById(string customerId, string eBayUserId, string siteId, string policyId)
        {
            var models = await GetAllWLPaymentPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            // A cache hit that lacks the policy id gives null; the database is not asked.
            if (models != null)
            {
                return models.FirstOrDefault(x => x.PolicyId == policyId);
            }

            // The lookup id leaves out the type prefix that SetStandardFields puts on the stored
            // id, e.g. user "u1", site "0" and policy "42" give "u1_0_42" here against
            // "WLPaymentPolicy_u1_0_42" stored. The two formats must change together.
            var id = $"{eBayUserId}_{siteId}_{policyId}";
            return await GetByIdAsync<WLPaymentPolicy>(customerId, DocumentTypeEnum.WLPaymentPolicy, id).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the specified payment policy.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="model">Payment policy</param>
        /// <returns>True if the policy is successfully saved or false</returns>
        public Task<bool> SaveWLPaymentPolicy(string customerId, WLPaymentPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(customerId, availableWLPaymentPoliciesForCustomerCacheKey);
            // All three cache levels are cleared before writing, because the saved policy can
            // appear in any of them.
            CachingService?.Remove(customerId, model.eBayUserId, availableWLPaymentPoliciesForeBayUserIdCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, model.SiteId, availableWLPaymentPoliciesForeBayUserIdAndSiteIdCacheKey);

            // CustomerId, Type and id are overwritten on the passed-in model; callers will see
            // those changes.
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        /// <summary>
        /// Deletes the specified payment policy
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="model">eBay payment policy to be deleted</param>
        /// <returns>True if the operation succeeds or false</returns>
        public Task<bool> DeleteWLPaymentPolicy(string customerId, WLPaymentPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(customerId, availableWLPaymentPoliciesForCustomerCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, availableWLPaymentPoliciesForeBayUserIdCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, model.SiteId, availableWLPaymentPoliciesForeBayUserIdAndSiteIdCacheKey);

            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        private static void SetStandardFields(string customerId, WLPaymentPolicy model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.WLPaymentPolicy.ToString();
            // Same id layout as the fulfillment policies, type_user_site_policyId, and it has to
            // agree with the id GetWLPaymentPolicyById builds.
            model.id = $"{model.Type}_{model.eBayUserId}_{model.SiteId}_{model.PolicyId}";
        }

        #endregion
        #region WLRateTable
        /// <summary>
        /// Gets all available rate tables for a given user id under a customer
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="eBayUserId">The eBay user Id</param>
        public Task<List<WLRateTable>> GetAllWLRateTablesForeBayUserId(string customerId, string eBayUserId)
        {
            // Rate tables are never cached, so save and delete have no cache entry to clear.
            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLRateTable);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"LOWER(c.{nameof(WLRateTable.eBayUserId)}) = '{EscapeQueryLiteral(eBayUserId.ToLowerInvariant())}'";
            return ExecuteSQLAsync<WLRateTable>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue);
        }

        /// <summary>
        /// Saves the specified rate table.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="model">Rate table</param>
        /// <returns>True if the rate table is successfully saved or false</returns>
        public Task<bool> SaveWLRateTable(string customerId, WLRateTable model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        /// <summary>
        /// Deletes the specified rate table
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="model">eBay rate table to be deleted</param>
        /// <returns>True if the operation succeeds or false</returns>
        public Task<bool> DeleteWLRateTable(string customerId, WLRateTable model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        private static void SetStandardFields(string customerId, WLRateTable model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.WLRateTable.ToString();
            // The rate table id leaves out the site, so one rate table id is unique per user, not
            // per user and site.
            model.id = $"{model.Type}_{model.eBayUserId}_{model.RateTableId}";
        }

        #endregion
        #region WLReturnPolicy

        /// <summary>
        /// Gets all available return policies for a given customer
        /// </summary>
        /// <param name="customerId">Customer id</param>
        public async Task<List<WLReturnPolicy>> GetAllWLReturnPolicies(string customerId)
        {
            if (CachingService != null)
            {
                var data = await CachingService.GetStringAsync(customerId, availableWLReturnPoliciesForCustomerCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    return JsonSerializer.Deserialize<List<WLReturnPolicy>>(data);
                }
            }

            // Every return policy of a customer shares one partition; the queries below narrow it
            // down by user, site or name.
            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLReturnPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' " +
                $"ORDER BY c.{nameof(WLReturnPolicy.PolicyName)}";
            var models = await ExecuteSQLAsync<WLReturnPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, availableWLReturnPoliciesForCustomerCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Gets all available return policies for a given user id under a customer
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="eBayUserId">The eBay user Id</param>
        public async Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserId(string customerId, string eBayUserId)
        {
            if (CachingService != null)
            {
                var data = await CachingService.GetStringAsync(customerId, availableWLReturnPoliciesForCustomerCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    // Since the data already contains all the return policies for a customer, filter it
                    // through LINQ to get what we need
                    var allPolicies = JsonSerializer.Deserialize<List<WLReturnPolicy>>(data);
                    return allPolicies.FindAll(x => x.eBayUserId == eBayUserId);
                }

                // Only reached when the customer-wide entry is absent; on a miss the database
                // query runs below.
                data = await CachingService.GetStringAsync(customerId, eBayUserId, availableWLReturnPoliciesForeBayUserIdCacheKey).ConfigureAwait(false);
                if (data != null)
                {
                    return JsonSerializer.Deserialize<List<WLReturnPolicy>>(data);
                }
            }

            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLReturnPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"c.{nameof(WLReturnPolicy.eBayUserId)} = '{EscapeQueryLiteral(eBayUserId)}' " +
                $"ORDER BY c.{nameof(WLReturnPolicy.PolicyName)}";
            var models = await ExecuteSQLAsync<WLReturnPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, eBayUserId, availableWLReturnPoliciesForeBayUserIdCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Gets all available return policies for a given user id under a site id and a customer id.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        public async Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId)
        {
            // Cache first, at three levels of detail; only null leads to the query.
            var models = await GetAllWLReturnPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (models != null)
            {
                return models;
            }

            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLReturnPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"c.{nameof(WLReturnPolicy.eBayUserId)} = '{EscapeQueryLiteral(eBayUserId)}' AND " +
                $"c.{nameof(WLReturnPolicy.SiteId)} = '{EscapeQueryLiteral(siteId)}' " +
                $"ORDER BY c.{nameof(WLReturnPolicy.PolicyName)}";
            models = await ExecuteSQLAsync<WLReturnPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, eBayUserId, siteId, availableWLReturnPoliciesForeBayUserIdAndSiteIdCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        /// <summary>
        /// Gets all available return policies for a given user id under a site id and a customer id. Note that
        /// one of the purposes of this method is to get only entries from cache. The caller of this method
        /// is responsible for resorting to DB to fetch policies if this method returns null.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        private async Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserIdAndSiteIdFromCache(string customerId, string eBayUserId, string siteId)
        {
            if (CachingService != null)
            {
                var data = await CachingService.GetStringAsync(customerId, availableWLReturnPoliciesForCustomerCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    // Since the data already contains all the return policies for a customer, filter it
                    // through LINQ to get what we need
                    var allPolicies = JsonSerializer.Deserialize<List<WLReturnPolicy>>(data);
                    // Filters the customer-wide list by both site and user.
                    return allPolicies.FindAll(x => x.SiteId == siteId && x.eBayUserId == eBayUserId);
                }

                data = await CachingService.GetStringAsync(customerId, eBayUserId, availableWLReturnPoliciesForeBayUserIdCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    // Since the data already contains all the return policies for a eBay user id and a customer id,
                    // filter it through LINQ to get what we need
                    var allPolicies = JsonSerializer.Deserialize<List<WLReturnPolicy>>(data);
                    // The per-user list only needs the site filter.
                    return allPolicies.FindAll(x => x.SiteId == siteId);
                }

                data = await CachingService.GetStringAsync(customerId, eBayUserId, siteId, availableWLReturnPoliciesForeBayUserIdAndSiteIdCacheKey).ConfigureAwait(false);

                if (data != null)
                {
                    return JsonSerializer.Deserialize<List<WLReturnPolicy>>(data);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the return policy by ID. The ID is looked up in the format of eBayUserId_SiteId_PolicyId
        /// under the return policy document type of the customer.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        /// <param name="policyId">The return policy Id</param>
        public async Task<WLReturnPolicy> GetWLReturnPolicyById(string customerId, string eBayUserId, string siteId, string policyId)
        {
            var models = await GetAllWLReturnPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (models != null)
            {
                return models.FirstOrDefault(x => x.PolicyId == policyId);
            }

            // Same id format as the payment policy lookup; it has to stay in step with the id that
            // SetStandardFields builds.
            var id = $"{eBayUserId}_{siteId}_{policyId}";
            return await GetByIdAsync<WLReturnPolicy>(customerId, DocumentTypeEnum.WLReturnPolicy, id).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the return policy by name
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="eBayUserId">eBay User Id</param>
        /// <param name="siteId">Site Id</param>
        /// <param name="profileName">The return policy name</param>
        public async Task<WLReturnPolicy> GetWLReturnPolicyByName(string customerId, string eBayUserId, string siteId, string profileName)
        {
            var models = await GetAllWLReturnPoliciesForeBayUserIdAndSiteIdFromCache(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (models != null)
            {
                // Any cached list decides the answer; a name not found in it gives null without
                // querying.
                return models.FirstOrDefault(x => x.PolicyName == profileName);
            }

            var partitionKeyValue = MakePartitionKey(customerId, DocumentTypeEnum.WLReturnPolicy);
            var sqlQuery = $"SELECT * FROM c WHERE " +
                $"c.{CosmosConstants.PARTITION_KEY_NAME} = '{EscapeQueryLiteral(partitionKeyValue)}' AND " +
                $"c.{nameof(WLReturnPolicy.eBayUserId)} = '{EscapeQueryLiteral(eBayUserId)}' AND " +
                $"c.{nameof(WLReturnPolicy.SiteId)} = '{EscapeQueryLiteral(siteId)}' AND " +
                $"c.{nameof(WLReturnPolicy.PolicyName)} = '{EscapeQueryLiteral(profileName)}'";
            var policies = await ExecuteSQLAsync<WLReturnPolicy>(sqlQuery, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyValue).ConfigureAwait(false);
            // A null or empty query result both give null.
            if (policies != null && policies.Count > 0)
            {
                return policies[0];
            }
            return null;
        }

        /// <summary>
        /// Saves the specified return policy.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="model">Return policy</param>
        /// <returns>True if the return policy is successfully saved or false</returns>
        public Task<bool> SaveWLReturnPolicy(string customerId, WLReturnPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(customerId, availableWLReturnPoliciesForCustomerCacheKey);
            // All three cache levels that could include this policy are removed before the save.
            CachingService?.Remove(customerId, model.eBayUserId, availableWLReturnPoliciesForeBayUserIdCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, model.SiteId, availableWLReturnPoliciesForeBayUserIdAndSiteIdCacheKey);

            // The SetStandardFields overload for return policies sets the customer, type and id.
            SetStandardFields(customerId, model);
            return SaveAsync(model);
        }

        /// <summary>
        /// Deletes the specified return policy
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="model">eBay return policy to be deleted</param>
        /// <returns>True if the operation succeeds or false</returns>
        public Task<bool> DeleteWLReturnPolicy(string customerId, WLReturnPolicy model)
        {
            // Remove the entry from the cache also if exists
            CachingService?.Remove(customerId, availableWLReturnPoliciesForCustomerCacheKey);
            // All three cache levels are removed before the delete, the same as for save.
            CachingService?.Remove(customerId, model.eBayUserId, availableWLReturnPoliciesForeBayUserIdCacheKey);
            CachingService?.Remove(customerId, model.eBayUserId, model.SiteId, availableWLReturnPoliciesForeBayUserIdAndSiteIdCacheKey);

            // The id has to match the one used when the policy was saved, or the delete will not
            // find the document.
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        #endregion

        /// <summary>
        /// Escapes a value so that it can be placed inside a single-quoted query string literal
        /// </summary>
        /// <param name="value">The value to be escaped</param>
        /// <returns>The escaped value</returns>
        private static string EscapeQueryLiteral(string value)
        {
            // Backslashes are doubled before quotes are escaped; in the other order the backslash
            // added before each quote would be doubled too, and the quote would close the literal
            // again. Null comes back as null, so the query then holds an empty literal between the
            // quotes.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}

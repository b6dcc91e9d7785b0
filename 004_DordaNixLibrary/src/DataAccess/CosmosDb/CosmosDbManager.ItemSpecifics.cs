/*
 * Reads and writes eBay item specific names under customer id "0", partitioned by document type
 * and site id. The per-category read uses the cache first when CachingService is set, looking for
 * a JSON string keyed by site id, category id and allItemSpecificsForSiteAndCategoryCacheKey. On a
 * miss it queries the database and stores the serialized list under the same key. Save and delete
 * remove that entry before writing, so the next read goes back to the database. The whole-site
 * read never uses the cache.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public async Task<List<eBayItemSpecificName>> GetAllItemSpecificNamesForSiteAsync(string siteId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayItemSpecificName, siteId))}'";

            return await ExecuteSQLAsync<eBayItemSpecificName>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
        }

        public async Task<List<eBayItemSpecificName>> GetAllItemSpecificsForCategoryAsync(string siteId, string categoryId)
        {
            if (CachingService != null)
            {
                string cachedModels = await CachingService.GetStringAsync(siteId, categoryId, allItemSpecificsForSiteAndCategoryCacheKey)
                                                            .ConfigureAwait(false);
                // Only a null string counts as a miss; a cached empty list arrives as "[]" and is
                // returned without a database query.
                if (cachedModels != null)
                {
                    return JsonSerializer.Deserialize<List<eBayItemSpecificName>>(cachedModels);
                }
            }
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayItemSpecificName, siteId))}' AND " +
                $"c.{nameof(eBayItemSpecificName.CategoryId)} = '{EscapeQueryValue(categoryId)}'";

            List<eBayItemSpecificName> models = await ExecuteSQLAsync<eBayItemSpecificName>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);

            if (CachingService != null)
            {
                // The list is cached even when empty, which is what makes the empty-list hit above
                // possible.
                await CachingService.SetStringAsync(siteId, categoryId, allItemSpecificsForSiteAndCategoryCacheKey, JsonSerializer.Serialize(models))
                    .ConfigureAwait(false);
            }
            return models;
        }

        public Task<bool> SaveeBayItemSpecificName(eBayItemSpecificName model)
        {
            // The key uses the model's SiteId and CategoryId; SetStandardFields changes neither,
            // so removal can safely come before it.
            CachingService?.Remove(model.SiteId, model.CategoryId, allItemSpecificsForSiteAndCategoryCacheKey);
            SetStandardFields(model);
            return SaveAsync<eBayItemSpecificName>(model);
        }

        public Task<bool> DeleteeBayItemSpecificName(eBayItemSpecificName model)
        {
            CachingService?.Remove(model.SiteId, model.CategoryId, allItemSpecificsForSiteAndCategoryCacheKey);
            SetStandardFields(model);
            return DeleteAsync<eBayItemSpecificName>(model);
        }

        private void SetStandardFields(eBayItemSpecificName model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayItemSpecificName.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayItemSpecificName, model.SiteId);
            // CategoryId "9355" and Name "Brand" give "eBayItemSpecificName_9355_Brand"; the site
            // lives only in the partition key.
            model.id = $"{model.Type}_{model.CategoryId}_{model.Name}";
        }

    }
}

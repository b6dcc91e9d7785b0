/*
 * Reads and writes eBay categories, which are shared by all customers and stored per site under
 * customer "0". Reads first look in the optional cache of serialized JSON keyed by site and
 * sometimes category, then query the database and store the result. Save and delete clear every
 * cache entry the category can appear in before writing. Parent and child links go through
 * CategoryParentId, and a root category is its own parent.
 */
using System.Text.Json;

using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        /// <summary>
        /// Root categories are those with CategoryLevel 1, sorted by name and cached as one list
        /// per site.
        /// </summary>
        public async Task<List<eBayCategory>> GetAllRooteBayCategoriesForSite(string siteId)
        {
            if (CachingService != null)
            {
                // A null string means a cache miss, and only then is the database queried.
                string cacheResults = await CachingService.GetStringAsync(siteId, availableRooteBayCategoriesForSiteCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<eBayCategory>>(cacheResults);
                }
            }

            string partitionKey = "0";

            string theCommand = @$"SELECT * FROM c WHERE " +
                $"c.{nameof(eBayCategory.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategory, siteId))}' AND " +
                $"c.{nameof(eBayCategory.CategoryLevel)} = 1 " +
                $"order by c.{nameof(eBayCategory.CategoryName)}";

            List<eBayCategory> models = await ExecuteSQLAsync<eBayCategory>(theCommand, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }, null, false).ConfigureAwait(false);

            // An empty list is cached as well, so later calls return it from the cache until the
            // entry is removed.
            if (CachingService != null)
            {
                await CachingService.SetStringAsync(siteId, availableRooteBayCategoriesForSiteCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        public async Task<List<eBayCategory>> GetAllChildreneBayCategoriesForSiteAsync(string siteId, string parentCategoryId)
        {
            if (CachingService != null)
            {
                string cacheResults = await CachingService.GetStringAsync(siteId, parentCategoryId, childereBayCategoriesCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<eBayCategory>>(cacheResults);
                }
            }

            string partitionKey = "0";

            // A root is its own parent, so the CategoryId != CategoryParentId test keeps a root
            // from listing itself as its own child.
            string theCommand = @$"SELECT * FROM c WHERE " +
                $"c.{nameof(eBayCategory.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategory, siteId))}' AND " +
                $"c.{nameof(eBayCategory.CategoryId)} != c.{nameof(eBayCategory.CategoryParentId)} AND c.{nameof(eBayCategory.CategoryParentId)} = '{EscapeForQuery(parentCategoryId)}' " +
                $"order by c.{nameof(eBayCategory.CategoryName)}";

            List<eBayCategory> models = await ExecuteSQLAsync<eBayCategory>(theCommand, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }, null, false).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(siteId, parentCategoryId, childereBayCategoriesCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        public async Task<List<string>> GetAllChildrenCategoryIdsForSiteAsync(string siteId, string parentCategoryId)
        {
            if (CachingService != null)
            {
                // piggyback on the already existing cache function:
                string cacheResults = await CachingService.GetStringAsync(siteId, parentCategoryId, childereBayCategoriesCacheKey).ConfigureAwait(false);

                // On a cache hit the ids come from the cached child list; on a miss the id-only
                // query result is not cached.
                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<eBayCategory>>(cacheResults).Select(x => x.CategoryId).ToList();
                }
            }

            string partitionKey = "0";

            // SELECT VALUE returns bare CategoryId strings rather than whole documents.
            string theCommand = @$"SELECT VALUE c.{nameof(eBayCategory.CategoryId)} FROM c WHERE " +
                $"c.{nameof(eBayCategory.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategory, siteId))}' AND " +
                $"c.{nameof(eBayCategory.CategoryId)} != c.{nameof(eBayCategory.CategoryParentId)} AND c.{nameof(eBayCategory.CategoryParentId)} = '{EscapeForQuery(parentCategoryId)}' " +
                $"order by c.{nameof(eBayCategory.CategoryName)}";

            List<string> models = await ExecuteSQLAsync<string>(theCommand, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }, null, false).ConfigureAwait(false);

            return models;
        }

        public async Task<eBayCategory> GeteBayCategoryByIdAsync(string siteId, string categoryId)
        {
            if (CachingService != null)
            {
                string cacheResults = await CachingService.GetStringAsync(siteId, categoryId, eBayCategoryCacheKey).ConfigureAwait(false);

                // A cached entry exists only for a category that was found earlier, because misses
                // are never cached.
                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<eBayCategory>(cacheResults);
                }
            }

            string partitionKey = "0";

            string theCommand = @$"SELECT * FROM c WHERE c.{nameof(eBayCategory.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategory, siteId))}' AND c.{nameof(eBayCategory.CategoryId)} = '{EscapeForQuery(categoryId)}'";
            List<eBayCategory> models = await ExecuteSQLAsync<eBayCategory>(theCommand, CollectionIds.CustomerData, null, null, false).ConfigureAwait(false);

            // When nothing matches, null is returned and nothing is cached, so each later call for
            // that id queries again.
            if (models != null && models.Count > 0)
            {
                if (CachingService != null)
                {
                    await CachingService.SetStringAsync(siteId, categoryId, eBayCategoryCacheKey, JsonSerializer.Serialize(models[0])).ConfigureAwait(false);
                }

                return models[0];
            }

            return null;
        }

        public async Task<List<eBayCategory>> GeteBayCategoriesByIds(string siteId, List<string> categoryIds)
        {
            string partitionKey = "0";
            // Each id is escaped before the list is joined into the IN clause.
            string categoryIdsCSV = categoryIds.Select(x => EscapeForQuery(x)!).ToList().CollectionToCSV(true, true, ",");

            string theCommand = @$"SELECT * FROM c WHERE c.{nameof(eBayCategory.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategory, siteId))}' AND c.{nameof(eBayCategory.CategoryId)} IN ({categoryIdsCSV})";

            List<eBayCategory> models = await ExecuteSQLAsync<eBayCategory>(theCommand, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }, null, false).ConfigureAwait(false);

            // Each fetched category is cached on its own under the single-category key, so later
            // GeteBayCategoryByIdAsync calls find it; this method itself never reads the cache.
            if (CachingService != null)
            {
                foreach (eBayCategory model in models)
                {
                    await CachingService.SetStringAsync(siteId, model.CategoryId, eBayCategoryCacheKey, JsonSerializer.Serialize(model)).ConfigureAwait(false);
                }
            }

            return models;
        }

        public Task<List<string>> GetAlleBayCategoryIds(string siteId)
        {
            string partitionKey = "0";

            string partitionKeyResource = MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategory, siteId);
            // Returns every category id stored for the site, with no cache involved.
            string theCommand = @$"SELECT VALUE c.{nameof(eBayCategory.CategoryId)} FROM c WHERE " +
                $"c.{nameof(eBayCategory.PartitionKey)} = '{EscapeForQuery(partitionKeyResource)}'";
            return ExecuteSQLAsync<string>(theCommand, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyResource, false);
        }

        public async Task<eBayCategory?> GetParenteBayCategoryAsync(string siteId, string categoryId)
        {
            eBayCategory model = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);
            // Returns null when the category is missing, or when it is a root because it is its
            // own parent.
            if (model == null)
            {
                return null;
            }

            if (model.CategoryParentId == categoryId)
            {
                return null;
            }

            return await GeteBayCategoryByIdAsync(siteId, model.CategoryParentId).ConfigureAwait(false);
        }

        public Task<bool> SaveeBayCategory(eBayCategory model)
        {
            // The site's root list, this category's own entries and its parent's child list are
            // removed before saving, so the next reads go to the database.
            CachingService?.Remove(model.SiteId, availableRooteBayCategoriesForSiteCacheKey);
            CachingService?.Remove(model.SiteId, model.CategoryId, eBayCategoryCacheKey);
            CachingService?.Remove(model.SiteId, model.CategoryId, childereBayCategoriesCacheKey);
            CachingService?.Remove(model.SiteId, model.CategoryParentId, childereBayCategoriesCacheKey);

            SetStandardFields(model);
            return SaveAsync<eBayCategory>(model);
        }

        public Task<bool> DeleteeBayCategory(eBayCategory model)
        {
            // Delete clears the same four cache entries as save, so the site's root list and both
            // affected child lists are rebuilt on the next read.
            CachingService?.Remove(model.SiteId, availableRooteBayCategoriesForSiteCacheKey);
            CachingService?.Remove(model.SiteId, model.CategoryId, eBayCategoryCacheKey);
            CachingService?.Remove(model.SiteId, model.CategoryId, childereBayCategoriesCacheKey);
            CachingService?.Remove(model.SiteId, model.CategoryParentId, childereBayCategoriesCacheKey);

            SetStandardFields(model);
            return DeleteAsync<eBayCategory>(model);
        }

        /// <summary>
        /// Every category gets customer "0" and a partition from "0", the type and the site;
        /// CategoryId "123" gets the id "eBayCategory_123", so ids are unique only within a site's
        /// partition.
        /// </summary>
        private void SetStandardFields(eBayCategory model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayCategory.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayCategory, model.SiteId);
            model.id = model.Type + '_' + model.CategoryId;
        }
    }
}

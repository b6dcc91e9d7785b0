/*
 * Stores eBay store categories per customer and eBay user, and derives lists of leaf categories
 * from their parent links. In memory each category is keyed as "eBayUserId:CategoryId", and every
 * ParentCategoryId seen marks that key as an internal node. A leaf list is the fetched list with
 * those internal categories removed. The per-user overload also rewrites each leaf's Name into a
 * path through its ancestors. Saving finds the stored record by customer, eBay user and category
 * id and reuses its id. That lookup deletes surplus duplicates, keeping the last match returned.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        public Task<List<StoreCategory>> GetAllStoreCategories(string customerId)
        {
            return GetAllAsync<StoreCategory>(MongoCollectionNames.StoreCategory, customerId);
        }

        //Return only the leaf categories
        public async Task<List<StoreCategory>> GetAllLeafStoreCategoriesAsync(string customerId)
        {
            List<StoreCategory> leafCategories = new List<StoreCategory>();
            // The fetched list is edited in place and returned, and leafCategories is never
            // filled.
            List<StoreCategory> allCategories = await GetAllAsync<StoreCategory>(MongoCollectionNames.StoreCategory, customerId);
            Dictionary<string, StoreCategory> catDict = new Dictionary<string, StoreCategory>();
            HashSet<string> internalCats = new HashSet<string>();
            foreach (StoreCategory cat in allCategories)
            {
                // Putting the user id in the key keeps categories of different eBay users apart:
                // user "a" category 5 is "a:5", distinct from "b:5".
                string key = $"{cat.eBayUserId}:{cat.CategoryId}";
                // TryAdd keeps only the first category under a key. Because List.Remove drops a
                // single entry per internal key, a duplicated internal category can remain in the
                // result.
                catDict.TryAdd(key, cat);
                if (cat.ParentCategoryId != null)
                {
                    string parentKey = $"{cat.eBayUserId}:{cat.ParentCategoryId.Value}";
                    if (!internalCats.Contains(parentKey))
                    {
                        internalCats.Add(parentKey);
                    }
                }
            }
            foreach (string internalKey in internalCats)
            {
                // A child may name a parent that is not stored; such keys are skipped.
                if (catDict.TryGetValue(internalKey, out StoreCategory internalCat))
                {
                    // Example: for one user with category 1 (no parent), 2 (parent 1) and 3
                    // (parent 2), keys "u:1" and "u:2" are internal and only category 3 is
                    // returned.
                    allCategories.Remove(internalCat);
                }
            }
            return allCategories;

        }

        //Return only the leaf categories
        public async Task<List<StoreCategory>> GetAllLeafStoreCategoriesAsync(string customerId, string eBayUserId)
        {
            List<StoreCategory> allCategories = await GetAllStoreCategoriesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false);
            Dictionary<string, StoreCategory> catDict = new Dictionary<string, StoreCategory>();
            // This overload uses a List, so each Contains is a linear scan, but it collects the
            // same keys as the HashSet in the other overload.
            List<string> internalCats = new List<string>();
            foreach (StoreCategory cat in allCategories)
            {
                string key = $"{cat.eBayUserId}:{cat.CategoryId}";
                catDict.TryAdd(key, cat);
                if (cat.ParentCategoryId != null)
                {
                    string parentKey = $"{cat.eBayUserId}:{cat.ParentCategoryId.Value}";
                    if (!internalCats.Contains(parentKey))
                    {
                        internalCats.Add(parentKey);
                    }
                }
            }
            foreach (StoreCategory cat in allCategories)
            {
                string currentCatKey = $"{cat.eBayUserId}:{cat.CategoryId}";
                // Only leaves get a path. Internal categories keep their names and are removed
                // below, so each walk reads the ancestors' unmodified names.
                if (!internalCats.Contains(currentCatKey))
                {
                    long? currentParentCatId = cat.ParentCategoryId;
                    // Walks up to the root, prefixing each ancestor, e.g. "Toys > Cars > Vintage".
                    // A parent missing from catDict ends the walk, and a parent cycle never ends.
                    while (currentParentCatId != null)
                    {
                        string parentKey = $"{cat.eBayUserId}:{currentParentCatId.Value}";
                        if (!catDict.TryGetValue(parentKey, out StoreCategory parentCat))
                        {
                            break;
                        }
                        // This changes Name on the fetched objects themselves, so the returned
                        // leaves carry the full path as their name.
                        cat.Name = parentCat.Name + " > " + cat.Name;
                        currentParentCatId = parentCat.ParentCategoryId;
                    }
                }
            }
            foreach (string internalKey in internalCats)
            {
                if (catDict.TryGetValue(internalKey, out StoreCategory internalCat))
                {
                    allCategories.Remove(internalCat);
                }
            }
            return allCategories;

        }

        public Task<List<StoreCategory>> GetAllStoreCategoriesForeBayUserId(string customerId, string eBayUserId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId }
            };
            return SearchAsync<StoreCategory>(MongoCollectionNames.StoreCategory, criteria);
        }

        public async Task<StoreCategory> GetStoreCategoryById(string customerId, string eBayUserId, long categoryId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId },
                { "CategoryId", categoryId }
            };
            List<StoreCategory> models = await SearchAsync<StoreCategory>(MongoCollectionNames.StoreCategory, criteria).ConfigureAwait(false);
            // Several records for one customer, user and category trigger deletion of all but the
            // last, one by one, so this read also writes. For example, three matches cause two
            // DeleteStoreCategory calls, and the third is returned.
            if (models.Count > 1)
            {
                while (models.Count > 1)
                {
                    await DeleteStoreCategory(customerId, models[0]).ConfigureAwait(false);
                    models.RemoveAt(0);
                }
            }
            return models.FirstOrDefault();
        }

        public async Task<bool> SaveStoreCategory(string customerId, StoreCategory model)
        {
            // This lookup may delete duplicate records before the save happens.
            var existing = await GetStoreCategoryById(customerId, model.eBayUserId, model.CategoryId).ConfigureAwait(false);
            if (existing != null)
            {
                // With the stored id copied over, SaveAsync receives the existing record's id
                // instead of the model's own.
                model.id = existing.id;
            }
            SetStandardFields(customerId, model);
            return await SaveAsync(MongoCollectionNames.StoreCategory, model).ConfigureAwait(false);
        }

        public Task<bool> DeleteStoreCategory(string customerId, StoreCategory model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<StoreCategory>(MongoCollectionNames.StoreCategory, model.id);
        }

        private static void SetStandardFields(string customerId, StoreCategory model)
        {
            model.CustomerId = customerId;
        }
    }
}

/*
 * Reads eBay category feature records for a site and works out feature settings that a category
 * inherits from its ancestors. Lookups go through the optional JSON cache first, where one entry
 * can hold all of a site's features and others hold single categories, condition lists or vehicle
 * types. The inheritance methods start at a category, load its feature, and when the wanted
 * setting is empty they climb through eBayCategory parents. A self-parented root is followed by
 * one final check of category "0", and the loop then stops. Duration and condition strings are
 * then parsed into keyed lists.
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
        /// The whole site list is cached under one key, and the by-id and id-list lookups also read
        /// that entry.
        /// </summary>
        public async Task<List<eBayCategoryFeature>> GetAlleBayCategoryFeatures(string siteId)
        {
            if (CachingService != null)
            {
                string cacheResults = await CachingService.GetStringAsync(siteId, AlleBayCategoryFeaturesForSiteCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<eBayCategoryFeature>>(cacheResults);
                }
            }

            string partitionKey = "0";

            string theCommand = @$"SELECT * FROM c WHERE " +
                $"c.{nameof(eBayCategoryFeature.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategoryFeature, siteId))}'";

            List<eBayCategoryFeature> models = await ExecuteSQLAsync<eBayCategoryFeature>(theCommand, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, null, false).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(siteId, AlleBayCategoryFeaturesForSiteCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }

        public async Task<List<string>> GetAlleBayCategoryIdsInCategoryFeatures(string siteId)
        {
            if (CachingService != null)
            {
                // Ids come from the cached full list when it is there; on a miss, the id-only
                // query result is not cached.
                string cacheResults = await CachingService.GetStringAsync(siteId, AlleBayCategoryFeaturesForSiteCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<eBayCategoryFeature>>(cacheResults).Select(x => x.CategoryId).ToList();
                }
            }

            string partitionKey = "0";

            string partitionKeyResource = MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategoryFeature, siteId);
            string theCommand = @$"SELECT VALUE c.{nameof(eBayCategoryFeature.CategoryId)} FROM c WHERE " +
                $"c.{nameof(eBayCategoryFeature.PartitionKey)} = '{EscapeForQuery(partitionKeyResource)}'";
            return await ExecuteSQLAsync<string>(theCommand, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKeyResource, false).ConfigureAwait(false);
        }

        public async Task<eBayCategoryFeature> GeteBayCategoryFeatureByIdAsync(string siteId, string categoryId)
        {
            if (CachingService != null)
            {
                string cacheResults = await CachingService.GetStringAsync(siteId, AlleBayCategoryFeaturesForSiteCacheKey).ConfigureAwait(false);

                // When the full site list is cached, the answer comes only from it, so a category
                // missing from that list returns null without a database query.
                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<eBayCategoryFeature>>(cacheResults).FirstOrDefault(x => x.CategoryId == categoryId);
                }

                cacheResults = await CachingService.GetStringAsync(siteId, categoryId, eBayCategoryFeatureForSiteAndCategoryCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<eBayCategoryFeature>(cacheResults);
                }
            }

            string partitionKey = "0";

            string theCommand = @$"SELECT * FROM c WHERE " +
                $"c.{nameof(eBayCategoryFeature.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategoryFeature, siteId))}' AND " +
                $"c.{nameof(eBayCategoryFeature.CategoryId)} = '{EscapeForQuery(categoryId)}'";
            List<eBayCategoryFeature> models = await ExecuteSQLAsync<eBayCategoryFeature>(theCommand, CollectionIds.CustomerData, null, null, false).ConfigureAwait(false);

            if (models != null && models.Count > 0)
            {
                // More than one feature for a site and category is reported to support as
                // corrupted data, and the first record is still used.
                if (models.Count > 1)
                {
                    await UtilsType.SendCorruptedDataInCollectionEmailToSupport(DocumentTypeEnum.eBayCategoryFeature, new List<string> { siteId, categoryId }, models.Count).ConfigureAwait(false);
                }

                if (CachingService != null)
                {
                    await CachingService.SetStringAsync(siteId, categoryId, eBayCategoryFeatureForSiteAndCategoryCacheKey, JsonSerializer.Serialize(models[0])).ConfigureAwait(false);
                }

                return models[0];
            }

            return null;
        }

        /// <summary>
        /// Climbs from the category toward the root until a feature has VariationsEnabled set. For
        /// example, with 300 unset and parent 200, and 200 unset and self-parented, the walk checks
        /// 300, then 200, then "0". A category with no feature record ends the walk with false.
        /// </summary>
        public async Task<bool> DoesCategorySupportsVariations(string siteId, string categoryId)
        {
            bool areVariationsEnabled = false;

            while (true)
            {
                eBayCategoryFeature categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                if (categoryFeature == null)
                {
                    break;
                }
                else if (categoryFeature.VariationsEnabled.HasValue)
                {
                    areVariationsEnabled = categoryFeature.VariationsEnabled.Value;
                    break;
                }

                // "0" is the last stop, so the walk ends after it has been checked.
                if (categoryId == "0")
                {
                    break;
                }

                eBayCategory category = await GeteBayCategoryByIdAsync(siteId, categoryId);
                if (category == null)
                {
                    break;
                }

                // A self-parented root would loop forever, so the walk jumps to "0" instead.
                if (categoryId != category.CategoryParentId)
                {
                    categoryId = category.CategoryParentId;
                }
                else
                {
                    categoryId = "0";
                }
            }

            return areVariationsEnabled;
        }

        /// <summary>
        /// Uses the same ancestor walk; the first feature whose ItemCompatibilityEnabled is
        /// "ByApplication" supplies CompatibleVehicleType. Otherwise the result is an empty string.
        /// </summary>
        public async Task<string> GetCompatibleVehicleTypeAsync(string siteId, string categoryId)
        {
            string compatibleVehicleType = string.Empty;

            while (true)
            {
                eBayCategoryFeature categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                if (categoryFeature == null)
                {
                    break;
                }
                else if (!string.IsNullOrWhiteSpace(categoryFeature.ItemCompatibilityEnabled) && categoryFeature.ItemCompatibilityEnabled == "ByApplication")
                {
                    compatibleVehicleType = categoryFeature.CompatibleVehicleType;
                    break;
                }

                if (categoryId == "0")
                {
                    break;
                }

                eBayCategory category = await GeteBayCategoryByIdAsync(siteId, categoryId);
                if (category == null)
                {
                    break;
                }

                if (categoryId != category.CategoryParentId)
                {
                    categoryId = category.CategoryParentId;
                }
                else
                {
                    categoryId = "0";
                }
            }

            return compatibleVehicleType;
        }

        /// <summary>
        /// The ancestor walk finds the first non-blank ListingDuration, which is then parsed into
        /// durations keyed by listing type; when none is found the map is empty.
        /// </summary>
        public async Task<Dictionary<string, List<string>>> GetDurationValuesAsync(string siteId, string categoryId)
        {
            string listingDuration = string.Empty;

            Dictionary<string, List<string>> mapOfDurationsByListingType = new Dictionary<string, List<string>>();

            while (true)
            {
                eBayCategoryFeature categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                if (categoryFeature == null)
                {
                    break;
                }
                else if (!string.IsNullOrWhiteSpace(categoryFeature.ListingDuration))
                {
                    listingDuration = categoryFeature.ListingDuration;
                    break;
                }

                if (categoryId == "0")
                {
                    break;
                }

                eBayCategory category = await GeteBayCategoryByIdAsync(siteId, categoryId);
                if (category == null)
                {
                    break;
                }

                if (categoryId != category.CategoryParentId)
                {
                    categoryId = category.CategoryParentId;
                }
                else
                {
                    categoryId = "0";
                }
            }

            if (!string.IsNullOrWhiteSpace(listingDuration))
            {
                // The char array splits on each '|', and RemoveEmptyEntries drops the empty piece
                // between the two pipes, so "a||b" gives ["a","b"].
                string[] theListingDurationSets = listingDuration.Split(@"||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string singleSet in theListingDurationSets)
                {
                    // Each set needs two comma parts, each "key=value", and only the value after
                    // '=' is used. For example "k=A,s=7" gives listing type "A" and duration set
                    // "7".
                    string[] parts = singleSet.Split(',', StringSplitOptions.RemoveEmptyEntries);

                    string firstPart = parts[0];
                    string secondPart = parts[1];

                    string[] firstPartParts = firstPart.Split('=', StringSplitOptions.RemoveEmptyEntries);

                    string listingType = firstPartParts[1];
                    string durationSetId = secondPart.Split('=', StringSplitOptions.RemoveEmptyEntries)[1];

                    List<eBayListingDuration> alleBayListingDurations = await GetAlleBayListingDurationsByDurationSetIdAsync(siteId, durationSetId);

                    List<string> durations = new List<string>();
                    foreach (eBayListingDuration duration in alleBayListingDurations)
                    {
                        durations.Add(duration.Duration);
                    }

                    // Dictionary.Add throws ArgumentException if a listing type appears in two
                    // sets.
                    mapOfDurationsByListingType.Add(listingType, durations);
                }
            }

            return mapOfDurationsByListingType;
        }

        /// <summary>
        /// Condition values are cached per site and category id. The walk reassigns categoryId, so
        /// the cache entry is written under the category where the walk stopped.
        /// </summary>
        public async Task<List<NameAndValue>> GetConditionValuesAsync(string siteId, string categoryId)
        {
            if (CachingService != null)
            {
                string cacheResults = await CachingService.GetStringAsync(siteId, categoryId, availableConditionDescriptorsCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<NameAndValue>>(cacheResults);
                }
            }

            List<NameAndValue> conditionValues = new List<NameAndValue>();

            string conditionValuesAsStr = string.Empty;

            while (true)
            {
                eBayCategoryFeature categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                // Unlike the other walks, a missing feature does not stop the climb; the walk goes
                // on to the parent.
                if (categoryFeature != null && !string.IsNullOrWhiteSpace(categoryFeature.ConditionValues))
                {
                    conditionValuesAsStr = categoryFeature.ConditionValues;
                    break;
                }

                if (categoryId == "0")
                {
                    break;
                }

                eBayCategory category = await GeteBayCategoryByIdAsync(siteId, categoryId);

                if (category == null)
                {
                    break;
                }

                if (categoryId != category.CategoryParentId)
                {
                    categoryId = category.CategoryParentId;
                }
                else
                {
                    categoryId = "0";
                }
            }

            string splitBase = @"IDsAndNames=";
            if (!string.IsNullOrWhiteSpace(conditionValuesAsStr))
            {
                // Only the text after "IDsAndNames=" is parsed; without that marker the result is
                // an empty list.
                int indexOfIDsAndNames = conditionValuesAsStr.IndexOf(splitBase);

                if (indexOfIDsAndNames != -1)
                {
                    conditionValuesAsStr = conditionValuesAsStr.Substring(indexOfIDsAndNames + splitBase.Length, conditionValuesAsStr.Length - indexOfIDsAndNames - splitBase.Length);

                    // Entries are separated by ";|;" and each is "value,name". For example
                    // "10,A;|;20,B" yields Name "A" Value "10" and Name "B" Value "20".
                    string[] parts = conditionValuesAsStr.Split(";|;", StringSplitOptions.RemoveEmptyEntries);

                    foreach (string part in parts)
                    {
                        string[] splitParts = part.Split(',', StringSplitOptions.RemoveEmptyEntries);

                        conditionValues.Add(new NameAndValue
                        {
                            Name = splitParts[1],
                            Value = splitParts[0]
                        });
                    }
                }
            }

            // An empty result is cached too, so a category without conditions is not walked again
            // while the entry remains.
            if (CachingService != null)
            {
                await CachingService.SetStringAsync(siteId, categoryId, availableConditionDescriptorsCacheKey, JsonSerializer.Serialize(conditionValues)).ConfigureAwait(false);
            }

            return conditionValues;
        }

        public async Task<List<string>> GetAllCompatibleVehicleTypesAsync(string siteId)
        {
            if (CachingService != null)
            {
                string cacheResults = await CachingService.GetStringAsync(siteId, availableCompatibleVehicleTypesForSiteCacheKey).ConfigureAwait(false);

                if (cacheResults != null)
                {
                    return JsonSerializer.Deserialize<List<string>>(cacheResults);
                }
            }

            string partitionKey = "0";

            // Skips features whose vehicle type is null or the '-1' marker.
            string theCommand = @$"SELECT value c.{nameof(eBayCategoryFeature.CompatibleVehicleType)} FROM c " +
                $"WHERE c.{nameof(eBayCategoryFeature.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategoryFeature, siteId))}' AND " +
                $"NOT (ISNULL(c.{nameof(eBayCategoryFeature.CompatibleVehicleType)}) OR c.{nameof(eBayCategoryFeature.CompatibleVehicleType)} = '-1')";
            List<string> models = await ExecuteSQLAsync<string>(theCommand, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }, null, false).ConfigureAwait(false);

            // The HashSet removes duplicate vehicle types; the list built from it has no
            // guaranteed order.
            HashSet<string> uniqueSet = new HashSet<string>();
            foreach (string model in models)
            {
                uniqueSet.Add(model);
            }

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(siteId, availableCompatibleVehicleTypesForSiteCacheKey, JsonSerializer.Serialize(uniqueSet.ToList())).ConfigureAwait(false);
            }

            return new List<string>(uniqueSet);
        }

        public async Task<List<string>> GetCategoryIdsForCompatibleVehicleTypeAsync(string siteId, string compatibleVehicleType)
        {
            string partitionKey = "0";

            // Returns the ids of categories whose feature has the given vehicle type, with no
            // cache involved.
            string theCommand = @$"SELECT VALUE c.{nameof(eBayCategoryFeature.CategoryId)} FROM c WHERE " +
                $"c.{nameof(eBayCategoryFeature.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(partitionKey, DocumentTypeEnum.eBayCategoryFeature, siteId))}' AND " +
                $"c.{nameof(eBayCategoryFeature.CompatibleVehicleType)} = '{EscapeForQuery(compatibleVehicleType)}'";

            return await ExecuteSQLAsync<string>(theCommand, CollectionIds.CustomerData, null, null, false).ConfigureAwait(false);
        }
    }
}

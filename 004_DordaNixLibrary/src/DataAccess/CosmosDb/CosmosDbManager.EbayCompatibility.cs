using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{

    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        #region eBayCategoryFeature

        public async Task<bool> DoesCategorySupportsBestOffer(string siteId, string categoryId)
        {
            bool isEnabled = false;
            while (true)
            {
                var features = await this.GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                if (features != null)
                {
                    if (features.BestOfferEnabled != null)
                    {
                        isEnabled = features.BestOfferEnabled.Value;
                        break;
                    }
                }

                if (categoryId == "0")
                {
                    break;
                }

                var category = await this.GeteBayCategoryByIdAsync(siteId, categoryId);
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

            return isEnabled;
        }
        
        public async Task<bool> DoesCategorySupportsBestOfferAutoAccept(string siteId, string categoryId)
        {
            bool isEnabled = false;
            while (true)
            {
                var features = await this.GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                if (features != null)
                {
                    if (features.BestOfferAutoAcceptEnabled != null)
                    {
                        isEnabled = features.BestOfferAutoAcceptEnabled.Value;
                        break;
                    }
                }

                if (categoryId == "0")
                {
                    break;
                }

                var category = await this.GeteBayCategoryByIdAsync(siteId, categoryId);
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

            return isEnabled;
        }

        public async Task<bool> DoesCategorySupportsBestOfferAutoDecline(string siteId, string categoryId)
        {
            bool isEnabled = false;
            while (true)
            {
                var features = await this.GeteBayCategoryFeatureByIdAsync(siteId, categoryId);
                if (features != null)
                {
                    if (features.BestOfferAutoDeclineEnabled != null)
                    {
                        isEnabled = features.BestOfferAutoDeclineEnabled.Value;
                        break;
                    }
                }

                if (categoryId == "0")
                {
                    break;
                }

                var category = await this.GeteBayCategoryByIdAsync(siteId, categoryId);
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

            return isEnabled;
        }

        public Task<bool> SaveeBayCategoryFeature(eBayCategoryFeature model)
        {
            this.PurgeAllCategoryFeatureCaches(model);
            SetStandardFields(model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteeBayCategoryFeature(eBayCategoryFeature model)
        {
            this.PurgeAllCategoryFeatureCaches(model);
            SetStandardFields(model);
            return this.DeleteAsync(model);
        }

        private void SetStandardFields(eBayCategoryFeature model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayCategoryFeature.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayCategoryFeature, model.SiteId);
            model.id = model.Type + "_" + model.CategoryId;
        }

        private void PurgeAllCategoryFeatureCaches(eBayCategoryFeature model)
        {
            this.CachingService?.Remove(model.SiteId, model.CategoryId, availableConditionDescriptorsCacheKey);
            this.CachingService?.Remove(model.SiteId, AlleBayCategoryFeaturesForSiteCacheKey);
            this.CachingService?.Remove(model.SiteId, model.CategoryId, eBayCategoryFeatureForSiteAndCategoryCacheKey);
            this.CachingService?.Remove(model.SiteId, availableCompatibleVehicleTypesForSiteCacheKey);
        }
        #endregion eBayCategoryFeature

        #region eBayCategoryMapping

        public Task<List<eBayCategoryMapping>> GetAlleBayCategoryMappings(string siteId)
        {
            var customerId = "0";
            var query =
                $"SELECT * FROM c WHERE c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayCategoryMapping, siteId))}'";
            return ExecuteSQLAsync<eBayCategoryMapping>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            });

        }
        
        public async Task<eBayCategoryMapping> GeteBayCategoryMappingByIdAsync(string siteId, string oldCategoryId)
        {
            var customerId = "0";
            var query =
                $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayCategoryMapping, siteId))}' AND " +
                $"c.OldCategoryId = '{EscapeCompatibilitySqlValue(oldCategoryId)}'";
            var result = await ExecuteSQLAsync<eBayCategoryMapping>(query, CollectionIds.CustomerData);
            if (result != null && result.Count > 0)
            {
                return result[0];
            }

            return null;
        }
        public Task<bool> SaveeBayCategoryMapping(eBayCategoryMapping model)
        {
            SetStandardFields(model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteeBayCategoryMapping(eBayCategoryMapping model)
        {
            SetStandardFields(model);
            return this.DeleteAsync(model);
        }

        private void SetStandardFields(eBayCategoryMapping model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayCategoryMapping.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayCategoryMapping, model.SiteId);
            model.id = model.Type + "_" + model.OldCategoryId;
        }

        #endregion eBayCategoryMapping
        
        #region eBayCompatibilitySearchDataVersion
        public async Task<eBayCompatibilitySearchDataVersion> GeteBayCompatibilitySearchDataVersionByIdAsync(string siteId, string compatibleVehicleType)
        {
            var customerId = "0";
            var query =
                $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayCompatibilitySearchDataVersion, siteId))}' AND " +
                $"c.CompatibleVehicleType = '{EscapeCompatibilitySqlValue(compatibleVehicleType)}'";
            var result = await ExecuteSQLAsync<eBayCompatibilitySearchDataVersion>(query, CollectionIds.CustomerData);
            if (result != null && result.Count > 0)
            {
                return result[0];
            }

            return null;
        }

        public Task<bool> SaveeBayCompatibilitySearchDataVersionAsync(eBayCompatibilitySearchDataVersion model)
        {
            SetStandardFields(model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteeBayCompatibilitySearchDataVersionAsync(eBayCompatibilitySearchDataVersion model)
        {
            SetStandardFields(model);
            return this.DeleteAsync(model);
        }

        private void SetStandardFields(eBayCompatibilitySearchDataVersion model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayCompatibilitySearchDataVersion.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayCompatibilitySearchDataVersion, model.SiteId);
            model.id = model.Type + "_" + model.CompatibleVehicleType;
        }
        #endregion eBayCompatibilitySearchDataVersion
        
        #region eBayCompatibilitySearchName
        public async Task<List<eBayCompatibilitySearchName>> GeteBayCompatibilitySearchNamesByVehicleTypeAsync(string siteId, string compatibleVehicleType)
        {
            var customerId = "0";
            var query =
                $"SELECT * FROM c WHERE c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayCompatibilitySearchName, siteId))}' AND c.CompatibleVehicleType = '{EscapeCompatibilitySqlValue(compatibleVehicleType)}' order by c.DisplaySequence";
            var result = await ExecuteSQLAsync<eBayCompatibilitySearchName>(query, CollectionIds.CustomerData);

            return ReorderSearchNames(result, compatibleVehicleType).ToList();
        }

        private static eBayCompatibilitySearchName[] ReorderSearchNames(List<eBayCompatibilitySearchName> searchNames, string compatibleVehicleType)
        {
            var returnValue = searchNames.ToArray();
            if (compatibleVehicleType == "US_CARS_AND_TRUCKS")
            {
                foreach (var item in searchNames)
                {
                    if (item.DisplaySequence == 1)
                    { 
                        returnValue[2] = item;
                    }
                    else if (item.DisplaySequence == 2)
                    { 
                        returnValue[0] = item;
                    }
                    else if (item.DisplaySequence == 3)
                    { 
                        returnValue[1] = item;
                    }
                }
            }

            return returnValue;
        }

        public Task<bool> SaveeBayCompatibilitySearchNameAsync(eBayCompatibilitySearchName model)
        {
            SetStandardFields(model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteeBayCompatibilitySearchNameAsync(eBayCompatibilitySearchName model)
        {
            SetStandardFields(model);
            return this.DeleteAsync(model);
        }

        private void SetStandardFields(eBayCompatibilitySearchName model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayCompatibilitySearchName.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayCompatibilitySearchName, model.SiteId);
            model.id = $"{model.Type}_{model.CompatibleVehicleType}_{model.Name}";
        }
        #endregion eBayCompatibilitySearchName
        
        #region eBayCompatibilitySearchValue
        public async Task<eBayCompatibilitySearchValue> GeteBayCompatibilitySearchValueByPropertyValues(string siteId, string propertyValues)
        {
            var customerId = "0";
            var query =
                $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayCompatibilitySearchValue, siteId))}' AND " +
                $"c.PropertyValues = '{EscapeCompatibilitySqlValue(propertyValues)}'";
            var result = await ExecuteSQLAsync<eBayCompatibilitySearchValue>(query, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            if (result != null && result.Count > 0)
            {
                return result[0];
            }

            return null;
        }
        public Task<List<eBayCompatibilitySearchValue>> GetAlleBayCompatibilitySearchValueByVehicleType(string siteId, string compatibleVehicleType)
        {
            var customerId = "0";
            var query =
                $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayCompatibilitySearchValue, siteId))}' AND " +
                $"c.CompatibleVehicleType = '{EscapeCompatibilitySqlValue(compatibleVehicleType)}'";
            return ExecuteSQLAsync<eBayCompatibilitySearchValue>(query, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
        }

        private string GetPropertyValuesBaseSQL(string siteId, string compatibleVehicleType, int pvIndex)
        {
            return
                $"SELECT DISTINCT VALUE c.PropertyValue{pvIndex} FROM c WHERE " +
                $"c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId: "0", DocumentTypeEnum.eBayCompatibilitySearchValue, siteId))}' AND " +
                $"c.CompatibleVehicleType = '{EscapeCompatibilitySqlValue(compatibleVehicleType)}'";
        }

        private static string AddInputToPropertyValuesBaseSQL(string[] propertyValues, int forDisplaySequence, string compatibleVehicleType)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(forDisplaySequence, compatibleVehicleType);
            if (propertyValues != null && propertyValues.Length > 0)
            {
                var sb = new StringBuilder();
                sb.Append(" AND ");
                var firstTime = true;
                sb.Append('(');
                foreach (var item in propertyValues)
                {
                    if (firstTime)
                    {
                        firstTime = false;
                    }
                    else
                    {
                        sb.Append(" OR ");
                    }

                    sb.Append($"c.PropertyValue{pvIndex} = '{EscapeCompatibilitySqlValue(item)}'");
                }

                sb.Append(')');

                return sb.ToString();
            }

            return string.Empty;
        }

        private static string EscapeCompatibilitySqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public async Task<string[]> GetAllPropertyValues1ForVehicleType(string siteId, string compatibleVehicleType)
        {
            var query =
                $"SELECT * FROM c WHERE " +
                $"c.PartitionKey = '{MakePartitionKey(customerId: "0", DocumentTypeEnum.FirstPropertyValue)}' AND " +
                $"c.CompatibleVehicleType = '{EscapeCompatibilitySqlValue(compatibleVehicleType)}'";
            var results = await ExecuteSQLAsync<FirstPropertyValue>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            if (results.Count > 0)
            {
                var values = results[0].PropertyValues.ToArray();
                Array.Sort(values);
                return values;
            }

            return Array.Empty<string>();
        }

        public async Task<string[]> GetAllPropertyValues2ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(2, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues3ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(3, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues4ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(4, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues5ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(5, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues6ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4, string[] propertyValues5)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(6, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues5, 5, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues7ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4, string[] propertyValues5, string[] propertyValues6)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(7, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues5, 5, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues6, 6, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues8ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(8, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues5, 5, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues6, 6, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues7, 7, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues9ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7, string[] propertyValues8)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(9, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues5, 5, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues6, 6, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues7, 7, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues8, 8, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);
        }

        public async Task<string[]> GetAllPropertyValues10ForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7, string[] propertyValues8, string[] propertyValues9)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(10, compatibleVehicleType);
            var query = GetPropertyValuesBaseSQL(siteId, compatibleVehicleType, pvIndex);
            query += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues5, 5, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues6, 6, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues7, 7, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues8, 8, compatibleVehicleType);
            query += AddInputToPropertyValuesBaseSQL(propertyValues9, 9, compatibleVehicleType);
            query += $" ORDER BY c.PropertyValue{pvIndex}";
            var results = await ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);
            return ExtractUniqueValuesAndSortThem(results);

        }

        private static string[] ExtractUniqueValuesAndSortThem(List<string> values)
        {
            return values.ToArray();
        }

        public Task<bool> SaveeBayCompatibilitySearchValueAsync(eBayCompatibilitySearchValue model)
        {
            SetStandardFields(model);
            return SaveAsync(model);
        }

        public Task<bool> DeleteeBayCompatibilitySearchValue(eBayCompatibilitySearchValue model)
        {
            SetStandardFields(model);
            return this.DeleteAsync(model);
        }

        private void SetStandardFields(eBayCompatibilitySearchValue model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayCompatibilitySearchValue.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayCompatibilitySearchValue, model.SiteId);
            if (model.CompatibilitySearchValueId == 0)
            {
                model.CompatibilitySearchValueId = GetNextId(model.CustomerId, DocumentTypeEnum.eBayCompatibilitySearchValue);
            }

            model.id = $"{model.Type}_{model.CompatibilitySearchValueId}";
        }
        private string GetCompatibilityBaseSQL(string siteId, string compatibleVehicleType)
        {
            return
                $"SELECT * FROM c WHERE c.PartitionKey = '{EscapeCompatibilitySqlValue(MakePartitionKey(customerId: "0", DocumentTypeEnum.eBayCompatibilitySearchValue, siteId))}' AND c.CompatibleVehicleType = '{EscapeCompatibilitySqlValue(compatibleVehicleType)}'";
        }
        #endregion eBayCompatibilitySearchValue
    }
}

/*
 * Queries eBay vehicle compatibility search values and maintains, per vehicle type, a list of
 * first property values. The search read fixes the partition for customer "0", the search-value
 * type and the site, filters on CompatibleVehicleType, then appends one fragment for each of ten
 * property value arrays. The rebuild method collects the distinct values of the property shown
 * first in the UI across the search values of that vehicle type. It sorts them and saves them into
 * the FirstPropertyValue document, which the lookup method reads back and which is created when
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public async Task<List<eBayCompatibilitySearchValue>> GetAllCompatibilitiesForVehicleType(string siteId, string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2,
            string[] propertyValues3, string[] propertyValues4, string[] propertyValues5,
            string[] propertyValues6, string[] propertyValues7, string[] propertyValues8,
            string[] propertyValues9, string[] propertyValues10)
        {
            string baseSQL = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey("0", DocumentTypeEnum.eBayCompatibilitySearchValue, siteId))}' AND c.{nameof(eBayCompatibilitySearchValue.CompatibleVehicleType)} = '{EscapeQueryValue(compatibleVehicleType)}'";

            // Each array goes to AddInputToPropertyValuesBaseSQL with its position, 1 to 10, and
            // the vehicle type. The returned string is appended to the WHERE clause in that order.
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues1, 1, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues2, 2, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues3, 3, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues4, 4, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues5, 5, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues6, 6, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues7, 7, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues8, 8, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues9, 9, compatibleVehicleType);
            baseSQL += AddInputToPropertyValuesBaseSQL(propertyValues10, 10, compatibleVehicleType);

            // MaxItemsToFetch is set to -1 for this read and the other two reads in this file.
            return await ExecuteSQLAsync<eBayCompatibilitySearchValue>(baseSQL, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }).ConfigureAwait(false);

        }

        public async Task<FirstPropertyValue> GetFirstPropertyValueForVehicleType(string compatibleVehicleType)
        {
            string sql = $"SELECT * FROM c WHERE " +
                            $"c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey("0", DocumentTypeEnum.FirstPropertyValue))}' AND " +
                            $"c.{nameof(FirstPropertyValue.CompatibleVehicleType)} = '{EscapeQueryValue(compatibleVehicleType)}'";

            // The FirstPropertyValue partition is built without a site id, so the lookup depends
            // only on the vehicle type.
            List<FirstPropertyValue> existingValue = await ExecuteSQLAsync<FirstPropertyValue>(sql, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }).ConfigureAwait(false);
            if (existingValue.Count > 0)
            {
                return existingValue[0];
            }
            return null;
        }

        public async Task<bool> RebuildFirstPropertyValues(string siteId, string compatibleVehicleType)
        {
            // Maps display position 1 to the PropertyValue field number for this vehicle type; if
            // it returns 3, the query reads c.PropertyValue3.
            int propertyValueIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(1, compatibleVehicleType);
            // The query filters only on Type and CompatibleVehicleType, with no partition key, so
            // values from every partition are combined. DISTINCT VALUE yields plain strings, hence
            // ExecuteSQLAsync<string>.
            string sql = $"SELECT distinct value c.PropertyValue{propertyValueIndex} FROM c where c.Type = '{DocumentTypeEnum.eBayCompatibilitySearchValue}' and c.CompatibleVehicleType = '{EscapeQueryValue(compatibleVehicleType)}' order by c.PropertyValue{propertyValueIndex}";
            List<string> propertyValues = await ExecuteSQLAsync<string>(sql, CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = -1 }).ConfigureAwait(false);

            var sortedValues = propertyValues.ToArray();
            // Array.Sort with no comparer orders the strings by the current culture's comparison.
            Array.Sort(sortedValues);

            FirstPropertyValue firstPropertyValue = await GetFirstPropertyValueForVehicleType(compatibleVehicleType).ConfigureAwait(false);
            // A missing record is created with its id equal to the vehicle type.
            if (firstPropertyValue == null)
            {
                firstPropertyValue = new FirstPropertyValue() { CompatibleVehicleType = compatibleVehicleType, id = compatibleVehicleType };
            }
            // The new set replaces any earlier values entirely rather than merging with them.
            firstPropertyValue.PropertyValues = new HashSet<string>(sortedValues);

            return await SaveAsync<FirstPropertyValue>(firstPropertyValue).ConfigureAwait(false);
        }

    }
}

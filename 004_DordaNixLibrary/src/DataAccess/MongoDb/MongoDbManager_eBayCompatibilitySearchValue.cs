/*
 * Queries and maintains compatibility search values, each record having ten property fields,
 * PropertyValue1 to PropertyValue10, for a site and vehicle type. The level readers work as a
 * cascade. Level 1 lists every distinct value for the vehicle type, and level N lists the distinct
 * values of its own field among records whose lower-level fields are in the arrays chosen so far.
 * CreatePropertyValuesFilter builds those constraints and maps each display level to a field
 * number through UtilsType.GetPropertyValueIndexFromUIDisplaySequence, so the field a level reads
 * depends on the vehicle type. Saves find an existing record by its PropertyValues key and assign
 * a numeric id the first time a record is saved.
 */
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    /// <summary>
    /// Interface  for MongoDB operations
    /// </summary>
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Get data value and dependent values, so we may insert and update after the service has been used at ebay.
        /// </summary>
        public async Task<eBayCompatibilitySearchValue?> GeteBayCompatibilitySearchValueByPropertyValues(string siteId,
            string propertyValues)
        {
            // Matches on the site and the combined PropertyValues string. When several records
            // match, only the first one returned is used, and null comes back when there is no
            // match.
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "PropertyValues", propertyValues }
            };
            var results = await SearchAsync<eBayCompatibilitySearchValue>(
                MongoCollectionNames.eBayCompatibilitySearchValue, dictionary)
                .ConfigureAwait(false);
            if (results != null && results.Count > 0)
            {
                return results[0];
            }
            return null;
        }
        public Task<List<eBayCompatibilitySearchValue>?> GetAlleBayCompatibilitySearchValueByVehicleType(string siteId,
            string compatibleVehicleType)
        {
            // No level constraints are applied here: whatever SearchAsync returns for the site and
            // vehicle type is passed through, with no ordering added by this method.
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "CompatibleVehicleType", compatibleVehicleType }
            };
            return SearchAsync<eBayCompatibilitySearchValue>(
                MongoCollectionNames.eBayCompatibilitySearchValue, dictionary);
        }

        public async Task<string[]> GetAllPropertyValues1ForVehicleType(string siteId,
            string compatibleVehicleType)
        {
            // Display level 1 is mapped to a field number for this vehicle type, so level 1 may
            // read any of PropertyValue1 to PropertyValue10. An index outside 1 to 10 matches no
            // case below and yields an empty array.
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(1, compatibleVehicleType);
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "CompatibleVehicleType", compatibleVehicleType }
            };
            // Level 1 has no earlier selections, so the query uses only site and vehicle type and
            // reads every record of that type.
            var items = await SearchAsync<eBayCompatibilitySearchValue>(
                MongoCollectionNames.eBayCompatibilitySearchValue, dictionary)
                .ConfigureAwait(false);
            // The HashSet drops duplicates, and each case below skips null, empty and
            // whitespace-only values.
            var values = new HashSet<string>();
            foreach (var item in items)
            {
                switch (pvIndex)
                {
                    case 1:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue1))
                        {
                            values.Add(item.PropertyValue1);
                        }
                        break;
                    case 2:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue2))
                        {
                            values.Add(item.PropertyValue2);
                        }
                        break;
                    case 3:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue3))
                        {
                            values.Add(item.PropertyValue3);
                        }
                        break;
                    case 4:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue4))
                        {
                            values.Add(item.PropertyValue4);
                        }
                        break;
                    case 5:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue5))
                        {
                            values.Add(item.PropertyValue5);
                        }
                        break;
                    case 6:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue6))
                        {
                            values.Add(item.PropertyValue6);
                        }
                        break;
                    case 7:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue7))
                        {
                            values.Add(item.PropertyValue7);
                        }
                        break;
                    case 8:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue8))
                        {
                            values.Add(item.PropertyValue8);
                        }
                        break;
                    case 9:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue9))
                        {
                            values.Add(item.PropertyValue9);
                        }
                        break;
                    case 10:
                        if (!string.IsNullOrWhiteSpace(item.PropertyValue10))
                        {
                            values.Add(item.PropertyValue10);
                        }
                        break;
                }
            }
            // The set is copied into an array and sorted with the default string comparer. This
            // differs from the OrdinalIgnoreCase sort used for levels 2 to 10.
            var arr = new string[values.Count];
            var idx = 0;
            foreach (var value in values)
            {
                arr[idx] = value;
                idx += 1;
            }
            Array.Sort(arr);
            return arr;
        }
        /// <summary>
        /// Each GetAllPropertyValuesNForVehicleType wrapper passes level N together with the
        /// selections for levels 1 to N-1. For example, level 3 returns the distinct level 3 values
        /// among records whose level 1 value is in propertyValues1 and whose level 2 value is in
        /// propertyValues2.
        /// </summary>
        public Task<string[]> GetAllPropertyValues2ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1)
        {
            return GetAllUniquePropertyValuesForVehicleType(2, siteId, compatibleVehicleType, propertyValues1);
        }
        public Task<string[]> GetAllPropertyValues3ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2)
        {
            return GetAllUniquePropertyValuesForVehicleType(3, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2);
        }
        public Task<string[]> GetAllPropertyValues4ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3)
        {
            return GetAllUniquePropertyValuesForVehicleType(4, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3);
        }
        public Task<string[]> GetAllPropertyValues5ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4)
        {
            return GetAllUniquePropertyValuesForVehicleType(5, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4);
        }
        public Task<string[]> GetAllPropertyValues6ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3,
            string[] propertyValues4, string[] propertyValues5)
        {
            return GetAllUniquePropertyValuesForVehicleType(6, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5);
        }
        public Task<string[]> GetAllPropertyValues7ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3,
            string[] propertyValues4, string[] propertyValues5, string[] propertyValues6)
        {
            return GetAllUniquePropertyValuesForVehicleType(7, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5, propertyValues6);
        }
        public Task<string[]> GetAllPropertyValues8ForVehicleType(string siteId,
           string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3,
           string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7)
        {
            return GetAllUniquePropertyValuesForVehicleType(8, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5, propertyValues6,
                propertyValues7);
        }
        public Task<string[]> GetAllPropertyValues9ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3,
            string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7,
            string[] propertyValues8)
        {
            return GetAllUniquePropertyValuesForVehicleType(9, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5, propertyValues6,
                propertyValues7, propertyValues8);
        }
        public Task<string[]> GetAllPropertyValues10ForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3,
            string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7,
            string[] propertyValues8, string[] propertyValues9)
        {
            return GetAllUniquePropertyValuesForVehicleType(10, siteId, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5, propertyValues6,
                propertyValues7, propertyValues8, propertyValues9);
        }
        public Task<List<eBayCompatibilitySearchValue>> GetAllCompatibilitiesForVehicleType(string siteId,
            string compatibleVehicleType, string[] propertyValues1,
            string[] propertyValues2, string[] propertyValues3,
            string[] propertyValues4, string[] propertyValues5,
            string[] propertyValues6, string[] propertyValues7,
            string[] propertyValues8, string[] propertyValues9,
            string[] propertyValues10)
        {
            // Returns full records rather than one field. The site and vehicle type filter is
            // ANDed with an In filter for every level whose array is given.
            var filterDefn = CreateFilterDefinition<eBayCompatibilitySearchValue>(
                new Dictionary<string, object>
                {
                    {"SiteId", siteId},
                    {"CompatibleVehicleType", compatibleVehicleType}
                });

            // 11 makes the filter apply every level from 1 to 10 as passed in.
            var displaySeqno = 11;

            // A null array at any level ends the level filters there, so arrays after it are
            // ignored. An empty array instead adds an In filter that matches no record.
            filterDefn &= CreatePropertyValuesFilter(displaySeqno, compatibleVehicleType, propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5, propertyValues6, propertyValues7, propertyValues8, propertyValues9, propertyValues10);

            return SearchAsync(
                MongoCollectionNames.eBayCompatibilitySearchValue, filterDefn);
        }
        public async Task<string[]> GetAllUniquePropertyValuesForVehicleType(
            int displaySeqno,
            string siteId,
            string compatibleVehicleType, string[]? propertyValues1 = null,
            string[]? propertyValues2 = null, string[]? propertyValues3 = null,
            string[]? propertyValues4 = null, string[]? propertyValues5 = null,
            string[]? propertyValues6 = null, string[]? propertyValues7 = null,
            string[]? propertyValues8 = null, string[]? propertyValues9 = null,
            string[]? propertyValues10 = null)
        {
            // displaySeqno is both the level whose values are returned and the bound for the
            // filter, since only levels below it are constrained. A caller passing level 1
            // therefore gets the distinct values with no level constraint.
            var filterDefn = CreateFilterDefinition<eBayCompatibilitySearchValue>(
                new Dictionary<string, object>
                {
                    {"SiteId", siteId},
                    {"CompatibleVehicleType", compatibleVehicleType}
                });

            // Passing compatibleVehicleType lets each constrained level map to its own field for
            // this vehicle type.
            filterDefn &= CreatePropertyValuesFilter(displaySeqno, compatibleVehicleType,
                propertyValues1, propertyValues2, propertyValues3, propertyValues4, propertyValues5,
                propertyValues6, propertyValues7, propertyValues8, propertyValues9, propertyValues10);

            // This is the SearchAsync overload that takes the built FilterDefinition rather than a
            // field dictionary, so the In constraints are part of the query.
            var items = await SearchAsync(
                MongoCollectionNames.eBayCompatibilitySearchValue, filterDefn).ConfigureAwait(false);
            // Values are kept as stored, including empty ones, and sorted ordinally while ignoring
            // case.
            var values = GetValuesForProperty(compatibleVehicleType, displaySeqno, items).ToArray();
            Array.Sort(values, StringComparer.OrdinalIgnoreCase);
            return values;
        }

        /// <summary>
        /// Maps the display level to its field number once, then reads that field from each record
        /// in query order and keeps the first occurrence of each value. A level that maps outside 1
        /// to 10 gives an empty list.
        /// </summary>
        private static List<string> GetValuesForProperty(string compatibleVehicleType, int displaySeqno,
            List<eBayCompatibilitySearchValue> items)
        {
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(displaySeqno, compatibleVehicleType);

            var values = new List<string>();
            foreach (var item in items)
            {
                if (pvIndex == 1)
                {
                    AddIfNotInList(values, item.PropertyValue1);
                }
                else if (pvIndex == 2)
                {
                    AddIfNotInList(values, item.PropertyValue2);
                }
                else if (pvIndex == 3)
                {
                    AddIfNotInList(values, item.PropertyValue3);
                }
                else if (pvIndex == 4)
                {
                    AddIfNotInList(values, item.PropertyValue4);
                }
                else if (pvIndex == 5)
                {
                    AddIfNotInList(values, item.PropertyValue5);
                }
                else if (pvIndex == 6)
                {
                    AddIfNotInList(values, item.PropertyValue6);
                }
                else if (pvIndex == 7)
                {
                    AddIfNotInList(values, item.PropertyValue7);
                }
                else if (pvIndex == 8)
                {
                    AddIfNotInList(values, item.PropertyValue8);
                }
                else if (pvIndex == 9)
                {
                    AddIfNotInList(values, item.PropertyValue9);
                }
                else if (pvIndex == 10)
                {
                    AddIfNotInList(values, item.PropertyValue10);
                }
            }
            return values;
        }

        private static void AddIfNotInList(List<string> values, string value)
        {
            // List.Contains makes each add a linear scan and compares case-sensitively, so "abc"
            // and "ABC" are both kept. The order of first appearance is preserved.
            if (!values.Contains(value))
            {
                values.Add(value);
            }
        }

        private static FilterDefinition<eBayCompatibilitySearchValue> AddInputToPropertyValuesBaseSQL(
           string[] propertyValues, int displaySeqno,
            string compatibleVehicleType)
        {
            // Builds an In filter on the field named PropertyValue followed by the mapped index.
            // For example, if level 2 maps to index 3, the filter is on PropertyValue3 with the
            // given values.
            var pvIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(displaySeqno, compatibleVehicleType);
            return Builders<eBayCompatibilitySearchValue>.Filter.In(
                $"PropertyValue{pvIndex}", propertyValues);
        }
        /// <summary>
        /// Builds the property values filter based on the presence of certain parameters
        /// </summary>
        private FilterDefinition<eBayCompatibilitySearchValue> CreatePropertyValuesFilter(int displaySeqno,
            string compatibleVehicleType,
            string[]? pv1 = null, string[]? pv2 = null,
            string[]? pv3 = null, string[]? pv4 = null,
            string[]? pv5 = null, string[]? pv6 = null,
            string[]? pv7 = null, string[]? pv8 = null,
            string[]? pv9 = null, string[]? pv10 = null)
        {
            // Starts from the empty filter, which matches every record, and ANDs one In filter per
            // level from 1 up to displaySeqno minus 1. For example, with displaySeqno 4, pv1 = [A]
            // and pv2 = null, level 1 adds an In filter on its field, level 2 finds null and the
            // loop stops, and pv3 is never read.
            var filters = Builders<eBayCompatibilitySearchValue>.Filter.Empty;
            for (var seqNo = 1; seqNo < displaySeqno; seqNo += 1)
            {
                // Array.Empty is only the starting value, and each seqNo from 1 to 10 replaces it
                // with its pv argument. For a seqNo above 10 it stays empty, which adds an In
                // filter that matches nothing.
                var values = Array.Empty<string>();
                if (seqNo == 1)
                {
                    values = pv1;
                }
                else if (seqNo == 2)
                {
                    values = pv2;
                }
                else if (seqNo == 3)
                {
                    values = pv3;
                }
                else if (seqNo == 4)
                {
                    values = pv4;
                }
                else if (seqNo == 5)
                {
                    values = pv5;
                }
                else if (seqNo == 6)
                {
                    values = pv6;
                }
                else if (seqNo == 7)
                {
                    values = pv7;
                }
                else if (seqNo == 8)
                {
                    values = pv8;
                }
                else if (seqNo == 9)
                {
                    values = pv9;
                }
                else if (seqNo == 10)
                {
                    values = pv10;
                }
                // Null means no selection was passed for this level. Breaking here also skips
                // every later level, even when those levels have arrays.
                if (values == null)
                {
                    break;
                }
                filters &= AddInputToPropertyValuesBaseSQL(values, seqNo, compatibleVehicleType);
            }
            return filters;
        }
        public async Task<bool> SaveeBayCompatibilitySearchValueAsync(eBayCompatibilitySearchValue model)
        {
            // The existing record is found by site and PropertyValues, not by
            // CompatibilitySearchValueId, and only its document id is copied onto the model.
            var existing = await GeteBayCompatibilitySearchValueByPropertyValues(model.SiteId,
                    model.PropertyValues)
                    .ConfigureAwait(false);
            if (existing != null)
            {
                model.id = existing.id;
            }
            // This runs after the lookup, so a model whose CompatibilitySearchValueId is 0 gets a
            // new number from GetNextId even when it matched a stored record.
            await SetStandardFields(model).ConfigureAwait(false);
            return await SaveAsync(MongoCollectionNames.eBayCompatibilitySearchValue, model).ConfigureAwait(false);
        }
        public async Task<bool> DeleteeBayCompatibilitySearchValue(eBayCompatibilitySearchValue model)
        {
            // Delete uses only model.id, but the standard fields are still applied, so a model
            // whose CompatibilitySearchValueId is 0 draws a number from GetNextId before the
            // delete.
            await SetStandardFields(model).ConfigureAwait(false);
            return await DeleteAsync<eBayCompatibilitySearchValue>(MongoCollectionNames.eBayCompatibilitySearchValue, model.id).ConfigureAwait(false);
        }

        /// <summary>
        /// CustomerId is fixed to "0". CompatibilitySearchValueId is kept when it is non-zero and
        /// taken from GetNextId only when it is 0, which is why this overload is async while the
        /// others are not.
        /// </summary>
        private async Task SetStandardFields(eBayCompatibilitySearchValue model)
        {
            model.CustomerId = "0";
            if (model.CompatibilitySearchValueId == 0)
            {
                model.CompatibilitySearchValueId = await GetNextId().ConfigureAwait(false);
            }
        }
    }
}

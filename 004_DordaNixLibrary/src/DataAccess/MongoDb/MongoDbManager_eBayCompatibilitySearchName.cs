/*
 * Reads, saves and deletes the searchable attribute names for a vehicle type. Reads filter by site
 * and vehicle type and sort by DisplaySequence ascending. The list then goes through a reorder
 * step that changes the display order for one vehicle type only. Save and delete set CustomerId
 * through the SetStandardFields overload for this model.
 */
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
        /// get searchable attributes, for a vehicle type, mainly to provide display sequence.
        /// </summary>
        public async Task<List<eBayCompatibilitySearchName>> GeteBayCompatibilitySearchNamesByVehicleTypeAsync(string siteId, string compatibleVehicleType)
        {
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "CompatibleVehicleType", compatibleVehicleType }
            };
            var sortCollection = CreateSortDefinition<eBayCompatibilitySearchName>(new List<SortField>
                {
                    new SortField {FieldName = "DisplaySequence", IsAscending = true }
                });
            // The reorder runs after the sort, so it receives names already in DisplaySequence
            // order, and ToList turns its array back into the list type this method returns.
            return ReorderSearchNames(await SearchAsync(
                    MongoCollectionNames.eBayCompatibilitySearchName, dictionary, sortCollection).ConfigureAwait(false),
                    compatibleVehicleType).ToList();
        }

        private static eBayCompatibilitySearchName[] ReorderSearchNames(
            List<eBayCompatibilitySearchName> searchNames,
            string compatibleVehicleType)
        {
            // ToArray copies the sorted list, so any slot not overwritten below keeps its sorted
            // position. For example, with US_CARS_AND_TRUCKS and sequences 1, 2, 3, 4, the result
            // is 2, 3, 1, 4, and sequence 4 is untouched. Any other vehicle type gets the copy
            // unchanged.
            var orderedNames = searchNames.ToArray();
            if (compatibleVehicleType == "US_CARS_AND_TRUCKS")
            {
                foreach (var name in searchNames)
                {
                    if (name.DisplaySequence == 1)
                    {
                        orderedNames[2] = name;
                    }
                    else if (name.DisplaySequence == 2)
                    {
                        orderedNames[0] = name;
                    }
                    else if (name.DisplaySequence == 3) //change motor to model, at sequence 2 rather than motor at 3.
                    {
                        orderedNames[1] = name;
                    }
                }
            }
            return orderedNames;
        }
        public Task<bool> SaveeBayCompatibilitySearchNameAsync(eBayCompatibilitySearchName model)
        {
            SetStandardFields(model);
            return SaveAsync(MongoCollectionNames.eBayCompatibilitySearchName, model);
        }
        public Task<bool> DeleteeBayCompatibilitySearchNameAsync(eBayCompatibilitySearchName model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayCompatibilitySearchName>(MongoCollectionNames.eBayCompatibilitySearchName, model.id);
        }
        private static void SetStandardFields(eBayCompatibilitySearchName model)
        {
            model.CustomerId = "0";
        }

    }
}

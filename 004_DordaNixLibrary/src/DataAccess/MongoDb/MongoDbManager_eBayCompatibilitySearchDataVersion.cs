/*
 * Saves and deletes compatibility search data version records, one per site and vehicle type. Save
 * first looks up the stored record for that pair and reuses its id. Both save and delete set
 * CustomerId before calling the shared save or delete helper.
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
        /// Update version info for all attributes
        /// </summary>
        public async Task<bool> SaveeBayCompatibilitySearchDataVersionAsync(eBayCompatibilitySearchDataVersion model)
        {
            // The lookup matches on SiteId and CompatibleVehicleType, and copying the stored
            // record's id onto the model means repeated saves for the same pair carry the same
            // document id.
            var existing = await GeteBayCompatibilitySearchDataVersionByIdAsync(model.SiteId,
                    model.CompatibleVehicleType)
                    .ConfigureAwait(false);
            if (existing != null)
            {
                model.id = existing.id;
            }
            SetStandardFields(model);
            return await SaveAsync(MongoCollectionNames.eBayCompatibilitySearchDataVersion, model).ConfigureAwait(false);
        }
        public Task<bool> DeleteeBayCompatibilitySearchDataVersionAsync(eBayCompatibilitySearchDataVersion model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayCompatibilitySearchDataVersion>(MongoCollectionNames.eBayCompatibilitySearchDataVersion, model.id);
        }
        private static void SetStandardFields(eBayCompatibilitySearchDataVersion model)
        {
            model.CustomerId = "0";
        }
    }
}

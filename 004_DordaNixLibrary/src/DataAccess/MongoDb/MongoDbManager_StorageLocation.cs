/*
 * Manages a customer's storage locations and maps a country, postal code and free-text location to
 * a numeric LocationId. FindOrCreateStorageLocationID wraps its search-then-create step in a call
 * to _storageLocationLocker.LockAsync. The step scans every stored location for a case-insensitive
 * match and saves a new one if none fits. SetStandardFields gives a model a LocationId from
 * GetNextId while that id is still 0. This happens before SaveAsync, so the new id can be read
 * back from the model once the save returns.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        public Task<List<StorageLocation>> GetAllStorageLocationsAsync(string customerId)
        {
            return GetAllAsync<StorageLocation>(MongoCollectionNames.StorageLocation, customerId);
        }

        public async Task<StorageLocation> GetStorageLocationByIdAsync(string customerId, long locationId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "LocationId", locationId },
            };
            // Returns null when nothing matches. If several records share the LocationId, only the
            // first one returned is used.
            return (await SearchAsync<StorageLocation>(MongoCollectionNames.StorageLocation, criteria).ConfigureAwait(false)).FirstOrDefault();
        }

        public Task<List<StorageLocation>> GetStorageLocationsByNameAsync(string customerId, string locationName)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "LocationName", locationName },
            };
            return SearchAsync<StorageLocation>(MongoCollectionNames.StorageLocation, criteria);
        }

        public async Task<long?> FindOrCreateStorageLocationID(string customerId, string country, string postalCode, string location)
        {
            return await _storageLocationLocker.LockAsync(async () =>
            {
                return await FindOrCreateStorageLocationIDSingleThread(customerId, country, postalCode, location);
            }).ConfigureAwait(false);
        }

        private async Task<long?> FindOrCreateStorageLocationIDSingleThread(string customerId, string country, string postalCode, string location)
        {
            if (string.IsNullOrWhiteSpace(country)) return null;
            var locations = await GetAllStorageLocationsAsync(customerId).ConfigureAwait(false);
            long? locationId = null;
            foreach (var loc in locations)
            {
                if (loc.Country.ToLowerInvariant() != country.ToLowerInvariant()) continue;
                // Postal codes match when both are non-blank and equal ignoring case, or when both
                // are blank. A blank on one side only rejects the candidate: input "10115" against
                // a stored "" is skipped, while input "" against a stored null matches.
                if (!string.IsNullOrWhiteSpace(postalCode) && !string.IsNullOrWhiteSpace(loc.PostalCode))
                {
                    if (loc.PostalCode.ToLowerInvariant() != postalCode.ToLowerInvariant()) continue;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(postalCode) || !string.IsNullOrWhiteSpace(loc.PostalCode)) continue;
                }
                // The same both-or-neither rule applies to the free-text location.
                if (!string.IsNullOrWhiteSpace(location) && !string.IsNullOrWhiteSpace(loc.Location))
                {
                    if (loc.Location.ToLowerInvariant() != location.ToLowerInvariant()) continue;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(location) || !string.IsNullOrWhiteSpace(loc.Location)) continue;
                }
                // The first matching location in the order GetAllStorageLocationsAsync returns
                // wins.
                locationId = loc.LocationId;
                break;
            }
            if (locationId == null)
            {
                // The name joins all three inputs: country "DE", postal code "10115" and location
                // "Shelf A" give "Country:DE, PostalCode:10115, Location:Shelf A". LocationId is
                // left at 0 so that SetStandardFields assigns one.
                StorageLocation model = new StorageLocation { LocationName = $"Country:{country}, PostalCode:{postalCode}, Location:{location}", Country = country, PostalCode = postalCode, Location = location };
                await SaveStorageLocationAsync(customerId, model).ConfigureAwait(false);
                // Reads the id that SetStandardFields wrote into the model before SaveAsync ran.
                locationId = model.LocationId;
            }
            // If saving throws, the exception is passed on to the caller, so null is returned only
            // for a blank country.
            return locationId;
        }

        public async Task<bool> SaveStorageLocationAsync(string customerId, StorageLocation model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);
            return await SaveAsync(MongoCollectionNames.StorageLocation, model).ConfigureAwait(false);
        }

        public async Task<bool> DeleteStorageLocationAsync(string customerId, StorageLocation model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);
            return await DeleteAsync<StorageLocation>(MongoCollectionNames.StorageLocation, model.id).ConfigureAwait(false);
        }

        private async Task SetStandardFields(string customerId, StorageLocation model)
        {
            model.CustomerId = customerId;
            // Zero marks an unassigned id, and a model that already has an id keeps it when saved
            // again. The delete path also passes through here, so deleting a model whose
            // LocationId is 0 still draws a number from GetNextId.
            if (model.LocationId == 0)
            {
                model.LocationId = await GetNextId().ConfigureAwait(false);
            }
        }
    }
}

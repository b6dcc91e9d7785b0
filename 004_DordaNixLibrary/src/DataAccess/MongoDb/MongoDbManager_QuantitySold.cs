using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager
{
    /// <summary>
    /// Unprocessed records of every customer created at least two days ago.
    /// </summary>
    public Task<List<QuantitySoldForListing>> GetAllEligibleListingsThatNeedsQuantityUpdates()
    {
        var twoDaysBack = DateTime.UtcNow.AddDays(-2);
        var filter = Builders<QuantitySoldForListing>.Filter.Lte(x => x.CreatedAt, twoDaysBack)
                     & Builders<QuantitySoldForListing>.Filter.Eq(x => x.IsProcessed, false);
        return SearchAsync(MongoCollectionNames.QuantitySoldForListing, filter);
    }

    public async Task SaveQuantitySoldForListing(string customerId, QuantitySoldForListing model)
    {
        model.CustomerId = customerId;
        await SaveAsync(MongoCollectionNames.QuantitySoldForListing, model).ConfigureAwait(false);
    }
}

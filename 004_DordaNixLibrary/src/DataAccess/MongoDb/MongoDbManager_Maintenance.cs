/*
 * Runs the listing duplicate cleanup for one customer and awaits it.
 */
namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public async Task FixDuplicates(string customerId)
    {
        await FixDuplicatesInListings(customerId).ConfigureAwait(false);
    }
}

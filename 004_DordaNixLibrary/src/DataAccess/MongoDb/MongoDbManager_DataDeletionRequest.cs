/*
 * Saves data deletion requests after forcing CustomerId to "0", the same customer id the tag code
 * stores system tags under.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public Task<bool> SaveDataDeletionRequest(DataDeletionRequest model)
    {
        SetStandardFields(model);
        return SaveAsync(MongoCollectionNames.DataDeletionRequest, model);
    }

    private static void SetStandardFields(DataDeletionRequest model)
    {
        model.CustomerId = "0";
    }
}

/*
 * Reads and writes a customer's custom field records in the custom field collection. Every lookup
 * filters on CustomerId. Saves and deletes first stamp the caller's customerId onto the model
 * through the CustomField overload of SetStandardFields, which the compiler selects by model type
 * from the overloads in the other parts of this class.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public async Task<List<CustomField>> GetAllCustomFieldsAsync(string customerId)
    {
        return await GetAllAsync<CustomField>(customerId, MongoCollectionNames.CustomField);
    }

    public Task<List<CustomField>> GetAllCustomFieldsByTypeAsync(string customerId, CustomFieldTypeEnum cfType)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(CustomField.CustomerId), customerId },
            { nameof(CustomField.CFType), cfType }
        };
        return SearchAsync<CustomField>(MongoCollectionNames.CustomField, search);
    }

    public async Task<CustomField?> GetCustomFieldByTypeAndNameAsync(string customerId, string cfType, string cfName)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(CustomField.CustomerId), customerId },
            { nameof(CustomField.CFType), cfType },
            { nameof(CustomField.CFName), cfName },
        };
        // Only the first match is returned, so when several fields share a type and name the rest
        // are ignored; no match gives null.
        var fields = await SearchAsync<CustomField>(MongoCollectionNames.CustomField, search).ConfigureAwait(false);

        if (fields.Count > 0)
        {
            return fields[0];
        }

        return null;
    }

    public Task<bool> SaveCustomFieldAsync(string customerId, CustomField model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.CustomField, model);
    }

    public Task<bool> DeleteCustomFieldAsync(string customerId, CustomField model)
    {
        SetStandardFields(customerId, model);
        // Removal is by model.id alone, so the CustomerId stamped just before does not narrow the
        // delete.
        return DeleteAsync<CustomField>(MongoCollectionNames.CustomField, model.id);
    }

    private static void SetStandardFields(string customerId, CustomField model)
    {
        model.CustomerId = customerId;
    }
}

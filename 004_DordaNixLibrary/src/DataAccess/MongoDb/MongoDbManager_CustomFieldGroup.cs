/*
 * Gives a customer's custom field groups the same read, name lookup, save and delete operations as
 * custom fields, against the group collection. Saves and deletes overwrite the model's CustomerId
 * with the caller's value before reaching the generic helpers.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public Task<List<CustomFieldGroup>> GetAllCustomFieldGroupsAsync(string customerId)
    {
        return GetAllAsync<CustomFieldGroup>(customerId, MongoCollectionNames.CustomFieldGroup);
    }

    public async Task<CustomFieldGroup?> GetCustomFieldGroupByGroupNameAsync(string customerId, string cfGroupName)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(CustomFieldGroup.CustomerId), customerId },
            { nameof(CustomFieldGroup.CFGroupName), cfGroupName },
        };
        // A name shared by several groups yields only the first result, and no match yields null.
        var cfGroups = await SearchAsync<CustomFieldGroup>(MongoCollectionNames.CustomFieldGroup, search).ConfigureAwait(false);

        if (cfGroups.Count > 0)
        {
            return cfGroups[0];
        }

        return null;
    }

    public Task<bool> SaveCustomFieldGroupAsync(string customerId, CustomFieldGroup model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.CustomFieldGroup, model);
    }

    public Task<bool> DeleteCustomFieldGroupAsync(string customerId, CustomFieldGroup model)
    {
        SetStandardFields(customerId, model);
        // The delete matches on model.id only, not on the customer.
        return DeleteAsync<CustomFieldGroup>(MongoCollectionNames.CustomFieldGroup, model.id);
    }

    private static void SetStandardFields(string customerId, CustomFieldGroup model)
    {
        model.CustomerId = customerId;
    }
}

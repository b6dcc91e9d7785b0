/*
 * Stores and reads auto-list rules in the AutoListRule collection, each query scoped by a
 * CustomerId equality filter. Saves and deletes first pass through SetStandardFields, which stamps
 * the customer id on the model; only the save path also asks it to assign a RuleId, so a new rule
 * gets its RuleId when it is first saved.
 */
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Retrieves all AutoListRule objects from the database for the provided customerId.
    /// </summary>
    /// <param name="customerId">Customer ID</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of AutoListRule objects.</returns>
    public Task<List<AutoListRule>> GetAllAutoListRules(string customerId)
    {
        return GetAllAsync<AutoListRule>(Types.MongoCollectionNames.AutoListRule, customerId, null);
    }

    public async Task<AutoListRule> GetAutoListRuleById(string customerId, long ruleId)
    {
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "RuleId", ruleId }
        };

        var autoListRules = await SearchAsync<AutoListRule>(Types.MongoCollectionNames.AutoListRule, filter).ConfigureAwait(false);
        // More than one rule could match the same customer and RuleId; only the first returned is
        // used, and null comes back when none match.
        var autoListRuleToReturn = autoListRules.FirstOrDefault();

        return autoListRuleToReturn;
    }

    public Task<List<AutoListRule>> GetAutoListRulesByName(string customerId, string ruleName)
    {
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "RuleName", ruleName },
        };

        // Rule names are not treated as unique here, so callers get every match, possibly an empty
        // list.
        return SearchAsync<AutoListRule>(Types.MongoCollectionNames.AutoListRule, filter);
    }

    public async Task<bool> SaveAutoListRule(string customerId, AutoListRule model)
    {
        await SetStandardFields(customerId, model, true).ConfigureAwait(false);

        return await SaveAsync(Types.MongoCollectionNames.AutoListRule, model)
            .ConfigureAwait(false);
    }

    public async Task<bool> DeleteAutoListRule(string customerId, AutoListRule model)
    {
        // Only model.id is passed to DeleteAsync, so the delete goes by document id, not by RuleId
        // or CustomerId.
        await SetStandardFields(customerId, model).ConfigureAwait(false);

        return await DeleteAsync<AutoListRule>(Types.MongoCollectionNames.AutoListRule, model.id)
            .ConfigureAwait(false);
    }

    private async Task SetStandardFields(string customerId, AutoListRule model, bool genNextId = false)
    {
        model.CustomerId = customerId;

        if (genNextId)
        {
            // Number to use here is RuleId - it is zero for new rules.
            if (model.RuleId == 0)
            {
                // A RuleId of zero marks a rule not yet numbered; once assigned it is kept on
                // later saves, so re-saving a rule never changes its number.
                model.RuleId = await GetNextId().ConfigureAwait(false);
            }
        }
    }
}

using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Retrieves all AutoRelistRule objects from the database based on the provided customerId.
    /// </summary>
    /// <param name="customerId">The customer id</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of AutoRelistRule objects.</returns>
    public Task<List<AutoRelistRule>> GetAllAutoRelistRules(string customerId)
    {
        // The null argument means the rules are filtered only by customer.
        return GetAllAsync<AutoRelistRule>(Types.MongoCollectionNames.AutoRelistRule, customerId, null);
    }

    public async Task<AutoRelistRule> GetAutoRelistRuleById(string customerId, long ruleId)
    {
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "RuleId", ruleId }
        };

        var autoRelistRules = await SearchAsync<AutoRelistRule>(Types.MongoCollectionNames.AutoRelistRule, filter).ConfigureAwait(false);
        // Returns null when no rule matches this customer and RuleId.
        return autoRelistRules.FirstOrDefault();
    }

    /// <summary>
    /// Retrieves a list of AutoRelistRule objects based on the specified customer ID and rule name.
    /// </summary>
    /// <param name="customerId">The customer id</param>
    /// <param name="ruleName">The name of the AutoRelistRule.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of AutoRelistRule objects.</returns>
    public Task<List<AutoRelistRule>> GetAutoRelistRulesByName(string customerId, string ruleName)
    {
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "RuleName", ruleName },
        };

        // Rule names are not unique, so this can return several rules or none.
        return SearchAsync<AutoRelistRule>(Types.MongoCollectionNames.AutoRelistRule, filter);
    }

    /// <summary>
    /// Saves an AutoRelistRule object to the database.
    /// </summary>
    /// <param name="customerId">The customer id</param>
    /// <param name="model">The AutoRelistRule object to save.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean indicating whether the save operation was successful.</returns>
    public async Task<bool> SaveAutoRelistRule(string customerId, AutoRelistRule model)
    {
        // Relist rules reuse the shared id logic, so a RuleId of 0 is replaced by the next id
        // before saving.
        await SetStandardFields(customerId, model, true).ConfigureAwait(false);

        return await SaveAsync(Types.MongoCollectionNames.AutoRelistRule, model)
            .ConfigureAwait(false);
    }
}

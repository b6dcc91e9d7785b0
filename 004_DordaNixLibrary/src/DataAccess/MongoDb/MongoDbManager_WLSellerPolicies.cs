/*
 * Stores and reads seller policy records (fulfillment, item condition, payment, rate table and
 * return) in one Mongo collection per kind, named through MongoCollectionNames. Lookups build a
 * dictionary of property name to value and hand it to SearchAsync or GetAllAsync, which match the
 * given fields. Saves first stamp the customer id through a SetStandardFields overload picked by
 * model type. The policy saves then look up any stored record with the same natural key and copy
 * its id onto the model before calling SaveAsync. Deletes also stamp the customer id but pass only
 * model.id to DeleteAsync.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;

using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;



public partial class MongoDbManager : IDbManager
{

    #region WLFulfillmentPolicy
    /// <summary>
    /// All four of customer, eBay user, site and policy id must match; the first hit is returned,
    /// or null when the search finds nothing.
    /// </summary>
    public async Task<WLFulfillmentPolicy> GetWLFulfillmentPolicyById(string customerId, string eBayUserId, string siteId, string policyId)
    {
        // Keys come from nameof, so renaming a model property renames the filter key with it.
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLFulfillmentPolicy.CustomerId), customerId},
            { nameof(WLFulfillmentPolicy.eBayUserId), eBayUserId},
            { nameof(WLFulfillmentPolicy.SiteId), siteId},
            { nameof(WLFulfillmentPolicy.PolicyId), policyId },
        };

        // No sort definition is passed, so if several documents share this key, which one comes
        // first is not fixed by this code. ConfigureAwait(false) here and below lets the
        // continuation run without the caller's captured context.
        return (await SearchAsync<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy, parameters).ConfigureAwait(false)).FirstOrDefault();
    }

    /// <summary>
    /// Same filter as the id lookup, but PolicyName replaces PolicyId as the fourth field.
    /// </summary>
    public async Task<WLFulfillmentPolicy> GetWLFulfillmentPolicyByName(string customerId, string eBayUserId, string siteId, string name)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLFulfillmentPolicy.CustomerId), customerId},
            { nameof(WLFulfillmentPolicy.eBayUserId), eBayUserId},
            { nameof(WLFulfillmentPolicy.SiteId), siteId},
            { nameof(WLFulfillmentPolicy.PolicyName), name },
        };

        return (await SearchAsync<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy, parameters).ConfigureAwait(false)).FirstOrDefault();
    }



    /// <summary>
    /// The customer id is stamped before the lookup, so the lookup uses the customerId argument and
    /// not the CustomerId the model arrived with. For example, a model holding CustomerId "A" saved
    /// with customerId "B" is looked up under "B" and stored under "B".
    /// </summary>
    public async Task<bool> SaveWLFulfillmentPolicy(string customerId, WLFulfillmentPolicy model)
    {
        SetStandardFields(customerId, model);

        var policy = await GetWLFulfillmentPolicyById(model.CustomerId, model.eBayUserId, model.SiteId, model.PolicyId).ConfigureAwait(false);

        // With no match, model.id keeps whatever value the caller set.
        if (policy is not null)
            model.id = policy.id; // assign the mongodb primary key to our model we are saving




        return await SaveAsync(MongoCollectionNames.WLFulfillmentPolicy, model).ConfigureAwait(false);
    }

    /// <summary>
    /// The model's CustomerId is overwritten as a side effect, but only model.id decides which
    /// document is deleted.
    /// </summary>
    public Task<bool> DeleteWLFulfillmentPolicy(string customerId, WLFulfillmentPolicy model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy, model.id);
    }

    /// <summary>
    /// Overwrites CustomerId with the argument, whatever value the model held.
    /// </summary>
    private static void SetStandardFields(string customerId, WLFulfillmentPolicy model)
    {
        model.CustomerId = customerId;

    }
    #endregion


    #region WLItemConditionPolicy
    /// <summary>
    /// These records have no customer or user key; only category tree id and category id select
    /// one.
    /// </summary>
    public async Task<WLItemConditionPolicy> GetWLItemConditionPolicyForCategoryAsync(string categoryTreeId, string categoryId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLItemConditionPolicy.CategoryTreeId), categoryTreeId},
            { nameof(WLItemConditionPolicy.CategoryId), categoryId},
        };

        var policylist = await SearchAsync<WLItemConditionPolicy>(MongoCollectionNames.WLItemConditionPolicy, parameters)
            .ConfigureAwait(false);

        // A null or empty result both return null, so callers see a single "not found" value.
        if (policylist == null || policylist.Count == 0)
        {
            return null;
        }

        // there will only ever be one category tree id AND category Id
        // the condition policy will only ever be attached to one category tree and category, so there is a single result

        return policylist[0];
    }


    /// <summary>
    /// The lookup here runs before SetStandardFields. That order is harmless, because the filter
    /// does not use CustomerId.
    /// </summary>
    public async Task<bool> SaveItemConditionPolicyAsync(WLItemConditionPolicy model)
    {
        var docs = await GetWLItemConditionPolicyForCategoryAsync(model.CategoryTreeId, model.CategoryId).ConfigureAwait(false);

        if (docs != null)
            model.id = docs.id; // assign the mongodb primary key to our model we are saving

        // Forces CustomerId to "0" whatever the caller set, so every stored item condition policy
        // carries the same customer id.
        SetStandardFields(model);

        return await SaveAsync(MongoCollectionNames.WLItemConditionPolicy, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Stamps CustomerId "0" to match the saved form; the delete itself goes by model.id alone.
    /// </summary>
    public Task<bool> DeleteItemConditionPolicy(WLItemConditionPolicy model)
    {
        SetStandardFields(model);
        return DeleteAsync<WLItemConditionPolicy>(MongoCollectionNames.WLItemConditionPolicy, model.id);
    }

    private static void SetStandardFields(WLItemConditionPolicy model)
    {
        // The constant "0" is written on both save and delete.
        model.CustomerId = "0"; // the customer id does not matter here, these policies are system wide
    }


    #endregion

    #region WLPaymentPolicy
    /// <summary>
    /// GetAllAsync takes the customer id directly instead of a parameters dictionary. Results are
    /// sorted by PolicyName ascending.
    /// </summary>
    public Task<List<WLPaymentPolicy>> GetAllWLPaymentPolicies(string customerId)
    {
        return GetAllAsync<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, customerId, CreateSortDefinition<WLPaymentPolicy>(new List<SortField>
        {
            new()
            {
                // The sort list holds a single field, so policies with the same name have no set
                // order between them.
                FieldName = nameof(WLPaymentPolicy.PolicyName),
                IsAscending = true
            }
        }));
    }

    /// <summary>
    /// Narrows the customer's policies to one eBay user; same PolicyName sort.
    /// </summary>
    public Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserId(string customerId, string eBayUserId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLPaymentPolicy.CustomerId), customerId},
            { nameof(WLPaymentPolicy.eBayUserId), eBayUserId},
        };


        return SearchAsync<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, parameters, CreateSortDefinition<WLPaymentPolicy>(new List<SortField>
        {
            new()
            {
                FieldName = nameof(WLPaymentPolicy.PolicyName),
                IsAscending = true
            }
        }));
    }


    /// <summary>
    /// Adds SiteId as a third equality filter, so a policy is returned only when customer, user and
    /// site all match.
    /// </summary>
    public Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLPaymentPolicy.CustomerId), customerId},
            { nameof(WLPaymentPolicy.eBayUserId), eBayUserId},
            { nameof(WLPaymentPolicy.SiteId), siteId},
        };

        return SearchAsync<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, parameters, CreateSortDefinition<WLPaymentPolicy>(new List<SortField>
        {
            new()
            {
                FieldName = nameof(WLPaymentPolicy.PolicyName),
                IsAscending = true
            }
        }));
    }


    /// <summary>
    /// Name lookup within one customer, user and site; the first of any duplicates is returned,
    /// with no sort applied.
    /// </summary>
    public async Task<WLPaymentPolicy> GetWLPaymentPolicyByName(string customerId, string eBayUserId, string siteId, string name)
    {
        Dictionary<string, object> parameters = new()
        {
              { nameof(WLPaymentPolicy.CustomerId), customerId},
            { nameof(WLPaymentPolicy.eBayUserId), eBayUserId},
            { nameof(WLPaymentPolicy.SiteId), siteId},
            { nameof(WLPaymentPolicy.PolicyName), name },
        };

        return (await SearchAsync<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, parameters).ConfigureAwait(false)).FirstOrDefault();
    }


    /// <summary>
    /// Used by SaveWLPaymentPolicy to find the stored id for an incoming model.
    /// </summary>
    public async Task<WLPaymentPolicy> GetWLPaymentPolicyById(string customerId, string eBayUserId, string siteId, string policyId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLPaymentPolicy.CustomerId), customerId},
            { nameof(WLPaymentPolicy.eBayUserId), eBayUserId},
            { nameof(WLPaymentPolicy.SiteId), siteId},
            { nameof(WLPaymentPolicy.PolicyId), policyId },
        };

        return (await SearchAsync<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, parameters).ConfigureAwait(false)).FirstOrDefault();
    }



    /// <summary>
    /// Same stamp-then-lookup order as the fulfillment save: the lookup key's CustomerId comes from
    /// the customerId argument.
    /// </summary>
    public async Task<bool> SaveWLPaymentPolicy(string customerId, WLPaymentPolicy model)
    {
        SetStandardFields(customerId, model);

        var policy = await GetWLPaymentPolicyById(model.CustomerId, model.eBayUserId, model.SiteId, model.PolicyId).ConfigureAwait(false);

        // Copying the stored id ties the save to the document that already holds this customer,
        // user, site and policy id.
        if (policy is not null)
            model.id = policy.id; // assign the mongodb primary key to our model we are saving


        return await SaveAsync(MongoCollectionNames.WLPaymentPolicy, model).ConfigureAwait(false);
    }

    /// <summary>
    /// As with the other deletes, the stamped customer id does not take part in choosing the
    /// document.
    /// </summary>
    public Task<bool> DeleteWLPaymentPolicy(string customerId, WLPaymentPolicy model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, model.id);
    }

    /// <summary>
    /// Overwrites CustomerId on payment policy models.
    /// </summary>
    private static void SetStandardFields(string customerId, WLPaymentPolicy model)
    {
        model.CustomerId = customerId;

    }
    #endregion



    #region WLRateTable

    /// <summary>
    /// No sort definition is given here, unlike the policy lists, so rate tables come back in
    /// whatever order the search yields.
    /// </summary>
    public Task<List<WLRateTable>> GetAllWLRateTablesForeBayUserId(string customerId, string eBayUserId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLRateTable.CustomerId), customerId},
            { nameof(WLRateTable.eBayUserId), eBayUserId},
        };


        return SearchAsync<WLRateTable>(MongoCollectionNames.WLRateTable, parameters);
    }

    /// <summary>
    /// No existing-record lookup is done, so model.id is exactly what the caller supplies when
    /// SaveAsync runs.
    /// </summary>
    public Task<bool> SaveWLRateTable(string customerId, WLRateTable model)
    {
        SetStandardFields(customerId, model);

        return SaveAsync(MongoCollectionNames.WLRateTable, model);
    }

    /// <summary>
    /// Removes by model.id after stamping the customer id.
    /// </summary>
    public Task<bool> DeleteWLRateTable(string customerId, WLRateTable model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<WLRateTable>(MongoCollectionNames.WLRateTable, model.id);
    }

    /// <summary>
    /// Overwrites CustomerId on rate table models.
    /// </summary>
    private static void SetStandardFields(string customerId, WLRateTable model)
    {
        model.CustomerId = customerId;

    }
    #endregion


    #region WLReturnPolicy

    /// <summary>
    /// All return policies for the customer, sorted by PolicyName ascending.
    /// </summary>
    public Task<List<WLReturnPolicy>> GetAllWLReturnPolicies(string customerId)
    {
        return GetAllAsync<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, customerId, CreateSortDefinition<WLReturnPolicy>(new List<SortField>
        {
            new()
            {
                FieldName = nameof(WLReturnPolicy.PolicyName),
                IsAscending = true
            }
        }));
    }


    /// <summary>
    /// Filters by customer and eBay user, sorted by PolicyName.
    /// </summary>
    public Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserId(string customerId, string eBayUserId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLReturnPolicy.CustomerId), customerId},
            { nameof(WLReturnPolicy.eBayUserId), eBayUserId},
        };


        return SearchAsync<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, parameters, CreateSortDefinition<WLReturnPolicy>(new List<SortField>
        {
            new()
            {
                FieldName = nameof(WLReturnPolicy.PolicyName),
                IsAscending = true
            }
        }));
    }


    /// <summary>
    /// Adds SiteId to the filter; the sort is unchanged.
    /// </summary>
    public Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLReturnPolicy.CustomerId), customerId},
            { nameof(WLReturnPolicy.eBayUserId), eBayUserId},
            { nameof(WLReturnPolicy.SiteId), siteId},
        };

        return SearchAsync<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, parameters, CreateSortDefinition<WLReturnPolicy>(new List<SortField>
        {
            new()
            {
                FieldName = nameof(WLReturnPolicy.PolicyName),
                IsAscending = true
            }
        }));
    }


    /// <summary>
    /// The first match on customer, user, site and PolicyName, or null when nothing matches.
    /// </summary>
    public async Task<WLReturnPolicy> GetWLReturnPolicyByName(string customerId, string eBayUserId, string siteId, string name)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLReturnPolicy.CustomerId), customerId},
            { nameof(WLReturnPolicy.eBayUserId), eBayUserId},
            { nameof(WLReturnPolicy.SiteId), siteId},
            { nameof(WLReturnPolicy.PolicyName), name },
        };

        return (await SearchAsync<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, parameters).ConfigureAwait(false)).FirstOrDefault();
    }


    /// <summary>
    /// The natural key used by SaveWLReturnPolicy to find an existing record's id.
    /// </summary>
    public async Task<WLReturnPolicy> GetWLReturnPolicyById(string customerId, string eBayUserId, string siteId, string policyId)
    {
        Dictionary<string, object> parameters = new()
        {
            { nameof(WLReturnPolicy.CustomerId), customerId},
            { nameof(WLReturnPolicy.eBayUserId), eBayUserId},
            { nameof(WLReturnPolicy.SiteId), siteId},
            { nameof(WLReturnPolicy.PolicyId), policyId },
        };

        return (await SearchAsync<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, parameters).ConfigureAwait(false)).FirstOrDefault();
    }



    /// <summary>
    /// Stamps customerId first, then looks up by it, then carries over the stored id, the same
    /// sequence as the other policy saves.
    /// </summary>
    public async Task<bool> SaveWLReturnPolicy(string customerId, WLReturnPolicy model)
    {
        SetStandardFields(customerId, model);

        var policy = await GetWLReturnPolicyById(model.CustomerId, model.eBayUserId, model.SiteId, model.PolicyId).ConfigureAwait(false);

        if (policy is not null)
            model.id = policy.id; // assign the mongodb primary key to our model we are saving

        return await SaveAsync(MongoCollectionNames.WLReturnPolicy, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Only model.id picks the document to delete.
    /// </summary>
    public Task<bool> DeleteWLReturnPolicy(string customerId, WLReturnPolicy model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, model.id);
    }

    /// <summary>
    /// Overwrites CustomerId on return policy models.
    /// </summary>
    private static void SetStandardFields(string customerId, WLReturnPolicy model)
    {
        model.CustomerId = customerId;

    }
    #endregion

}

/*
 * Gives the MongoDB-backed IDbManager per-customer read, save and delete operations for each
 * stored entity, built on the class's generic helpers GetAllAsync, SearchAsync, GetByIdAsync,
 * SaveAsync and DeleteAsync. Every save or delete first passes the model through a
 * SetStandardFields overload, which stamps CustomerId. Some overloads also fill an unset numeric
 * key from GetNextId, so the stamping has to finish before the document is written. Customer
 * lookups all query the single Customer collection by one field, and subscriptions are read from
 * lists embedded in the customer document. The shared semaphoreSlim serializes random customer-id
 * generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Stamps CustomerId and then deletes by the document id. The default genNextId of false leaves
    /// a zero RuleId unchanged, so a delete never draws a new number.
    /// </summary>
    public async Task<bool> DeleteAutoRelistRule(string customerId, AutoRelistRule model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await DeleteAsync<AutoRelistRule>(MongoCollectionNames.AutoRelistRule, model.id)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// RuleId is taken from GetNextId only when the caller asks for it and RuleId is still 0, so an
    /// assigned rule number is never replaced.
    /// </summary>
    private async Task SetStandardFields(string customerId, AutoRelistRule model, bool genNextId = false)
    {
        model.CustomerId = customerId;

        if (genNextId && model.RuleId == 0)
        {
            model.RuleId = await GetNextId().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the most recent run record for a named task of one customer, or null when none is
    /// stored. Any older records with the same name are removed as a side effect.
    /// </summary>
    public async Task<BackgroundTask> GetBackgroundTaskLastRunByName(string customerId, string taskName)
    {
        var filters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "TaskName", taskName }
        };

        // Sorting on LastInvocationTime in descending order puts the latest run at index 0, and
        // that entry is the one kept and returned.
        var sortDefinition = CreateSortDefinition<BackgroundTask>([
            new SortField
            {
                FieldName = "LastInvocationTime", IsAscending = false
            }
        ]);
        // MaxPaginationOption asks for every matching record rather than one page, so all the
        // extra duplicates reach the deletion loop.
        var tasks = await SearchAsync<BackgroundTask>(MongoCollectionNames.BackgroundTask, filters, sortDefinition,
                PaginationOption.MaxPaginationOption)
            .ConfigureAwait(false);

        if (tasks.Count > 0)
        {
            if (tasks.Count > 1)
            {
                //should not happen; but just in case there is old data, take the most recent and delete others
                for (var i = 1; i < tasks.Count; i++)
                {
                    // Deletes are awaited one at a time and their results are ignored, so a failed
                    // delete still lets the newest record be returned.
                    await DeleteBackgroundTask(customerId, tasks[i]).ConfigureAwait(false);
                }
            }

            return tasks[0];
        }

        return null;
    }

    public Task<bool> SaveBackgroundTask(string customerId, BackgroundTask model)
    {
        // This overload is static and synchronous, so CustomerId is set before SaveAsync runs
        // without any await.
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.BackgroundTask, model);
    }

    private Task<bool> DeleteBackgroundTask(string customerId, BackgroundTask model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<BackgroundTask>(MongoCollectionNames.BackgroundTask, model.id);
    }

    private static void SetStandardFields(string customerId, BackgroundTask model)
    {
        model.CustomerId = customerId;
    }

    public Task<bool> SaveCancellationReason(string customerId, CancellationFeedbackModel model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.CancellationFeedback, model);
    }

    private static void SetStandardFields(string customerId, CancellationFeedbackModel model)
    {
        model.CustomerId = customerId;
    }

    public Task<List<CISNameAndValue>> GetAllCISNamesAndValuesAsync(string customerId)
    {
        return GetAllAsync<CISNameAndValue>(MongoCollectionNames.CISNameAndValue, customerId, null);
    }

    public async Task<CISNameAndValue> GetCISNameAndValueByIdAsync(string customerId, string id)
    {
        //only records belonging to the customer are returned
        var item = await GetByIdAsync<CISNameAndValue>(MongoCollectionNames.CISNameAndValue, id)
            .ConfigureAwait(false);
        // The document is fetched by id alone, so this comparison is what keeps customers apart. A
        // record owned by another customer comes back as null, the same result as a missing id.
        if (item != null && item.CustomerId != customerId)
        {
            return null;
        }

        return item;
    }

    public Task<bool> SaveCISNameAndValue(string customerId, CISNameAndValue model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.CISNameAndValue, model);
    }

    public Task<bool> DeleteCISNameAndValue(string customerId, CISNameAndValue model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<CISNameAndValue>(MongoCollectionNames.CISNameAndValue, model.id);
    }

    private static void SetStandardFields(string customerId, CISNameAndValue model)
    {
        model.CustomerId = customerId;
    }

    public Task<List<ClientSetting>> GetAllClientSettingsAsync()
    {
        // Client settings are shared rather than per customer, so they are listed under the fixed
        // customer id "0" that SetStandardFields writes.
        return GetAllAsync<ClientSetting>(MongoCollectionNames.ClientSetting, "0", null);
    }

    public Task<bool> SaveClientSetting(ClientSetting model)
    {
        SetStandardFields(model);
        return SaveAsync(MongoCollectionNames.ClientSetting, model);
    }

    public Task<bool> DeleteClientSetting(string customerId, ClientSetting model)
    {
        SetStandardFields(model);
        return DeleteAsync<ClientSetting>(MongoCollectionNames.ClientSetting, model.id);
    }

    private static void SetStandardFields(ClientSetting model)
    {
        // Every client setting is forced to "0", and the customerId argument that
        // DeleteClientSetting receives has no effect on it.
        model.CustomerId = "0";
    }

    public Task<bool> SaveCodingErrorAsync(string customerId, CodingError model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.CodingError, model);
    }

    private static void SetStandardFields(string customerId, CodingError model)
    {
        model.CustomerId = customerId;
    }

    public Task<List<CompatibilitySet>> GetAllCompatibilitySetsAsync(string customerId)
    {
        return GetAllAsync<CompatibilitySet>(MongoCollectionNames.CompatibilitySet, customerId, null);
    }

    /// <summary>
    /// Matches on both CustomerId and the numeric CSId and returns the first hit, or null.
    /// </summary>
    public async Task<CompatibilitySet> GetCompatibilitySetById(string customerId, long csId)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "CSId", csId }
        };

        var fullList = await SearchAsync<CompatibilitySet>(MongoCollectionNames.CompatibilitySet, searchFilters)
            .ConfigureAwait(false);

        if (fullList != null && fullList.Count > 0)
        {
            return fullList[0];
        }

        return null;
    }

    /// <summary>
    /// Returns every set with that exact name for the customer, which may be several or an empty
    /// list.
    /// </summary>
    public Task<List<CompatibilitySet>> GetCompatibilitySetByName(string customerId, string name)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "Name", name }
        };

        return SearchAsync<CompatibilitySet>(MongoCollectionNames.CompatibilitySet, searchFilters);
    }

    public async Task<bool> SaveCompatibilitySet(string customerId, CompatibilitySet model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await SaveAsync(MongoCollectionNames.CompatibilitySet, model).ConfigureAwait(false);
    }

    public async Task<bool> DeleteCompatibilitySet(string customerId, CompatibilitySet model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await DeleteAsync<CompatibilitySet>(MongoCollectionNames.CompatibilitySet, model.id)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// A CSId of 0 counts as unassigned and is filled from GetNextId. Deletes also pass through
    /// here, so deleting a model whose CSId is 0 gives it a new number in memory before removing it
    /// by document id.
    /// </summary>
    private async Task SetStandardFields(string customerId, CompatibilitySet model)
    {
        model.CustomerId = customerId;

        if (model.CSId == 0)
        {
            model.CSId = await GetNextId().ConfigureAwait(false);
        }
    }

    public async Task<List<Consignor>> GetAllConsignors(string customerId)
    {
        // Consignors come back ordered by ConsignorName in ascending order.
        var sortDefinition = CreateSortDefinition<Consignor>([
            new SortField
            {
                FieldName = "ConsignorName", IsAscending = true
            }
        ]);
        return await GetAllAsync<Consignor>(MongoCollectionNames.Consignor, customerId, sortDefinition)
            .ConfigureAwait(false);
    }

    public async Task<Consignor> GetConsignorById(string customerId, long consignorId)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "ConsignorId", consignorId }
        };

        var fullList = await SearchAsync<Consignor>(MongoCollectionNames.Consignor, searchFilters)
            .ConfigureAwait(false);

        // Returns the first consignor whose ConsignorId matches within the customer, or null when
        // the list is empty.
        if (fullList.Count > 0)
        {
            return fullList[0];
        }

        return null;
    }

    /// <summary>
    /// Returns every consignor with that exact name for the customer.
    /// </summary>
    public Task<List<Consignor>> GetConsignorByName(string customerId, string consignorName)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "ConsignorName", consignorName }
        };

        return SearchAsync<Consignor>(MongoCollectionNames.Consignor, searchFilters);
    }

    public async Task<bool> SaveConsignor(string customerId, Consignor model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await SaveAsync(MongoCollectionNames.Consignor, model).ConfigureAwait(false);
    }

    public async Task<bool> DeleteConsignor(string customerId, Consignor model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await DeleteAsync<Consignor>(MongoCollectionNames.Consignor, model.id).ConfigureAwait(false);
    }

    /// <summary>
    /// Same rule as for compatibility sets: a ConsignorId of 0 gets the next id, and a non-zero one
    /// is kept.
    /// </summary>
    private async Task SetStandardFields(string customerId, Consignor model)
    {
        model.CustomerId = customerId;

        if (model.ConsignorId == 0)
        {
            model.ConsignorId = await GetNextId().ConfigureAwait(false);
        }
    }

    public Task<List<ConsignorPolicy>> GetAllConsignorPolicies(string customerId)
    {
        return GetAllAsync<ConsignorPolicy>(MongoCollectionNames.ConsignorPolicy, customerId, null);
    }

    public async Task<ConsignorPolicy> GetConsignorPolicyById(string customerId, long consignorPolicyId)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "ConsignorPolicyId", consignorPolicyId }
        };

        var fullList = await SearchAsync<ConsignorPolicy>(MongoCollectionNames.ConsignorPolicy, searchFilters)
            .ConfigureAwait(false);

        if (fullList.Count > 0)
        {
            return fullList[0];
        }

        return null;
    }

    /// <summary>
    /// Returns every policy with that exact PolicyName for the customer, which may be none.
    /// </summary>
    public Task<List<ConsignorPolicy>> GetConsignorPolicyByName(string customerId, string policyName)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "PolicyName", policyName }
        };

        return SearchAsync<ConsignorPolicy>(MongoCollectionNames.ConsignorPolicy, searchFilters);
    }

    public async Task<bool> SaveConsignorPolicy(string customerId, ConsignorPolicy model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await SaveAsync(MongoCollectionNames.ConsignorPolicy, model).ConfigureAwait(false);
    }

    public async Task<bool> DeleteConsignorPolicy(string customerId, ConsignorPolicy model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await DeleteAsync<ConsignorPolicy>(MongoCollectionNames.ConsignorPolicy, model.id).ConfigureAwait(false);
    }

    /// <summary>
    /// A ConsignorPolicyId of 0 is replaced by GetNextId before the save or delete continues.
    /// </summary>
    private async Task SetStandardFields(string customerId, ConsignorPolicy model)
    {
        model.CustomerId = customerId;

        if (model.ConsignorPolicyId == 0)
        {
            model.ConsignorPolicyId = await GetNextId().ConfigureAwait(false);
        }
    }

    public Task<List<CSVMap>> GetAllCSVMapsAsync(string customerId)
    {
        return GetAllAsync<CSVMap>(MongoCollectionNames.CSVMap, customerId, null);
    }

    /// <summary>
    /// A map is found by name within the customer, and the first match wins. The method returns
    /// null when there is no match.
    /// </summary>
    public async Task<CSVMap> GetCSVMapByNameAsync(string customerId, string mapName)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "MapName", mapName }
        };

        var fullList = await SearchAsync<CSVMap>(MongoCollectionNames.CSVMap, searchFilters).ConfigureAwait(false);

        if (fullList.Count > 0)
        {
            return fullList[0];
        }

        return null;
    }

    public Task<bool> SaveCSVMap(string customerId, CSVMap model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.CSVMap, model);
    }

    public Task<bool> DeleteCSVMapAsync(string customerId, CSVMap model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync<CSVMap>(MongoCollectionNames.CSVMap, model.id);
    }

    private static void SetStandardFields(string customerId, CSVMap model)
    {
        model.CustomerId = customerId;
    }

    public async Task<bool> SaveCustomerAsync(Customer model)
    {
        // The stored customer is looked up by the model's CustomerId, so a model lacking a
        // document id can still overwrite the existing record.
        var dbCustomer = await GetOnlineCustomerById(model.CustomerId).ConfigureAwait(false);

        if (dbCustomer != null)
        {
            // Copying the stored document id means SaveAsync receives the id of the existing
            // document rather than a new one.
            model.id = dbCustomer.id;

            // A blank SALT on the incoming model keeps the stored value. For example, a model
            // saved with SALT "" after a profile edit still carries the earlier SALT.
            if (string.IsNullOrWhiteSpace(model.SALT))
            {
                model.SALT = dbCustomer.SALT;
            }
        }

        return await SaveAsync(MongoCollectionNames.Customer, model).ConfigureAwait(false);
    }

    public async Task<bool> SaveStaffAccountAsync(Customer model)
    {
        // A new staff account without an id gets a generated one, as in the Cosmos store.
        if (string.IsNullOrWhiteSpace(model.CustomerId))
        {
            // The generated number is stored as text, for example 4521337 becomes "4521337".
            model.CustomerId = (await GenerateCustomerIdAsync().ConfigureAwait(false)).ToString();
        }

        return await SaveAsync(MongoCollectionNames.Customer, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Draws random numbers until one does not match any customer's CustomerId, then returns it.
    /// </summary>
    private async Task<int> GenerateCustomerIdAsync()
    {
        // Holding the semaphore means only one caller at a time runs this draw-and-check loop.
        await semaphoreSlim.WaitAsync().ConfigureAwait(false);
        try
        {
            Random rand = new();
            while (true)
            {
                // Random.Next excludes its upper bound, so candidates range from 100000 to
                // 99999998.
                int tryCustomerId = rand.Next(100000, 99999999);
                // For example, if 4521337 is drawn and no customer has CustomerId "4521337", it is
                // returned. Otherwise the loop draws again.
                if (await GetDesktopCustomerById(tryCustomerId.ToString()).ConfigureAwait(false) == null)
                {
                    return tryCustomerId;
                }
            }
        }
        finally
        {
            // Releasing in finally frees the semaphore even when the lookup throws.
            semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Finds a customer by StripeCustomerId and returns the first match, or null when none is
    /// found.
    /// </summary>
    public async Task<Customer> GetCustomerByStripeCustomerIdAsync(string stripeCustomerId)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "StripeCustomerId", stripeCustomerId }
        };

        var fullList = await SearchAsync<Customer>(MongoCollectionNames.Customer, searchFilters).ConfigureAwait(false);

        if (fullList == null || fullList.Count == 0)
        {
            return null;
        }

        return fullList[0];
    }

    /// <summary>
    /// Online and desktop lookups both resolve to the same CustomerId query on the Customer
    /// collection.
    /// </summary>
    public async Task<Customer> GetOnlineOrDesktopCustomerById(string customerId)
    {
        return await GetDesktopCustomerById(customerId).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the first customer document whose CustomerId matches, or null when the search yields
    /// nothing.
    /// </summary>
    public async Task<Customer> GetDesktopCustomerById(string customerId)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", customerId }
        };

        var fullList = await SearchAsync<Customer>(MongoCollectionNames.Customer, searchFilters).ConfigureAwait(false);

        if (fullList == null || fullList.Count == 0)
        {
            return null;
        }

        return fullList[0];
    }

    public Task<Customer> GetOnlineCustomerById(string customerId)
    {
        return GetDesktopCustomerById(customerId);
    }

    /// <summary>
    /// Exact match on EmailAddress, first document wins, null when none is found.
    /// </summary>
    public async Task<Customer> GetCustomerByEmailAddressAsync(string emailAddress)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "EmailAddress", emailAddress }
        };

        var fullList = await SearchAsync<Customer>(MongoCollectionNames.Customer, searchFilters).ConfigureAwait(false);

        if (fullList == null || fullList.Count == 0)
        {
            return null;
        }

        return fullList[0];
    }

    public Task<Customer> GetDesktopCustomerByEmailAddressAsync(string emailAddress)
    {
        return GetCustomerByEmailAddressAsync(emailAddress);
    }

    /// <summary>
    /// Finds a customer by email or by user id, then checks the password only when csPwd is blank.
    /// It returns null when no customer matches or the check fails.
    /// </summary>
    public async Task<Customer> GetDesktopCustomerByUserIdOrEmailAsync(string userIdOrEmail, string password,
        string csPwd)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "EmailAddress", userIdOrEmail }
        };

        var fullList = await SearchAsync<Customer>(MongoCollectionNames.Customer, searchFilters).ConfigureAwait(false);

        if (fullList == null || fullList.Count == 0)
        {
            // The fallback lowercases the input and matches UserIdLower. For example, "JSmith" is
            // searched as "jsmith", so user ids match regardless of case while the email search
            // stays exact.
            searchFilters = new Dictionary<string, object>
            {
                { "UserIdLower", userIdOrEmail.ToLowerInvariant() }
            };

            fullList = await SearchAsync<Customer>(MongoCollectionNames.Customer, searchFilters)
                .ConfigureAwait(false);

            if (fullList == null || fullList.Count == 0)
            {
                return null;
            }
        }

        // When csPwd has text, the password comparison is skipped and the matched customer is
        // returned directly.
        if (string.IsNullOrWhiteSpace(csPwd))
        {
            var saltAsPwd = UtilsType.Encrypt(password);

            // The stored SALT is compared with UtilsType.Encrypt of the supplied password, and any
            // difference yields null.
            if (fullList[0].SALT != saltAsPwd)
            {
                return null;
            }
        }

        return fullList[0];
    }

    /// <summary>
    /// True only when the customer is in the trial period and is not granted free subscriptions for
    /// life. For example, InTrialPeriod true together with IsGrantedFreeSubsForLife true gives
    /// false.
    /// </summary>
    public async Task<bool> IsInTrial(string customerId)
    {
        var cust = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
        if (cust != null)
        {
            return cust.InTrialPeriod && !cust.IsGrantedFreeSubsForLife;
        }

        // An unknown customer id raises InvalidInputDataException rather than returning false.
        throw new InvalidInputDataException("Customer Id " + customerId + " is invalid");
    }

    /// <summary>
    /// Returns an empty list if customer not found
    /// </summary>
    /// <param name="customerId"></param>
    /// <param name="onlyActive"></param>
    /// <returns></returns>
    public async Task<List<PaypalSubscription>> GetAllPaypalSubscriptionsForCustomerAsync(string customerId,
        bool onlyActive = false)
    {
        var cust = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
        if (cust == null)
        {
            return [];
        }

        // Subscriptions live on the customer document, and a null list is returned as an empty
        // one.
        return cust.PayPalSubscriptions ?? [];
    }

    public async Task<int> GetCountOfAllPaypalSubscriptionsAsync(string customerId)
    {
        // Counts the embedded PayPal subscriptions, giving 0 for an unknown customer because the
        // lookup above returns an empty list.
        var subscriptions = await GetAllPaypalSubscriptionsForCustomerAsync(customerId).ConfigureAwait(false);
        return subscriptions.Count;
    }

    public async Task<List<StripeSubscription>> GetAllStripeSubscriptionsForStripeCustomerAsync(
        string stripeCustomerId)
    {
        // Resolves the Stripe customer id to a stored customer, and an unknown id gives an empty
        // list.
        var cust = await GetCustomerByStripeCustomerIdAsync(stripeCustomerId).ConfigureAwait(false);

        if (cust == null)
        {
            return [];
        }

        return await GetAllStripeSubscriptionsForCustomerAsync(cust).ConfigureAwait(false);
    }

    public Task<List<StripeSubscription>> GetAllStripeSubscriptionsForCustomerAsync(Customer customer, bool onlyActive = false)
    {
        // Nothing is queried here. The result wraps the customer's embedded list in a completed
        // task, with a null list turned into an empty one.
        return Task.FromResult(customer.StripeSubscriptions ?? []);
    }

    /// <summary>
    /// An unknown customer gives 0 rather than throwing.
    /// </summary>
    public async Task<int> GetCountOfAllStripeSubscriptionsAsync(string customerId, bool isDesktop)
    {
        var cust = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
        if (cust == null)
        {
            return 0;
        }

        var subscriptions = await GetAllStripeSubscriptionsForCustomerAsync(cust).ConfigureAwait(false);
        return subscriptions.Count;
    }

    public async Task<List<string>> GetAllUniqueCustomerIds()
    {
        // An empty filter matches every document in the Customer collection.
        var allListingItems = await SearchAsync<Customer>(MongoCollectionNames.Customer, Builders<Customer>.Filter.Empty).ConfigureAwait(false);

        if (allListingItems == null || allListingItems.Count == 0)
        {
            return [];
        }

        List<string> distinctCustomerIds = [];

        // One entry is added per customer document in the order returned, so the result's length
        // equals the number of customer documents.
        foreach (var item in allListingItems)
        {
            distinctCustomerIds.Add(item.CustomerId);
        }

        return distinctCustomerIds;
    }

    public async Task<bool> IsFeatureAvailableToCustomer(string customerId, Feature feature)
    {
        var isFeatureAvailable = false;
        var cust = await GetDesktopCustomerById(customerId).ConfigureAwait(false);

        if (cust != null)
        {
            // Interpolation turns the feature value into its ToString text, which for an enum is
            // the member name, and that text is looked for in AvailableFeaures. A missing customer
            // leaves the result false.
            isFeatureAvailable = cust.AvailableFeaures.Contains($"{feature}");
        }

        return isFeatureAvailable;
    }

    public Task<List<InboxMessage>> GetAllInboxMessagesAsync(string customerId)
    {
        // Returns all of the customer's inbox messages with no sort definition applied.
        return GetAllAsync<InboxMessage>(MongoCollectionNames.InboxMessage, customerId, null);
    }
}

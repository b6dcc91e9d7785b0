/*
 * Reads, saves, deletes and broadcasts inbox messages. Ownership is checked by comparing each
 * stored message's CustomerId with the caller's, using ordinal, case-sensitive equality. Messages
 * are fetched one id at a time through GetByIdAsync, and SetStandardFields stamps the owning
 * customer id before saves and deletes.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public async Task<List<InboxMessage>> GetAllInboxMessagesByIdsAsync(string customerId, List<string> ids)
    {
        var inboxMessages = new List<InboxMessage>();

        foreach (var id in ids)
        {
            // Ids are fetched one after another, one round trip each. Results keep the order of
            // ids, missing messages and messages owned by another customer are dropped, and a
            // repeated id yields the message twice.
            var inboxMessage = await GetByIdAsync<InboxMessage>(MongoCollectionNames.InboxMessage, id).ConfigureAwait(false);

            if (inboxMessage != null && string.Equals(inboxMessage.CustomerId, customerId, StringComparison.Ordinal))
                inboxMessages.Add(inboxMessage);
        }

        return inboxMessages;
    }

    public Task<bool> SaveInboxMessage(string customerId, InboxMessage model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(MongoCollectionNames.InboxMessage, model);
    }

    public async Task<bool> DeleteAllInboxMessages(string customerId)
    {
        var inboxMessages = await GetAllInboxMessagesAsync(customerId).ConfigureAwait(false);
        var tasks = new List<Task>();

        foreach (var inboxMessage in inboxMessages)
        {
            tasks.Add(DeleteAsync<InboxMessage>(MongoCollectionNames.InboxMessage, inboxMessage.id));
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
        // Returns true whatever the delete results are; a failing delete throws from WhenAll
        // instead.
        return true;
    }

    public async Task<bool> DeleteInboxMessage(string customerId, InboxMessage model)
    {
        // Ownership is checked on the stored document, not on the passed model, since the model's
        // CustomerId could hold any value.
        var existing = await GetByIdAsync<InboxMessage>(MongoCollectionNames.InboxMessage, model.id).ConfigureAwait(false);

        if (existing == null || !string.Equals(existing.CustomerId, customerId, StringComparison.Ordinal))
            return false;

        SetStandardFields(customerId, model);
        return await DeleteAsync<InboxMessage>(MongoCollectionNames.InboxMessage, model.id).ConfigureAwait(false);
    }

    /// <summary>
    /// Every customer gets a document of its own: the message takes a new id before each save.
    /// </summary>
    public async Task DeliverInboxMessageToAllActiveCustomers(string senderCustomerId, InboxMessage model)
    {
        model.SenderCustomerId = senderCustomerId;

        foreach (var customerId in await GetAllUniqueCustomerIds().ConfigureAwait(false))
        {
            // The same model instance is reused: each iteration overwrites id and CustomerId, and
            // each save is awaited before the next overwrite.
            model.id = (await GetNextId().ConfigureAwait(false)).ToString();
            await SaveInboxMessage(customerId, model).ConfigureAwait(false);
        }
    }

    private static void SetStandardFields(string customerId, InboxMessage model)
    {
        model.CustomerId = customerId;
    }
}

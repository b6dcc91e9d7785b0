using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Each platform has its own server version; the download links below embed the same version
    /// numbers, so change a version and its link together.
    /// </summary>
    private const string mongoDbVersionForWin11 = "7.0.8";
    private const string mongoDbVersionForWin10 = "6.0.15";
    private const string mongoToolsVersion = "100.9.4";
    private const string downloadUrlWin11 = "https://fastdl.mongodb.org/windows/mongodb-windows-x86_64-7.0.8-signed.msi";
    private const string downloadUrlWin10 = "https://fastdl.mongodb.org/windows/mongodb-windows-x86_64-6.0.15-signed.msi";
    private const string toolsDownloadUrl = "https://fastdl.mongodb.org/tools/db/mongodb-database-tools-windows-x86_64-100.9.4.msi";
    private const string serviceName = "MongoDB";
    internal const string defaultMongoDbInstallationDir = "C:\\MongoDb";
    public const string DefaultMongoDbUserName = "app_mongodb_admin";
    /// <summary>
    /// Everything that connects with the default user relies on this value, so changing it means
    /// changing the server account as well.
    /// </summary>
    public const string DefaultMongoDbPassword = "<mongodb-password>";
    private static string connectionString;
    private static MongoDB.Driver.IMongoDatabase mongoDb;
    private static readonly DateTime startDate;
    private readonly Microsoft.Extensions.Localization.IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer;
    private readonly bool IsDesktop;
    private readonly Helpers helpers;
    private static readonly SemaphoreSlim semaphoreSlim = new(1, 1);
    private readonly Microsoft.Extensions.Logging.ILogger<MongoDbManager> _logger;
    private static MessageService messageService;
    private System.Text.Json.JsonSerializerOptions options;
    private static readonly string lineOfStars = new('*', 80);
    private readonly System.Text.Json.JsonSerializerOptions jsonSerializerOptions;
    /// <summary>
    /// Holds one semaphore per collection name, so writes to different collections do not wait on
    /// each other.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, SemaphoreSlim> mapOfSemaphoreSlimByCollectionName = new();
    private static readonly List<string> calledFromNamespaces;
    private bool? previousSetupStatus;

    /// <summary>
    /// Retrieves all account entries for the specified customer and item.
    /// </summary>
    /// <param name="customerId">The customer ID.</param>
    /// <param name="itemId">The item ID.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of account entries.</returns>
    public Task<List<AccountEntry>> GetAllAccountEntriesForItem(string customerId, string itemId)
    {
        // Matches on customer and item only, so every entry type, date and reference for that item
        // comes back.
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "ItemId", itemId }
        };

        return SearchAsync<AccountEntry>(Types.MongoCollectionNames.AccountEntry, filter);
    }

    /// <summary>
    /// Retrieves an account entry by its reference number for the specified customer.
    /// </summary>
    /// <param name="customerId">The ID of the customer.</param>
    /// <param name="date">The date of the account entry.</param>
    /// <param name="entryType">The type of the account entry.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="refNumber">The reference number of the account entry.</param>
    /// <param name="memo">The memo of the account entry.</param>
    /// <returns>The account entry if found; otherwise, null.</returns>
    public async Task<AccountEntry> GetAccountEntryByRefNumber(string customerId, DateTime date, string entryType, string itemId, string refNumber, string memo)
    {
        // All six fields must match exactly, so a differing memo or date counts as a separate
        // entry rather than a duplicate.
        var filter = new Dictionary<string, object>
        {
            { "CustomerId", customerId },
            { "Date", date },
            { "EntryType", entryType },
            { "ItemId", itemId },
            { "RefNumber", refNumber },
            { "Memo", memo },
        };

        var accountEntries = await SearchAsync<AccountEntry>(
            Types.MongoCollectionNames
            .AccountEntry, filter)
            .ConfigureAwait(false);

        // On a null result or an empty list the method returns null, which callers read as "not
        // found".
        if (accountEntries != null && accountEntries.Count > 0)
        {
            // Delete duplicate entries.
            if (accountEntries.Count > 1)
            {
                // Starts at 1 so the first match is kept and returned; every later match is
                // deleted from the collection as a side effect of this read.
                for (int i = 1; i < accountEntries.Count; i++)
                {
                    await DeleteAccountEntry(customerId, accountEntries[i])
                    .ConfigureAwait(false);
                }
            }

            return accountEntries[0];
        }

        return null;
    }

    /// <summary>
    /// Saves an account entry for a customer.
    /// </summary>
    /// <param name="customerId">The ID of the customer.</param>
    /// <param name="model">The account entry to save.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean value indicating whether the account entry was successfully saved.</returns>
    public async Task<bool> SaveAccountEntry(string customerId, AccountEntry model)
    {
        // CustomerId is set before the lookup so the search uses the customer passed in, not
        // whatever the model carried.
        SetStandardFields(customerId, model);

        var existing = await GetAccountEntryByRefNumber(model.CustomerId, model.Date, model.EntryType, model.ItemId, model.RefNumber, model.Memo)
            .ConfigureAwait(false);
        if (existing != null)
        {
            // Reusing the existing id makes the save overwrite the stored document instead of
            // adding another copy of the same entry.
            model.id = existing.id;
        }

        return await SaveAsync(Types.MongoCollectionNames.AccountEntry, model)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Saves the account entries for a specific customer asynchronously.
    /// </summary>
    /// <param name="customerId">The ID of the customer.</param>
    /// <param name="accountEntriesToAdd">The list of account entries to save.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean value indicating whether the account entries were successfully saved.</returns>
    public async Task<bool> SaveAccountEntriesAsync(string customerId, List<AccountEntry> accountEntriesToAdd)
    {
        // Unlike SaveAccountEntry, this batch path does no lookup, so entries matching stored ones
        // are written as new documents.
        foreach (var model in accountEntriesToAdd)
        {
            SetStandardFields(customerId, model);
        }

        return await SaveAsync(Types.MongoCollectionNames.AccountEntry, accountEntriesToAdd)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes an account entry for a specific customer.
    /// </summary>
    /// <param name="customerId">The ID of the customer.</param>
    /// <param name="model">The account entry to be deleted.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean indicating whether the deletion was successful.</returns>
    public Task<bool> DeleteAccountEntry(string customerId, AccountEntry model)
    {
        // Only the id is used to delete; the CustomerId that is set here does not narrow the
        // delete.
        SetStandardFields(customerId, model);

        return DeleteAsync<AccountEntry>(Types.MongoCollectionNames.AccountEntry, model.id);
    }

    /// <summary>
    /// Account entries only get their customer stamped; the activity-log overload also stamps the
    /// end time.
    /// </summary>
    private static void SetStandardFields(string customerId, AccountEntry model)
    {
        model.CustomerId = customerId;
    }
}

/*
 * Purges queue messages for every customer ID in the database, or for the single customer of a
 * given DesktopContext. Each customer goes through two passes in order. The first pass deletes
 * messages queried with a true flag and the CompletedSuccessfully status. The second deletes
 * messages queried with a date seven days before now. Both passes fetch up to 100 messages, delete
 * their IDs with one DeleteMessages call, and repeat until a fetch comes back empty. Failures are
 * caught and logged per customer, so the remaining customers still run.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Core;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class AutoRunDeleteQueueMessages : BaseFunction, IWLTimerTriggeredAzureFunction
{
    public AutoRunDeleteQueueMessages(IDbManager db,
                                      IStringLocalizer<LocalizedMessages> localizer,
                                      IConfiguration configuration,
                                      ILoggerFactory loggerFactory,
                                      ListingManager listingManager,
                                      Core.Api api)
                                      : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<AutoRunDeleteQueueMessages>();
    }

    public async Task RunAsync()
    {
        await RunAsync(null);
    }

    public async Task RunAsync(DesktopContext context)
    {
        List<string> customerIds;
        if (context == null)
        {
            customerIds = await db.GetAllUniqueCustomerIds().ConfigureAwait(false);
        }
        else
        {
            customerIds = new List<string>(1) { context.CustomerId };
        }

        foreach (string customerId in customerIds)
        {
            _log?.LogInformation("Function DeleteQueueMessages deleting queue messages for customer Id: {customerId}", customerId);
            try
            {
                // Both passes sit in the same try block, so if the first pass throws, the
                // date-based pass is skipped for this customer.
                await DeleteQueueMessagesCompletedSuccessfullyForCustomer(customerId).ConfigureAwait(false);
                await DeleteQueueMessagesForCustomer(customerId).ConfigureAwait(false);
                _log?.LogInformation("Processed Delete Queue Messages for customer {customerId}", customerId);
            }
            catch (Exception ex)
            {
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Loops until the query returns no messages. Progress therefore depends on each DeleteMessages
    /// call removing the IDs just fetched. The batch cap keeps each delete call to at most 100 IDs.
    /// </summary>
    private async Task DeleteQueueMessagesForCustomer(string customerId)
    {
        int upperLimitForNbrQueueMessagesToProcess = 100;
        int nbrDeleted = 0;

        List<string> ids = new List<string>();
        while (true)
        {
            // The cutoff is recomputed on every pass of the loop, so it moves forward during a
            // long run. A run started at 12:00 UTC first queries with 12:00 UTC seven days
            // earlier.
            DateTime dtToCheck = DateTime.UtcNow.AddDays(-7);
            // The list is reused across batches and cleared each time, so only the current batch's
            // IDs are deleted and counted.
            ids.Clear();
            List<QueueMessage> queueMessages = await db.GetAllMessagesForCustomer(customerId, null, null, new DateTime?(dtToCheck), null, null, null, null, false,
                                                         new PaginationOption { MaxItemsToFetch= upperLimitForNbrQueueMessagesToProcess })
                                                         .ConfigureAwait(false);
            if (queueMessages.Count == 0)
            {
                break;
            }

            foreach (QueueMessage queueMessage in queueMessages)
            {
                ids.Add(queueMessage.id);
            }

            await db.DeleteMessages(customerId, ids).ConfigureAwait(false);
            // Running total, used for logging only. Batches of 100 and then 40 log 100 and then
            // 140.
            nbrDeleted += ids.Count;
            _log?.LogInformation("# of queue messages deleted: {nbrDeleted} for customer Id: {customerId}", nbrDeleted, customerId);
        }
    }

    /// <summary>
    /// Uses the same batch-and-repeat loop as the date-based pass. It filters on the true flag and
    /// the CompletedSuccessfully status string and passes no date argument.
    /// </summary>
    private async Task DeleteQueueMessagesCompletedSuccessfullyForCustomer(string customerId)
    {
        int upperLimitForNbrQueueMessagesToProcess = 100;
        int nbrDeleted = 0;

        List<string> ids = new List<string>();
        while (true)
        {
            ids.Clear();
            List<QueueMessage> queueMessages = await db.GetAllMessagesForCustomer(customerId, true, null, null, null, null,
                                                     $"{ProcessingStatusEnum.CompletedSuccessfully}", null, false,
                                                      new PaginationOption
                                                      {
                                                          MaxItemsToFetch = upperLimitForNbrQueueMessagesToProcess
                                                      })
                                                      .ConfigureAwait(false);
            if (queueMessages.Count == 0)
            {
                break;
            }

            foreach (QueueMessage queueMessage in queueMessages)
            {
                ids.Add(queueMessage.id);
            }

            await db.DeleteMessages(customerId, ids).ConfigureAwait(false);
            nbrDeleted += ids.Count;
            _log?.LogInformation("# of queue messages deleted: {nbrDeleted} for customer Id: {customerId}", nbrDeleted, customerId);
        }
    }
}

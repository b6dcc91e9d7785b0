/*
 * Handles a queued JSON request to recompute a customer's folder counts. The string overload
 * deserializes the message into a QueueMessage and passes it to the typed overload. That overload
 * initializes from the message, validates it, and saves all folder counts for the customer and
 * folder type. A finally block then records the message's completion status along with any user or
 * coding error.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.DordaNix
{
    public class ComputeFolderCountsForCustomer : BaseFunction
    {
        public ComputeFolderCountsForCustomer(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, Microsoft.Extensions.Configuration.IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<ComputeFolderCountsForCustomer>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            // A deserialization failure throws here, outside the typed overload's try block, so no
            // completion status is recorded for that message.
            QueueMessage queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(queueMessage).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    return;
                }

                // Throws when userError is set, so the outer catch passes the exception to
                // HandleException and the save below is skipped.
                ValidateRequest();

                _log?.LogInformation("Function ComputeFolderCounts started for customer Id: {customerId}", queueMessage.CustomerId);

                // Save failures are only logged here; they never reach HandleException, so
                // codingError is not set from them.
                try
                {
                    await db.SaveAllFolderCounts(queueMessage.CustomerId, queueMessage.ComputeCountsForFolderType).ConfigureAwait(false);
                    _log?.LogInformation("Processed folder counts for customer {customerId}", queueMessage.CustomerId);
                }
                catch (Exception ex)
                {
                    _log?.LogError("{message}", ex.Message);
                    _log?.LogError("{stackTrace}", ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                // Runs after a successful save, after a logged save failure and after a handled
                // exception alike.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        private void ValidateRequest()
        {
            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }
    }
}

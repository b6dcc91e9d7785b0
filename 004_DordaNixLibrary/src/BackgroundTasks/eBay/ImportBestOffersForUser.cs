using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Background job that queues one per-item best offer import for each of a seller's listings,
    /// or for the item ids given in the message.
    /// </summary>
    public class ImportBestOffersForUser : BaseFunction
    {
        public ImportBestOffersForUser(IDbManager db,
                                       IStringLocalizer<LocalizedMessages> localizer,
                                       IConfiguration configuration,
                                       ILoggerFactory loggerFactory,
                                       ListingManager listingManager, 
                                       Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<ImportBestOffersForUser>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

            await RunAsync(qm).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            //
            // Notify that the function has started its task.
            //
            SendMessageToDisableFunction<AutoRunImportBestOffersForUserMessage>(qm.CustomerId, qm.eBayUserId);

            try
            {
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    //
                    // This situation can come to pass when the sender sends
                    // us a poison message. We cannot process the message so
                    // discard it.
                    //
                    return;
                }

                //
                // Validate request.
                //
                ValidateRequest();

                // The manager is created and discarded; this job makes no eBay calls itself.
                _ = new eBayAPIManagerType(UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId), apiCredentials);

                //
                // If Item ids are not specified then look up items in db where best offer count > 0
                //
                if (queueMessage.eBayItemIds == null ||
                    queueMessage.eBayItemIds.Count == 0)
                {
                    var paginationOption = new PaginationOption() 
                    {
                        MaxItemsToFetch = 250
                    };

                    //
                    // We want to keep track of processed item ids. 
                    // We do not want to process same item id twice even if it exists twice (or more).
                    // In such a scenario we will wipe the item and re-add it.
                    //
                    var eBayItemIds = new List<String>();
                    // Each pass fetches up to 250 listings; the exit depends on the run mode
                    // checked below.
                    do
                    {
                        var getListingsResult = await db.GetAllActiveListingsHavingBestOfferCountGTZero(queueMessage.CustomerId, queueMessage.eBayUserId, paginationOption).ConfigureAwait(false);
                        foreach (var listing in getListingsResult)
                        {
                            // A listing whose item id has already been seen is deleted rather than
                            // queued, leaving a single row per item id.
                            if (eBayItemIds.Contains(listing.eBayItemId))
                            {
                                await db.DeleteListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                            }
                            else
                            {
                                eBayItemIds.Add(listing.eBayItemId);
                                await InsertMessage_ImportBestOffersForItemAsync(listing).ConfigureAwait(false);
                            }
                        }

                        //
                        // Desktop mode of running fetches data over multiple invocations. In such a scenario
                        // check to see if the server has signaled completion of the fetch and if so stop fetching.
                        //
                        if (IsDesktop)
                        {
                            // In desktop mode a negative MaxItemsToFetch signals completion; a
                            // full page means more may follow, and a short page ends the fetch.
                            if (paginationOption.MaxItemsToFetch < 0)
                            {
                                break;
                            }
                            else if (getListingsResult.Count >= paginationOption.MaxItemsToFetch)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else if (string.IsNullOrWhiteSpace(paginationOption.ContinuationToken))
                        {
                            break;
                        }
                    }
                    while (true);
                }
                else
                {
                    foreach (var eBayItemId in queueMessage.eBayItemIds)
                    {
                        var listing = await db.GetListingByIdAsync(queueMessage.CustomerId, 0, false, eBayItemId).ConfigureAwait(false);
                        // Ids that are not in the database are skipped without recording an error.
                        if (listing == null)
                        {
                            continue;
                        }

                        await InsertMessage_ImportBestOffersForItemAsync(listing).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
            }
            finally
            {
                //
                // Notify that the function has stopped its task.
                //
                SendMessageToEnableFunction<AutoRunImportBestOffersForUserMessage>(qm.CustomerId, qm.eBayUserId);

                if (queueMessage != null)
                {
                    await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Only the seller id is required, since item ids may be absent and are then read from the
        /// database.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }
            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }
    }
}

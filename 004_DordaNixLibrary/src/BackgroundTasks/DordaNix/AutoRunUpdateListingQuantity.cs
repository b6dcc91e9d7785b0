/*
 * Applies recorded sales to local listing quantities. It reads every QuantitySoldForListing the
 * database returns as eligible. For each one it refreshes the listing by running the
 * RefreshListing handler, then reloads the listing from the local database and subtracts the
 * quantity sold. Each record is then marked processed, stamped with a time and a result text, and
 * saved, whether it succeeded, was skipped or threw.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Core;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class AutoRunUpdateListingQuantity : BaseFunction, IWLTimerTriggeredAzureFunction
{
    public AutoRunUpdateListingQuantity(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<AutoRunUpdateListingQuantity>();
    }

    public async Task RunAsync()
    {
        await RunAsync(null);
    }

    public async Task RunAsync(DesktopContext context)
    {
        // This query sits outside the try block, so if it throws, the exception reaches the caller
        // instead of being logged here.
        List<QuantitySoldForListing> listingsThatGotSold = await db.GetAllEligibleListingsThatNeedsQuantityUpdates().ConfigureAwait(false);

        try
        {
            // One handler instance is shared by all listings in this run.
            RefreshListing refreshListingHandler = new RefreshListing(db, localizer, configuration, loggerFactory, lm, api);
            foreach (QuantitySoldForListing listingItem in listingsThatGotSold)
            {
                try
                {
                    RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(listingItem.CustomerId);

                    // The message is built in memory and passed straight to the handler below, not
                    // through SaveAndSendMessage.
                    QueueMessage queueMessage = new QueueMessage(listingItem.CustomerId, runTimeEnvironment.ToString(), MessageTypeEnum.RefreshListing)
                    { 
                        ListingId = listingItem.ListingId,
                        IsUserInitiated = false
                    };

                    await refreshListingHandler.RunAsync(queueMessage).ConfigureAwait(false);

                    // refresh in local db 
                    var customerListing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId.Value, false, null, null, null).ConfigureAwait(false);
                    if (customerListing == null)
                    {
                        listingItem.ProcessingResult =  $"No such listing exists in db";
                        continue;
                    }
                    // Skips the update when the stock is too small to subtract, such as 1
                    // available and 2 sold. The record is still marked processed, with this text
                    // as its result.
                    if (customerListing.QuantityAvailable < listingItem.QtySold)
                    {
                        listingItem.ProcessingResult = $"QtyAvailable: {customerListing.QuantityAvailable} is less than quantity sold: {listingItem.QtySold}";
                        continue;
                    }

                    int? quantityAvailableBeforeUpdate = customerListing.QuantityAvailable;
                    // For example, 5 available and 2 sold saves 3. IsLocallyEdited flags the
                    // listing as changed locally.
                    customerListing.QuantityAvailable = customerListing.QuantityAvailable - listingItem.QtySold;
                    customerListing.IsLocallyEdited = true;
                    await db.SaveListingAsync(listingItem.CustomerId, customerListing).ConfigureAwait(false);

                    listingItem.ProcessingResult = $"Successfully updated QtyAvailable from: {quantityAvailableBeforeUpdate} to: {customerListing.QuantityAvailable}";
                }
                catch (Exception ex)
                {
                    listingItem.ProcessingResult = ex.Message;
                }
                finally
                {
                    // This runs after a success, a skip through continue, or an exception, so each
                    // record is saved with its result. If this save itself throws, the exception
                    // escapes to the outer catch and stops the remaining records.
                    listingItem.IsProcessed = true;
                    listingItem.ProcessedAt = DateTime.UtcNow;
                    await db.SaveQuantitySoldForListing(listingItem.CustomerId, listingItem).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            _log?.LogError("{message}", ex.Message);
            _log?.LogError("{stackTrace}", ex.StackTrace);
        }
    }

}

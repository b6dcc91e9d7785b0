/*
 * Undoes local edits to a listing by clearing its locally edited flag and queueing a refresh
 * message for it. The string RunAsync logs the raw queue payload, deserializes it as JSON and
 * hands it to the typed overload. That overload calls Init, validates, loads and updates the
 * listing, then sends a RefreshListing message linked back through ParentMessageId. Every path
 * ends in the finally block, which marks the message completed with whichever user or coding error
 * was set.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay;

/// <summary>
/// When local edits are undone, the original version of the listing is pulled direct from eBay.
/// </summary>
public class UndoChangesToListing : BaseFunction
{
    public UndoChangesToListing(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<UndoChangesToListing>();
    }

    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

        await RunAsync(queueMessage).ConfigureAwait(false);
    }

    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            await Init(qm).ConfigureAwait(false);
            // The steps below read the queueMessage field rather than qm; this early return still
            // runs the finally block.
            if (queueMessage is null)
                return;

            ValidateRequest();

            // ListingId.Value is read only after ValidateRequest, so a null id throws here and is
            // handled by the catch.
            var listing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId!.Value, false).ConfigureAwait(false);
            if (listing is null)
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["Cannot undo changes as listing does not exist"]);
                return;
            }

            if (listing.IsLocallyEdited == false)
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["Cannot undo changes as listing has not been edited"]);
                return;
            }

            listing.IsLocallyEdited = false;
            await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);

            var qmRefresh = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.RefreshListing)
            {
                ParentMessageId = queueMessage.id,
                ListingId = listing.ListingId,
                IsUserInitiated = false
            };

            await db.SaveAndSendMessage(qmRefresh).ConfigureAwait(false);
            // Errors on the incoming message are cleared only on this success path.
            queueMessage.Errors.Clear();
        }
        catch (Exception ex)
        {
            var ce = await HandleException(queueMessage, ex).ConfigureAwait(false);
            codingError = ce;
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }

    private void ValidateRequest()
    {
        // A null ListingId passes this test, since a lifted comparison with null is false; 0 or -5
        // set the user error.
        if (queueMessage.ListingId <= 0)
            userError = UtilsType.CreateUserError(queueMessage, localizer["ListingId must be a positive number"]);

        // Throwing sends a validation failure to the catch, so HandleException also sets
        // codingError alongside userError.
        if (userError != null)
            throw new Exception(localizer["Validation failed"]);
    }
}

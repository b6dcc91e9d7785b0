/*
 * Processes one queued background-task message: the JSON text is deserialized into a QueueMessage,
 * Init sets up the shared base state from it, and the message is then marked completed in the
 * database together with any user or coding error held in the base fields.
 */
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.BackgroundTasks.eBay;

#region

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

#endregion

public class RefreshToken : BaseFunction
{
    public RefreshToken(
        IDbManager db,
        IStringLocalizer<LocalizedMessages> localizer,
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        ListingManager listingManager,
        Core.Api api
    ) : base(db, localizer, configuration, loggerFactory, listingManager, api) => _log = this.GetLogger<RefreshToken>();

    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

        var queueMsg = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

        await RunAsync(queueMsg).ConfigureAwait(false);
    }

    /// <summary>
    /// Completion is recorded in the finally block, so it also runs after the early return and
    /// after a caught exception.
    /// </summary>
    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            await Init(qm).ConfigureAwait(false);

            if (queueMessage == null)
            {
                return;
            }
        }
        catch (Exception e)
        {
            // The returned coding error is what the finally block reports.
            codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }
}

/*
 * Deletes activity logs in batches of up to 100. It works either for every customer ID the
 * database returns or, when a DesktopContext is given, for that context's customer only. For each
 * customer it fetches a batch of deletable logs, deletes the whole batch concurrently and waits
 * for all the deletions before it fetches the next batch. Errors are caught and logged per
 * customer, so one customer's failure does not stop the rest.
 */
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Core;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;


namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class AutoRunDeleteActivityLogs : BaseFunction, IWLTimerTriggeredAzureFunction
{
    public AutoRunDeleteActivityLogs(IDbManager db, IStringLocalizer<LocalizedMessages> localizer,
                                     IConfiguration configuration, ILoggerFactory loggerFactory,
                                     ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<AutoRunDeleteActivityLogs>();
    }

    /// <summary>
    /// Passes a null context, so RunAsync(DesktopContext) processes every customer.
    /// </summary>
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
        // Batch size and stop signal together. A full batch of 100 means more logs may remain, so
        // the loop fetches again. A batch of 37 is treated as the last one.
        var max = 100;
        foreach (string customerId in customerIds)
        {
            try
            {
                _log?.LogInformation("Function {functionName} deleting activity logs for customer Id: {customerId}", "AutoRunDeleteActivityLogs", customerId);
                bool keepLooping = true;
                while (keepLooping)
                {
                    List<global::DordaNix.Library.DataAccess.Models.ActivityLog> activityLogsToDelete = await db.GetAllActivityLogsThatCanBeDeletedForCustomer(customerId, max).ConfigureAwait(false);
                    // A null or empty batch ends this customer's loop at once. This also covers a
                    // customer whose log count is an exact multiple of 100, where the final fetch
                    // comes back empty.
                    if ((activityLogsToDelete == null) || (activityLogsToDelete.Count == 0))
                    {
                        break;
                    }

                    var tasks = new List<Task>();
                    foreach (global::DordaNix.Library.DataAccess.Models.ActivityLog activityLog in activityLogsToDelete)
                    {
                        tasks.Add(db.DeleteActivityLog(activityLog));
                    }
                    await Task.WhenAll(tasks).ConfigureAwait(false);

                    if (activityLogsToDelete.Count < max)
                    {
                        keepLooping = false;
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

    private void ValidateRequest()
    {
        if (userError != null)
        {
            throw new Exception(localizer["Validation failed"]);
        }
    }

}

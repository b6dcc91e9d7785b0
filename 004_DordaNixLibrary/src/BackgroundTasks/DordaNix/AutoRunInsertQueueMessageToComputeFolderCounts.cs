/*
 * Queues a ComputeFolderCountsForCustomer message for each customer that has an active
 * subscription, as long as the folder-counts feature is enabled. The DesktopContext is not used,
 * so every customer ID from the database is considered on each run. Each message is built for the
 * Production environment and handed to SaveAndSendMessage. A failure while queuing for one
 * customer is logged, and the loop moves on to the next customer.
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

public class AutoRunInsertQueueMessageToComputeFolderCounts : BaseFunction, IWLTimerTriggeredAzureFunction
{
    public AutoRunInsertQueueMessageToComputeFolderCounts(IDbManager db,
                                                          IStringLocalizer<LocalizedMessages> localizer,
                                                          IConfiguration configuration,
                                                          ILoggerFactory loggerFactory,
                                                          ListingManager listingManager,
                                                          Core.Api api)
                                                          : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = loggerFactory.CreateLogger<AutoRunInsertQueueMessageToComputeFolderCounts>();
    }

    public async Task RunAsync()
    {
        await RunAsync(null).ConfigureAwait(false);
    }

    public async Task RunAsync(DesktopContext context)
    {
        // When the feature is off, the method returns before it touches the database, so no
        // customers are read and nothing is queued.
        if (!SharedNonUIConstants.IsFeatureShowFolderCountsEnabled())
        {
            _log?.LogInformation("Function {funcName} exiting because IsFeatureShowFolderCountsEnabled is disabled", "AutoRunInsertQueueMessageToComputeFolderCounts");
            return;
        }

        List<string> customerIds = await db.GetAllUniqueCustomerIds().ConfigureAwait(false);

        foreach (string customerId in customerIds)
        {
            // Customers without an active subscription are skipped without any log entry, and no
            // message is built for them.
            if (await db.HasAnActiveSubscriptionAsync(customerId, true).ConfigureAwait(false))
            {
                _log?.LogInformation("Function {funcName} processing started for customer Id: {customerId}", "AutoRunInsertQueueMessageToComputeFolderCounts", customerId);

                try
                {
                    // The subscription has just been checked here, so the message is marked to
                    // skip its own subscription check. It is also flagged as not user-initiated
                    // and as saved in the database.
                    var qEntry = new QueueMessage(customerId, RunTimeEnvironmentEnum.Production.ToString(), MessageTypeEnum.ComputeFolderCountsForCustomer)
                    {
                        CheckForValidSubscription = false,
                        IsSavedInDb = true,
                        IsUserInitiated = false
                    };
                    await db.SaveAndSendMessage(qEntry).ConfigureAwait(false);
                    _log?.LogInformation("Inserted Q Entry to compute folder counts for customer {customerId}", customerId);
                }
                catch (Exception ex)
                {
                    _log?.LogError("{ex.Message}", ex.Message);
                    _log?.LogError("{ex.StackTrace}", ex.StackTrace);
                }
            }
        }
    }
}

/*
 * Timer-driven job that, for each seller account of each customer from
 * GetAllUniqueCustomerIdsAsync, enqueues a feedback-received refresh via
 * InsertMessage_RefreshFeedbackReceived. Accounts flagged NeedsReAuth are passed over, as are
 * accounts whose per-account switch keyed by the message type name is disabled. Each account is
 * switched off right after its message is inserted, so a later run leaves it out unless
 * EnableDisableFunction changes the switch again. The constructor subscribes EnableDisableFunction
 * to AutoRunRefreshFeedbackReceivedByUserMessage on the default WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using MongoDB.Bson;
using DordaNix.Library.Messages;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using WLWebApp.Resources;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunRefreshFeedbackReceivedByCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshFeedbackReceivedByCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshFeedbackReceivedByCustomer>();

            // The messenger keeps a weak reference only, so the subscription does not hold this
            // object in memory. A second registration of the same recipient for this message type
            // would throw, so each instance registers once, here.
            WeakReferenceMessenger.Default.Register<AutoRunRefreshFeedbackReceivedByUserMessage>(this, (r, m) =>
            {
                EnableDisableFunction(m);
            });

        }

        public Task RunAsync()
        {
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                // The type name doubles as the switch key; it must match between
                // IsFunctionDisabledForeBayUserId and DisableFunctionForeBayUserId.
                var messageTypeName = nameof(AutoRunRefreshFeedbackReceivedByUserMessage);

                //loop over the list of customers, and enqueue a message Azure Function to process feedback refresh tasks
                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {funcName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshFeedbackReceivedByCustomer), customerId);

                    UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    foreach (var ebaySellerAccount in accountsForCustomer)
                    {
                        if (ebaySellerAccount.NeedsReAuth) continue;

                        //skip ebayUser if function has been disabled by desktop user
                        if (IsFunctionDisabledForeBayUserId(messageTypeName, ebaySellerAccount.UserId)) continue;

                        await InsertMessage_RefreshFeedbackReceived(customerId, ebaySellerAccount.UserId, null).ConfigureAwait(false);

                        _log?.LogInformation("Inserted queue message for RefreshFeedbackReceived for customer: {customerId}, eBayUserId: {eBayUserId}",
                            customerId, ebaySellerAccount.UserId);

                        // This comes after the awaited insert, so an account is switched off only
                        // once its message has gone in. A throwing insert leaves the switch as it
                        // was and aborts the rest of the run.
                        DisableFunctionForeBayUserId(messageTypeName, ebaySellerAccount.UserId);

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
}

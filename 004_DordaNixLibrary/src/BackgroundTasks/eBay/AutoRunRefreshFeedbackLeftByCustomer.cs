/*
 * Timer-driven job that enqueues, through InsertMessage_RefreshFeedbackLeft, one feedback-left
 * refresh per seller account of each customer returned by GetAllUniqueCustomerIdsAsync. Accounts
 * that need re-authorisation are skipped, as are accounts whose flag for this message type is
 * disabled. After enqueuing, the job disables that flag itself, so later runs skip the account
 * until the flag is changed again through EnableDisableFunction. The constructor wires
 * EnableDisableFunction to AutoRunRefreshFeedbackLeftByUserMessage on the default
 * WeakReferenceMessenger. The flag key is the name of that message type, shared by the check, the
 * disable call and the registration.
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
    public class AutoRunRefreshFeedbackLeftByCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshFeedbackLeftByCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshFeedbackLeftByCustomer>();

            // The messenger holds only a weak reference to this instance, so the registration does
            // not keep the job alive. Registering the same recipient twice for one message type
            // throws, so each instance registers exactly once, here in the constructor.
            WeakReferenceMessenger.Default.Register<AutoRunRefreshFeedbackLeftByUserMessage>(this, (r, m) =>
            {
                EnableDisableFunction(m);
            });

        }

        public Task RunAsync()
        {
            // Without a context the job falls back to passing null.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                var messageTypeName = nameof(AutoRunRefreshFeedbackLeftByUserMessage);

                //loop over the list of customers, and enqueue a message Azure Function to process feedback refresh tasks
                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {funcName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshFeedbackLeftByCustomer), customerId);

                    UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    foreach (var ebaySellerAccount in accountsForCustomer)
                    {
                        if (ebaySellerAccount.NeedsReAuth) continue;

                        //skip ebayUser if function has been disabled by desktop user
                        if (IsFunctionDisabledForeBayUserId(messageTypeName, ebaySellerAccount.UserId)) continue;

                        await InsertMessage_RefreshFeedbackLeft(customerId, ebaySellerAccount.UserId, null).ConfigureAwait(false);

                        _log?.LogInformation("Inserted queue message for RefreshFeedbackLeft for customer: {customerId}, eBayUserId: {eBayUserId}",
                            customerId, ebaySellerAccount.UserId); 

                        // Disabling runs only after the insert has succeeded. If the insert
                        // throws, the flag keeps its old value and the catch ends the run for
                        // every remaining account and customer.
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

/*
 * Queues a best-offers import for each seller account whose customer is returned by
 * GetAllUniqueCustomerIdsAsync, on a timer or from a DesktopContext. Accounts that need
 * re-authorization, or for which the function is already disabled, are skipped. After each
 * successful insert the function is disabled for that account, so later runs skip it. The
 * constructor subscribes to AutoRunImportBestOffersForUserMessage through the weak-reference
 * messenger and hands each message to EnableDisableFunction. That is the shown path by which this
 * per-account state can be changed from outside.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunImportBestOffersForCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunImportBestOffersForCustomer(
            IDbManager db, 
            IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, 
            IConfiguration configuration, 
            ILoggerFactory loggerFactory, 
            ListingManager listingManager, 
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<AutoRunImportBestOffersForCustomer>();

            // The messenger holds this instance weakly, so the subscription does not keep the
            // object alive.
            WeakReferenceMessenger.Default.Register<AutoRunImportBestOffersForUserMessage>(
                this,
                (r, m) =>
                {
                    EnableDisableFunction(m);
                });
        }


        public Task RunAsync()
        {
            // The timer-triggered entry point has no context, so IsInInitialSetup falls back to
            // false below.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            try
            {
                // The result maps each customer id to that customer's seller accounts, and both
                // loops below walk it.
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var sellerAccounts = accountsToProcessByCustomerId[customerId];
                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}", nameof(AutoRunImportBestOffersForCustomer), customerId);

                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    // The message type's name serves as the key for both the disabled check and
                    // the disable call, so the two stay in step.
                    var functionToCheck = nameof(AutoRunImportBestOffersForUserMessage);

                    foreach (var account in sellerAccounts)
                    {
                        if (!account.NeedsReAuth)
                        {
                            if (!IsFunctionDisabledForeBayUserId(functionToCheck, account.UserId))
                            {
                                await api.InsertMessage_ImportBestOffersForUserAsync(customerId, account, $"{runTimeEnvironment}", context?.IsInInitialSetup ?? false);

                                // This runs only after the insert completes. If the insert throws,
                                // the account is not disabled and is tried again on the next run.
                                DisableFunctionForeBayUserId(functionToCheck, account.UserId);
                                _log?.LogInformation("Inserted queue message for ImportBestOffers for customer {customerId}, account {eBayUserId}", customerId, account.UserId);
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers always see a completed task. A
                // failure on one account stops every account after it in this run.
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }
}

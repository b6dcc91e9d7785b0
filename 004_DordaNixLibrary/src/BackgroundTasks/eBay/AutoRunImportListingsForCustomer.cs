/*
 * Queues a listings import for each seller account that does not need re-authorization and is not
 * disabled for this function, across every customer returned by GetAllUniqueCustomerIdsAsync.
 * After each insert the account is disabled for this function, so later runs skip it. The
 * constructor routes AutoRunImportListingsForUserMessage from the weak-reference messenger into
 * EnableDisableFunction, which is how outside code can change that per-account state. The
 * no-argument RunAsync serves the timer and passes a null context.
 */
using System.Threading.Tasks;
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
    public class AutoRunImportListingsForCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunImportListingsForCustomer(
            IDbManager db, 
            IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, 
            IConfiguration configuration, 
            ILoggerFactory loggerFactory, 
            ListingManager listingManager, 
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<AutoRunImportListingsForCustomer>();

            // The registration is weak, so this instance can still be collected while it is
            // subscribed.
            WeakReferenceMessenger.Default.Register<AutoRunImportListingsForUserMessage>(
                 this,
                 (r, m) =>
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

                // The key is computed once, because it does not depend on the customer.
                var functionToCheck = nameof(AutoRunImportListingsForUserMessage);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var sellerAccounts = accountsToProcessByCustomerId[customerId];
                    _log?.LogInformation("Function {funcName} inserting queue entries for customer Id: {customerId}", nameof(AutoRunImportListingsForCustomer), customerId);

                    // The environment is derived per customer, and that customer's account
                    // messages share it.
                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    foreach (var account in sellerAccounts)
                    {
                        if (!account.NeedsReAuth)
                        {
                            if (!IsFunctionDisabledForeBayUserId(functionToCheck, account.UserId))
                            {
                                // The literal false is passed as the fourth argument. Without a
                                // context, initial setup is false.
                                await api.InsertMessage_ImportListingsForUserAsync(customerId, account, $"{runTimeEnvironment}", false, context?.IsInInitialSetup ?? false).ConfigureAwait(false);
                                _log?.LogInformation("Inserted queue message for ImportListings for customer: {customerId}, eBayUserId: {eBayUserId}", customerId, account.UserId);

                                // Disabling comes after the insert and the log line. An exception
                                // in the insert leaves the account enabled for a retry.
                                DisableFunctionForeBayUserId(functionToCheck, account.UserId);
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown. Accounts and customers not yet reached are
                // skipped for this run.
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }
}

/*
 * Queues an orders import for every eligible seller account, for each customer returned by
 * GetAllUniqueCustomerIdsAsync. Unlike the listing and best-offer variants, a whole customer is
 * skipped when OkToImportOrders(customerId) is false. Inside an allowed customer, an account is
 * skipped if it needs re-authorization or is already disabled for this function. After a message
 * is inserted, the account is disabled so later runs pass over it. The constructor subscribes to
 * AutoRunImportOrdersForUserMessage through the weak-reference messenger and forwards it to
 * EnableDisableFunction. That handler is how outside code can change the disabled state.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using static DordaNix.Library.DataAccess.Helpers;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunImportOrdersForCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunImportOrdersForCustomer(
            IDbManager db, 
            IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, 
            IConfiguration configuration, 
            ILoggerFactory loggerFactory, 
            ListingManager listingManager, 
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<AutoRunImportOrdersForCustomer>();

            WeakReferenceMessenger.Default.Register<AutoRunImportOrdersForUserMessage>(
                 this,
                 (r, m) =>
                 {
                     EnableDisableFunction(m);
                 });
        }

        public Task RunAsync()
        {
            // The timer path passes no context, so the initial-setup flag sent below is false.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            try
            {
                // Maps each customer id to that customer's seller accounts.
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                // The same key is used for the check and for the disable, and it matches the
                // message type this instance subscribes to.
                var functionToCheck = nameof(AutoRunImportOrdersForUserMessage);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var sellerAccounts = accountsToProcessByCustomerId[customerId];
                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}", nameof(AutoRunImportOrdersForCustomer), customerId);

                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    // The gate is evaluated per customer before any of its accounts are touched.
                    // The log line above is written even when the gate then skips the customer.
                    if (OkToImportOrders(customerId))
                    {
                        foreach (var account in sellerAccounts)
                        {
                            if (!account.NeedsReAuth)
                            {
                                if (!IsFunctionDisabledForeBayUserId(functionToCheck, account.UserId))
                                {
                                    // The fourth argument is a literal false, and initial setup
                                    // follows the context, or false without one.
                                    await api.InsertMessage_ImportOrdersForUserAsync(customerId, account, $"{runTimeEnvironment}", false, context?.IsInInitialSetup ?? false).ConfigureAwait(false);

                                    // The account is disabled only after the await succeeds. A
                                    // failed insert leaves it eligible for the next run.
                                    DisableFunctionForeBayUserId(functionToCheck, account.UserId);
                                    _log?.LogInformation("Inserted queue message for ImportOrders for customer {customerId}, account {eBayUserId}", customerId, account.UserId);
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. Everything after the failing account is
                // left for a later run.
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }
}

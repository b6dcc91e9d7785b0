/*
 * Queues a RefreshUserPreferences message for each customer id found by the base class lookup, one
 * message per customer. A timer trigger calls the parameterless RunAsync, which passes a null
 * context. A desktop caller can pass its own context, and that context's IsInInitialSetup flag is
 * carried into each message. Any exception ends the whole run, is logged as message and stack
 * trace, and is not rethrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay {
    /// <summary>
    /// Queue a refresh of UserPreferences for every customer
    /// </summary>
    public class AutoRunRefreshUserPreferencesForCustomer :BaseFunction, IWLTimerTriggeredAzureFunction {
        public AutoRunRefreshUserPreferencesForCustomer(
                            IDbManager db
                            , IStringLocalizer<LocalizedMessages> localizer
                            , IConfiguration configuration
                            , ILoggerFactory loggerFactory
                            , ListingManager listingManager
                            , Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api) {
            // The logger is set after the base constructor runs. Every use below goes through
            // _log?., so a null logger just skips logging.
            _log = this.GetLogger<AutoRunRefreshUserPreferencesForCustomer>();
        }
        public Task RunAsync() {
            return RunAsync(null);
        }
        public async Task RunAsync(DesktopContext? context) {
            try {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);
                foreach(var customerId in accountsToProcessByCustomerId.Keys) {
                    var accounts = accountsToProcessByCustomerId[customerId];
                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}", "AutoRunRefreshUserPreferencesForCustomer", customerId);
                    // With a null context, or a context whose IsInInitialSetup is null, the flag
                    // sent is false.
                    await api.InsertMessage_RefreshUserPreferencesForCustomerAsync(customerId, context?.IsInInitialSetup ?? false).ConfigureAwait(false);
                    _log?.LogInformation("Inserted queue message for RefreshUserPreferences for customer {customerId}", customerId);
                }
            } catch(Exception ex) {
                _log?.LogError("{ex.Message}", ex.Message);
                _log?.LogError("{ex.StackTrace}", ex.StackTrace);
            }
        }
    }
}

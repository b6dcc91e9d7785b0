/*
 * Timer-triggered job that gets customer ids and their seller accounts from
 * GetAllUniqueCustomerIdsAsync. It then awaits api.HandleAutoListRules once for each customer id.
 * Customers are handled one after another, never concurrently. A thrown exception ends the run
 * after it is logged, and it is not passed on to the caller.
 */
using MongoDB.Bson;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using WLWebApp.Resources;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunProcessAutoListRules : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunProcessAutoListRules(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunProcessAutoListRules>();
        }

        public Task RunAsync()
        {
            // The parameterless entry point passes a null context straight on to
            // GetAllUniqueCustomerIdsAsync.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // The catch sits outside the loop, so a failure for one customer means the customers
            // after it are not handled in this run. The message and the stack trace are logged as
            // two separate entries.
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false); 

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {function} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunProcessAutoListRules), customerId);

                    await api.HandleAutoListRules(customerId).ConfigureAwait(false);

                    _log?.LogInformation("Processed Auto List rules for customer {customerId}", customerId);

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

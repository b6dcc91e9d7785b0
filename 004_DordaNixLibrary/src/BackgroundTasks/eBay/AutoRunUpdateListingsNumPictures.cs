/*
 * Updates the stored picture count of active listings, working through each customer id returned
 * by the base class lookup. It awaits one update per customer before moving to the next. The
 * parameterless RunAsync, used by the timer trigger, passes a null context to the lookup. The
 * catch wraps the whole loop, so an exception for one customer stops the customers after it; it is
 * logged as message and stack trace and is not rethrown.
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
    /// For all active listings in Dordanix database, update their NumPictures in database, customer by customer
    /// </summary>
    public class AutoRunUpdateListingsNumPictures :BaseFunction, IWLTimerTriggeredAzureFunction {
        public AutoRunUpdateListingsNumPictures(
                            IDbManager db
                            , IStringLocalizer<LocalizedMessages> localizer
                            , IConfiguration configuration
                            , ILoggerFactory loggerFactory
                            , ListingManager listingManager
                            , Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api) {
            _log = this.GetLogger<AutoRunUpdateListingsNumPictures>();
        }
        public Task RunAsync() {
            return RunAsync(null);
        }
        public async Task RunAsync(DesktopContext? context) {
            try {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);
                foreach(var customerId in accountsToProcessByCustomerId.Keys) {
                    var accounts = accountsToProcessByCustomerId[customerId];
                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}", "AutoRunUpdateListingsNumPictures", customerId);
                    // The update is awaited in place, so customers are handled strictly one after
                    // another and the run lasts as long as all their updates together.
                    await api.UpdateListingsNumPictures(customerId).ConfigureAwait(false);
                    _log?.LogInformation("Updated NumPictures for active listings  for customer {customerId}", customerId);
                }
            } catch(Exception ex) {
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }
}

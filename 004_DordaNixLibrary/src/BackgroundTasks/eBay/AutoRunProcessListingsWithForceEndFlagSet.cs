/*
 * Timer-triggered job that loads customer ids with their seller accounts through
 * GetAllUniqueCustomerIdsAsync. It calls api.HandleListingsWithForceEndFlagSet for each customer,
 * one at a time. Only the customer id is passed, so individual accounts are not filtered here.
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
    public class AutoRunProcessListingsWithForceEndFlagSet: BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunProcessListingsWithForceEndFlagSet(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunProcessListingsWithForceEndFlagSet>();
        }

        public Task RunAsync()
        {
            // A null context is forwarded when the job is started without one.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // One try block covers the whole loop: an exception for any customer stops processing
            // of the remaining customers. It is logged and swallowed, so the returned task still
            // completes normally.
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunProcessListingsWithForceEndFlagSet), customerId);

                    await api.HandleListingsWithForceEndFlagSet(customerId).ConfigureAwait(false);

                    _log?.LogInformation("Processed Listings with Force End flag for customer {customerId}", customerId);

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

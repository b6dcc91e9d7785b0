/*
 * Timer-triggered job that enqueues exactly one listings refresh through
 * api.InsertMessage_RefreshListingsForCustomer for each customer id from
 * GetAllUniqueCustomerIdsAsync. Only the keys are used: seller accounts are not inspected, so
 * accounts flagged NeedsReAuth are not filtered out here.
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
    public class AutoRunRefreshListingsForCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshListingsForCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshListingsForCustomer>();
        }

        public Task RunAsync()
        {
            // Null stands in for the context when none is supplied.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // The loop runs inside a single try, so one customer's failure leaves every later
            // customer without a message this run. The error is only logged.
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshListingsForCustomer), customerId);

                    // The environment is worked out separately for each customer, so customers in
                    // one run may carry different environment text.
                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    await api.InsertMessage_RefreshListingsForCustomer(customerId, null, runTimeEnvironment.ToString()).ConfigureAwait(false);

                    _log?.LogInformation("Inserted queue message for RefreshListings for customer {customerId}", customerId);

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

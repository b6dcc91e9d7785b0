/*
 * Timer-triggered job that enqueues exactly one store refresh per customer id from
 * GetAllUniqueCustomerIdsAsync via api.InsertMessage_RefreshStoreAsync. Each message carries the
 * customer's environment as text and the initial-setup flag taken from the context. Seller
 * accounts are not examined when building the message, so NeedsReAuth plays no part here.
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
    /// <summary>
    /// RunAsync() is used to set timer triggers to enqueue messages for the RefreshStore azure function
    /// </summary>
    public class AutoRunRefreshStoreForCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshStoreForCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshStoreForCustomer>();
        }

        public Task RunAsync()
        {
            // With no context, the later context?.IsInInitialSetup ?? false yields false for the
            // setup flag.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // The single try around the loop means a failure for one customer stops the remaining
            // customers from being enqueued. The error is logged, not rethrown.
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshStoreForCustomer), customerId);

                    // This is computed per customer, so two customers in the same run may send
                    // different environment text.
                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                    
                    await api.InsertMessage_RefreshStoreAsync(customerId, $"{runTimeEnvironment}", context?.IsInInitialSetup ?? false)
                        .ConfigureAwait(false);

                    _log?.LogInformation("Inserted queue message for RefreshStore for customer {customerId}", customerId);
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

/*
 * Timer-triggered job that enqueues one orders refresh per customer id from
 * GetAllUniqueCustomerIdsAsync through api.InsertMessage_RefreshOrdersForCustomerAsync. The call
 * receives the customer's whole account list and its environment text. Unlike the account and
 * policy jobs, this job does no NeedsReAuth filtering itself; the full list goes to the api call.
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
    public class AutoRunRefreshOrdersForCustomer: BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshOrdersForCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshOrdersForCustomer>();

            // This must follow the assignment above so that api receives this job's logger rather
            // than an earlier value of the field.
            api.SetLogger(_log);
        }

        public Task RunAsync()
        {
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // A failure while enqueuing for one customer abandons the rest of the customers. The
            // exception is logged and not rethrown.
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                //loop over the list of customers, and enqueue a message Azure Function to process order refresh tasks
                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshOrdersForCustomer), customerId);

                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    // Interpolation yields the value's ToString text, or an empty string if the
                    // value is null.
                    await api.InsertMessage_RefreshOrdersForCustomerAsync(customerId, accountsForCustomer, $"{runTimeEnvironment}")
                        .ConfigureAwait(false);

                    _log?.LogInformation("Inserted queue message for RefreshOrders for customer {customerId}", customerId);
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

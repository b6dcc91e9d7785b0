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
    /// RunAsync() timer trigger inserts a queue entry for each of a customer's eBay accounts (RefreshAccountForUser function is now triggered) 
    ///     to handle refreshing a users account data and update user settings.
    /// </summary>
    public class AutoRunRefreshAccountForCustomer : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshAccountForCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshAccountForCustomer>();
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

                //loop over the list of customers, and enque a message Azure Function to process account refresh tasks for each customer
                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshAccountForCustomer), customerId);

                    // Determined before the import check so each queued message carries the
                    // environment as a string.
                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    // if we fail to determine customer is paid or valid trial, skip querying eBay to import orders
                    if (!DataAccess.Helpers.OkToImportOrders(customerId))
                        continue;

                    foreach (var ebaySellerAccount in accountsForCustomer)
                    {
                        // Accounts needing re-authorization are skipped, since a refresh would
                        // fail without valid credentials.
                        if (ebaySellerAccount.NeedsReAuth) continue;

                        // One queue message per account; the two nulls leave optional parameters
                        // unset, and a missing context means not in initial setup.
                        await api.InsertMessage_RefreshAccountForUserAsync(
                                customerId,
                                ebaySellerAccount,
                                null,
                                null,
                                runTimeEnvironment.ToString(),
                                context?.IsInInitialSetup ?? false)
                            .ConfigureAwait(false);

                        _log?.LogInformation("Inserted queue message for RefreshAccount for customer {customerId}, account {UserId}",
                            customerId, ebaySellerAccount.UserId);

                    }
                }
            }
            catch (Exception ex)
            {
                // One failing insert aborts all remaining accounts and customers; the error is
                // logged and not rethrown.
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }

        }
    }
}

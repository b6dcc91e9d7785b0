/*
 * Timer-triggered job that walks the customers from GetAllUniqueCustomerIdsAsync and enqueues one
 * policy refresh per seller account through api.InsertMessage_RefreshPolicies, leaving out
 * accounts flagged NeedsReAuth. Each message carries the customer id, the account, the customer's
 * environment text and the initial-setup flag. That flag is false when no context is given.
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
    public class AutoRunRefreshPoliciesForCustomer: BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshPoliciesForCustomer(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshPoliciesForCustomer>();
        }

        public Task RunAsync()
        {
            // The parameterless form supplies a null context, which later makes the initial-setup
            // flag false.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // An exception from any customer or account ends the whole run, and later accounts get
            // no message. Only the exception's message and stack trace are logged.
            try
            {
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false); 

                //loop over the list of customers, and enqueue a message Azure Function to process policy refresh tasks
                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var accountsForCustomer = accountsToProcessByCustomerId[customerId];

                    _log?.LogInformation("Function {autoRunRefreshPoliciesForUser} inserting queue entries for customer Id: {customerId}",
                        nameof(AutoRunRefreshPoliciesForCustomer), customerId);

                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    // Where filters lazily as the loop advances. A customer whose accounts all
                    // need re-authorisation gets no message, but is still logged above as having
                    // entries inserted.
                    foreach (var ebaySellerAccount in accountsForCustomer.Where(x => !x.NeedsReAuth))
                    {
                        // The context?. with ?? false makes a missing context count as not in
                        // initial setup.
                        await api.InsertMessage_RefreshPolicies(
                                customerId,
                                ebaySellerAccount,
                                $"{runTimeEnvironment}",
                                context?.IsInInitialSetup ?? false)
                            .ConfigureAwait(false);
                       
                        _log?.LogInformation("Inserted queue message for RefreshPolicies for customer {customerId}, account {userId}", 
                            customerId, ebaySellerAccount.UserId);
                    }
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

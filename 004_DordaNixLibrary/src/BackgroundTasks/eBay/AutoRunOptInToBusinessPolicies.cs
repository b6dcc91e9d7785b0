/*
 * Calls the business-policies opt-in API directly for each seller account, for each customer
 * returned by GetAllUniqueCustomerIdsAsync. The only account skipped is one that needs
 * re-authorization. Unlike the import tasks, it queues no messages, tracks no per-account disabled
 * state and registers no messenger handler, so every run repeats the call for all eligible
 * accounts.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Types;
using Microsoft.Extensions.Logging;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunOptInToBusinessPolicies : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunOptInToBusinessPolicies(
            IDbManager db, 
            IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, 
            IConfiguration configuration, 
            ILoggerFactory loggerFactory, 
            ListingManager listingManager, 
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<AutoRunOptInToBusinessPolicies>();
        }


        public Task RunAsync()
        {
            // The timer path supplies no context.
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            try
            {
                // Maps customer ids to their seller accounts.
                var accountsToProcessByCustomerId = await GetAllUniqueCustomerIdsAsync(context).ConfigureAwait(false);

                foreach (var customerId in accountsToProcessByCustomerId.Keys)
                {
                    var sellerAccounts = accountsToProcessByCustomerId[customerId];
                    _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}", nameof(AutoRunOptInToBusinessPolicies), customerId);

                    // The environment is computed once per customer and passed to every opt-in
                    // call for that customer's accounts.
                    var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                    foreach (var account in sellerAccounts)
                    {
                        if (!account.NeedsReAuth)
                        {
                            // Each call is awaited before the next, so accounts are processed one
                            // at a time in dictionary and list order.
                            await api.ExecuteOptInToBusinessPoliciesApi(customerId, account.UserId, runTimeEnvironment).ConfigureAwait(false);
                            _log?.LogInformation("Processed Opt in to Business Policies for customer {customerId}, account: {userId}", customerId, account.UserId);
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed. Accounts after the failing one are not
                // processed until the next run.
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }
}

/*
 * Calls the eBay API to set notification preferences on every eBay seller account of each
 * customer. It covers all customer IDs in the database, or only the customer of a given
 * DesktopContext. For each customer it picks the runtime environment from the customer ID and
 * creates an API manager for that environment. It then handles the accounts one at a time, using
 * an auth token taken from each account for that environment. One try block wraps the whole loop,
 * so the first exception is logged and ends the run for all remaining accounts and customers.
 */
using DordaNix.Library.DataAccess;
using DordaNix.Library.Core;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class AutoRunSetNotificationPreferences : BaseFunction, IWLTimerTriggeredAzureFunction
{
    public AutoRunSetNotificationPreferences(IDbManager db, IStringLocalizer<LocalizedMessages> localizer,
                                         IConfiguration configuration, ILoggerFactory loggerFactory,
                                         ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<AutoRunSetNotificationPreferences>();
    }

    public async Task RunAsync()
    {
        await RunAsync(null);
    }

    public async Task RunAsync(DesktopContext context)
    {
        List<string> customerIds;
        if (context == null)
        {
            customerIds = await db.GetAllUniqueCustomerIds().ConfigureAwait(false);
        }
        else
        {
            customerIds = new List<string>(1) { context.CustomerId };
        }
        try
        {
            foreach (string customerId in customerIds)
            {
                _log?.LogInformation("Function {functionName} setting notification preferences for customer Id: {customerId}", "AutoRunSetNotificationPreferences", customerId);
                RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                // A new manager is created per customer because the environment is decided
                // separately for each customer ID.
                eBayAPIManagerType apiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

                List<global::DordaNix.Library.DataAccess.Models.eBaySellerAccount> allSellerAccounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
                foreach (global::DordaNix.Library.DataAccess.Models.eBaySellerAccount sellerAccount in allSellerAccounts)
                {
                    AuthToken authToken = Helpers.GetAuthToken(sellerAccount, runTimeEnvironment);
                    // The account's Site string must match a SiteCodeType name exactly, or
                    // Enum.Parse throws. That exception ends the whole run through the outer
                    // catch.
                    await apiManager.SetNotificationPreferences(customerId, sellerAccount.UserId,
                                                        authToken, Enum.Parse<SiteCodeType>(sellerAccount.Site)).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            _log?.LogError("{message}", ex.Message);
            _log?.LogError("{stackTrace}", ex.StackTrace);
        }
    }

    private void ValidateRequest()
    {
        if (userError != null)
        {
            throw new Exception(localizer["Validation failed"]);
        }
    }

}

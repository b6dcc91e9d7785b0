/*
 * Queues a RefreshUserPreferences message for one fixed customer ID through the Api helper. Both
 * overloads ignore any customer in the DesktopContext. The context only supplies IsInInitialSetup.
 * Errors are logged and not rethrown, so the caller never sees a failure.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Core;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class AutoRunToAvoidColdStart : BaseFunction, IWLTimerTriggeredAzureFunction
{
    public AutoRunToAvoidColdStart(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<AutoRunToAvoidColdStart>();
    }

public async Task RunAsync()
    {
        await RunAsync(null);
    }

    public async Task RunAsync(DesktopContext context)
    {
        try
        {
            // This ID is hard-coded, so every run targets this same customer regardless of the
            // context passed in.
            string customerId = "72139704";

            List<global::DordaNix.Library.DataAccess.Models.eBaySellerAccount> allSellerAccounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);

            _log?.LogInformation("Function {functionName} inserting queue entries for customer Id: {customerId}", "AutoRunToAvoidColdStart", customerId);
            // With the parameterless RunAsync the context is null, so the null-conditional
            // operator and ?? make this argument false.
            await api.InsertMessage_RefreshUserPreferencesForCustomerAsync(customerId, context?.IsInInitialSetup ?? false).ConfigureAwait(false);
            _log?.LogInformation("Inserted queue message for RefreshUserPreferences for customer {customerId}", customerId);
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

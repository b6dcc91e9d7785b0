/*
 * Timer-triggered job that makes a single call,
 * InsertMessage_RefreshItemCondtionPolicyForAllSites. It does not loop over customers, and it
 * passes the context through unchanged; the context is null when the parameterless RunAsync starts
 * the job.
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
    public class AutoRunRefreshItemConditionPolicies : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        public AutoRunRefreshItemConditionPolicies(
            IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<AutoRunRefreshItemConditionPolicies>();
        }

        public Task RunAsync()
        {
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // An exception from that call is logged as one message entry and one stack-trace
            // entry, then swallowed. The returned task therefore completes successfully even when
            // the call fails.
            try
            {
                await InsertMessage_RefreshItemCondtionPolicyForAllSites(context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.LogError("{message}", ex.Message);
                _log?.LogError("{stackTrace}", ex.StackTrace);
            }
        }
    }
}

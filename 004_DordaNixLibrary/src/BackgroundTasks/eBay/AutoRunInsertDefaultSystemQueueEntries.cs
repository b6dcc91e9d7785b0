/*
 * Queues site-level refresh messages for eBay reference data: details, categories, category
 * mappings, category features, and themes and designs. For each SiteCodeType name it applies a
 * fixed ignore list built in the constructor. With a DesktopContext, sites are further limited to
 * those the context's customer has configured. Without a context, every non-ignored site is used.
 * RunAsync runs the refresh methods one after another. Each method starts SaveAndSendMessage for
 * its sites, then awaits them together. Nothing in this class catches exceptions, so a failure in
 * one method stops the ones after it.
 */
using System.Threading.Tasks;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunInsertDefaultSystemQueueEntries : BaseFunction, IWLTimerTriggeredAzureFunction
    {
        /// <summary>
        /// Site names as produced by SiteCodeType ToString. GetNames yields the same strings, so
        /// membership tests match exactly.
        /// </summary>
        private readonly List<string> sitesToIgnore = [];
        /// <summary>
        /// Set only when a context is given. It is read only when a context is present, because the
        /// null-context branch of each filter never consults it.
        /// </summary>
        private string[] arrOfSitesConfigured = [];

        public AutoRunInsertDefaultSystemQueueEntries(
            IDbManager db, 
            IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, 
            IConfiguration configuration, 
            ILoggerFactory loggerFactory, 
            ListingManager listingManager, 
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<AutoRunInsertDefaultSystemQueueEntries>();

            // Names on this list are skipped before the configured-site check. For example, a
            // customer that has configured Sweden still gets no Sweden messages.
            sitesToIgnore.Add(SiteCodeType.China.ToString());
            sitesToIgnore.Add(SiteCodeType.CustomCode.ToString());
            sitesToIgnore.Add(SiteCodeType.Sweden.ToString());
            sitesToIgnore.Add(SiteCodeType.Taiwan.ToString());
            sitesToIgnore.Add(SiteCodeType.Russia.ToString());
        }

        public Task RunAsync()
        {
            return RunAsync(null);
        }

        public async Task RunAsync(DesktopContext context)
        {
            // A null context means the run covers all non-ignored sites. A context narrows the run
            // to that customer's configured sites.
            if (context != null)
            {
                var tmpArr = await db.GetAlleBaySitesConfiguredAsArrayAsync(context.CustomerId).ConfigureAwait(false);
                // A null result is normalized to an empty array, so the Contains checks below
                // never see null.
                arrOfSitesConfigured = tmpArr ?? [];
                if (arrOfSitesConfigured.Length == 0)
                {
                    // When a customer has no configured sites, the run ends here and no message of
                    // any type is queued.
                    return;
                }
            }

            // These calls are awaited in sequence, so all details messages are sent before any
            // categories message, and so on down the list. Most use ConfigureAwait(false). The
            // mappings and features calls do not.
            await InsertMessage_RefresheBayDetailsForSite(context).ConfigureAwait(false);
            await InsertMessage_RefreshCategoriesForSite(context).ConfigureAwait(false);
            await InsertMessage_RefreshCategoryMappingsForSite(context);
            await InsertMessage_RefreshCategoryFeaturesForSiteAsync(context);
            await InsertMessage_RefreshThemesAndDesignsForSite(context).ConfigureAwait(false);
        }

        /// <summary>
        /// Queues one RefresheBayDetailsForSite message for each site that passes both filters.
        /// </summary>
        private async Task InsertMessage_RefresheBayDetailsForSite(DesktopContext context)
        {
            List<Task> tasks = [];

            // The ignore test comes first, then the configured-site test. The configured test is
            // skipped whenever context is null.
            foreach (var site in Enum.GetNames(typeof(SiteCodeType)))
            {
                if (!sitesToIgnore.Contains(site))
                {
                    if (context == null || arrOfSitesConfigured.Contains(site))
                    {
                        // The customer and eBay user are resolved again for every site, and the
                        // result is awaited before each message is built. Only the sends run
                        // concurrently.
                        var (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);

                        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                        // CheckForValidSubscription and IsUserInitiated are both false.
                        // IsSavedInDb follows IsDesktop, and initial setup follows the context, or
                        // false without one.
                        var msg = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefresheBayDetailsForSite)
                        {
                            Site = site,
                            eBayUserId = eBayUserId,
                            CheckForValidSubscription = false,
                            IsSavedInDb = IsDesktop,
                            IsUserInitiated = false,
                            IsInInitialSetup = context?.IsInInitialSetup ?? false
                        };

                        // The send is started but not awaited here. It joins the batch awaited
                        // after the loop.
                        tasks.Add(db.SaveAndSendMessage(msg));

                        // This line is logged when the send is started, so it can appear even if
                        // that send later fails.
                        _log?.LogInformation("Successfully inserted Q entry - RefresheBayDetailsForSite({site})", site);
                    }
                }
            }

            // Awaits the whole batch together. If any send faults, the exception surfaces here and
            // RunAsync's remaining steps do not run.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Same per-site filtering, resolution and batching as the details method, with the
        /// RefreshCategoriesForSite message type.
        /// </summary>
        private async Task InsertMessage_RefreshCategoriesForSite(DesktopContext context)
        {
            List<Task> tasks = [];

            foreach (var site in Enum.GetNames(typeof(SiteCodeType)))
            {
                if (!sitesToIgnore.Contains(site))
                {
                    if (context == null || arrOfSitesConfigured.Contains(site))
                    {
                        var (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);

                        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                        var msg = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshCategoriesForSite)
                        {
                            Site = site,
                            eBayUserId = eBayUserId,
                            CheckForValidSubscription = false,
                            IsSavedInDb = IsDesktop,
                            IsUserInitiated = false,
                            IsInInitialSetup = context?.IsInInitialSetup ?? false
                        };

                        tasks.Add(db.SaveAndSendMessage(msg));

                        _log?.LogInformation("Successfully inserted Q entry - RefreshCategoriesForSite({site})", site);
                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern again, for RefreshCategoryMappingsForSite messages.
        /// </summary>
        private async Task InsertMessage_RefreshCategoryMappingsForSite(DesktopContext context)
        {
            List<Task> tasks = [];

            foreach (var site in Enum.GetNames(typeof(SiteCodeType)))
            {
                if (!sitesToIgnore.Contains(site))
                {
                    if (context == null || arrOfSitesConfigured.Contains(site))
                    {
                        var (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);

                        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                        var msg = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshCategoryMappingsForSite)
                        {
                            Site = site,
                            eBayUserId = eBayUserId,
                            CheckForValidSubscription = false,
                            IsSavedInDb = IsDesktop,
                            IsUserInitiated = false,
                            IsInInitialSetup = context?.IsInInitialSetup ?? false
                        };

                        tasks.Add(db.SaveAndSendMessage(msg));

                        _log?.LogInformation("Successfully inserted Q entry - RefreshCategoryMappingsForSite({site})", site);
                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Differs from the sibling methods in one way: the customer and eBay user are resolved
        /// once, before the loop, and every site's message reuses that pair and its environment.
        /// </summary>
        private async Task InsertMessage_RefreshCategoryFeaturesForSiteAsync(DesktopContext context)
        {
            List<Task> tasks = [];

            // This resolution runs even when no site passes the filters.
            var (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            foreach (var site in Enum.GetNames(typeof(SiteCodeType)))
            {
                if (!sitesToIgnore.Contains(site))
                {
                    if (context == null || arrOfSitesConfigured.Contains(site))
                    {
                        var msg = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshCategoryFeaturesForSite)
                        {
                            Site = site,
                            eBayUserId = eBayUserId,
                            CheckForValidSubscription = false,
                            IsSavedInDb = IsDesktop,
                            IsUserInitiated = false,
                            IsInInitialSetup = context?.IsInInitialSetup ?? false
                        };

                        tasks.Add(db.SaveAndSendMessage(msg));

                        _log?.LogInformation("Successfully inserted Q entry - RefreshCategoryFeaturesForSite({site})", site);

                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds RefreshCompatibilitiesForSite messages with the same filtering and batching. The
        /// initializer sets no IsInInitialSetup value.
        /// </summary>
        private async Task InsertMessage_RefreshCompatibilitiesForSite(DesktopContext context)
        {
            List<Task> tasks = [];

            foreach (var site in Enum.GetNames(typeof(SiteCodeType)))
            {
                if (!sitesToIgnore.Contains(site))
                {
                    if (context == null || arrOfSitesConfigured.Contains(site))
                    {
                        var (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);

                        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                        var msg = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshCompatibilitiesForSite)
                        {
                            Site = site,
                            eBayUserId = eBayUserId,
                            CheckForValidSubscription = false,
                            IsSavedInDb = IsDesktop,
                            IsUserInitiated = false,
                        };

                        tasks.Add(db.SaveAndSendMessage(msg));

                        _log?.LogInformation("Successfully inserted Q entry - RefreshCompatibilitiesForSite({site})", site);

                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// The last step of RunAsync. It uses the same per-site pattern, with the
        /// RefreshThemesAndDesignsForSite message type.
        /// </summary>
        private async Task InsertMessage_RefreshThemesAndDesignsForSite(DesktopContext context)
        {
            List<Task> tasks = [];

            foreach (var site in Enum.GetNames(typeof(SiteCodeType)))
            {
                if (!sitesToIgnore.Contains(site))
                {
                    if (context == null || arrOfSitesConfigured.Contains(site))
                    {
                        var (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);

                        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);


                        var msg = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshThemesAndDesignsForSite)
                        {
                            Site = site,
                            eBayUserId = eBayUserId,
                            CheckForValidSubscription = false,
                            IsSavedInDb = IsDesktop,
                            IsUserInitiated = false,
                            IsInInitialSetup = context?.IsInInitialSetup ?? false
                        };

                        tasks.Add(db.SaveAndSendMessage(msg));

                        _log?.LogInformation("Successfully inserted Q entry - RefreshThemesAndDesignsForSite({site})", site);
                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
    }
}

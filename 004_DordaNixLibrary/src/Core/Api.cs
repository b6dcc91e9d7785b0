using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.Core
{
    /// <summary>
    /// Operations the background functions and the shared services run against the database and eBay:
    /// inserting queue messages for a customer or account, and the periodic listing housekeeping.
    /// </summary>
    public partial class Api
    {
        private readonly IDbManager db;
        private readonly IStringLocalizer<LocalizedMessages> localizer;
        private readonly ApiCredentials apiCredentials;
        private ILogger? _log;

        public Api(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory)
        {
            this.db = db;
            this.localizer = localizer;
            this.apiCredentials = ApiCredentials.FromConfig(configuration);
            this._log = loggerFactory?.CreateLogger<Api>();
        }

        public void SetLogger(ILogger logger)
        {
            _log = logger;
        }

        #region Queue messages

        private async Task<QueueMessage> InsertMessageAsync(string customerId, string runTimeEnvironment, MessageTypeEnum messageType, eBaySellerAccount? account, bool isInInitialSetup)
        {
            var qm = new QueueMessage(customerId, runTimeEnvironment, messageType)
            {
                eBayUserId = account?.UserId ?? string.Empty,
                Site = account?.Site ?? string.Empty,
                IsInInitialSetup = isInInitialSetup,
                IsUserInitiated = false,
                CheckForValidSubscription = false
            };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        public Task<QueueMessage> InsertMessage_RefreshUserPreferencesForCustomerAsync(string customerId, bool isInInitialSetup)
            => InsertMessageAsync(customerId, $"{UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId)}", MessageTypeEnum.RefreshUserPreferencesForCustomer, null, isInInitialSetup);

        public Task<QueueMessage> InsertMessage_RefreshStoreAsync(string customerId, string runTimeEnvironment, bool isInInitialSetup)
            => InsertMessageAsync(customerId, runTimeEnvironment, MessageTypeEnum.RefreshStoreForCustomer, null, isInInitialSetup);

        public Task<QueueMessage> InsertMessage_RefreshPolicies(string customerId, eBaySellerAccount account, string runTimeEnvironment, bool isInInitialSetup)
            => InsertMessageAsync(customerId, runTimeEnvironment, MessageTypeEnum.RefreshBusinessPoliciesForCustomer, account, isInInitialSetup);

        public Task<QueueMessage> InsertMessage_ImportBestOffersForUserAsync(string customerId, eBaySellerAccount account, string runTimeEnvironment, bool isInInitialSetup)
            => InsertMessageAsync(customerId, runTimeEnvironment, MessageTypeEnum.ImportBestOffersForUser, account, isInInitialSetup);

        public async Task<QueueMessage> InsertMessage_ImportListingsForUserAsync(string customerId, eBaySellerAccount account, string runTimeEnvironment, bool importEndedListingsAlso, bool isInInitialSetup)
        {
            var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.ImportListingsForUser)
            {
                eBayUserId = account.UserId,
                Site = account.Site,
                ImportEndedListingsAlso = importEndedListingsAlso,
                IsInInitialSetup = isInInitialSetup,
                IsUserInitiated = false,
                CheckForValidSubscription = false
            };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        public async Task<QueueMessage> InsertMessage_ImportOrdersForUserAsync(string customerId, eBaySellerAccount account, string runTimeEnvironment, bool isUserInitiated, bool isInInitialSetup)
        {
            var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.ImportOrdersForUser)
            {
                eBayUserId = account.UserId,
                Site = account.Site,
                IsInInitialSetup = isInInitialSetup,
                IsUserInitiated = isUserInitiated,
                CheckForValidSubscription = false
            };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        public async Task<QueueMessage> InsertMessage_RefreshAccountForUserAsync(string customerId, eBaySellerAccount account, string? activityLogId, QueueMessage? parentMessage, string runTimeEnvironment, bool isInInitialSetup)
        {
            var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.RefreshAccountForUser)
            {
                eBayUserId = account.UserId,
                Site = account.Site,
                ActivityLogId = activityLogId,
                ParentMessageId = parentMessage?.id,
                IsInInitialSetup = isInInitialSetup,
                IsUserInitiated = false,
                CheckForValidSubscription = false
            };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        /// <summary>
        /// One RefreshOrdersForUser message per account of the customer.
        /// </summary>
        public async Task InsertMessage_RefreshOrdersForCustomerAsync(string customerId, List<eBaySellerAccount> accounts, string runTimeEnvironment)
        {
            foreach (var account in accounts)
            {
                await InsertMessageAsync(customerId, runTimeEnvironment, MessageTypeEnum.RefreshOrdersForUser, account, false).ConfigureAwait(false);
            }
        }

        public async Task<QueueMessage> InsertMessage_RefreshListingsForCustomer(string customerId, string? activityLogId, string runTimeEnvironment)
        {
            var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.RefreshListingsForCustomer)
            {
                ActivityLogId = activityLogId,
                IsUserInitiated = false,
                CheckForValidSubscription = false
            };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        #endregion

        #region Listing housekeeping

        /// <summary>
        /// Queues a ProcessAutoListRule message for each enabled rule whose next execution time has come.
        /// </summary>
        public async Task HandleAutoListRules(string customerId)
        {
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            foreach (var rule in await db.GetAllAutoListRules(customerId).ConfigureAwait(false))
            {
                if (rule.IsDisabled || rule.NextExecutionTime > DateTime.UtcNow || (rule.EndTime != null && rule.EndTime < DateTime.UtcNow))
                {
                    continue;
                }
                var qm = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.ProcessAutoListRule)
                {
                    RuleId = rule.RuleId,
                    StartDate = rule.NextExecutionTime,
                    IsUserInitiated = false
                };
                await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Queues a ForceEndListing message for each listing that has the force-end flag set.
        /// </summary>
        public async Task HandleListingsWithForceEndFlagSet(string customerId)
        {
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            foreach (var listingId in await db.GetAllListingIdsWithForceEndFlagAsync(customerId).ConfigureAwait(false))
            {
                var qm = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.ForceEndListing)
                {
                    ListingId = listingId,
                    IsUserInitiated = false
                };
                await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Queues a RefreshListing message for each listing still active on eBay after its end time.
        /// </summary>
        public async Task HandleListingsPastEndTime(string customerId)
        {
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            foreach (var account in await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false))
            {
                var listingIds = await db.GetListingIdsActivePastEndTime(customerId, account.UserId, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
                foreach (var listingId in listingIds)
                {
                    var qm = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshListing)
                    {
                        ListingId = listingId,
                        eBayUserId = account.UserId,
                        IsUserInitiated = false
                    };
                    await db.SaveAndSendMessage(qm).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sets NumPictures on a batch of the listings that do not have it yet; the timer runs it again for the rest.
        /// </summary>
        public async Task UpdateListingsNumPictures(string customerId)
        {
            foreach (var listing in await db.GetBatchOfListingsWithoutNumPicturesForCustomer(customerId).ConfigureAwait(false))
            {
                listing.NumPictures = listing.Pictures?.Count ?? 0;
                await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            }
        }

        #endregion

        #region eBay calls

        public Task<TradingApiResponse> GetFeedbackLeftByMeForOthersAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType siteCode, string? mapp_itemIdsOrLineIds, int pageNumber = 1)
        {
            var apiManager = new eBayAPIManagerType(UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId), apiCredentials);
            return apiManager.GetFeedbackLeftByMeForOthersAsync(customerId, eBayUserId, authToken, siteCode, mapp_itemIdsOrLineIds, pageNumber);
        }

        #endregion
    }
}

/*
 * Turns one queue message into per-listing work for a customer's eBay seller accounts. After Init
 * and validation, each eligible account gets an auth token and a GetSellerEventsAsync call for
 * items modified since its ListingsRefreshedUpto mark, or over a two-day default. Each returned
 * item id becomes one child queue message: ImportListing when no listing with that eBay item id is
 * stored, RefreshListing when one is. Once an account's child messages are saved, its mark moves
 * to the window end so the next run resumes there. HandleListingsPastEndTime then runs for the
 * customer, and the finally block always records the message as completed.
 */
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshListingsForCustomer : BaseFunction
    {
        public RefreshListingsForCustomer(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RefreshListingsForCustomer>();
        }

        /// <summary>
        /// Logs the raw body, deserializes it with Newtonsoft.Json into a QueueMessage and passes
        /// it to the typed overload.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            var customerMetadataUpdate = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(customerMetadataUpdate).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                // Init fills base state such as queueMessage; if it leaves queueMessage null the
                // run stops here, though the finally block still calls
                // SetMessageStatusToCompletedAsync.
                await Init(qm).ConfigureAwait(false);
                if (queueMessage is null)
                    return;

                // Throws when userError is already set, so a validation problem ends in the catch
                // block instead of calling eBay.
                ValidateRequest();

                await RefreshListingsForAllAccountsAsync().ConfigureAwait(false);

                // Reached only after the account loop finishes without throwing.
                await api.HandleListingsPastEndTime(queueMessage.CustomerId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while handling a single account, ends the
                // whole run; accounts after the failing one are not processed in this run.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        private async Task RefreshListingsForAllAccountsAsync()
        {
            var eBaySellerAccounts = await db.GetAlleBaySellerAccounts(queueMessage.CustomerId).ConfigureAwait(false);
            var saveTasks = new List<Task>();
            var runtimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
            // The API manager is built once per run and shared by all accounts; authToken, passed
            // on each call, is what varies per account.
            var apiManager = new eBayAPIManagerType(runtimeEnvironment, apiCredentials);

            _log?.LogInformation("# of eBay accounts: {count}", eBaySellerAccounts.Count);

            foreach (var account in eBaySellerAccounts)
            {
                // Accounts flagged NeedsReAuth are skipped and keep their ListingsRefreshedUpto
                // unchanged.
                if (account.NeedsReAuth is true)
                    continue;

                // When the message names an eBayUserId, only that account is processed; a blank
                // value means all accounts.
                if ((string.IsNullOrWhiteSpace(queueMessage.eBayUserId) is false) && (queueMessage.eBayUserId != account.UserId))
                    continue;

                _log?.LogInformation("Processing eBay account: {userId}", account.UserId);

                await CreateAuthTokenFromAccount(account).ConfigureAwait(false);

                Dictionary<string, ItemType>? eBayItemIds = null;
                var till = DateTime.UtcNow;

                // Default window for an account with no mark: from two days minus two minutes
                // before now, e.g. till 12:00 UTC gives from 12:02 UTC two days earlier.
                var from = till.AddDays(-2).AddMinutes(2);

                // If the token is not valid, eBayItemIds stays null, nothing is queued and the
                // account's mark does not move.
                if (IsAuthTokenValid())
                {
                    // Enum.Parse throws on a Site value that is not a SiteCodeType name, which
                    // aborts the run through the catch block.
                    var siteCode = Enum.Parse<SiteCodeType>(account.Site);

                    // Starting 10 seconds before the stored mark refetches edits near the previous
                    // boundary, e.g. a mark of 11:30:00 gives from 11:29:50; an item seen in both
                    // windows is queued again.
                    if (account.ListingsRefreshedUpto is not null)
                        from = account.ListingsRefreshedUpto.Value.AddSeconds(-10);

                    _log?.LogInformation("Calling API GetSellerEventsAsync()...");

                    eBayItemIds = await apiManager.GetSellerEventsAsync(queueMessage.CustomerId, account.UserId, authToken, siteCode, TimeRangeTypeEnum.ModifiedTime, from, till).ConfigureAwait(false);

                    await SaveTokenInDbIfRequired().ConfigureAwait(false);

                    _log?.LogInformation("Finished API GetSellerEventsAsync(). Token refreshed: {isAccessTokenRefreshed}, Access Token expires at: {accessTokenExpiresAt} UTC", authToken.IsAccessTokenRefreshed, $"{authToken.AccessTokenExpiresAt:yyyy-MM-dd HH:mm:ss}");
                }

                if (eBayItemIds is not null)
                {
                    _log?.LogInformation("# of listings to refresh: {count} for eBayUserId: {eBayUserId}", eBayItemIds.Count, account.UserId);

                    foreach (var eBayItemId in eBayItemIds.Keys)
                    {
                        // Looks up the stored listing by eBay item id only; the result decides
                        // between queuing an import and a refresh.
                        var listing = await db.GetListingByIdAsync(queueMessage.CustomerId, 0L, false, eBayItemId, null, null, true).ConfigureAwait(false);
                        if (listing is null)
                        {
                            // go for check if item is added
                            var tmpMsg = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.ImportListing)
                            {
                                ParentMessageId = queueMessage.id,
                                eBayItemId = eBayItemId,
                                eBayUserId = account.UserId,
                                Site = $"{eBayItemIds[eBayItemId].Site}",
                                CheckForValidSubscription = queueMessage.CheckForValidSubscription,
                                IsSavedInDb = queueMessage.IsSavedInDb,
                                IsNewAccount = queueMessage.IsNewAccount,
                                IsUserInitiated = queueMessage.IsUserInitiated,
                            };
                            // Child messages link back through ParentMessageId and copy the
                            // parent's subscription, save, new-account and user-initiated flags.
                            saveTasks.Add(db.SaveAndSendMessage(tmpMsg));
                        }
                        else
                        {
                            // go for refresh
                            var tmpMsg = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.RefreshListing)
                            {
                                ParentMessageId = queueMessage.id,
                                eBayItemId = eBayItemId,
                                eBayUserId = account.UserId,
                                Site = $"{eBayItemIds[eBayItemId].Site}",
                                CheckForValidSubscription = queueMessage.CheckForValidSubscription,
                                IsSavedInDb = queueMessage.IsSavedInDb,
                                IsNewAccount = queueMessage.IsNewAccount,
                                IsUserInitiated = queueMessage.IsUserInitiated,
                            };
                            saveTasks.Add(db.SaveAndSendMessage(tmpMsg));
                        }
                    }

                    // saveTasks is not cleared between accounts, so this also awaits earlier
                    // accounts' tasks, which are already complete.
                    await Task.WhenAll(saveTasks).ConfigureAwait(false);

                    // The mark moves only after every child message for the account was saved; a
                    // failed save throws first, so the same window is fetched next time.
                    await UpdateRefreshStatusForAccount(account, till).ConfigureAwait(false);

                    eBayItemIds?.Clear();
                    eBayItemIds = null;
                }
            }
        }

        /// <summary>
        /// Sets ListingsRefreshedUpto to the window end, overwriting whatever is stored. A
        /// PreconditionFailed from Cosmos triggers one reread and retry; a second failure
        /// propagates, and any other CosmosException is swallowed without saving.
        /// </summary>
        private async Task UpdateRefreshStatusForAccount(eBaySellerAccount account, DateTime till)
        {
            // refresh from DB since we need latest Etag
            var dbAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, account.UserId).ConfigureAwait(false);
            // we are setting the value till where we have refreshed to
            dbAccount.ListingsRefreshedUpto = till;
            try
            {
                await db.SaveeBaySellerAccount(queueMessage.CustomerId, dbAccount).ConfigureAwait(false);
            }
            catch (CosmosException ce)
            {
                if (ce.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    // this means the account had already been updated by another service
                    // let us retry once
                    dbAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, account.UserId).ConfigureAwait(false);
                    dbAccount.ListingsRefreshedUpto = till;
                    await db.SaveeBaySellerAccount(queueMessage.CustomerId, dbAccount).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// This class never sets userError itself; a value here comes from the base class, and the
        /// thrown exception reaches HandleException.
        /// </summary>
        private void ValidateRequest()
        {
            if (userError is not null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }
    }
}

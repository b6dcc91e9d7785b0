/*
 * Refreshes one stored eBay listing from a queue message. It finds the listing by local id or eBay
 * item id, fetches the current item from eBay with the seller account's token, rebuilds and saves
 * the listing, and replaces its stored compatibility records. It then queues follow-up import
 * messages and, for ended or completed listings, may run an auto-relist rule, queue end requests
 * for active listings sharing the SKU, and archive matching listings according to the customer's
 * preferences. The methods pass state through inherited instance fields such as queueMessage,
 * userError, codingError and authToken, and every path ends by marking the message completed with
 * whatever error state those fields hold.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Queue handler whose working state lives on the instance, so one instance should process one
    /// message at a time.
    /// </summary>
    public class RefreshListing : BaseFunction
    {
        /// <summary>
        /// Hands every dependency to the base class and creates a logger typed to this handler.
        /// </summary>
        public RefreshListing(IDbManager db, IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<RefreshListing>();
        }

        /// <summary>
        /// Entry point for a raw queue payload: the JSON body is deserialized into a QueueMessage
        /// and handled by the typed overload.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            if (_log != null) { _log.LogInformation("QueueMessage: {mySbMsg}", mySbMsg); }

            QueueMessage qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

            await RunAsync(qm).ConfigureAwait(false);

        }
        /// <summary>
        /// Wraps ProcessMessage so that any exception escaping it is recorded as codingError rather
        /// than rethrown. The finally block then marks the message completed with the current
        /// userError and codingError.
        /// </summary>
        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                await ProcessMessage(qm).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                codingError = UtilsType.CreateCodingError(qm, exc);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(qm, userError, codingError).ConfigureAwait(false);
            }
        }

        private async Task ProcessMessage(QueueMessage qm)
        {
            try
            {
                // Init is given the raw message and is expected to populate the queueMessage field
                // that the rest of this method uses.
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    // already logged
                    return;
                }

                // A request must identify the listing somehow: a missing or non-positive ListingId
                // is accepted only when an eBayItemId is present.
                if (queueMessage.ListingId == null || queueMessage.ListingId <= 0)
                {
                    if (string.IsNullOrWhiteSpace(queueMessage.eBayItemId)) { throw new Exception(localizer["Neither Listing Id nor eBayItemId was specified in the request"]); }
                }

                Listing listing;

                // The lookup goes by local id whenever ListingId has a value, even zero; only a
                // null ListingId falls back to looking up by eBayItemId with id 0.
                if (queueMessage.ListingId != null)
                {
                    listing = await db.GetListingByIdAsync(queueMessage.CustomerId, (long)queueMessage.ListingId, false, null, null, null, true).ConfigureAwait(false);
                }
                else
                {
                    listing = await db.GetListingByIdAsync(queueMessage.CustomerId, 0L, false, queueMessage.eBayItemId, null, null, true).ConfigureAwait(false);
                }

                // An unknown listing, or one with no status, ends processing quietly, and the
                // finally block still completes the message.
                if (listing == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(listing.ListingStatus)) { return; }

                // NOTE: for items listed on the site, but are locally edited and don't have a queued message, we don't re-import
                if (listing.ListingStatus == ListingStatusCodeType.Active.ToString() && listing.IsLocallyEdited == true) { return; }

                RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

                // The stored listing's identifiers overwrite those from the request, so
                // validation, logging and the retry lookup below all use the listing's own values.
                queueMessage.eBayItemId = listing.eBayItemId;
                queueMessage.ListingId = listing.ListingId;
                queueMessage.eBayUserId = listing.eBayUserId;
                queueMessage.Site = listing.Site;

                // A seller account must exist for the listing's eBay user; otherwise an exception
                // is thrown and handled in the catch block.
                var account = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false) ?? throw new Exception(localizer["Invalid eBay User Id {0}", queueMessage.eBayUserId]);

                // This call is expected to set authToken, which ValidateRequest then checks.
                await CreateAuthTokenFromAccount(account).ConfigureAwait(false);

                // A non-empty result describes a token problem. It is added to the message's
                // Errors and processing stops without calling eBay.
                string validateRequestResult = ValidateRequest();

                if (!string.IsNullOrWhiteSpace(validateRequestResult))
                {
                    queueMessage.Errors.Add(validateRequestResult);
                    return;
                }

                // The listing's Site text must parse to a SiteCodeType value before an eBay call
                // can be made for that site.
                if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteId))
                {
                    throw new Exception(localizer["eBay site {0} associated with the seller account: {1} is invalid",
                        queueMessage.Site, queueMessage.eBayUserId]);
                }

                eBayAPIManagerType apiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

                var result = await apiManager.GetItemAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteId, listing.eBayItemId).ConfigureAwait(false);

                // When ProcessApiResponse reports false, the refresh stops here.
                if (!await ProcessApiResponse(result).ConfigureAwait(false))
                {
                    return;
                }

                AbstractResponseType response = result.Response;

                if (!(response is GetItemResponseType))
                {
                    return;
                }

                GetItemResponseType getItemResponse = (GetItemResponseType)response;

                // Any false result throws here. That covers a non-retryable eBay error, a locally
                // edited listing that is skipped, a listing deleted because its site is not
                // configured, and a failed save.
                if (!await UpdateListingFromApiResponse(listing, result, true).ConfigureAwait(false))
                {
                    throw new Exception(localizer["Failed to save listing in db, ItemId: {0}, ListingId: {1}",
                        listing.eBayItemId, listing.ListingId]);
                }

                // The listing rebuilt from eBay's item is read back, so what follows sees its current state.
                listing = await db.GetListingByIdAsync(queueMessage.CustomerId, listing.ListingId, false, null, null, null, true).ConfigureAwait(false) ?? listing;

                // Compatibility records are built from the item eBay just returned, tied to the
                // refreshed listing.
                List<ListingCompatibility> listingCompatibilities = ListingManager.CreateListingCompatibilitiesFromItem(getItemResponse.Item, listing);

                bool noCompatibilityCheckNeededForListing;

                // Existing records are kept only when eBay reports compatibilities but none could
                // be built. For example, ItemCompatibilityCount 5 with 0 records built leaves the
                // stored records untouched. A count of 0 or an unspecified count clears the stored
                // records, and any built records are saved.
                if (getItemResponse.Item.ItemCompatibilityCountSpecified && getItemResponse.Item.ItemCompatibilityCount > 0)
                {
                    noCompatibilityCheckNeededForListing = listingCompatibilities.Count > 0;
                }
                else
                {
                    noCompatibilityCheckNeededForListing = true;
                }

                // Don't check for compatibility if it is a motor listing and there are Notes or there are no Compatbaility records for it
                if (noCompatibilityCheckNeededForListing)
                {
                    // Replacement is delete-then-insert: every stored record is deleted in
                    // parallel, and all deletes finish before any save starts, so new records
                    // cannot be removed by a late delete.
                    List<ListingCompatibility> existingListingCompatibilities = await db.GetListingCompatibilitiesByIdAsync(queueMessage.CustomerId, listing.ListingId, false).ConfigureAwait(false);

                    if (existingListingCompatibilities != null && existingListingCompatibilities.Count > 0)
                    {
                        List<Task<bool>> deleteTasks = new List<Task<bool>>();

                        foreach (ListingCompatibility lc in existingListingCompatibilities)
                        {
                            var deleteTask = db.DeleteListingCompatibilitiesAsync(queueMessage.CustomerId, lc);

                            deleteTasks.Add(deleteTask);
                        }

                        await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                    }

                    if (listingCompatibilities.Count > 0)
                    {
                        List<Task> saveListingCompatibilityTasks = new List<Task>();

                        foreach (ListingCompatibility lc in listingCompatibilities)
                        {
                            // Each new record is stamped with the listing id before it is saved,
                            // because the records are saved concurrently and independently.
                            lc.ListingId = listing.ListingId;

                            Task saveListingCompatibilityTask = db.SaveListingCompatibilityAsync(queueMessage.CustomerId, lc);

                            saveListingCompatibilityTasks.Add(saveListingCompatibilityTask);
                        }

                        await Task.WhenAll(saveListingCompatibilityTasks).ConfigureAwait(false);
                    }
                }

                // Follow-up messages are queued to import the item's member messages and best
                // offers. This happens for every successful refresh, whatever the listing status.
                await InsertMessage_ImportMemberMessagesForItem(listing).ConfigureAwait(false);

                await InsertMessage_ImportBestOffersForItemAsync(listing).ConfigureAwait(false);

                // If listing is ended or completed, Execute rule, End listing with same sku, Archive listings
                if (listing.ListingStatus == ListingStatusCodeType.Ended.ToString() || listing.ListingStatus == ListingStatusCodeType.Completed.ToString())
                {
                    // Execute rule
                    if (listing.RuleId != null)
                    {
                        // The rule step returns the listing as it saved it, and the SKU and
                        // archive steps below work from that copy.
                        listing = await ProcessAutoRelistRuleAsync(listing).ConfigureAwait(false);
                    }

                    await EndOtherListingsWithSameSkuIfPreferenceSet(listing).ConfigureAwait(false);

                    await AutoArchiveIfPreferenceSet(listing).ConfigureAwait(false);
                }

                // Errors are cleared only on a full success. Early returns leave any errors added
                // earlier in place.
                queueMessage.Errors.Clear();

            }
            catch (Exception exc)
            {
                // The log names the eBay item id when one is known and falls back to the local
                // listing id otherwise.
                if (string.IsNullOrWhiteSpace(queueMessage.eBayItemId))
                {
                    if (_log != null) { _log.LogError(exc, "Exception refreshing listing Id: {listingId}", queueMessage.ListingId); }
                }
                else
                {
                    if (_log != null) { _log.LogError(exc, "Exception refreshing item Id: {itemId}", queueMessage.eBayItemId); }
                }

                // HandleException turns the exception into the codingError that the finally block
                // records.
                codingError = await HandleException(queueMessage, exc).ConfigureAwait(false);
            }
            finally
            {
                // Completion is written on every path through this method, using the shared
                // userError and codingError fields.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);

                // On desktop, other queued messages identical to this one are completed with the
                // same outcome, so duplicates are not processed again. This path casts db to
                // MongoDbManager, so on desktop the database manager must be that type.
                if (IsDesktop)
                {
                    List<QueueMessage> queueMessages = await ((MongoDbManager)db).GetAllSameQueuedMessages(queueMessage).ConfigureAwait(false);

                    foreach (QueueMessage qmR in queueMessages)
                    {
                        await db.SetMessageStatusToCompletedAsync(qmR, userError, codingError).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the listing refreshed from a GetItem response and returns true only when the save
        /// succeeds. It may throw for a retryable eBay error, and it sets userError or InfoMessages
        /// when it returns false for other reasons. retryEnabled allows exactly one retry after a
        /// concurrency conflict.
        /// </summary>
        private async Task<bool> UpdateListingFromApiResponse(Listing listing, TradingApiResponse apiResponse, bool retryEnabled)
        {
            object dbException = null;
            GetItemResponseType getItemResponse = (GetItemResponseType)apiResponse.Response;
            bool exceptionErrorCodeOneBayErrorMissing = false;

            // A response whose only error has code "17" takes a separate path: the listing is not
            // rebuilt from the item, and the stored copy is marked instead.
            if (getItemResponse.Errors != null && getItemResponse.Errors.Length == 1
                && getItemResponse.Errors[0].ErrorCode == "17")
            {
                exceptionErrorCodeOneBayErrorMissing = true;
            }

            if (!exceptionErrorCodeOneBayErrorMissing)
            {
                if (!eBayAPIManagerType.IsSuccessful(getItemResponse))
                {
                    // Retryable failures are thrown so that the message ends with a coding error.
                    // Other failures become a user error carrying eBay's errors, and its warnings
                    // are set to eBay's warnings.
                    if (eBayAPIManagerType.ShouldRetry(getItemResponse))
                    {
                        throw new Exception(apiResponse.ErrorMessage);
                    }
                    else
                    {
                        userError = UtilsType.CreateUserError(queueMessage, eBayAPIManagerType.GetAllMessages(getItemResponse, true));
                        userError.Warnings = eBayAPIManagerType.GetAllMessages(getItemResponse, false);
                        return false;
                    }
                }

                // This rebuilds the listing from the eBay item in this method's own reference (the
                // caller reads the saved listing back). With the unconditional-refresh flag unset, a
                // locally edited listing yields null and the refresh stops below with an info message.
                listing = await lm.CreateListingFromItemAsync(queueMessage.CustomerId, getItemResponse.Item, getItemResponse.Timestamp, !queueMessage.UnconditionalRefresh).ConfigureAwait(false);

                if (listing == null)
                {
                    queueMessage.InfoMessages.Add(localizer["Listing with eBay Item Id: '{0}' was not refreshed as it is locally edited but not yet submitted to eBay", getItemResponse.Item.ItemID]);

                    return false;
                }
            }
            else
            {
                // The stored listing is flagged as missing on eBay and forced to Ended, so the
                // ended-listing handling in ProcessMessage applies to it.
                listing.IsMissingOneBay = exceptionErrorCodeOneBayErrorMissing;
                listing.ListingStatus = ListingStatusCodeType.Ended.ToString();
            }

            // Set on both paths, so a saved refresh always clears the local-edit flag.
            listing.IsLocallyEdited = false;

            bool ok = false;

            try
            {
                // Only non-blank configured site codes count. A listing whose site is blank or not
                // configured for the customer is deleted instead of saved, and ok stays false.
                var taskAvailableSites = await db.GetAlleBaySitesConfiguredAsArrayAsync(queueMessage.CustomerId).ConfigureAwait(false);
                var availableSites = new List<string>();
                if (taskAvailableSites != null)
                {
                    foreach (var s in taskAvailableSites)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            availableSites.Add(s);
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(listing.Site) || !availableSites.Contains(listing.Site))
                {
                    // Delete the listing
                    await db.DeleteListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                }
                else
                {
                    ok = await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                }
            }
            catch (CosmosException exc)
            {
                // Cosmos DB failures are held for the conflict check below rather than logged. Any
                // other save failure is logged and returns false.
                dbException = exc;
            }
            catch (Exception exc)
            {
                if (_log != null) { _log.LogError(exc, "Exception saving Listing Id: {listingId}", listing.ListingId); }
                ok = false;
            }

            // A failed precondition is how Cosmos DB reports an ETag mismatch on a conditional
            // write. The listing is read again and the update is attempted once more with retry
            // disabled, so a second conflict returns false instead of looping.
            if (dbException is CosmosException && ((CosmosException)dbException).StatusCode == HttpStatusCode.PreconditionFailed
                && retryEnabled)
            {
                // The lookup uses the id and item id that ProcessMessage copied into queueMessage;
                // ListingId defaults to 0 if it is null.
                listing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId.GetValueOrDefault(), false, queueMessage.eBayItemId, null, null, true).ConfigureAwait(false);

                if (listing != null)
                {
                    ok = await UpdateListingFromApiResponse(listing, apiResponse, false).ConfigureAwait(false);
                }
            }

            return ok;
        }

        // Ends the active listings with the same sku if this preference is selected
        private async Task EndOtherListingsWithSameSkuIfPreferenceSet(Listing listing)
        {
            // Requires a SKU and the customer's SyncEndListingsWithSameSku preference. It is
            // called only for ended or completed listings.
            if (string.IsNullOrWhiteSpace(listing.Sku)) { return; }

            Preferences preferences = await db.GetPreferencesAsync(listing.CustomerId).ConfigureAwait(false);

            if (!preferences.SyncEndListingsWithSameSku) { return; }

            ListingStatusCodeType listingStatus = ListingStatusCodeType.Active;

            // Each Active listing with the same SKU gets its own EndListing message.
            List<Listing> listingsWithSameSku = await db.GetListingsBySku(listing.CustomerId, listingStatus.ToString(), listing.Sku);

            foreach (Listing l in listingsWithSameSku)
            {
                // Don't process the listing being refreshed
                if (l.ListingStatus == $"{ListingStatusCodeType.Active}")
                {
                    // Each end request is linked to the current message through ParentMessageId,
                    // uses end reason NotAvailable and is marked user-initiated.
                    QueueMessage qm = new QueueMessage(listing.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.EndListing)
                    {
                        ListingId = l.ListingId,
                        ParentMessageId = queueMessage.id,
                        EndReasonCode = $"{EndReasonCodeType.NotAvailable}",
                        IsUserInitiated = true
                    };

                    queueMessage.DebugMessages.Add($"Ended listing Id: {qm.ListingId} becuase it has the same Sku, Task Id: {qm.id}");

                    await db.SaveAndSendMessage(qm).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Archives listings that match the current one by SKU, by title, or by both, depending on
        /// the customer's AutoArchiveListingsPolicy. Active listings, listings with no status and
        /// listings already archived are never changed. Each archived listing is saved one at a
        /// time and noted in DebugMessages.
        /// </summary>
        private async Task AutoArchiveIfPreferenceSet(Listing listing)
        {
            Preferences preferences = await db.GetPreferencesAsync(listing.CustomerId).ConfigureAwait(false);

            AutoArchiveListingsPolicyEnum autoArchivePolicy = preferences.AutoArchiveListingsPolicy;

            if (autoArchivePolicy == AutoArchiveListingsPolicyEnum.None) { return; }

            List<Listing> listingsWithSameSku;
            List<Listing> listingsWithSameSku2;

            // Under the SKU-based policies a blank SKU stops the method. Ended and Completed
            // listings with that SKU are merged into one list before filtering.
            if (autoArchivePolicy == AutoArchiveListingsPolicyEnum.SKU || autoArchivePolicy == AutoArchiveListingsPolicyEnum.TitleAndSKU)
            {
                if (string.IsNullOrWhiteSpace(listing.Sku)) { return; }

                listingsWithSameSku = await db.GetListingsBySku(listing.CustomerId, ListingStatusCodeType.Ended.ToString(), listing.Sku);

                listingsWithSameSku2 = await db.GetListingsBySku(listing.CustomerId, ListingStatusCodeType.Completed.ToString(), listing.Sku);

                listingsWithSameSku.AddRange(listingsWithSameSku2);

                // The Completed results were already appended to the first list, so clearing this
                // list leaves the merged list intact.
                listingsWithSameSku2.Clear();

                foreach (Listing l in listingsWithSameSku)
                {
                    if (string.IsNullOrWhiteSpace(l.ListingStatus)) { continue; }

                    if (l.ListingStatus == $"{ListingStatusCodeType.Active}") { continue; }

                    // TitleAndSKU additionally requires an exact title match. For example, an
                    // ended listing with the same SKU but a different title is left alone.
                    if (autoArchivePolicy == AutoArchiveListingsPolicyEnum.TitleAndSKU && l.Title != listing.Title) { continue; }

                    if (l.IsArchived == true) { continue; }

                    l.IsArchived = true;

                    queueMessage.DebugMessages.Add($"Listing Id: {l.ListingId} was archived based on Archive policy - {autoArchivePolicy}");

                    await db.SaveListingAsync(l.CustomerId, l).ConfigureAwait(false);
                }
            }
            else if (autoArchivePolicy == AutoArchiveListingsPolicyEnum.Title)
            {
                if (string.IsNullOrWhiteSpace(listing.Title)) { return; }

                // The title query has no status filter, so Active listings are excluded in the
                // loop instead.
                listingsWithSameSku = await db.GetListingsByTitle(listing.CustomerId, listing.Title);

                foreach (Listing l in listingsWithSameSku)
                {
                    if (string.IsNullOrWhiteSpace(l.ListingStatus)) { continue; }

                    if (l.ListingStatus == $"{ListingStatusCodeType.Active}") { continue; }

                    if (l.IsArchived == true) { continue; }

                    l.IsArchived = true;

                    queueMessage.DebugMessages.Add($"Listing Id: {l.ListingId} was archived based on Archive policy - {autoArchivePolicy}");

                    await db.SaveListingAsync(l.CustomerId, l).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs the listing's auto-relist rule at most once. It duplicates the listing, works out
        /// the new price and quantity, and schedules a SubmitListing message for the duplicate. The
        /// outcome is recorded on the original listing through ExecutionStatus and
        /// eBayItemIdCreated.
        /// </summary>
        private async Task<Listing> ProcessAutoRelistRuleAsync(Listing listing)
        {
            // A recorded ExecutionTime means the rule already ran or was attempted for this
            // listing, so later refreshes do nothing.
            if (listing.ExecutionTime != null)
            {
                return listing;
            }

            try
            {
                // ExecutionTime is saved before any rule logic runs. If a later step throws, the
                // finally block still saves the listing with this time set, so the rule is not
                // attempted again.
                listing.ExecutionTime = DateTime.UtcNow;

                await db.SaveListingAsync(listing.CustomerId, listing).ConfigureAwait(false);

                AutoRelistRule rule = await db.GetAutoRelistRuleById(listing.CustomerId, (long)listing.RuleId);

                // The skip reasons below are recorded as ExecutionStatus and saved by the finally
                // block, without creating a duplicate.
                if (rule == null || rule.IsDisabled)
                {
                    // No rule or disabled rule - end
                    listing.ExecutionStatus = localizer["Rule does not exist or is disabled"];

                    return listing;
                }

                if (rule.ExecuteOnlyIfUnsold)
                {
                    if (listing.QuantitySold != null && listing.QuantitySold > 0)
                    {
                        // The Listing has been sold and the rule says exclude Listings with sold units - end
                        listing.ExecutionStatus = localizer["Rule skipped as listing has quantity sold"];

                        return listing;
                    }
                }

                decimal oldPrice = listing.StartPrice.GetValueOrDefault();

                decimal newPrice;

                // Price changes by a percentage of the current start price. For example, 20.00
                // with NewPricePercentage -10 gives 20.00 + (-2.00) = 18.00, which is skipped if
                // MinPrice is 19. A missing start price counts as 0.
                if (!rule.OriginalPrice)
                {
                    decimal newPriceDiff = oldPrice * (decimal)rule.NewPricePercentage / 100m;

                    newPrice = oldPrice + newPriceDiff;

                    if (newPrice < rule.MinPrice)
                    {
                        listing.ExecutionStatus = localizer["Rule skipped as the new price will become less than the rule allows"];

                        return listing;
                    }

                    // A MaxPrice of zero or less means there is no upper limit.
                    if (rule.MaxPrice > 0 && newPrice > rule.MaxPrice)
                    {
                        listing.ExecutionStatus = localizer["Rule skipped as the new price will become more than the rule allows"];

                        return listing;
                    }
                }
                else
                {
                    newPrice = (decimal)listing.StartPrice;
                }

                int qtyAvailable = listing.QuantityAvailable.GetValueOrDefault();
                int qtySold = listing.QuantitySold.GetValueOrDefault();

                int newQuantityAvailable;

                // Unless the original quantity is kept, only the unsold quantity is relisted. For
                // example, 5 available and 3 sold relists 2, while 5 and 5 gives 0 and skips the
                // rule.
                if (!rule.OriginalQuantity)
                {
                    newQuantityAvailable = qtyAvailable - qtySold;

                    if (newQuantityAvailable <= 0)
                    {
                        listing.ExecutionStatus = localizer["Rule skipped as listing does not have quantity left"];

                        return listing;
                    }
                }
                else
                {
                    newQuantityAvailable = qtyAvailable;
                }

                // The listing is duplicated, and the copy is loaded by its new id so its quantity,
                // price and rule id can be set below.
                var retVal = await lm.DuplicateAsync(listing.CustomerId, listing.ListingId, listing.IsTemplate, false, false).ConfigureAwait(false);

                Listing newListing = await db.GetListingByIdAsync(listing.CustomerId, retVal.NewListingId, false, null, null, null, true).ConfigureAwait(false);

                // Create an autorelist and schedule it according the rule - to be listed
                if (rule.WillBorrow)
                {
                    // Copy the rule id
                    newListing.RuleId = listing.RuleId;
                }

                newListing.QuantityAvailable = newQuantityAvailable;

                newListing.StartPrice = newPrice;

                // Must run it a bit after the listing ends - OR it will be created at the time below
                DateTime nextExecutionTime = (DateTime)listing.EndTime;

                if (!rule.Immediately)
                {

                    if (rule.Hours != null) { nextExecutionTime = nextExecutionTime.AddHours((double)rule.Hours); }
                    if (rule.Minutes != null) { nextExecutionTime = nextExecutionTime.AddMinutes((double)rule.Minutes); }
                }

                // A time already past is moved to one second from now. For example, 12:30 computed
                // at 13:00 becomes 13:00:01.
                if (nextExecutionTime < DateTime.UtcNow.AddSeconds(1))
                {
                    nextExecutionTime = DateTime.UtcNow.AddSeconds(1);
                }

                // A scheduled, system-initiated SubmitListing message for the duplicate, linked to
                // the current message as its parent.
                QueueMessage qm = new QueueMessage(newListing.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.SubmitListing)
                {
                    ListingId = newListing.ListingId,
                    IsTemplate = newListing.IsTemplate,
                    ParentMessageId = queueMessage.id,
                    StartDate = nextExecutionTime,
                    IsScheduled = true,
                    IsUserInitiated = false
                };

                // The message is stored before it is scheduled; the MessageService is created
                // lazily and receives the customer id only on desktop.
                await db.SaveMessage(qm).ConfigureAwait(false);

                if (IsDesktop)
                {
                    if (messageService == null) { messageService = new MessageService(newListing.CustomerId); }
                }
                else
                {
                    if (messageService == null) { messageService = new MessageService(null); }
                }

                // Now is the time to send the schedule
                await messageService.ScheduleMessageAsync(qm, nextExecutionTime).ConfigureAwait(false);

                // On success, the original listing records the execution time, a status, and an
                // "L-" reference to the new local listing id; the finally block saves these.
                listing.ExecutionTime = DateTime.UtcNow;
                listing.ExecutionStatus = $"Rule successfully executed.";
                listing.eBayItemIdCreated = $"L-{newListing.ListingId}";
            }
            finally
            {
                await db.SaveListingAsync(listing.CustomerId, listing).ConfigureAwait(false);
            }

            return listing;
        }

        /// <summary>
        /// Returns an empty string when the token is usable. Otherwise it returns a message for a
        /// missing token, a token needing reauthorization, or an expired refresh token. A blank
        /// eBayUserId, or any userError already set on the instance, makes it throw "Validation
        /// failed" instead of returning.
        /// </summary>
        private string ValidateRequest()
        {
            string errorMsg = string.Empty;

            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }
            else
            {
                if (authToken == null)
                {
                    errorMsg = "Invalid eBayUserId";

                    return errorMsg;
                }

                if (authToken.NeedsReAuth)
                {
                    errorMsg = "Token needs reauthorization";

                    return errorMsg;
                }

                if (authToken.RefreshTokenExpiresAt < DateTime.UtcNow)
                {
                    errorMsg = "Refresh token has expired";

                    return errorMsg;
                }
            }

            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }

            return errorMsg;
        }
    }
}

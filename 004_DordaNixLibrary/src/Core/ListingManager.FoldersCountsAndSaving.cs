/*
 * Builds SQL filters for listing folders, counts listings and saves, deletes and schedules listing
 * work through the database and the message queue. A folder request becomes a where clause in one
 * of three ways: a system folder's stored clause, a user-managed folder's list of listing ids, or
 * a rule-based folder's joined rule conditions. GetCountOfListingsAsync wraps a where clause into
 * a count query and a matching id query under the customer's listing partition key.
 * SaveListingInDb saves a listing and, for active listings, queues a submit message and then calls
 * ProcessForceEndListingFlag, which schedules or cancels a forced end message through the static
 * messageService. DeleteAllDataForeBayAccount removes an eBay account's data in batches, awaiting
 * each stage before starting the next.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Types;
using ClosedXML.Excel;
using UtilsType = DordaNix.Library.UtilsType;
using DordaNix.Library.Api.Requests;
using System.Text;
using Stripe;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using FluentValidation.Results;
using static MongoDB.Driver.WriteConcern;
using ShopifySharp;
using ShopifySharp.Filters;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using ExcelDataReader;
using ClosedXML.Graphics;
using static System.Net.WebRequestMethods;
using System.Net.Http.Json;
using Azure;

namespace DordaNix.Library.Core
{
    public partial class ListingManager
    {
        /// <summary>
        /// Created lazily by ProcessForceEndListingFlag and, being static, shared by every
        /// ListingManager instance; once set, the same service is reused for all later calls
        /// whatever customerId they carry.
        /// </summary>
        private static MessageService messageService = null;
        /// <summary>
        /// Holds the one shared HttpClient from SharedNonUIConstants, so no client is created per
        /// call.
        /// </summary>
        private static readonly HttpClient httpClient = SharedNonUIConstants.httpClient;

        /// <summary>
        /// The method could be made to take a list of listings to improve the efficiency but we keep it one for now
        /// The reason is when we call this method to determine the submisisonmode, we expect to obtain this from a cached listing
        /// Since only one listing is fetched at a time, this method will take a listing parameter instead of a list parameter
        /// If we ever do need to change it to a list, we need to inspect the code and determine which methods need the custom field and put it in a separate method
        /// </summary>
        /// <param name="listing"></param>
        /// <returns></returns>
        
        public static SubmissionModeEnum DetermineSubmissionMode(Listing listing)
        {
            // Any status other than empty, Active, Completed or Ended leaves the result Unknown,
            // so callers must handle that value. The status is compared to the enum names as
            // exact, case-sensitive strings, and a null listing throws before any check.
            SubmissionModeEnum submissionMode = SubmissionModeEnum.Unknown;

            if (String.IsNullOrWhiteSpace(listing.ListingStatus))
            {
                // A listing with no status has never been submitted, so it is added rather than
                // revised.
                submissionMode = SubmissionModeEnum.Add;
            }
            else if (listing.ListingStatus == ListingStatusCodeType.Active.ToString())
            {
                submissionMode = SubmissionModeEnum.Revise;
            }
            else if (listing.ListingStatus == ListingStatusCodeType.Completed.ToString() || listing.ListingStatus == ListingStatusCodeType.Ended.ToString())
            {
                // Completed and Ended share one mode: both are relisted, not revised.
                submissionMode = SubmissionModeEnum.Relist;
            }

            return submissionMode;
        }

        /// <summary>
        /// This method was extracted from the GetActiveListingsAsync as it is needed in the Impact Estimation as well.
        /// </summary>
        /// <param name="customerId">the CustomerId</param>
        /// <param name="request">The ShowListingsRequest providing the parameters.</param>
        /// <returns></returns>
        public async Task<string> BuildFolderWhereClauseAsync(string customerId, ShowListingsRequest request)
        {
            // Only the rule-based branch writes into this builder; the system and user-managed
            // branches return their own clause early. So only rule-based folders, and requests
            // that fall through, get the IsTemplate condition added below.
            StringBuilder whereClause = new StringBuilder();
            if (request.IsSystemFolder)
            {
                if (request.FolderId != null)
                {
                    // The system-folder clause is then narrowed by the optional eBay account and
                    // site, each with its quotes and backslashes escaped. These extra conditions
                    // apply to system folders only.
                    var systemFolderWhereClause = await GetWhereClauseForListingSystemFolderAsync(customerId, request).ConfigureAwait(false);
                    if (!String.IsNullOrWhiteSpace(request.eBayUserId))
                    {
                        systemFolderWhereClause += $" AND c.{nameof(Listing.eBayUserId)} = '{EscapeSqlLiteral(request.eBayUserId)}'";
                    }

                    if (!String.IsNullOrWhiteSpace(request.Site))
                    {
                        systemFolderWhereClause += $" AND c.{nameof(Listing.Site)} = '{EscapeSqlLiteral(request.Site)}'";
                    }

                    return systemFolderWhereClause;
                }
            }
            else if (!request.IsSystemFolder && !request.IsRuleBasedFolder)
            {
                if (request.FolderId != null)
                {
                    // The cast is safe here only because FolderId was checked just above; the
                    // helper returns either an id list clause or a clause that matches nothing.
                    return await GetWhereClauseForUserManagedFolderAsync(customerId, request.IsTemplate, (long)request.FolderId).ConfigureAwait(false);
                }
            }
            else
            {
                if (request.FolderId != null)
                {
                    // A missing folder or one with no rule conditions leaves the builder empty, so
                    // the method returns only the IsTemplate condition, which starts with " AND ".
                    var folder = await db.GetUserFolderByIdAsync(customerId, (long)request.FolderId).ConfigureAwait(false);
                    if (folder != null && folder.RuleConditions != null)
                    {
                        foreach(var ruleCondition in folder.RuleConditions)
                        {
                            DataTypeEnum dataType = ruleCondition.DataType;

                            // Each rule is packed into one pipe-separated search parameter in the
                            // order
                            // FieldName|DataType|Operator|StartingFieldValue|EndingFieldValue|CaseSensitiveSearch,
                            // and the helper turns it into a single condition. A null result skips
                            // that rule without adding a joining operator.
                            var whereClausefromRuleCondition = DataAccess.Helpers.BuildWhereClauseForSingleSearchParam($"{ruleCondition.FieldName}|{dataType}|{ruleCondition.Operator}|{ruleCondition.StartingFieldValue}|{ruleCondition.EndingFieldValue}|{ruleCondition.CaseSensitiveSearch}");
                            if (whereClausefromRuleCondition != null)
                            {
                                if (whereClause.Length > 0)
                                {
                                    // The folder's flag picks one operator for all joins, so rules
                                    // can't be mixed: they are either all ANDed or all ORed.
                                    if (folder.AllRuleConditionsMustBeTrue)
                                    {
                                        whereClause.Append(" AND ");
                                    }
                                    else
                                    {
                                        whereClause.Append(" OR ");
                                    }
                                }
                                whereClause.Append(whereClausefromRuleCondition);
                            }
                        }

                        if (whereClause.Length > 0)
                        {
                            // The parentheses keep an OR chain apart from the IsTemplate condition
                            // added next. With rules A and B ORed, the result is "(A OR B) AND
                            // c.IsTemplate = false" rather than "A OR B AND ...", which would bind
                            // the template check to B alone.
                            whereClause.Insert(0, "(").Append(")");
                        }
                    }
                }
            }
            // Templates and regular listings sit in the same partition, so the rule-based clause
            // must still choose one kind.
            if (request.IsTemplate)
            {
                whereClause.Append($" AND c.IsTemplate = true");
            }
            else
            {
                whereClause.Append($" AND c.IsTemplate = false");
            }

            return whereClause.ToString();
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Backslashes are doubled before quotes get their backslash; in the reverse order, the
            // backslash added before each quote would itself be doubled. For example, O'Brien
            // becomes O\'Brien.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public Task<string> GetWhereClauseForListingSystemFolderAsync(string customerId, ShowListingsRequest request)
        {
            // Casting the nullable FolderId throws when it is null, so callers must check FolderId
            // first, as BuildFolderWhereClauseAsync does.
            return GetWhereClauseForListingSystemFolderAsync(customerId, request.IsTemplate, (long)request.FolderId);
        }

        public async Task<string> GetWhereClauseForListingSystemFolderAsync(string customerId, bool isTemplate, long systemFolderId)
        {
            string systemFolderWhereClause;
            // Folder id 46 is built here from transaction data; every other system folder id takes
            // its clause from UtilsType.
            if (systemFolderId == 46)
            {
                // The lookup receives one date 21 days ago and one 11 days ago, both relative to
                // the current UTC time, so its result changes from run to run.
                DateTime transactionCreatedBeforeDate = DateTime.UtcNow.AddDays(-21);
                DateTime transactionCreatedAfterDate = DateTime.UtcNow.AddDays(-11);
                var itemIds = await db.GetAllItemIdsForUnpaidTransactionsBetweenDates(customerId, transactionCreatedBeforeDate, transactionCreatedAfterDate).ConfigureAwait(false);
                if (itemIds == null
                    || itemIds.Count == 0)
                {
                    // "1=2" is a condition no document meets, so a folder with no matching
                    // transactions shows no listings rather than all of them.
                    systemFolderWhereClause = "1=2";
                }
                else
                {
                    var itemIdsAsCSV = UtilsType.CollectionToCSV(itemIds, true, true, ",");
                    // Only listings that are not archived and not yet relisted are matched, with
                    // their eBay item ids from the transaction lookup as the IN list.
                    systemFolderWhereClause = $"c.{nameof(Listing.IsArchived)} = false AND c.{nameof(Listing.eBayItemId)} IN ({itemIdsAsCSV}) AND IS_NULL(c.{nameof(Listing.RelistedAsListingId)})";
                }
            }
            else
            {
                systemFolderWhereClause = DordaNix.Library.UtilsType.GetWhereClauseForListingSystemFolderAsync(customerId, isTemplate, systemFolderId);
            }

            return systemFolderWhereClause.ToString();
        }

        public async Task<string> GetWhereClauseForUserManagedFolderAsync(string customerId, bool isTemplate, long folderId)
        {
            // Template folders store content of type LT and listing folders type SL, so isTemplate
            // picks the content type to read.
            var folderContents = await db.GetAllFolderContentsInFolderAsync(customerId, folderId, isTemplate ? ContentTypeEnum.LT : ContentTypeEnum.SL).ConfigureAwait(false);
            ICollection<long> listingIds = new List<long>();
            foreach(var folderContent in folderContents)
            {
                // Int64.Parse throws on any ContentId that is not a whole number, which stops the
                // whole clause build.
                listingIds.Add(Int64.Parse(folderContent.ContentId));
            }

            var listingIdsAsCSV = UtilsType.CollectionToCSV(listingIds, false, true, ",");

            StringBuilder whereClause = new StringBuilder();
            // An empty folder gives an empty CSV, and "IN ()" would be invalid, so a clause that
            // matches nothing is used instead.
            if(String.IsNullOrWhiteSpace(listingIdsAsCSV))
            {
                whereClause.Append("1 = 2");
            } 
            else
            {
                // Archived listings are excluded even when they are still in the folder's
                // contents.
                whereClause.Append($"c.{nameof(Listing.IsArchived)} = false AND " +
                    $"c.{nameof(Listing.ListingId)} IN ({listingIdsAsCSV})");
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// The joins a where clause needs: one with the custom fields for its "cf." conditions and one with
        /// the variations for its "v." conditions.
        /// </summary>
        private static string JoinsForWhereClause(string whereClause) =>
            (whereClause.Contains("cf.") ? " join cf IN c.CustomFields" : "") + (whereClause.Contains("v.") ? " join v IN c.Variations" : "");

        public async Task<(long, string)> GetCountOfListingsAsync(string customerId, ShowListingsRequest listingRequest)
        {
            // Uses BuildWhereClauseAsync, which is separate from BuildFolderWhereClauseAsync
            // above; an empty result leaves only the partition filter, so the query covers all of
            // the customer's listing documents.
            var whereClause = await BuildWhereClauseAsync(customerId, listingRequest).ConfigureAwait(false);

            // The count and the id query take the same joins.
            var joins = JoinsForWhereClause(whereClause);
            // The partition key from MakePartitionKey limits both queries to this customer's
            // listing documents.
            string sqlQuery = $"SELECT VALUE COUNT(1) FROM c{joins} where " +
                $"c.{nameof(Listing.PartitionKey)} = '{db.MakePartitionKey(customerId, DataAccess.DocumentTypeEnum.Listing)}'";

            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                // The where clause is wrapped in parentheses so an OR inside it can't escape the
                // partition key condition.
                sqlQuery += " AND (" + whereClause + ")";
            }

            // The id query is built but not run here; it is returned to the caller alongside the
            // count so both use the same joins and filters.
            string Query = $"SELECT VALUE c.{nameof(Listing.ListingId)} FROM c{joins} where " +
                $"c.{nameof(Listing.PartitionKey)} = '{db.MakePartitionKey(customerId, DataAccess.DocumentTypeEnum.Listing)}'";

            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                Query += " AND (" + whereClause + ")";
            }

            long totalCount = await db.ExecuteCountSQLAsync(sqlQuery, CollectionIds.CustomerData).ConfigureAwait(false);
            return (totalCount, Query);
        }

        /// <summary>
        /// Deletes all eBay account related data, including listings, orders, transactions, and accounting data. 
        /// Also removes all folder items and associated documents for listings and transactions belonging to the specified eBay account.
        /// </summary>
        /// <param name="customerId">The identifier of the customer.</param>
        /// <param name="eBayUserId">The identifier of the eBay account.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task DeleteAllDataForeBayAccount(string customerId, string eBayUserId)
        {
            // One task list is reused for every stage, and each stage is awaited and cleared
            // before the next one starts, so related records are removed stage by stage rather
            // than all at once.
            List<Task> deleteTasks = new List<Task>();

            // The loop keeps running until GetBatchOfItemIds returns nothing, so it relies on
            // deleted listings no longer appearing in later batches. The last, empty pass still
            // runs the policy and profile deletions before it breaks.
            while (true)
            {
                //Delete all Listings in batches, then all DBAs and folders associated with the Listings 
                var itemIds = await db.GetBatchOfItemIds(customerId, eBayUserId).ConfigureAwait(false);
                bool isLastBatch = itemIds.Count == 0;
                Dictionary<string, long> mapOfListingIdByeBayItemId = new Dictionary<string, long>();
                foreach (var eBayItemId in itemIds)
                {
                    // The listing is looked up by eBay item id with listing id 0. Item ids with no
                    // stored listing are left out of the map, so their compatibilities and account
                    // entries are not deleted by the later stages.
                    var listing = await db.GetListingByIdAsync(customerId, 0, false, eBayItemId, null, null).ConfigureAwait(false);
                    if (listing != null)
                    {
                        // Dictionary.Add throws if the same eBay item id appears twice in one
                        // batch.
                        mapOfListingIdByeBayItemId.Add(eBayItemId, listing.ListingId);
                        deleteTasks.Add(db.DeleteListingAsync(customerId, listing));
                        foreach (var dba in await db.GetFoldersForContentIdAsync(customerId, ContentTypeEnum.SL, listing.ListingId.ToString()).ConfigureAwait(false))
                        {
                            deleteTasks.Add(db.DeleteFolderContent(customerId, dba));
                        }
                    }
                }
                // Task.WhenAll throws if any delete fails, which ends the method and leaves the
                // later stages undone for this batch.
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                deleteTasks.Clear();
                // The listing ids were kept in the map before deletion, so compatibilities can
                // still be found by id after their listings are gone.
                foreach (var listingId in mapOfListingIdByeBayItemId.Values)
                {
                    foreach (var listingCompatibility in await db.GetListingCompatibilitiesByIdAsync(customerId, listingId, false).ConfigureAwait(false))
                    {
                        deleteTasks.Add(db.DeleteListingCompatibilitiesAsync(customerId, listingCompatibility));
                    }
                    await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                    deleteTasks.Clear();
                }
                // This inner loop deletes every transaction for the account on the first outer
                // pass; on later passes it finds none and exits at once.
                while (true)
                {
                    //Delete all Transactions in batches, then all DBAs and folders associated with the Transactions 
                    var transactions = await db.GetBatchOfTransactionsForUser(customerId, eBayUserId).ConfigureAwait(false);
                    if (transactions.Count == 0)
                    {
                        break;
                    }
                    foreach (var transaction in transactions)
                    {
                        deleteTasks.Add(db.DeleteTransaction(customerId, transaction));
                        // Folder contents for a transaction are looked up by its OrderLineItemId
                        // under the SL content type.
                        foreach (var dba in await db.GetFoldersForContentIdAsync(customerId, ContentTypeEnum.SL, transaction.OrderLineItemId).ConfigureAwait(false))
                        {
                            deleteTasks.Add(db.DeleteFolderContent(customerId, dba));
                        }
                    }
                    await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                    deleteTasks.Clear();
                }
                foreach (var itemId in mapOfListingIdByeBayItemId.Keys)
                {
                    //Delete all accountEntries by itemId
                    foreach (var accountEntry in await db.GetAllAccountEntriesForItem(customerId, itemId).ConfigureAwait(false))
                    {
                        deleteTasks.Add(db.DeleteAccountEntry(customerId, accountEntry));
                    }
                    await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                    deleteTasks.Clear();
                }
                //Delete all Policy documents 
                foreach (var wlPaymentPolicy in await db.GetAllWLPaymentPoliciesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false))
                {
                    deleteTasks.Add(db.DeleteWLPaymentPolicy(customerId, wlPaymentPolicy));
                }
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                deleteTasks.Clear();
                foreach (var wlFulfillmentPolicy in await db.GetAllWLFulfillmentPoliciesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false))
                {
                    deleteTasks.Add(db.DeleteWLFulfillmentPolicy(customerId, wlFulfillmentPolicy));
                }
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                deleteTasks.Clear();
                foreach (var wlReturnPolicy in await db.GetAllWLReturnPoliciesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false))
                {
                    deleteTasks.Add(db.DeleteWLReturnPolicy(customerId, wlReturnPolicy));
                }
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                deleteTasks.Clear();
                foreach (var eBayShippingDiscountProfile in await db.GetAlleBayShippingDiscountProfileForUserIdAsync(customerId, eBayUserId).ConfigureAwait(false))
                {
                    deleteTasks.Add(db.DeleteeBayShippingDiscountProfile(customerId, eBayShippingDiscountProfile));
                }
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
                deleteTasks.Clear();
                if (isLastBatch)
                {
                    break;
                }
            }

        }

        public async Task SaveListingInDb(string customerId, Listing listing, string runTimeEnvironment, QueueMessage parentMessage = null, string activityLogId = null)
        {
            // The previous submission error and local-edit flag are reset on every save; only an
            // active listing sets the flag back to true below.
            listing.SubmissionError = null;
            listing.IsLocallyEdited = false;
            // Templates are never submitted, so they are saved as they are, whatever their status.
            if (listing.IsTemplate == true)
            {
                await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
                return;
            }
            
            if (!String.IsNullOrWhiteSpace(listing.ListingStatus))
            {
                if (listing.ListingStatus == $"{ListingStatusCodeType.Active}")
                {
                    // The listing is marked as locally edited before it is saved, so the stored
                    // copy shows a pending change while the SubmitListing message is queued.
                    listing.IsLocallyEdited = true;
                    await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
                    QueueMessage queueMessage = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.SubmitListing)
                    {
                        ActivityLogId = activityLogId,
                        ListingId = listing.ListingId,
                        ParentMessageId = parentMessage?.id
                    };

                    // The message is saved and sent only after the listing is saved, so the
                    // handler can read the updated listing by ListingId.
                    await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
                    // The subscription check is skipped and no task list is passed, so
                    // ProcessForceEndListingFlag saves the listing itself when it changes the
                    // forced end fields.
                    await ProcessForceEndListingFlag(listing, runTimeEnvironment, false, null).ConfigureAwait(false);
                }
                else
                {
                    // Any other non-empty status, such as Ended or Completed, gets DuplicateAsync
                    // with the listing's id instead, and the passed object itself is not saved by
                    // this method.
                    await DuplicateAsync(customerId, listing.ListingId, listing.IsTemplate, false, false).ConfigureAwait(false);
                    return;
                }
            }
            else
            {
                // An empty status means the listing was never submitted, so it is only saved and
                // no message is queued.
                await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            }
        }

        public async Task<string> TweetAsync(string customerId, List<long> listingIds)
        {
            var accounts = await db.GetAllTwitterAccountsAsync(customerId).ConfigureAwait(false);
            if (accounts == null
                || accounts.Count == 0)
            {
                // With no Twitter account, the localized message is returned at once and no
                // listing is looked up.
                return localizer["No Twitter account configured"];
            }

            // Errors are collected as HTML, each starting with "<br/>", so an empty return means
            // every listing was found and active. For example, one missing id and one ended
            // listing give two lines.
            string errorMessages = String.Empty;
            foreach (var listingId in listingIds)
            {
                // Listings are read and handled one at a time, in the order given.
                var listing = await db.GetListingByIdAsync(customerId, listingId, false, null, null, null).ConfigureAwait(false);
                if (listing == null)
                {
                    errorMessages += "<br/>" + localizer["Listing Id: {0} is invalid", listingId];
                }
                else if (listing.ListingStatus != $"{ListingStatusCodeType.Active}")
                {
                    errorMessages += "<br/>" + localizer["Listing Id: {0} is not active", listingId];
                }
                else
                {
                    await TweetAsync(customerId, listing, accounts).ConfigureAwait(false);
                }
            }

            return errorMessages;
        }

        private static async Task<string> TweetAsync(string customerId, Listing listing, List<TwitterAccount> accounts)
        {
            return await Task.FromResult(string.Empty);
        }

        private async Task<bool> GetDoNotRevisePricePreferenceAsync(string customerId)
        {
            var preferences = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);
            // Throws if GetPreferencesAsync returns null; otherwise it returns the stored
            // DoNotUpdatePriceOneBay setting.
            return preferences.DoNotUpdatePriceOneBay;
        }

        /// <summary>
        /// Sets the ForceEndTime proerty and adds a QueueMessage to end the item at the scheduled time.
        /// </summary>
        /// <param name="listing">The Listing Object</param>
        /// <param name="runTimeEnvironment">The environment where the application is running</param>
        /// <param name="checkSubscription">It will check the customer subscription if true</param>
        /// <param name="saveTasks">List of Tasks for saving various object to Database</param>
        /// <returns></returns>
        public async Task<bool> ProcessForceEndListingFlag(Listing listing, string runTimeEnvironment, bool checkSubscription, List<Task> saveTasks)
        {
            // Returns true only when a new forced end message is scheduled; cancelling an existing
            // one, skipping or a non-active listing all return false.
            bool messageInserted = false;
            var customerId = listing.CustomerId;
            if (!string.IsNullOrWhiteSpace(listing.ListingStatus))
            {
                if (listing.ListingStatus == $"{ListingStatusCodeType.Active}")
                {
                    if (listing.ForceEndListingBeforeAutoRenewal)
                    {
                        // EndTime must be set for active listings with this flag, since the cast
                        // throws on null; it is marked UTC so the comparisons below use UTC.
                        listing.EndTime = DateTime.SpecifyKind((DateTime)listing.EndTime, DateTimeKind.Utc);
                        if (listing.EndTime < DateTime.UtcNow.AddMinutes(5))
                        {
                            //do not schedule as it is too close to actual end time
                            return false;
                        }

                        // The end is scheduled one hour before EndTime, but never sooner than one
                        // minute from now. For example, with EndTime 10:00 and now 08:00 it is set
                        // for 09:00; with now 09:30, EndTime still passes the five-minute check,
                        // but 09:00 is past, so it becomes 09:31.
                        DateTime deemedEndDateUtc = ((DateTime)listing.EndTime).AddHours(-1);
                        deemedEndDateUtc = DateTime.SpecifyKind(deemedEndDateUtc, DateTimeKind.Utc);
                        if (deemedEndDateUtc < DateTime.UtcNow.AddMinutes(1))
                        {
                            deemedEndDateUtc = DateTime.UtcNow.AddMinutes(1);
                        }

                        // If a message is already scheduled for the exact same time, nothing is
                        // cancelled or saved. A time clamped to "now plus one minute" differs on
                        // each call, so such listings are rescheduled every time.
                        if (listing.ForceEndSequenceNumber != null
                            && listing.ForceEndTime != null
                            && listing.ForceEndTime == deemedEndDateUtc)
                        {
                            return false;
                        }
                        // On desktop the service is built with the customer id, otherwise with
                        // null, and only when none exists yet, since the static field is shared
                        // across calls.
                        if (isDesktop)
                        {
                            if (messageService == null)
                            {
                                messageService = new MessageService(customerId);
                            }
                        }
                        else if(messageService == null)
                        {
                            messageService = new MessageService(null);
                        }

                        if (listing.ForceEndSequenceNumber != null)
                        {
                            // The old scheduled message is cancelled before the new one is saved
                            // and scheduled, so at most one forced end remains per listing.
                            await messageService.CancelMessageAsync((long)listing.ForceEndSequenceNumber).ConfigureAwait(false);
                        }
                        listing.ForceEndTime = deemedEndDateUtc;

                        QueueMessage message = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.ForceEndListing)
                        {
                            ListingId = listing.ListingId,
                            EndReasonCode = EndReasonCodeType.NotAvailable.ToString(),
                            CheckForValidSubscription = checkSubscription,
                            IsScheduled = true,
                            IsUserInitiated = false
                        };

                        // The message is stored in the database before it is scheduled; the
                        // sequence number returned by scheduling is kept on the listing so it can
                        // be cancelled later.
                        await db.SaveMessage(message).ConfigureAwait(false);

                        listing.ForceEndSequenceNumber = await messageService.ScheduleMessageAsync(message, deemedEndDateUtc).ConfigureAwait(false);
                        // Callers that batch their saves pass a task list and await it themselves;
                        // otherwise the listing is saved here before returning.
                        if (saveTasks != null)
                        {
                            saveTasks.Add(db.SaveListingAsync(customerId, listing));
                        }
                        else
                        {
                            await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
                        }
                        messageInserted = true;
                    }
                    else if (listing.ForceEndSequenceNumber != null)
                    {
                        // With the flag turned off but a message still scheduled, that message is
                        // cancelled and both forced end fields are cleared so a later call won't
                        // try to cancel it again.
                        if (isDesktop)
                        {
                            if (messageService == null)
                            {
                                messageService = new MessageService(customerId);
                            }
                        }
                        else if (messageService == null)
                        {
                            messageService = new MessageService(null);
                        }
                        await messageService.CancelMessageAsync((long)listing.ForceEndSequenceNumber).ConfigureAwait(false);
                        listing.ForceEndTime = null;
                        listing.ForceEndSequenceNumber = null;
                        if (saveTasks != null)
                        {
                            saveTasks.Add(db.SaveListingAsync(customerId, listing));
                        }
                        else
                        {
                            await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
                        }
                    }
                }
            }

            return messageInserted;
        }
    }
}

/*
 * Turns order operations from the web API into database changes, calls to eBay and queued messages
 * for background processing. Import and refresh requests only queue messages and never call eBay
 * here. Marking an order as paid or shipped and adding tracking first look up the stored
 * transaction and its seller account, then call eBay with that seller's token and site. On success
 * they queue a RefreshOrder message so the stored order catches up with eBay. The remaining
 * methods change stored transactions, listings or folder contents directly: consignor data,
 * archive flags, actual costs and folder membership.
 */
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using ShopifySharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using Microsoft.Extensions.Localization;
using System.Linq;
using static WLWebApp.Resources.LocalizedMessages;
using MimeKit;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using System.Web;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Queues a single ImportOrdersForUser message for one seller and a date range, and returns
        /// it in a one-element list. The orders themselves are fetched later by whatever processes
        /// the queue.
        /// </summary>
        public async Task<List<QueueMessage>> ImportOrdersAsync(string customerId, ImportOrdersRequest request, string activityLogId)
        {
            if (string.IsNullOrWhiteSpace(request.eBayUserID))
            {
                throw new InvalidInputDataException(localizer["Seller account must be specified"]);
            }

            // The seller account must exist for this customer. A missing account throws here, with
            // the requested eBay user ID in the message.
            eBaySellerAccount sellerAccount = await db.GeteBaySellerAccountAsync(customerId, request.eBayUserID).ConfigureAwait(false)
                ?? throw new InvalidInputDataException(localizer["Specified seller account {0} does not exist", request.eBayUserID]);
            if (sellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["Seller account does not exist"]);
            }

            List<QueueMessage> messages = new();
            // CheckForValidSubscription is set to false, so the message asks for no subscription
            // check. The From/To range is passed through unchecked, and the environment is stored
            // as the enum's name string.
            QueueMessage qm = new(customerId, $"{request.RunTimeEnvironment}", MessageTypeEnum.ImportOrdersForUser)
            {
                ActivityLogId = activityLogId,
                eBayUserId = request.eBayUserID,
                StartDate = request.From,
                EndDate = request.To,
                CheckForValidSubscription = false
            };
            // The message is saved and sent before it is added to the returned list, so a failure
            // here returns nothing.
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            messages.Add(qm);
            return messages;
        }

        /// <summary>
        /// Queues one RefreshOrder message per distinct order picked by the request, and does not
        /// wait for any refresh to finish.
        /// </summary>
        public async Task RefreshOrdersAsync(string customerId, RefreshSalesRequest req, string activityLogId)
        {
            // Keys of the returned dictionary are order IDs, and each value is passed on as that
            // order's seller user ID. Being dictionary keys, the order IDs are distinct, so no
            // order is queued twice.
            Dictionary<string, string> uniqueOrderIds = await GetOrderIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.OrderIds)
                .ConfigureAwait(false);

            // Messages are awaited one after another. A failure part way through leaves the
            // earlier orders queued and the later ones not.
            foreach (string orderId in uniqueOrderIds.Keys)
            {
                await InsertMessage_RefreshOrderAsync(customerId, req.RunTimeEnvironment, orderId, uniqueOrderIds[orderId], activityLogId)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reports an order as paid to eBay, then queues a refresh of that order. Input is checked
        /// first: a blank order ID or an amount of zero or less (for example 0 or -5.00) is
        /// rejected before any database or eBay call.
        /// </summary>
        public async Task MarkOrderAsPaid(string customerId,
            RunTimeEnvironmentEnum runTimeEnvironment,
            string orderId, decimal amountPaid,
            string paymentMethod,
            string activityLogId)
        {
            if (string.IsNullOrWhiteSpace(orderId))
            {
                throw new InvalidInputDataException(localizer["Order Id must be specified"]);
            }

            if(amountPaid <= decimal.Zero)
            {
                throw new InvalidInputDataException(localizer["Amount paid must be a positive number"]);
            }

            // A null result and an empty list are both treated as an unknown order ID.
            List<Transaction> allTransactionsByOrderId = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false)
                ?? throw new InvalidInputDataException(localizer["Order Id is invalid"]);
            if (allTransactionsByOrderId.Count == 0)
            {
                throw new InvalidInputDataException(localizer["Order Id is invalid"]);
            }

            // The first stored line of the order stands for the whole order: its seller user ID
            // picks the account and token, and its SiteId picks the eBay site.
            Transaction transaction = allTransactionsByOrderId[0];

            eBaySellerAccount sellerAccount = await db.GeteBaySellerAccountAsync(customerId, transaction.SellerUserId).ConfigureAwait(false);
            if (sellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["SellerUserId specified in the transaction is invalid"]);
            }

            // The manager and the token both come from the environment passed in by the caller, so
            // both must belong to the same environment as the seller account.
            eBayAPIManagerType eBayAPIMgr = new eBayAPIManagerType(apiCredentials, runTimeEnvironment);
            AuthToken authToken = DataAccess.Helpers.GetAuthToken(sellerAccount, runTimeEnvironment);
            // Enum.Parse throws ArgumentException when the stored SiteId is not a SiteCodeType
            // member, so eBay is never called for such a transaction.
            SiteCodeType siteId = Enum.Parse<SiteCodeType>(transaction.SiteId);
            // The stored currency is parsed the same way, so an unrecognised currency code also
            // throws before the eBay call.
            Enum.Parse<CurrencyCodeType>(transaction.Currency);

            // The reply is cast with "as", so an unexpected reply type gives null, which then goes
            // to IsSuccessful.
            CompleteSaleResponseType? response = (await eBayAPIMgr.MarkOrderAsPaidAsync(customerId,
                    transaction.SellerUserId,
                    authToken,
                    siteId,
                    orderId,
                    amountPaid > decimal.Zero
                    ).ConfigureAwait(false)).Response as CompleteSaleResponseType;

            // On failure, every message eBay returned is joined into one text, one message per
            // line, and thrown as a plain Exception. No refresh is queued in that case.
            if (!eBayAPIManagerType.IsSuccessful(response))
            {
                List<string> eBayResponseMessages = eBayAPIManagerType.GetAllMessages(response, true);
                string eBayResponseMessage = string.Join(System.Environment.NewLine, eBayResponseMessages);
                throw new Exception(eBayResponseMessage);

            }

            // The refresh is queued only after eBay accepted the change, so the stored order is
            // reloaded with the new paid state.
            await InsertMessage_RefreshOrderAsync(customerId, runTimeEnvironment, orderId, transaction.SellerUserId, activityLogId)
                .ConfigureAwait(false);

        }

        /// <summary>
        /// Follows the same path as MarkOrderAsPaid: validate, use the first line's seller and
        /// site, call eBay, throw eBay's joined messages on failure, and queue a refresh on
        /// success. Unlike that path, it parses no currency and accepts any dateShipped value.
        /// </summary>
        public async Task MarkOrderAsShipped(string customerId,
            RunTimeEnvironmentEnum runTimeEnvironment,
            string orderId,
            DateTime dateShipped,
            string activityLogId)
        {
            if (string.IsNullOrWhiteSpace(orderId))
            {
                throw new InvalidInputDataException(localizer["Order Id must be specified"]);
            }

            List<Transaction> allTransactionsByOrderId = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false)
                ?? throw new InvalidInputDataException(localizer["Order Id is invalid"]);
            if (allTransactionsByOrderId.Count == 0)
            {
                throw new InvalidInputDataException(localizer["Order Id is invalid"]);
            }

            Transaction transaction = allTransactionsByOrderId[0];

            eBaySellerAccount sellerAccount = await db.GeteBaySellerAccountAsync(customerId, transaction.SellerUserId).ConfigureAwait(false);
            if (sellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["Seller User Id in transaction is invalid"]);
            }

            eBayAPIManagerType eBayAPIMgr = new eBayAPIManagerType(apiCredentials, runTimeEnvironment);
            AuthToken authToken = DataAccess.Helpers.GetAuthToken(sellerAccount, runTimeEnvironment);
            SiteCodeType siteId = Enum.Parse<SiteCodeType>(transaction.SiteId);

            CompleteSaleResponseType? response = (await eBayAPIMgr.MarkOrderAsShippedAsync(customerId,
                transaction.SellerUserId,
                authToken,
                siteId,
                orderId,
                dateShipped).ConfigureAwait(false)).Response as CompleteSaleResponseType;

            if (!eBayAPIManagerType.IsSuccessful(response))
            {
                List<string> eBayResponseMessages = eBayAPIManagerType.GetAllMessages(response, true);
                string eBayResponseMessage = string.Join(System.Environment.NewLine, eBayResponseMessages);
                throw new Exception(eBayResponseMessage);

            }

            await InsertMessage_RefreshOrderAsync(customerId, runTimeEnvironment, orderId, transaction.SellerUserId, activityLogId)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds and saves-and-sends one RefreshOrder message. Every eBay-changing method here
        /// ends with this call, and RefreshOrdersAsync calls it once per order.
        /// </summary>
        private async Task InsertMessage_RefreshOrderAsync(string customerId, RunTimeEnvironmentEnum runTimeEnvironment,
            string orderId, string sellerUserId, string activityLogId)
        {
            QueueMessage message = new(customerId, runTimeEnvironment.ToString(), MessageTypeEnum.RefreshOrder)
            {
                ActivityLogId = activityLogId,
                OrderId = orderId,
                eBayUserId = sellerUserId,
            };
            await db.SaveAndSendMessage(message).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches every transaction-view property with its available values filled in, and keeps
        /// only those marked IsSearchable, in their original order.
        /// </summary>
        public async Task<List<ColumnProperty>> GetListOfAvailableSearchPropertiesForTransactionViewAsync(string customerId)
        {
            List<ColumnProperty> availableProperties = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, populateAvailableValues: true)
                .ConfigureAwait(false);

            List<ColumnProperty> searchableProperties = new();

            foreach (ColumnProperty columnProperty in availableProperties)
            {
                if (columnProperty.IsSearchable)
                {
                    searchableProperties.Add(columnProperty);
                }
            }

            return searchableProperties;
        }

        /// <summary>
        /// Uses the same source list as the searchable variant, filtered on IsSortable instead. One
        /// property can appear in both results.
        /// </summary>
        public async Task<List<ColumnProperty>> GetListOfAvailableSortPropertiesForTransactionViewAsync(string customerId)
        {
            List<ColumnProperty> availableProperties = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, populateAvailableValues: true)
                .ConfigureAwait(false);

            List<ColumnProperty> sortableProperties = new();

            foreach (ColumnProperty columnProperty in availableProperties)
            {
                if (columnProperty.IsSortable)
                {
                    sortableProperties.Add(columnProperty);
                }
            }

            return sortableProperties;
        }

        /// <summary>
        /// Sends tracking details for one order line item to eBay, then refreshes the order that
        /// line belongs to. Tracking numbers and carriers are paired by position: the first number
        /// goes with the first carrier.
        /// </summary>
        public async Task UpdateTrackingInfo(string customerId, string orderLineItemId, TrackingInfoRequest trackingInfoRequest, string activityLogId)
        {
            if (string.IsNullOrWhiteSpace(orderLineItemId))
            {
                throw new InvalidInputDataException(localizer["Order Id must be specified"]);
            }

            // Only null lists and unequal counts are rejected. Two numbers with two carriers pass,
            // two numbers with one carrier throw, and two empty lists pass these checks.
            if (trackingInfoRequest.TrackingNumbers == null)
            {
                throw new InvalidInputDataException(localizer["At least one tracking number must be specified"]);
            }

            if (trackingInfoRequest.ShippingCarriers == null)
            {
                throw new InvalidInputDataException(localizer["At least one shipping carrier must be specified"]);
            }

            if (trackingInfoRequest.TrackingNumbers.Count != trackingInfoRequest.ShippingCarriers.Count)
            {
                throw new InvalidInputDataException(localizer["The count of tracking numbers and shipping carriers must be same"]);
            }

            // The line item is looked up, not the order, so the order ID used for the refresh
            // comes from the stored transaction.
            Transaction transaction = await db.GetTransactionByOrderLineItemIdAsync(customerId, orderLineItemId).ConfigureAwait(false)
                 ?? throw new InvalidInputDataException(localizer["OrderLineItemId is invalid"]);

            eBaySellerAccount sellerAccount = await db.GeteBaySellerAccountAsync(customerId, transaction.SellerUserId).ConfigureAwait(false);
            if (sellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["Seller User Id of transaction is invalid"]);
            }

            // The environment comes from the request body and is used for both the API manager and
            // the seller's token.
            eBayAPIManagerType eBayAPIMgr = new(apiCredentials, trackingInfoRequest.RunTimeEnvironment);
            AuthToken authToken = DataAccess.Helpers.GetAuthToken(sellerAccount, trackingInfoRequest.RunTimeEnvironment);
            SiteCodeType siteId = Enum.Parse<SiteCodeType>(transaction.SiteId);

            // The order line item ID, not the order ID, is what goes to eBay here.
            CompleteSaleResponseType? completeSaleResponse = (await eBayAPIMgr.AddShipmentTrackingDetailsAsync(
            customerId,
            transaction.SellerUserId,
            authToken,
            siteId,
            orderLineItemId,
            trackingInfoRequest.TrackingNumbers,
            trackingInfoRequest.ShippingCarriers).ConfigureAwait(false)).Response as CompleteSaleResponseType;

            // A failed reply is reported the same way as in the paid and shipped paths, and no
            // refresh is queued.
            if (!eBayAPIManagerType.IsSuccessful(completeSaleResponse))
            {
                List<string> eBayResponseMessages = eBayAPIManagerType.GetAllMessages(completeSaleResponse, true);
                string eBayResponseMessage = string.Join(System.Environment.NewLine, eBayResponseMessages);
                throw new Exception(eBayResponseMessage);

            }
            // The refresh is keyed by the transaction's OrderId, so the whole order is reloaded,
            // not just the line.
            await InsertMessage_RefreshOrderAsync(customerId, trackingInfoRequest.RunTimeEnvironment,
                transaction.OrderId, transaction.SellerUserId, activityLogId).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies consignor, consignor policy and consignor-paid values to sale lines in one
        /// batch. Each entry changes the listing behind its line and every line of the same order
        /// that sells the same item.
        /// </summary>
        public async Task BulkUpdateConsignorInfo(string customerId, BulkChangeSaleTransactionsRequest request)
        {
            if (request.ConsignorInfo == null || request.ConsignorInfo.Count == 0)
            {
                throw new InvalidInputDataException(localizer["Consignor info must be specified"]);
            }

            // Known consignor and policy IDs are loaded once into hash sets, so each entry is
            // checked without another database call.
            List<Consignor> allConsignors = await db.GetAllConsignors(customerId).ConfigureAwait(false);
            HashSet<long> uniqueConsignorIds = new();
            foreach (var consignor in allConsignors)
            {
                uniqueConsignorIds.Add(consignor.ConsignorId);
            }

            List<ConsignorPolicy> allConsignorPolicies = await db.GetAllConsignorPolicies(customerId).ConfigureAwait(false);
            HashSet<long> uniqueConsignorPolicyIds = new();
            foreach (var consignorPolicy in allConsignorPolicies)
            {
                uniqueConsignorPolicyIds.Add(consignorPolicy.ConsignorPolicyId);
            }

            List<Transaction> updatedTransactions = new();
            // Entries are validated and applied one at a time. An invalid entry throws after
            // listings from earlier entries may already have been saved, but before any
            // transaction is saved, because transactions are only written after this loop.
            foreach (SaleTransactionConsignorInfo consignorInfo in request.ConsignorInfo)
            {
                if (String.IsNullOrWhiteSpace(consignorInfo.OrderLineItemId))
                {
                    throw new InvalidInputDataException(localizer["Order Line Item Id must be specified"]);
                }

                // A null ID means "leave unchanged", so an entry may set only the consignor, only
                // the policy, only the paid flag, or any mix.
                if (consignorInfo.ConsignorId != null &&
                    !uniqueConsignorIds.Contains(consignorInfo.ConsignorId.Value))
                {
                    throw new InvalidInputDataException(localizer["Consignor Id: {0} is invalid", consignorInfo.ConsignorId]);
                }

                if (consignorInfo.ConsignorPolicyId != null &&
                    !uniqueConsignorPolicyIds.Contains(consignorInfo.ConsignorPolicyId.Value))
                {
                    throw new InvalidInputDataException(localizer["Consignor Policy Id: {0} is invalid", consignorInfo.ConsignorPolicyId]);
                }

                // An unknown line item ID throws, naming that ID.
                Transaction transaction = await db.GetTransactionByOrderLineItemIdAsync(customerId, consignorInfo.OrderLineItemId)
                    .ConfigureAwait(false)
                     ?? throw new InvalidInputDataException(localizer["Order Line Item Id {0} is invalid", consignorInfo.OrderLineItemId]);

                // The listing is touched only when a consignor or policy is given. It is written
                // only if one of the given values differs from what it holds.
                if (consignorInfo.ConsignorId != null || consignorInfo.ConsignorPolicyId != null)
                {
                    Listing? listing = await db.GetListingByIdAsync(customerId, 0, 
                        false, transaction.ItemId, null, null).ConfigureAwait(false);

                    if (listing != null)
                    {
                        bool changed = false;
                        if (consignorInfo.ConsignorId != null)
                        {
                            if(listing.ConsignorId != consignorInfo.ConsignorId)
                            {
                                changed = true;    
                                listing.ConsignorId = consignorInfo.ConsignorId;
                            }
                        }

                        if (consignorInfo.ConsignorPolicyId != null)
                        {
                            if (listing.ConsignorPolicyId != consignorInfo.ConsignorPolicyId)
                            {
                                changed = true;
                                listing.ConsignorPolicyId = consignorInfo.ConsignorPolicyId;
                            }
                        }

                        if(changed)  await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
                    }
                }

                // Each line of the order whose ItemId matches gets the consignor and policy. For
                // example, an order with lines A and B for item 7 and line C for item 8, given
                // line A, updates A and B but not C.
                List<Transaction> allTransactionsForOrder = await db.GetAllTransactionsByOrderIdAsync(customerId, transaction.OrderId).ConfigureAwait(false);
                foreach (Transaction t in allTransactionsForOrder)
                {
                    if (t.ItemId != transaction.ItemId)
                    {
                        continue;
                    }

                    if (consignorInfo.ConsignorId != null)
                    {
                        t.ConsignorId = consignorInfo.ConsignorId;
                    }

                    if (consignorInfo.ConsignorPolicyId != null)
                    {
                        t.ConsignorPolicyId = consignorInfo.ConsignorPolicyId;
                    }

                    // The paid flag is narrower than the consignor fields: it is applied only to
                    // the exact line item named in the entry.
                    if (consignorInfo.IsConsignorPaid != null
                        && t.OrderLineItemId == consignorInfo.OrderLineItemId)
                    {
                        t.IsConsignorPaid = consignorInfo.IsConsignorPaid;
                    }

                    // Duplicates are skipped with List.Contains, which uses the transaction type's
                    // equality. With several entries for one order, a line reached again is saved
                    // once, holding the values of the last entry applied.
                    if (!updatedTransactions.Contains(t))
                    {
                        updatedTransactions.Add(t);
                    }
                }
            }

            // All collected transactions are saved in sequence after every entry has been
            // processed.
            foreach (Transaction transaction in updatedTransactions)
            {
                await db.SaveTransaction(customerId, transaction).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Sets IsArchived on every line of each requested order, either for the listed order IDs
        /// or for all orders that match the query.
        /// </summary>
        public async Task ArchiveOrders(string customerId, ArchiveOrdersRequest request)
        {
            // With ProcessAllEligible, the request's own OrderIds list is replaced by the matching
            // order IDs, which are distinct.
            if (request.ProcessAllEligible)
            {
                Dictionary<string, string> eligibleOrderIds = await GetOrderIdsFromRequestAsync(customerId, request.ProcessAllEligible,
                    request.Query, request.OrderIds).ConfigureAwait(false);
                request.OrderIds = eligibleOrderIds.Keys.ToList();
            }

            // Without ProcessAllEligible, a null OrderIds list throws. An empty list passes and
            // changes nothing.
            if (request.OrderIds == null)
            {
                throw new InvalidInputDataException(localizer["Order Ids must be specified"]);
            }

            // Lookups run one order at a time, but saves are only started here and awaited
            // together at the end, so they can run at the same time.
            List<Task> saveTasks = new();
            foreach (string orderId in request.OrderIds)
            {
                List<Transaction> allTransactionsForOrderId = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);
                // Order IDs with no stored lines are skipped silently rather than rejected.
                if (allTransactionsForOrderId == null || allTransactionsForOrderId.Count == 0)
                {
                    continue;
                }

                foreach (Transaction t in allTransactionsForOrderId)
                {
                    // Only lines whose flag actually changes are saved. Re-archiving an archived
                    // order issues no writes.
                    if (t.IsArchived != request.IsArchived)
                    {
                        t.IsArchived = request.IsArchived;
                        saveTasks.Add(db.SaveTransaction(customerId, t));
                    }
                }
            }

            await Task.WhenAll(saveTasks).ConfigureAwait(false);

        }

        /// <summary>
        /// Puts sale lines into a manual folder and returns how many line IDs were placed. The IDs
        /// come either from the request or from every line that matches the query.
        /// </summary>
        public async Task<long> AddTransactionsToFolderAsync(string customerId, AddTransactionsToFolderRequest request)
        {
            // FolderId must be 1 or more. Errors in this method are ApplicationException, not
            // InvalidInputDataException.
            if (request.FolderId <= 0)
            {
                throw new ApplicationException(localizer["Folder Id must be a positive integer value"]);
            }

            // The request's OrderLineItemIds list is replaced by the resolved IDs, so the checks
            // below see the final list.
            request.OrderLineItemIds = await GetOrderLineItemIdsFromRequestAsync(customerId, request.AllSelected, request.Query, request.OrderLineItemIds)
                .ConfigureAwait(false);

            if (request.OrderLineItemIds == null || request.OrderLineItemIds.Count <= 0)
            {
                throw new ApplicationException(localizer["At least one OrderLineItemId must be specified"]);
            }

            Folder userFolder = await db.GetUserFolderByIdAsync(customerId, request.FolderId).ConfigureAwait(false)
                ?? throw new ApplicationException(localizer["There is no user folder with the specified FolderId"]);

            // Folders marked IsRuleBased are rejected: content cannot be placed in them by hand.
            if (userFolder.IsRuleBased)
            {
                throw new ApplicationException(localizer["Cannot put items in a Rule based folder"]);
            }

            Preferences? userPrefs = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);

            List<Task> tasks = new();

            // The one-folder-per-item rule applies by default. It is off only when the customer's
            // stored folder preferences turn it off, so missing preferences or missing folder
            // settings keep it on.
            bool enforceOneItemOneFolderPolicy = true;
            if (userPrefs != null && userPrefs.FolderBehavior != null)
            {
                enforceOneItemOneFolderPolicy = userPrefs.FolderBehavior.EnforceOneItemOneFolderPolicy;
            }
            // Under the rule, each line's existing memberships in every folder, including the
            // target folder, are scheduled for deletion. A null ID is looked up as an empty
            // string.
            if (enforceOneItemOneFolderPolicy)
            {
                foreach (string orderId in request.OrderLineItemIds)
                {
                    List<FolderContent> existingContents = await db.GetFoldersForContentIdAsync(customerId, ContentTypeEnum.SL, orderId ?? "")
                        .ConfigureAwait(false);

                    foreach (FolderContent folderContent in existingContents)
                    {
                        tasks.Add(db.DeleteFolderContent(customerId, folderContent));
                    }
                }
            }
            // All deletions finish before any new content is saved, so the new rows cannot be
            // removed by a deletion still running.
            await Task.WhenAll(tasks).ConfigureAwait(false);
            tasks.Clear();

            // One content row is saved per line ID, of content type SL, with null IDs stored as an
            // empty string.
            foreach (string orderId in request.OrderLineItemIds)
            {
                FolderContent folderContent = new()
                {
                    FolderId = request.FolderId,
                    ContentType = $"{ContentTypeEnum.SL}",
                    ContentId = orderId ?? ""
                };
                tasks.Add(db.SaveFolderContent(customerId, folderContent));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            // The count includes repeated IDs. For example, IDs ["1","1","2"] give 3, even though
            // only two distinct lines are placed.
            return request.OrderLineItemIds.Count;

        }

        /// <summary>
        /// Removes sale lines from one folder, resolving the IDs the same way as
        /// AddTransactionsToFolderAsync, and leaves other folders untouched.
        /// </summary>
        public async Task RemoveTransactionsFromFolderAsync(string customerId, RemoveTransactionsFromFolderRequest request)
        {
            if (request.FolderId <= 0)
            {
                throw new ApplicationException(localizer["Folder Id must be a positive integer value"]);
            }

            request.OrderLineItemIds = await GetOrderLineItemIdsFromRequestAsync(customerId, request.AllSelected, request.Query, request.OrderLineItemIds)
                .ConfigureAwait(false);

            if (request.OrderLineItemIds == null || request.OrderLineItemIds.Count <= 0)
            {
                throw new ApplicationException(localizer["At least one Order Id must be specified"]);
            }

            // Rule-based folders are not rejected here, unlike in the add path.
            Folder userFolder = await db.GetUserFolderByIdAsync(customerId, request.FolderId).ConfigureAwait(false);
            if (userFolder == null)
            {
                throw new ApplicationException(localizer["There is no user folder with the specified FolderId"]);
            }

            List<Task> tasks = new();

            // IDs that are not in the folder are skipped. Deletions for the rest are started here
            // and awaited together.
            foreach (string orderId in request.OrderLineItemIds)
            {
                FolderContent? existingContent = await db.GetFolderContentByIdAsync(customerId, request.FolderId,
                    ContentTypeEnum.SL, orderId ?? "").ConfigureAwait(false);

                if (existingContent != null)
                {
                    tasks.Add(db.DeleteFolderContent(customerId, existingContent));
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

        }

        /// <summary>
        /// Sets actual shipping and/or handling cost on every line of an order. The same value goes
        /// on each line, and it is not split between lines.
        /// </summary>
        public async Task UpdateActualCosts(string customerId, string orderId, decimal? actualShippingCost, decimal? actualHandlingCost)
        {
            if (string.IsNullOrWhiteSpace(orderId))
            {
                throw new InvalidInputDataException(localizer["Order Id must be specified"]);
            }

            List<Transaction> allTransactionsForOrder = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);

            // The order's existence is checked before the costs, so an unknown order is reported
            // even when both costs are null.
            if (allTransactionsForOrder == null || allTransactionsForOrder.Count == 0)
            {
                throw new InvalidInputDataException(localizer["Order Id {0} is invalid", orderId]);
            }

            // A null cost means "leave unchanged". Zero is a real value and is stored, so passing
            // 0 for shipping clears it to 0.00 on each line.
            if (actualHandlingCost == null && actualShippingCost == null)
            {
                throw new InvalidInputDataException(localizer["At least one of actual handling or actual shipping cost must be specified"]);
            }

            // Each line is saved as soon as it is updated. A failing save leaves earlier lines
            // with the new costs and later ones without.
            foreach (Transaction transaction in allTransactionsForOrder)
            {
                if (actualHandlingCost != null)
                {
                    transaction.O_ActualHandlingCost = actualHandlingCost.Value;
                }
                if (actualShippingCost != null)
                {
                    transaction.O_ActualShippingCost = actualShippingCost.Value;
                }

                await db.SaveTransaction(customerId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns every stored line of one order as response objects, with the transaction column
        /// properties attached. The caller must hold the ManageSales permission.
        /// </summary>
        public async Task<ApiResponse> GetOrderDetails(string customerId, string employeeCustomerId, string orderId)
        {
            // The permission is checked for employeeCustomerId, while the data is read for
            // customerId. A non-blank message from the check means the permission is missing, and
            // that message becomes the exception text.
            string message = await CheckPermissionAsync(employeeCustomerId, Permission.ManageSales).ConfigureAwait(false);
            if (!String.IsNullOrWhiteSpace(message))
            {
                throw new InsufficientPermissionException(message);
            }

            if (string.IsNullOrWhiteSpace(orderId))
            {
                throw new InvalidInputDataException(localizer["Order Id must be specified"]);
            }

            // Only a null result throws here. An empty list gives a 200 response with empty Data.
            List<Transaction> allTransactionsForOrder = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false)
                ?? throw new InvalidInputDataException(localizer["Order Id {0} is invalid", orderId]);

            // Each Transaction is mapped to a TransactionResponse by
            // UtilsType.CreateTargetsFromSources, and the list keeps the stored order.
            List<TransactionResponse> responses = UtilsType.CreateTargetsFromSources<TransactionResponse, Transaction>(allTransactionsForOrder);
            return new ApiResponse()
            {
                StatusCode = (int)System.Net.HttpStatusCode.OK,
                Data = responses,
                ColumnProperties = GetColumnPropertiesForTransactions(),
            };
        }
    }
}

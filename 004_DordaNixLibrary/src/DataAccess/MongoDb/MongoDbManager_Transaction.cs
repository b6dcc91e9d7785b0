/*
 * Queries a customer's records in the Transaction collection by seller, order, line item, item or
 * creation date. Several methods fetch the matching documents with SearchAsync and then project,
 * deduplicate, or pick the earliest or latest CreatedDate in C# loops. DoesOrderIdExistAsync uses
 * Count instead of SearchAsync. The date queries combine the criteria turned into a filter by
 * CreateFilterDefinition with inclusive Gte and Lte bounds on CreatedDate.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        /// <summary>
        /// The eBayUserId argument is matched against the SellerUserId field, and no limit is
        /// passed with the criteria.
        /// </summary>
        public Task<List<Transaction>> GetBatchOfTransactionsForUser(string customerId, string eBayUserId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "SellerUserId", eBayUserId }
            };
            return SearchAsync<Transaction>(MongoCollectionNames.Transaction, criteria);
        }

        public async Task<List<string>> GetAllOrderLineItemIdsForUser(string customerId, string eBayUserId)
        {
            List<Transaction> transactions = await GetBatchOfTransactionsForUser(customerId, eBayUserId).ConfigureAwait(false);
            List<string> itemIds = new List<string>();
            foreach (var transaction in transactions)
            {
                // There is no deduplication here: each transaction adds its OrderLineItemId, null
                // or not.
                itemIds.Add(transaction.OrderLineItemId);
            }
            return itemIds;
        }

        public async Task<List<string>> GetAllOrderIdsForUser(string customerId, string eBayUserId)
        {
            List<Transaction> transactions = await GetBatchOfTransactionsForUser(customerId, eBayUserId).ConfigureAwait(false);
            List<string> itemIds = new List<string>();
            foreach (var transaction in transactions)
            {
                // Keeps each OrderId once, in order of first appearance, since several line-item
                // transactions can share one order.
                if(!itemIds.Contains(transaction.OrderId))
                {
                    itemIds.Add(transaction.OrderId);
                }
            }
            return itemIds;
        }

        public async Task<Transaction> GetTransactionByOrderLineItemIdAsync(string customerId, string orderLineItemId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
                {
                    { "CustomerId", customerId },
                    { "OrderLineItemId", orderLineItemId }
                };
            // Gives null when no line item matches. If several match, the first one SearchAsync
            // returns wins.
            var transaction = (await SearchAsync<Transaction>(MongoCollectionNames.Transaction, criteria).ConfigureAwait(false)).FirstOrDefault();
            return transaction;
        }

        public Task<List<Transaction>> GetAllTransactionsByOrderIdAsync(string customerId, string orderId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
                {
                    { "CustomerId", customerId },
                    { "OrderId", orderId }
                };
            return SearchAsync<Transaction>(MongoCollectionNames.Transaction, criteria);
        }

        public async Task<bool> DoesOrderIdExistAsync(string customerId, string orderId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
                {
                    { "CustomerId", customerId },
                    { "OrderId", orderId }
                };
            // Answers true for one or more matching transactions, using Count rather than loading
            // documents through SearchAsync.
            return (await Count<Transaction>(MongoCollectionNames.Transaction, criteria).ConfigureAwait(false)) > 0;
        }

        public Task<List<Transaction>> GetTransactionsByItemIdAsync(string customerId, string itemId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
                {
                    { "CustomerId", customerId },
                    { "ItemId", itemId }
                };
            return SearchAsync<Transaction>(MongoCollectionNames.Transaction, criteria);
        }

        /// <summary>
        /// Runs one search per item id, awaited in turn, so n ids mean n searches. An id listed
        /// twice adds its transactions twice, and an empty list returns an empty list.
        /// </summary>
        public async Task<List<Transaction>> GetTransactionsByItemIdsAsync(string customerId, List<string> itemIds)
        {
            List<Transaction> transactions = new List<Transaction>();
            foreach(var itemId in itemIds)
            {
                List<Transaction> batch = await GetTransactionsByItemIdAsync(customerId, itemId).ConfigureAwait(false);
                if (batch != null) transactions.AddRange(batch);
            }
            return transactions;
        }

        public async Task<List<string>> GetAllOrderLineItemIds(string customerId)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
                {
                    { "CustomerId", customerId },
                };
            var transactions = await SearchAsync<Transaction>(MongoCollectionNames.Transaction, criteria).ConfigureAwait(false);
            List<string> orderIds = new List<string>();
            foreach (var transaction in transactions)
            {
                // As in GetAllOrderLineItemIdsForUser, the ids are neither deduplicated nor
                // checked for null, despite the variable's name.
                orderIds.Add(transaction.OrderLineItemId);
            }
            return orderIds;
        }

        public async Task<List<DateTime>> GetAllUniqueTransactionDates(string customerId, DateTime startDate, DateTime endDate)
        {
            var filter = CreateFilterDefinition<Transaction>(new Dictionary<string, object>()
            {
                { "CustomerId", customerId }
            });
            // Both bounds are inclusive, so a transaction created exactly at endDate is included.
            filter = filter & Builders<Transaction>.Filter.Gte("CreatedDate", startDate) & Builders<Transaction>.Filter.Lte("CreatedDate", endDate);
            var transactions = await SearchAsync<Transaction>(MongoCollectionNames.Transaction, filter).ConfigureAwait(false);
            // Collects distinct full DateTime values, not calendar days: two sales on one day at
            // different times give two entries. A HashSet's enumeration order is not sorted, so
            // the returned list is unordered.
            HashSet<DateTime> transactionHash = new HashSet<DateTime>();
            foreach (var transaction in transactions)
            {
                if (!transactionHash.Contains(transaction.CreatedDate))
                {
                    transactionHash.Add(transaction.CreatedDate);
                }
            }
            return new List<DateTime>(transactionHash);
        }

        /// <summary>
        /// Each optional argument adds an equality criterion only when given. A blank eBayUserId, a
        /// null consignorId or a null onlyPaidConsignors leaves that field unfiltered. Passing
        /// false for onlyPaidConsignors selects transactions whose IsConsignorPaid is false; it
        /// does not select everything.
        /// </summary>
        public Task<List<Transaction>> GetAllTransactionsInDateRange(string customerId, DateTime? startDate, DateTime? endDate, string eBayUserId = null, long? consignorId= null, bool? onlyPaidConsignors = null)
        {
            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId }
            };
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                criteria.Add("SellerUserId", eBayUserId);
            }
            if (consignorId != null)
            {
                criteria.Add("ConsignorId", consignorId);
            }
            if (onlyPaidConsignors != null)
            {
                criteria.Add("IsConsignorPaid", onlyPaidConsignors.Value);
            }
            var filter = CreateFilterDefinition<Transaction>(criteria);
            // Both bounds are inclusive. A missing bound leaves that end of the range open.
            if (startDate.HasValue) filter = filter & Builders<Transaction>.Filter.Gte("CreatedDate", startDate.Value);
            if (endDate.HasValue) filter = filter & Builders<Transaction>.Filter.Lte("CreatedDate", endDate.Value);
            return SearchAsync<Transaction>(MongoCollectionNames.Transaction, filter);
        }

        public async Task<DateTime?> GetDateOfFirstSaleFromItem(string customerId, string itemId)
        {
            List<Transaction> transactions = await GetTransactionsByItemIdAsync(customerId, itemId).ConfigureAwait(false);
            // Stays null when the item has no transactions. Otherwise it ends as the earliest
            // CreatedDate: times t=5, t=2 and t=9 yield t=2.
            DateTime? firstSale = null;
            foreach (var transaction in transactions)
            {
                if (firstSale == null)
                {
                    firstSale = transaction.CreatedDate;
                }
                else if (transaction.CreatedDate < firstSale)
                {
                    firstSale = transaction.CreatedDate;
                }
            }
            return firstSale;
        }

        public async Task<DateTime> GetLastTransactionDate(string customerId)
        {
            var transactions = await SearchAsync<Transaction>(MongoCollectionNames.Transaction, new Dictionary<string, object>()
            {
                { "CustomerId", customerId }
            }).ConfigureAwait(false);
            DateTime? startDate = null;
            foreach (var transaction in transactions)
            {
                if (startDate == null)
                {
                    startDate = transaction.CreatedDate;
                }
                else if (transaction.CreatedDate > startDate)
                {
                    startDate = transaction.CreatedDate;
                }
            }
            // With no transactions this returns the current UTC time, so a caller cannot tell an
            // empty collection from a sale made just now.
            return startDate ?? DateTime.UtcNow;
        }

        public async Task<List<string>> GetAllItemIdsForUnpaidTransactionsBetweenDates(string customerId, DateTime minSaleDate, DateTime maxSaleDate)
        {
            // Reduces the unpaid transactions in the range to their distinct ItemIds, kept in
            // order of first appearance.
            var transactions = await GetAllUnpaidTransactionsBetweenDates(customerId, minSaleDate, maxSaleDate).ConfigureAwait(false);
            List<string> itemIds = new List<string>();
            foreach (var transaction in transactions)
            {
                if (!itemIds.Contains(transaction.ItemId))
                {
                    itemIds.Add(transaction.ItemId);
                }
            }
            return itemIds;
        }

    }
}

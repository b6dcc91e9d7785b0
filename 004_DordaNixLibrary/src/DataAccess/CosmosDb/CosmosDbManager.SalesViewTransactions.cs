/*
 * Fetches one customer's transactions within a date range, optionally filtered by status ids. Each
 * order becomes its own row carrying the payment date and the order's amounts. All result pages
 * are gathered into a single list.
 */
using Microsoft.Azure.Cosmos;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        /// <summary>
        /// DateFrom and DateTo must both have values, since .Value throws on an empty nullable.
        /// </summary>
        public async Task<List<Transaction>> GetAllAsync(string customerId, ShowSalesRequest request)
        {
            var transactions = new List<Transaction>();
            var partitionKey = new PartitionKey(customerId);
            // The JOIN yields one row per order, so a transaction with three orders returns three
            // rows, each filling only these four fields of Transaction.
            var queryText = @"
                SELECT t.PaymentDate, o.TotalValue, o.Insurance, o.OtherFees 
                FROM t 
                JOIN o IN t.Orders 
                WHERE t.Class = @class 
                AND t.PaymentDate >= @dateFrom 
                AND t.PaymentDate <= @dateTo";

            // A null or empty StatusIds list leaves the status filter out entirely.
            var hasStatusIds = request.StatusIds != null && request.StatusIds.Any();
            if (hasStatusIds)
            {
                queryText += @" AND ARRAY_CONTAINS(@statusIds, t.TransactionStatusId)";
            }

            var queryDefinition = new QueryDefinition(queryText)
                .WithParameter("@class", nameof(Transaction))
                .WithParameter("@dateFrom", request.DateFrom.Value.ToString("yyyy-MM-ddTHH:mm:ssZ"))
                .WithParameter("@dateTo", request.DateTo.Value.ToString("yyyy-MM-ddTHH:mm:ssZ"));

            if (hasStatusIds)
            {
                queryDefinition = queryDefinition.WithParameter("@statusIds", request.StatusIds);
            }

            // Setting the partition key limits the query to this customer's partition.
            var iterator = _container.GetItemQueryIterator<Transaction>(queryDefinition, requestOptions: new QueryRequestOptions()
            {
                PartitionKey = partitionKey
            });
            // Pages are read until none remain, so the full result is held in memory.
            while (iterator.HasMoreResults)
            {
                var results = await iterator.ReadNextAsync();
                transactions.AddRange(results);
            }
            return transactions;
        }
    }
}

using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        private const string SaleOpen = " AND c.IsArchived = false AND NOT (IS_STRING(c.OrderStatus) AND c.OrderStatus IN ('Cancelled', 'CancelPending'))";
        private const string SaleUnpaid = SaleOpen + " AND c.IsPaid = false AND c.IsShipped = false";
        private const string SalePaidNotShipped = SaleOpen + " AND c.IsPaid = true AND c.IsShipped = false";
        private const string SalePaidShipped = SaleOpen + " AND c.IsPaid = true AND c.IsShipped = true";

        /// <summary>
        /// Conditions of the sales system folders (same folder ids and rules as the desktop manager):
        /// the age folders split unpaid and paid-not-shipped sales into 7-day bands of CreatedDate;
        /// other ids (1, 1007, 2001) add nothing.
        /// </summary>
        private static readonly Dictionary<long, string> salesSystemFolderConditions = new()
        {
            { 1001, " AND c.IsArchived = false" },
            { 1002, " AND c.IsArchived = true" },
            { 1003, SaleUnpaid },
            { 1004, SalePaidNotShipped },
            { 1005, SalePaidShipped },
            { 1008, SaleUnpaid + " AND c.CreatedDate > @days7" },
            { 1009, SaleUnpaid + " AND c.CreatedDate < @days7 AND c.CreatedDate > @days14" },
            { 1010, SaleUnpaid + " AND c.CreatedDate < @days14 AND c.CreatedDate > @days21" },
            { 1011, SaleUnpaid + " AND c.CreatedDate < @days21 AND c.CreatedDate > @days28" },
            { 1012, SaleUnpaid + " AND c.CreatedDate < @days28" },
            { 2002, SalePaidNotShipped + " AND c.CreatedDate > @days7" },
            { 2003, SalePaidNotShipped + " AND c.CreatedDate < @days7 AND c.CreatedDate > @days14" },
            { 2004, SalePaidNotShipped + " AND c.CreatedDate < @days14 AND c.CreatedDate > @days21" },
            { 2005, SalePaidNotShipped + " AND c.CreatedDate < @days21 AND c.CreatedDate > @days28" },
            { 2006, SalePaidNotShipped + " AND c.CreatedDate < @days28" },
        };

        private static readonly long[] salesSystemFolderIds = [1, 1001, 1002, 1003, 1004, 1005, 1007, 1008, 1009, 1010, 1011, 1012, 2001, 2002, 2003, 2004, 2005, 2006];

        /// <summary>
        /// WHERE conditions (after the partition key) for a sales view request, as in the desktop
        /// manager: the search conditions (a rule-based folder's rules replace them), and the system or
        /// user-managed folder, seller and site, which apply with a search only when searching within
        /// the folder ("All" then stands for every seller account or site).
        /// </summary>
        private async Task<(string conditions, Dictionary<string, object> parameters)> BuildWhereClauseAsync(string customerId, ShowSalesRequest request)
        {
            var utcNow = DateTime.UtcNow;
            var parameters = new Dictionary<string, object>
            {
                { "@days7", utcNow.AddDays(-7) }, { "@days14", utcNow.AddDays(-14) }, { "@days21", utcNow.AddDays(-21) }, { "@days28", utcNow.AddDays(-28) }
            };
            var conditions = "";
            if (request.IsRuleBasedFolder)
            {
                // A missing folder, or one without rules, matches every sale.
                var folder = await GetUserFolderByIdAsync(customerId, request.FolderId!.Value).ConfigureAwait(false);
                if (folder?.RuleConditions == null)
                {
                    return (conditions, parameters);
                }
                request.SearchParams = new SearchModel
                {
                    MustSatisfyAllConditions = folder.AllRuleConditionsMustBeTrue,
                    SearchConditions = new List<RuleCondition>(folder.RuleConditions)
                };
            }
            var searching = request.SearchParams?.SearchConditions?.Count > 0;
            if (searching)
            {
                conditions += BuildSearchConditions(request.SearchParams!, request.IncludeArchived, false, parameters);
                if (!request.SearchParams!.SearchWithinFolder)
                {
                    return (conditions, parameters);
                }
            }
            if (request.IsSystemFolder == true)
            {
                conditions += salesSystemFolderConditions.GetValueOrDefault(request.FolderId!.Value, "");
            }
            else
            {
                // Sales folder contents name order line items; an empty folder does not narrow the sales.
                var orderLineItemIds = (await GetAllFolderContentsInFolderAsync(customerId, request.FolderId!.Value, ContentTypeEnum.SL).ConfigureAwait(false))
                    .Select(fc => fc.ContentId).ToList();
                if (orderLineItemIds.Count > 0)
                {
                    conditions += $" AND ARRAY_CONTAINS(@orderLineItemIds, c.{nameof(Transaction.OrderLineItemId)})";
                    parameters.Add("@orderLineItemIds", orderLineItemIds);
                }
            }
            if (!string.IsNullOrWhiteSpace(request.eBayUserId) && !(searching && request.eBayUserId == "All"))
            {
                conditions += $" AND c.{nameof(Transaction.SellerUserId)} = @sellerUserId";
                parameters.Add("@sellerUserId", request.eBayUserId);
            }
            if (!string.IsNullOrWhiteSpace(request.eBaySiteId) && !(searching && request.eBaySiteId == "All"))
            {
                conditions += $" AND c.{nameof(Transaction.ListingSiteId)} = @listingSiteId";
                parameters.Add("@listingSiteId", request.eBaySiteId);
            }
            return (conditions, parameters);
        }

        /// <summary>
        /// The query takes its values as parameters, so no self-contained ids query comes back.
        /// </summary>
        public async Task<(long count, string? idsSql)> GetCountOfOrdersAsync(string customerId, ShowSalesRequest request)
        {
            var (conditions, parameters) = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);
            return (await CountPartitionAsync(customerId, DocumentTypeEnum.Transaction, conditions, parameters).ConfigureAwait(false), null);
        }
    }
}

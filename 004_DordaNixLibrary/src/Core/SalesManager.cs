/*
 * Lists and counts a customer's sales records and turns eBay order data into stored transaction
 * documents. The query methods assemble SQL text in three parts: a partition filter on the
 * customer's transaction documents, an optional where clause, and (for listings) a column list and
 * ORDER BY. The where clause comes from explicit search conditions or from the selected folder;
 * the columns and sort come from the saved view and sort settings. The listing method writes its
 * results and the sort it chose back onto the request object. CreateTransactionAsync merges an
 * eBay order and one of its line-item transactions into a new or existing Transaction, filling
 * order-level fields first and letting line-level values override them.
 * InsertLeaveAutomaticFeedbackIfNeededAsync checks a feedback rule against a transaction and
 * queues a positive feedback message when the rule applies.
 */
using System.Runtime.CompilerServices;
using System.Text;
using FluentValidation.Results;
using Microsoft.Extensions.Localization;

using WLWebApp.Resources;

using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Models;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;

namespace DordaNix.Library.Core
{
    public class SalesManager
    {
        /// <summary>
        /// Data access used for every query, lookup and queue message in this class.
        /// </summary>
        private readonly IDbManager db;
        /// <summary>
        /// Localizer used for the error thrown when a requested view is missing; it is also handed
        /// to the helper.
        /// </summary>
        private readonly IStringLocalizer<LocalizedMessages> localizer;
        /// <summary>
        /// Only forwarded to the helper in the constructor; nothing else in this class reads it.
        /// </summary>
        private readonly ApiCredentials apiCredentials;
        /// <summary>
        /// Built in the constructor from the same three dependencies; used here to turn search
        /// conditions into a where clause.
        /// </summary>
        private readonly DataAccess.Helpers _helpers;

        /// <summary>
        /// The helper is created here rather than injected, so it always shares this instance's
        /// database, localizer and credentials.
        /// </summary>
        public SalesManager(IDbManager db, IStringLocalizer<LocalizedMessages> localizer,
            ApiCredentials apiCredentials)
        {
            this.db = db;
            this.localizer = localizer;
            this.apiCredentials = apiCredentials;

            _helpers = new DataAccess.Helpers(db, localizer, apiCredentials);
        }

        /// <summary>
        /// Returns the number of matching transaction documents plus a second query that is not run
        /// here. That query selects only OrderLineItemId with the same filter, so the caller can
        /// page through keys. Both strings start from the same partition filter and append the
        /// where clause in parentheses only when it is non-blank; the key query has no ORDER BY.
        /// </summary>
        public async Task<(long, string)> GetCountOfOrdersAsync(string customerId, ShowSalesRequest request)
        {
            var whereClause = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);
            // SELECT VALUE COUNT(1) yields a bare number instead of a document, so the result can
            // be read directly as a count.
            var sql = $"SELECT VALUE COUNT(1) FROM c where " +
                      $"c.{nameof(Transaction.PartitionKey)} = '{db.MakePartitionKey(customerId, DataAccess.DocumentTypeEnum.Transaction)}'";
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                // The parentheses keep any OR inside the folder or search clause from escaping the
                // partition-key condition.
                sql += " AND (" + whereClause + ")";
            }

            var sqlForPagination = $"SELECT VALUE c.{nameof(Transaction.OrderLineItemId)} FROM c where " +
                                   $"c.{nameof(Transaction.PartitionKey)} = '{db.MakePartitionKey(customerId, DataAccess.DocumentTypeEnum.Transaction)}'";
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                sqlForPagination += " AND (" + whereClause + ")";
            }

            // Only the count query runs here; the pagination query is returned as text.
            var count = await db.ExecuteCountSQLAsync(sql, CollectionIds.CustomerData).ConfigureAwait(false);
            return (count, sqlForPagination);
        }

        /// <summary>
        /// Builds and runs the grid query for one page of sales. It resolves the sort from the
        /// request, from the folder's saved setting, or as the default CreatedDate descending. It
        /// selects the view's visible columns in view order, appends mandatory columns as hidden,
        /// and makes sure the sort column is fetched, then runs the query with paging. It
        /// overwrites ColumnProperties, SortColumn, SortAscending and, when another page exists,
        /// ContinuationToken on the request, so callers read the outcome from the request
        /// afterwards.
        /// </summary>
        public async Task<List<Transaction>> GetAllTransactionsAsync(string customerId, ShowSalesRequest request)
        {
            List<ColumnProperty> transactionColumnsInOrder = new(); // used for serializing the columns to UI
            // Set true only when the resolved sort column is one of the view's visible columns;
            // the code below uses it to decide whether the sort column still has to be added.
            var haveMinrequiredFieldsForPurchase = false;
            var fieldNames = new List<string>();
            // A missing view aborts the whole call with a localized message naming the requested
            // view.
            var view = await db.GetViewDetailsAsync(customerId, ViewTypeEnum.TransactionView, request.ViewName) ??
                       throw new Exception(
                           localizer["The specified view {0} does not exist", new object[] { request.ViewName }]);
            // Keys are lower-cased property names, so view columns are matched without regard to
            // case.
            var mapOfColumnPropertyByNameLower =
                await BuildMapOfAvailablePropertiesByNameForTransactionViewAsync(customerId);
            var sortColumn = "CreatedDate";
            var sortAscending = false;
            // Sorting is only customized per folder; with no FolderId the default CreatedDate
            // descending is used and nothing is saved.
            if (request.FolderId != null)
            {
                if (!string.IsNullOrWhiteSpace(request.SortColumn))
                {
                    sortColumn = request.SortColumn;
                    sortAscending = request.SortAscending;
                    // An explicit sort from the request is remembered for this folder and view,
                    // with descending stored as a ":desc" suffix, e.g. "Total:desc".
                    await db.SaveSortColumnForTransactionViewOrDefaultAsync(customerId, request.FolderId.Value,
                        request.IsSystemFolder == true, view.ViewName,
                        sortAscending ? sortColumn : sortColumn + ":desc").ConfigureAwait(false);
                }
                else
                {
                    // With no sort in the request, the saved value is read back and the suffix
                    // stripped. Example: "Total:DESC" gives sortColumn "Total" and sortAscending
                    // false; "Total" alone gives ascending true.
                    sortColumn = await db.GetSortColumnForTransactionViewOrDefaultAsync(customerId,
                        request.FolderId.Value, request.IsSystemFolder == true, view.ViewName);
                    sortAscending = true;
                    if (sortColumn.EndsWith(":DESC") || sortColumn.EndsWith(":desc"))
                    {
                        sortAscending = false;
                        sortColumn = sortColumn.Replace(":DESC", "");
                        sortColumn = sortColumn.Replace(":desc", "");
                    }
                }
            }

            foreach (var viewColumn in view.Columns)
            {
                var tableName = viewColumn.TableName;
                var columnName = viewColumn.ColumnName;
                // View columns that are not known transaction properties, or that are not allowed
                // in the grid, are dropped without error.
                if (!mapOfColumnPropertyByNameLower.ContainsKey(columnName.ToLowerInvariant()))
                {
                    continue;
                }

                var columnProperty = mapOfColumnPropertyByNameLower[columnName.ToLowerInvariant()];
                if (columnProperty.IsAvailableInGridLayout == false)
                {
                    continue;
                }

                transactionColumnsInOrder.Add(columnProperty);
                // The SELECT list uses the view's own spelling of the column name, while the
                // lookup above ignores case.
                fieldNames.Add("c." + columnName);
                // Exact, case-sensitive match against the resolved sort column; a match means no
                // hidden sort column has to be added later.
                if (columnName == sortColumn)
                {
                    haveMinrequiredFieldsForPurchase = true;
                }
            }

            // Mandatory properties missing from the view are still fetched and flagged IsHidden,
            // so the UI can carry them without showing them.
            foreach (var columnName in mapOfColumnPropertyByNameLower.Keys)
            {
                var columnProperty = mapOfColumnPropertyByNameLower[columnName];
                if (!columnProperty.IsMandatory || transactionColumnsInOrder.Contains(columnProperty))
                {
                    continue;
                }

                columnProperty.IsHidden = true;
                transactionColumnsInOrder.Add((columnProperty));
                fieldNames.Add("c." + columnProperty.PropertyName);
            }

            // The sort column must be in the SELECT list. If it is unknown or not sortable, the
            // query falls back to CreatedDate descending; otherwise it is added as a hidden
            // column.
            if (!haveMinrequiredFieldsForPurchase)
            {
                var isMatch = false;
                if (!mapOfColumnPropertyByNameLower.ContainsKey(sortColumn.ToLowerInvariant()))
                {
                    isMatch = true;
                }
                else
                {
                    var columnProperty = mapOfColumnPropertyByNameLower[sortColumn.ToLowerInvariant()];
                    if (!columnProperty.IsSortable)
                    {
                        isMatch = true;
                    }
                    else
                    {
                        columnProperty.IsHidden = true;
                        transactionColumnsInOrder.Add(columnProperty);
                        fieldNames.Add("c." + sortColumn);
                    }
                }

                if (isMatch)
                {
                    sortColumn = "CreatedDate";
                    sortAscending = false;
                    // The check avoids listing CreatedDate twice when the view or the mandatory
                    // set already brought it in.
                    if (!fieldNames.Contains("c." + sortColumn))
                    {
                        fieldNames.Add("c." + sortColumn);
                    }
                }
            }

            request.ColumnProperties = transactionColumnsInOrder;
            var fieldsToFetch = string.Join(",", fieldNames);
            // Built only after the columns are settled; GetCountOfOrdersAsync uses the same
            // builder, so the count and the page see the same filter.
            var whereClause = await BuildWhereClauseAsync(customerId, request);
            // A blank incoming token is normalized to null so the first page is requested.
            PaginationOption paginationOption = new()
            {
                MaxItemsToFetch = request.MaxItemsToFetch,
                ContinuationToken = string.IsNullOrWhiteSpace(request.ContinuationToken)
                    ? null
                    : request.ContinuationToken
            };

            var sql = $"SELECT {fieldsToFetch} FROM c where " +
                      $"c.{nameof(Transaction.PartitionKey)} = '{db.MakePartitionKey(customerId, DataAccess.DocumentTypeEnum.Transaction)}'";
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                sql += " AND (" + whereClause + ")";
            }

            // Ascending appends nothing and relies on the default order; e.g. sortColumn "Total"
            // descending gives "ORDER BY c.Total DESC".
            sql += " ORDER BY c." + sortColumn + " " + (sortAscending ? "" : "DESC");

            // The sort actually used, after any fallback, is reported back so the caller can show
            // the real order.
            request.SortColumn = sortColumn;
            request.SortAscending = sortAscending;
            var items = await db.ExecuteSQLAsync<Transaction>(sql, CollectionIds.CustomerData, paginationOption);
            // The option object is read back after the query; a non-blank token means more rows
            // remain and is handed out Base64Url-encoded.
            if (!string.IsNullOrWhiteSpace(paginationOption.ContinuationToken))
            {
                request.ContinuationToken = Microsoft.IdentityModel.Tokens
                    .Base64UrlEncoder.Encode(paginationOption.ContinuationToken);
            }

            return items;
        }

        /// <summary>
        /// Search conditions, when present, replace folder filtering entirely, and IncludeArchived
        /// is passed only on that path. Otherwise the folder clause is used, and an empty string
        /// means no extra filter beyond the partition.
        /// </summary>
        private async Task<string> BuildWhereClauseAsync(string customerId, ShowSalesRequest request)
        {
            if (request.SearchParams is { SearchConditions.Count: > 0 })
            {
                return _helpers.BuildWhereClauseForSearch(request.SearchParams, request.IncludeArchived);
            }

            var whereClause = new StringBuilder();

            var clause = await BuildFolderWhereClauseForSalesAsync(customerId, request);
            if (!string.IsNullOrWhiteSpace(clause))
            {
                if (whereClause.Length > 0)
                {
                    whereClause.Append(" AND ");
                }

                whereClause.Append($" {clause}");
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Returns only the mandatory "c." field names that the given list lacks, not the combined
        /// list.
        /// </summary>
        private List<string> AddMandatoryProperties(List<string> propertiesToFetch)
        {
            List<string> mandatoryProperties = GetListOfMandatoryOrderFields();
            List<string> result = new();
            foreach (var prop in mandatoryProperties)
            {
                if (!propertiesToFetch.Contains(prop))
                {
                    result.Add(prop);
                }
            }

            return result;
        }

        /// <summary>
        /// The names already carry the query alias "c.", so they can go straight into a SELECT
        /// list.
        /// </summary>
        private static List<string> GetListOfMandatoryOrderFields()
        {
            List<string> mandatoryFields =
            [
                "c.OrderId",
                "c.OrderStatus",
                "c.SellerUserId",
                "c.SiteId",
                "c.ItemId",
                "c.OrderLineItemId",
                "c.eBayAddressId"
            ];
            return mandatoryFields;
        }

        /// <summary>
        /// Keys are lower-cased PropertyName values; Dictionary.Add throws if two properties differ
        /// only in case.
        /// </summary>
        public async Task<Dictionary<string, ColumnProperty>> BuildMapOfAvailablePropertiesByNameForTransactionViewAsync(
            string customerId)
        {
            // false: the map is only used for column lookup, so the lists of available values are
            // not requested.
            var result = await GetListOfAvailablePropertiesForTransactionViewAsync(customerId, false);
            Dictionary<string, ColumnProperty> map = new();
            foreach (var prop in result)
            {
                map.Add(prop.PropertyName.ToLowerInvariant(), prop);
            }

            return map;
        }

        /// <summary>
        /// Pass-through to the data layer; populateAvailableValues is forwarded unchanged.
        /// </summary>
        public Task<List<ColumnProperty>> GetListOfAvailablePropertiesForTransactionViewAsync(string customerId,
            bool populateAvailableValues)
        {
            return db.GetListOfAvailablePropertiesForTransactionViewAsync(customerId,
                populateAvailableValues
            );
        }


        /// <summary>
        /// Chooses one of three filters from the request. A system folder with an id is handed to
        /// UtilsType. A plain user folder becomes an IN list of the OrderLineItemIds stored as SL
        /// contents of that folder. A rule-based folder, or a system folder without an id, loads
        /// the folder and combines its rule conditions. With no FolderId the non-system paths
        /// return an empty string, meaning no folder filter.
        /// </summary>
        private async Task<string> BuildFolderWhereClauseForSalesAsync(string customerId, ShowSalesRequest request)
        {
            var whereClause = new StringBuilder();
            if (request is { IsSystemFolder: true, FolderId: not null })
            {
                return GetWhereClauseForSalesSystemFolderAsync(customerId, request);
            }

            if ((request.IsSystemFolder != true && !request.IsRuleBasedFolder))
            {
                if (request.FolderId != null)
                {
                    var foldersContainedInMap = await db
                        .GetAllFolderContentsInFolderAsync(customerId, request.FolderId.Value, ContentTypeEnum.SL);
                    ICollection<string> itemIds = new List<string>();
                    foreach (var folder in foldersContainedInMap)
                    {
                        itemIds.Add(folder.ContentId);
                    }

                    // UtilsType.CollectionToCSV builds the IN list from the folder's content ids.
                    string items = UtilsType.CollectionToCSV(itemIds, true, true);
                    if (string.IsNullOrWhiteSpace(items))
                    {
                        // An always-false condition keeps an empty folder from matching every
                        // transaction, which an empty clause would do.
                        whereClause.Append("1 = 2");
                    }
                    else
                    {
                        // Archived transactions are excluded on this path even when the folder
                        // lists them.
                        whereClause.Append($"c.{nameof(Transaction.IsArchived)} = false " +
                                           $"AND c.{nameof(Transaction.OrderLineItemId)} IN ({items})");
                    }
                }
            }
            else if (request.FolderId != null)
            {
                // A missing folder, or one without rule conditions, leaves the clause empty, which
                // means no folder filter.
                var folder = await db.GetUserFolderByIdAsync(customerId, request.FolderId.Value)
                    .ConfigureAwait(false);

                if (folder?.RuleConditions != null)
                {
                    foreach (var ruleCondition in folder.RuleConditions)
                    {
                        var dataType = ruleCondition.DataType;
                        // Each rule is packed into one pipe-separated string in the order
                        // field|type|operator|start|end|caseSensitive and parsed by the shared
                        // single-condition builder; a null result skips that rule.
                        var searchSubClauseBuffer =
                            DataAccess.Helpers.BuildWhereClauseForSingleSearchParam(
                                $"{ruleCondition.FieldName}|{dataType}|{ruleCondition.Operator}|{ruleCondition.StartingFieldValue}|{ruleCondition.EndingFieldValue}|{ruleCondition.CaseSensitiveSearch}");
                        if (searchSubClauseBuffer != null)
                        {
                            if (whereClause.Length > 0)
                            {
                                // AllRuleConditionsMustBeTrue picks the joiner, so rules A, B and
                                // C become "A AND B AND C" or "A OR B OR C". No parentheses are
                                // added here; callers wrap the whole clause.
                                if (folder.AllRuleConditionsMustBeTrue)
                                {
                                    whereClause.Append(" AND ");
                                }
                                else
                                {
                                    whereClause.Append(" OR ");
                                }
                            }

                            whereClause.Append(searchSubClauseBuffer);
                        }
                    }
                }
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Requires request.FolderId to be set, because the null-forgiving access throws otherwise;
        /// the only caller here checks it first.
        /// </summary>
        public string GetWhereClauseForSalesSystemFolderAsync(string customerId, ShowSalesRequest request)
        {
            return UtilsType.GetWhereClauseForSalesSystemFolderAsync(customerId, request.FolderId!.Value);
        }


        /// <summary>
        /// Builds the Transaction for one order line without saving it. An existing document with
        /// the same OrderLineItemId is reused, so fields the eBay data omits keep their stored
        /// values; otherwise a new one holding only CustomerId and OrderLineItemId is started.
        /// Order-level data is filled first, then line-level values overwrite overlapping fields
        /// such as OrderId, AdjustmentAmount, AmountPaid, BuyerCheckoutMessage, RefundAmount,
        /// IsMultiLegShipping and ListingSiteId. Enum values are stored as their names through
        /// string interpolation.
        /// </summary>
        public async Task<Transaction> CreateTransactionAsync(string customerId, OrderType orderType,
            TransactionType transactionType)
        {
            Transaction transactionInDb = await db
                .GetTransactionByOrderLineItemIdAsync(customerId, transactionType.OrderLineItemID)
                .ConfigureAwait(false) ?? new Transaction
                {
                    CustomerId = customerId,
                    OrderLineItemId = transactionType.OrderLineItemID
                };

            // Must run before the line-level copies below. FillOrderDetailsAsync snapshots the
            // order totals into O_AdjustmentAmount and O_AmountPaid, and the line values that
            // follow replace AdjustmentAmount and AmountPaid.
            await FillOrderDetailsAsync(transactionInDb, orderType).ConfigureAwait(false);

            // Without an item id, one is derived from the line id as the text before its first
            // hyphen, e.g. "110012345678-2000123" gives ItemID "110012345678". A blank line id
            // makes the method return null instead.
            if (transactionType.Item == null || string.IsNullOrWhiteSpace(transactionType.Item.ItemID))
            {
                transactionType.Item ??= new ItemType();
                if (string.IsNullOrWhiteSpace(transactionType.OrderLineItemID))
                {
                    return null;
                }

                // The Item created above is changed in place, so the caller's TransactionType also
                // gets this ItemID.
                transactionType.Item.ItemID = transactionType.OrderLineItemID.Remove(
                    transactionType.OrderLineItemID.IndexOf("-", StringComparison.Ordinal));
            }

            if (transactionType.Item != null)
            {
                transactionInDb.ItemId = transactionType.Item.ItemID;
                if (!string.IsNullOrWhiteSpace(transactionType.Item.Title))
                {
                    transactionInDb.Title = transactionType.Item.Title;
                }
            }

            // Most of the copies that follow happen only when eBay sent the value (non-null, or
            // the matching Specified flag set), so an absent value never clears a field already
            // stored.
            if (transactionType.TransactionID != null)
            {
                transactionInDb.TransactionId = transactionType.TransactionID;
            }

            if (transactionType.ContainingOrder != null)
            {
                transactionInDb.OrderId = transactionType.ContainingOrder.OrderID;
            }

            if (transactionType.ActualHandlingCost != null)
            {
                transactionInDb.ActualHandlingCost = (decimal)transactionType.ActualHandlingCost.Value;
            }

            if (transactionType.ActualShippingCost != null)
            {
                transactionInDb.ActualShippingCost = (decimal)transactionType.ActualShippingCost.Value;
            }

            if (transactionType.AdjustmentAmount != null)
            {
                transactionInDb.AdjustmentAmount = (decimal)transactionType.AdjustmentAmount.Value;
            }

            if (transactionType.AmountPaid != null)
            {
                transactionInDb.AmountPaid = (decimal)transactionType.AmountPaid.Value;
            }

            if (transactionType.BestOfferSaleSpecified)
            {
                transactionInDb.BestOfferSale = transactionType.BestOfferSale;
            }

            if (transactionType.BuyerCheckoutMessage != null)
            {
                transactionInDb.BuyerCheckoutMessage = transactionType.BuyerCheckoutMessage;
            }

            // Set unconditionally, so an unset enum still produces its name rather than null.
            transactionInDb.BuyerPaidStatus = $"{transactionType.BuyerPaidStatus}";

            if (transactionType.ConvertedAdjustmentAmount != null)
            {
                transactionInDb.ConvertedAdjustmentAmount = (decimal)transactionType.ConvertedAdjustmentAmount.Value;
            }

            if (transactionType.ConvertedAmountPaid != null)
            {
                transactionInDb.ConvertedAmountPaid = (decimal)transactionType.ConvertedAmountPaid.Value;
            }

            if (transactionType.ConvertedTransactionPrice != null)
            {
                transactionInDb.ConvertedTransactionPrice = (decimal)transactionType.ConvertedTransactionPrice.Value;
            }

            if (transactionType.CreatedDateSpecified)
            {
                transactionInDb.CreatedDate = transactionType.CreatedDate;
            }

            if (transactionType.DepositTypeSpecified)
            {
                transactionInDb.DepositType = $"{transactionType.DepositType}";
            }

            if (transactionType.FeedbackLeft != null)
            {
                transactionInDb.FeedbackLeft = true;
                transactionInDb.FeedbackLeft_CommentText = transactionType.FeedbackLeft.CommentText;
                if (transactionType.FeedbackLeft.CommentTypeSpecified)
                {
                    transactionInDb.FeedbackLeft_CommentType = $"{transactionType.FeedbackLeft.CommentType}";
                }
            }

            if (transactionType.FeedbackReceived != null)
            {
                transactionInDb.FeedbackReceived = true;
                transactionInDb.FeedbackReceived_CommentText = transactionType.FeedbackReceived.CommentText;
                if (transactionType.FeedbackReceived.CommentTypeSpecified)
                {
                    transactionInDb.FeedbackReceived_CommentType = $"{transactionType.FeedbackReceived.CommentType}";
                }
            }

            // Copied only when greater than zero, so a zero or missing fee leaves any earlier
            // value.
            if (transactionType.FinalValueFee is > 0D)
            {
                transactionInDb.FinalValueFee = (decimal)transactionType.FinalValueFee.Value;
            }


            if (transactionType.IntangibleItemSpecified)
            {
                transactionInDb.IntangibleItem = transactionType.IntangibleItem;
            }

            if (transactionType.InvoiceSentTimeSpecified)
            {
                transactionInDb.InvoiceSentTime = transactionType.InvoiceSentTime;
            }

            if (transactionType.IsMultiLegShippingSpecified)
            {
                transactionInDb.IsMultiLegShipping = transactionType.IsMultiLegShipping;
            }

            if (transactionType.ListingCheckoutRedirectPreference != null)
            {
                transactionInDb.LCRP_ProStoresStoreName =
                    transactionType.ListingCheckoutRedirectPreference.ProStoresStoreName;
                transactionInDb.LCRP_SellerThirdPartyUsername =
                    transactionType.ListingCheckoutRedirectPreference.SellerThirdPartyUsername;
            }

            if (transactionType.PaisaPayID != null)
            {
                transactionInDb.PaisaPayId = transactionType.PaisaPayID;
            }

            transactionInDb.Platform = $"{transactionType.Platform}";

            if (transactionType.QuantityPurchasedSpecified)
            {
                transactionInDb.QuantityPurchased = transactionType.QuantityPurchased;
            }

            if (transactionType.RefundAmount != null)
            {
                transactionInDb.RefundAmount = (decimal)transactionType.RefundAmount.Value;
            }

            if (transactionType.SellerContactBuyerByEmailSpecified)
            {
                transactionInDb.SellerContactBuyerByEmail = transactionType.SellerContactBuyerByEmail;
            }

            if (transactionType.SellerPaidStatusSpecified)
            {
                transactionInDb.SellerPaidStatus = $"{transactionType.SellerPaidStatus}";
            }

            if (transactionType.ShippingDetails is {
                ShipmentTrackingDetails: not null
            })
            {
                // Tracking entries are packed as
                // "ShipmentTrackingNumber=N;|;ShippingCarrierUsed=C" and joined with "?|?".
                // UtilsType.DecodeShipmentTrackingDetails then turns that text into the stored
                // value; e.g. two parcels give "...=A;|;...=X?|?...=B;|;...=Y".
                StringBuilder br = new();
                foreach (ShipmentTrackingDetailsType shipmentTrackingDetails in transactionType.ShippingDetails
                             .ShipmentTrackingDetails)
                {
                    if (br.Length > 0)
                    {
                        br.Append("?|?");
                    }

                    br.Append("ShipmentTrackingNumber=" + shipmentTrackingDetails.ShipmentTrackingNumber);
                    br.Append(";|;");
                    br.Append("ShippingCarrierUsed=" + shipmentTrackingDetails.ShippingCarrierUsed);
                }

                transactionInDb.ShipmentTrackingInfo = UtilsType.DecodeShipmentTrackingDetails(br.ToString());
            }

            if (transactionType.Status != null)
            {
                if (transactionType.Status.BuyerSelectedShippingSpecified)
                {
                    transactionInDb.Status_BuyerSelectedShipping = transactionType.Status.BuyerSelectedShipping;
                }

                if (transactionType.Status.CheckoutStatusSpecified)
                {
                    transactionInDb.Status_CheckoutStatus = $"{transactionType.Status.CheckoutStatus}";
                }

                if (transactionType.Status.CompleteStatusSpecified)
                {
                    transactionInDb.Status_CompleteStatus = $"{transactionType.Status.CompleteStatus}";
                }

                if (transactionType.Status.eBayPaymentStatusSpecified)
                {
                    transactionInDb.Status_eBayPaymentStatus = $"{transactionType.Status.eBayPaymentStatus}";
                }

                if (transactionType.Status.LastTimeModifiedSpecified)
                {
                    transactionInDb.Status_LastTimeModified = transactionType.Status.LastTimeModified;
                }

                if (transactionType.Status.PaymentHoldStatusSpecified)
                {
                    transactionInDb.Status_PaymentHoldStatus =
                        $"{transactionType.Status.PaymentHoldStatus}";
                }

                if (transactionType.Status.PaymentMethodUsedSpecified)
                {
                    transactionInDb.Status_PaymentMethodUsed =
                        $"{transactionType.Status.PaymentMethodUsed}";
                }
            }

            if (transactionType.Taxes != null)
            {
                transactionInDb.Taxes_TotalTaxAmount = (decimal)transactionType.Taxes.TotalTaxAmount.Value;
            }

            if (transactionType.TotalPrice != null)
            {
                transactionInDb.TotalPrice = (decimal)transactionType.TotalPrice.Value;
            }

            if (transactionType.TransactionPrice != null)
            {
                transactionInDb.TransactionPrice = (decimal)transactionType.TransactionPrice.Value;
            }

            transactionInDb.TransactionSiteId = $"{transactionType.TransactionSiteID}";

            if (transactionType.Variation != null)
            {
                if (transactionType.Variation.QuantitySpecified)
                {
                    transactionInDb.Variation_Quantity = transactionType.Variation.Quantity;
                }

                if (transactionType.Variation.SKU != null)
                {
                    transactionInDb.Variation_SKU = transactionType.Variation.SKU;
                }

                if (transactionType.Variation.StartPrice != null)
                {
                    transactionInDb.Variation_StartPrice = (decimal)transactionType.Variation.StartPrice.Value;
                }

                if (transactionType.Variation.UnitsAvailableSpecified)
                {
                    transactionInDb.Variation_UnitsAvailable = transactionType.Variation.UnitsAvailable;
                }

                // Specifics are flattened to "Name=Value" pairs joined by "||", keeping only the
                // first value of each, e.g. "Color=Red||Size=M".
                StringBuilder stringBuilder = new();
                if (transactionType.Variation.VariationSpecifics != null)
                {
                    foreach (var spec in transactionType.Variation.VariationSpecifics)
                    {
                        var name = spec.Name;
                        var value = spec.Value[0];
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append("||");
                        }

                        stringBuilder.Append(name + "=" + value);
                    }

                    transactionInDb.VariationSpecifics = stringBuilder.ToString();
                }
            }

            // A blank email or the literal "Invalid Request" (any case) is not stored, so an
            // address already on the document is kept.
            if (transactionType.Buyer is { Email: not null } &&
                !string.IsNullOrWhiteSpace(transactionType.Buyer.Email) &&
                (!transactionType.Buyer.Email.Equals("Invalid Request", StringComparison.InvariantCultureIgnoreCase)))
            {
                transactionInDb.BuyerEmailAddress = transactionType.Buyer.Email;
            }

            // The listing is looked up by the resolved ItemId to copy consignor data, Sku and
            // Pictures; the consignor fields are only overwritten with non-null values.
            var listingInDb = await db.GetListingByIdAsync(customerId, 0, false, transactionInDb.ItemId, null, null)
                .ConfigureAwait(false);
            if (listingInDb != null)
            {
                if (listingInDb.ConsignorId != null)
                {
                    transactionInDb.ConsignorId = listingInDb.ConsignorId;
                }

                if (listingInDb.ConsignorPolicyId != null)
                {
                    transactionInDb.ConsignorPolicyId = listingInDb.ConsignorPolicyId;
                }

                transactionInDb.Sku = listingInDb.Sku;
                transactionInDb.Pictures = listingInDb.Pictures;
            }

            // The item's own site wins; otherwise the listing's Site string is stored as it is.
            // This overrides the ListingSiteId set in FillOrderDetailsAsync.
            if (transactionType.Item != null)
            {
                if (transactionType.Item.SiteSpecified)
                {
                    transactionInDb.ListingSiteId = $"{transactionType.Item.Site}";
                }
                else
                {
                    if (listingInDb != null)
                    {
                        transactionInDb.ListingSiteId = listingInDb.Site;
                    }
                }
            }

            return transactionInDb;
        }

        /// <summary>
        /// Copies order-level data onto the transaction. Unlike CreateTransactionAsync, it resets
        /// many fields to null or 0 when the order lacks them, so repeated syncs do not keep stale
        /// order data. It needs a non-empty TransactionArray and a non-null order Total. The first
        /// transaction supplies the site id, a fallback created time and the item used for the
        /// listing site.
        /// </summary>
        private async Task FillOrderDetailsAsync(Transaction transaction, OrderType order)
        {
            var siteId = order.TransactionArray[0].TransactionSiteID;
            // The multi-leg ship-to address is used when it has a non-blank AddressID; otherwise
            // the order's shipping address is used. If neither applies, the address fields are
            // left unchanged.
            if (order.MultiLegShippingDetails is {
                                   SellerShipmentToLogisticsProvider.ShipToAddress.AddressID: not null
                               } &&
                !string.IsNullOrWhiteSpace(
                    order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider.ShipToAddress
                        .AddressID))
            {
                UpdateAddressInfoInTransaction(transaction,
                    order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider.ShipToAddress);
            }
            else
            {
                if (order.ShippingAddress != null)
                {
                    UpdateAddressInfoInTransaction(transaction, order.ShippingAddress);
                }
            }

            transaction.OrderId = order.OrderID;
            transaction.SellerUserId = order.SellerUserID;
            transaction.SiteId = $"{siteId}";
            transaction.AdjustmentAmount = order.AdjustmentAmount != null
                ? Convert.ToDecimal(order.AdjustmentAmount.Value)
                : 0M;
            transaction.AmountPaid =
                order.AmountPaid != null ? Convert.ToDecimal(order.AmountPaid.Value) : 0M;
            // The O_ copies keep the order-level amounts, because CreateTransactionAsync may then
            // overwrite AdjustmentAmount and AmountPaid with line-level values.
            transaction.O_AdjustmentAmount = transaction.AdjustmentAmount;
            transaction.O_AmountPaid = transaction.AmountPaid;
            transaction.AmountSaved = order.AmountSaved != null
                ? Convert.ToDecimal(order.AmountSaved.Value)
                : 0M;
            transaction.BuyerCheckoutMessage = order.BuyerCheckoutMessage;
            transaction.BuyerUserId = order.BuyerUserID;
            if (order.CheckoutStatus != null)
            {
                transaction.CheckoutStatus_eBayPaymentStatus = !order.CheckoutStatus.eBayPaymentStatusSpecified
                    ? null
                    : $"{order.CheckoutStatus.eBayPaymentStatus}";
                transaction.CheckoutStatus_IntegratedMerchantCreditCardEnabled =
                    !order.CheckoutStatus.IntegratedMerchantCreditCardEnabledSpecified
                        ? null
                        : order.CheckoutStatus.IntegratedMerchantCreditCardEnabled;
                transaction.CheckoutStatus_LastModifiedTime = !order.CheckoutStatus.LastModifiedTimeSpecified
                    ? null
                    : order.CheckoutStatus.LastModifiedTime;
                transaction.CheckoutStatus_PaymentMethod = !order.CheckoutStatus.PaymentMethodSpecified
                    ? null
                    : $"{order.CheckoutStatus.PaymentMethod}";
                transaction.CheckoutStatus_Status = !order.CheckoutStatus.StatusSpecified
                    ? null
                    : $"{order.CheckoutStatus.Status}";
            }
            else
            {
                transaction.CheckoutStatus_eBayPaymentStatus = null;
                transaction.CheckoutStatus_IntegratedMerchantCreditCardEnabled = null;
                transaction.CheckoutStatus_LastModifiedTime = null;
                transaction.CheckoutStatus_PaymentMethod = null;
                transaction.CheckoutStatus_Status = null;
            }

            // Falls back to the first line's CreatedDate when the order has no created time.
            transaction.CreatedTime = order.CreatedTimeSpecified
                ? order.CreatedTime
                : order.TransactionArray[0].CreatedDate;
            transaction.CreatingUserRole = !order.CreatingUserRoleSpecified
                ? null
                : $"{order.CreatingUserRole}";
            transaction.IsMultiLegShipping = !order.IsMultiLegShippingSpecified
                ? null
                : order.IsMultiLegShipping;
            // If multi-leg details are present but have no seller-to-provider leg, the ML_ fields
            // are left as they were; only a fully absent MultiLegShippingDetails clears them.
            if (order.MultiLegShippingDetails != null)
            {
                if (order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider != null)
                {
                    if (order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider
                            .ShippingServiceDetails != null)
                    {
                        transaction.ML_ShippingService = order.MultiLegShippingDetails
                            .SellerShipmentToLogisticsProvider.ShippingServiceDetails.ShippingService;
                        if (order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider
                                .ShippingServiceDetails.TotalShippingCost != null)
                        {
                            transaction.ML_TotalShippingCost = (decimal)order.MultiLegShippingDetails
                                .SellerShipmentToLogisticsProvider.ShippingServiceDetails.TotalShippingCost.Value;
                        }
                    }
                    else
                    {
                        transaction.ML_ShippingService = null;
                        transaction.ML_TotalShippingCost = 0M;
                    }

                    transaction.ML_ShippingTimeMax = !order.MultiLegShippingDetails
                        .SellerShipmentToLogisticsProvider.ShippingTimeMaxSpecified
                        ? null
                        : order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider.ShippingTimeMax;
                    transaction.ML_ShippingTimeMin = !order.MultiLegShippingDetails
                        .SellerShipmentToLogisticsProvider.ShippingTimeMinSpecified
                        ? null
                        : order.MultiLegShippingDetails.SellerShipmentToLogisticsProvider.ShippingTimeMin;
                }
            }
            else
            {
                transaction.ML_ShippingService = null;
                transaction.ML_TotalShippingCost = 0M;
                transaction.ML_ShippingTimeMax = null;
                transaction.ML_ShippingTimeMin = null;
            }

            transaction.OrderStatus = !order.OrderStatusSpecified
                ? null
                : $"{order.OrderStatus}";
            transaction.PaidTime = !order.PaidTimeSpecified
                ? null
                : order.PaidTime;
            transaction.PaymentHoldStatus = !order.PaymentHoldStatusSpecified
                ? null
                : $"{order.PaymentHoldStatus}";
            if (order.PaymentMethods != null)
            {
                // Payment method enum names are joined by commas; an empty array gives an empty
                // string and a null array gives null.
                StringBuilder bs = new();
                foreach (var paymentMethod in order.PaymentMethods)
                {
                    if (bs.Length > 0)
                    {
                        bs.Append(',');
                    }

                    bs.Append($"{paymentMethod}");
                }

                transaction.PaymentMethods = bs.ToString();
            }
            else
            {
                transaction.PaymentMethods = null;
            }

            transaction.RefundAmount = order.RefundAmount != null
                ? Convert.ToDecimal(order.RefundAmount.Value)
                : 0M;
            transaction.RefundStatus = order.RefundStatus;
            transaction.ShippedTime = !order.ShippedTimeSpecified
                ? null
                : order.ShippedTime;

            // Unlike most order fields, these two are left untouched when no shipping service is
            // selected.
            if (order.ShippingServiceSelected != null)
            {
                transaction.ShippingServiceSelected = order.ShippingServiceSelected.ShippingService ?? null;
                transaction.ShippingServiceCost = order.ShippingServiceSelected.ShippingServiceCost != null
                    ? (decimal)order.ShippingServiceSelected.ShippingServiceCost.Value
                    : 0M;
            }

            transaction.Subtotal = order.Subtotal != null
                ? Convert.ToDecimal(order.Subtotal.Value)
                : 0M;
            transaction.Total = (decimal)order.Total.Value;
            if (order.ShippingDetails?.SalesTax != null)
            {
                if (order.ShippingDetails.SalesTax.SalesTaxPercentSpecified)
                {
                    transaction.SalesTaxPercent = (decimal)order.ShippingDetails.SalesTax.SalesTaxPercent;
                }

                transaction.SalesTaxState = order.ShippingDetails.SalesTax.SalesTaxState;
                if (order.ShippingDetails.SalesTax.ShippingIncludedInTaxSpecified)
                {
                    transaction.ShippingIncludedInTax = order.ShippingDetails.SalesTax.ShippingIncludedInTax;
                }

                if (order.ShippingDetails.SalesTax.SalesTaxAmount != null)
                {
                    transaction.SalesTaxAmount = (decimal)order.ShippingDetails.SalesTax.SalesTaxAmount.Value;
                }
            }

            // Payments and refunds are summed from their raw Value amounts in double and converted
            // to decimal at the end; the entries' currencies are not read. Example: payments of
            // 10.00 and 5.50 with fees of 0.30 and 0.20 give PaymentTotals_Amount 15.50 and
            // PaymentTotals_FeeOrCreditAmount 0.50. Null collections or null amounts add nothing.
            double sumOfPaymentsInUsd = 0;
            double sumOfPaymentTransactionFeesInUsd = 0;
            double sumOfRefundsInUsd = 0;
            double sumOfRefundTransactionFeesInUsd = 0;
            if (order.MonetaryDetails != null)
            {
                if (order.MonetaryDetails.Payments != null)
                {
                    foreach (var m in order.MonetaryDetails.Payments.Payment ?? [])
                    {
                        if (m.PaymentAmount != null)
                        {
                            sumOfPaymentsInUsd += m.PaymentAmount.Value;
                        }

                        if (m.FeeOrCreditAmount != null)
                        {
                            sumOfPaymentTransactionFeesInUsd += m.FeeOrCreditAmount.Value;
                        }
                    }
                }

                if (order.MonetaryDetails.Refunds != null)
                {
                    foreach (var r in order.MonetaryDetails.Refunds.Refund ?? [])
                    {
                        if (r.RefundAmount != null)
                        {
                            sumOfRefundsInUsd += r.RefundAmount.Value;
                        }

                        if (r.FeeOrCreditAmount != null)
                        {
                            sumOfRefundTransactionFeesInUsd += r.FeeOrCreditAmount.Value;
                        }
                    }
                }
            }

            transaction.PaymentTotals_Amount = (decimal)sumOfPaymentsInUsd;
            transaction.PaymentTotals_FeeOrCreditAmount = (decimal)sumOfPaymentTransactionFeesInUsd;
            transaction.RefundTotals_Amount = (decimal)sumOfRefundsInUsd;
            transaction.RefundTotals_FeeOrCreditAmount = (decimal)sumOfRefundTransactionFeesInUsd;
            // Currency comes from the order Total, which is also read without a null check above.
            transaction.Currency = $"{order.Total.currencyID}";
            // The paid and shipped flags follow whether eBay supplied the matching times.
            transaction.IsPaid = order.PaidTimeSpecified;
            transaction.IsShipped = order.ShippedTimeSpecified;
            // IsReimbursed is only ever set to true here, so a later sync without a refund does
            // not clear it.
            if (order.RefundAmount is {Value: > 0d})
            {
                transaction.IsReimbursed = true;
            }

            var tran = order.TransactionArray[0];
            if (tran.Item != null)
            {
                if (tran.Item.SiteSpecified)
                {
                    transaction.ListingSiteId = $"{tran.Item.Site}";
                }
                else
                {
                    // When the item carries no site, the stored listing's Site string is parsed as
                    // a SiteCodeType name and stored as that enum's name; Enum.Parse throws if the
                    // string is not a valid name.
                    var listingInDb = await db.GetListingByIdAsync(transaction.CustomerId, 0, false,
                        tran.Item.ItemID, null, null).ConfigureAwait(false);
                    if (listingInDb != null)
                    {
                        transaction.ListingSiteId = $"{Enum.Parse(typeof(SiteCodeType), listingInDb.Site)}";
                    }
                }
            }

            if (order.CancelStatusSpecified)
            {
                transaction.CancelStatus = $"{order.CancelStatus}";
            }

            if (order.ShippingDetails is {SellingManagerSalesRecordNumberSpecified: true})
            {
                transaction.SellingManagerSalesRecordNumber =
                    order.ShippingDetails.SellingManagerSalesRecordNumber;
            }
        }

        /// <summary>
        /// Overwrites every address field on the transaction from the given address, nulls
        /// included. The enum-backed fields (owner, country, phone country code) become null unless
        /// their Specified flag is set.
        /// </summary>
        private static void UpdateAddressInfoInTransaction(Transaction transaction, AddressType address)
        {
            transaction.eBayAddressId = address.AddressID;
            transaction.AddressOwner = address.AddressOwnerSpecified ? $"{address.AddressOwner}" : null;
            transaction.CityName = address.CityName;
            transaction.CompanyName = address.CompanyName;
            transaction.Country = address.CountrySpecified ? $"{address.Country}" : null;
            transaction.CountryName = address.CountryName;
            transaction.County = address.County;
            transaction.FirstName = address.FirstName;
            transaction.LastName = address.LastName;
            transaction.Name = address.Name;
            transaction.InternationalName = address.InternationalName;
            transaction.InternationalStateAndCity = address.InternationalStateAndCity;
            transaction.InternationalStreet = address.InternationalStreet;
            transaction.Phone = address.Phone;
            transaction.PhoneAreaOrCityCode = address.PhoneAreaOrCityCode;
            transaction.PhoneCountryCode = address.PhoneCountryCodeSpecified ? $"{address.PhoneCountryCode}" : null;
            transaction.PhoneCountryPrefix = address.PhoneCountryPrefix;
            transaction.PhoneLocalNumber = address.PhoneLocalNumber;
            transaction.Phone2 = address.Phone2;
            transaction.PostalCode = address.PostalCode;
            transaction.ReferenceId = address.ReferenceID;
            transaction.StateOrProvince = address.StateOrProvince;
            transaction.Street = address.Street;
            transaction.Street1 = address.Street1;
            transaction.Street2 = address.Street2;
        }

        /// <summary>
        /// Queues one automatic feedback message for a transaction when the rule allows it. It
        /// returns without doing anything in any of these cases: the transaction is null or already
        /// has feedback left, the rule is missing or has no comments, automatic feedback is off, or
        /// the rule waits for positive feedback that has not arrived. Only the queue message is
        /// written; the transaction itself is not changed here.
        /// </summary>
        public async Task InsertLeaveAutomaticFeedbackIfNeededAsync(Transaction transaction,
            DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse automaticFeedbackRuleResponse, string parentMessageId = null)
        {
            // The property pattern also fails on null, so a null transaction simply returns.
            if (transaction is not {FeedbackLeft: false})
            {
                return;
            }

            if (automaticFeedbackRuleResponse == null)
            {
                return;
            }

            if (automaticFeedbackRuleResponse.Comments == null || automaticFeedbackRuleResponse.Comments.Length == 0)
            {
                return;
            }
            var canProceed = false;
            if (automaticFeedbackRuleResponse.LeaveAutomaticFeedback)
            {
                // When the rule waits for buyer feedback, that feedback must already be received
                // and typed Positive. The comparison is against the enum name because
                // CreateTransactionAsync stores comment types as names.
                if (automaticFeedbackRuleResponse.AfterReceivingPositiveFeedback)
                {
                    if (transaction.FeedbackReceived)
                    {
                        if (transaction.FeedbackReceived_CommentType ==
                            $"{CommentTypeCodeType.Positive}")
                        {
                            canProceed = true;
                        }
                    }
                }
                else
                {
                    canProceed = true;
                }
            }

            if (!canProceed)
            {
                return;
            }

            // Ticks are non-negative, so the remainder is always a valid index and serves as a
            // cheap pseudo-random pick. Example: with three comments and Ticks 638000000000000000,
            // the remainder is 2, so Comments[2] is used.
            var random = (int)(DateTime.Now.Ticks % automaticFeedbackRuleResponse.Comments.Length);
            var comment = automaticFeedbackRuleResponse.Comments[random];
            string environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(transaction.CustomerId).ToString();
            // The message always carries a Positive comment type and is marked as not
            // user-initiated; parentMessageId, when given, is passed through as ParentMessageId.
            QueueMessage queueMessage = new(transaction.CustomerId,
                environment,
                MessageTypeEnum.LeaveAutomaticFeedback)
            {
                OrderLineItemId = transaction.OrderLineItemId,
                CommentType = CommentTypeCodeType.Positive.ToString(),
                CommentText = comment,
                ParentMessageId = parentMessageId,
                IsUserInitiated = false
            };
            // Saving and sending are one data-layer call; it is awaited, so its exceptions reach
            // the caller.
            await db.SaveAndSendMessage(queueMessage)
                .ConfigureAwait(false);
        }
    }
}

/*
 * Turns a saved transaction view and a sales request into a paged, sorted MongoDB query over
 * transactions, plus a separate builder for ad-hoc search filters. GetAllAsync first resolves the
 * view's columns through BuildColumnProperties and stores them on the request. It then settles the
 * sort column, either saving the caller's choice for the folder or loading the saved one. Finally
 * it ANDs a CustomerId filter with BuildWhereClauseAsync and runs SearchAsync with the request's
 * paging. Column properties are looked up by "DocumentType_PropertyName" keys in a per-customer
 * map, and mandatory fields the view lacks are appended as hidden columns.
 */
namespace DordaNix.Library.DataAccess.MongoDb;
using System.Collections.Concurrent;
using Microsoft.Extensions.Localization;
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Builds one filter from every usable rule condition, each mapped by its operator, then joined
    /// with AND or OR. With no model or no conditions it returns Filter.Empty, which matches every
    /// document, and the archive flag is not applied in that case.
    /// </summary>
    internal static FilterDefinition<Transaction> BuildWhereClauseForTransactionsSearch(SearchModel? searchModel, bool? includeArchived)
    {
        if (searchModel == null || searchModel.SearchConditions == null)
        {
            return Builders<Transaction>.Filter.Empty;
        }

        List<FilterDefinition<Transaction>> filters = new();
        FilterDefinition<Transaction> archiveFilter = Builders<Transaction>.Filter.Empty;

        // Only an explicit false excludes archived documents; null or true leaves archiveFilter
        // empty, so archived and active transactions both match.
        if (includeArchived.HasValue && !includeArchived.Value)
        {
            archiveFilter = Builders<Transaction>.Filter.Eq("IsArchived", false);
        }

        foreach (RuleCondition condition in searchModel.SearchConditions)
        {
            // A condition with a blank StartingFieldValue is skipped, because every other operator
            // needs a value; IsNull and IsNotNull are kept since they compare against fixed
            // values.
            if (condition.Operator == OperationEnum.IsNull ||
                condition.Operator == OperationEnum.IsNotNull ||
                !string.IsNullOrWhiteSpace(condition.StartingFieldValue))
            {
                // An operator that none of the branches below handles leaves this Empty filter in
                // the list. Under AND it changes nothing, but under OR an empty filter matches
                // every document.
                FilterDefinition<Transaction> filter = Builders<Transaction>.Filter.Empty;

                if (condition.Operator == OperationEnum.EqualTo)
                {
                    filter = Builders<Transaction>.Filter.Eq(condition.FieldName, condition.StartingFieldValue);
                }
                else if (condition.Operator == OperationEnum.NotEqualTo)
                {
                    filter = Builders<Transaction>.Filter.Ne(condition.FieldName, condition.StartingFieldValue);
                }
                else if (condition.Operator == OperationEnum.LessThan)
                {
                    filter = Builders<Transaction>.Filter.Lt(condition.FieldName, condition.StartingFieldValue);
                }
                else if (condition.Operator == OperationEnum.LessThanEqualTo)
                {
                    filter = Builders<Transaction>.Filter.Lte(condition.FieldName, condition.StartingFieldValue);
                }
                else if (condition.Operator == OperationEnum.GreaterThan)
                {
                    filter = Builders<Transaction>.Filter.Gt(condition.FieldName, condition.StartingFieldValue);
                }
                else if (condition.Operator == OperationEnum.GreaterThanEqualTo)
                {
                    filter = Builders<Transaction>.Filter.Gte(condition.FieldName, condition.StartingFieldValue);
                }
                else if (condition.Operator == OperationEnum.Between)
                {
                    // Both bounds are exclusive: with "10" and "20", the values 10 and 20
                    // themselves do not match. EndingFieldValue is used without a blank check.
                    filter = Builders<Transaction>.Filter.And(
                        Builders<Transaction>.Filter.Gt(condition.FieldName, condition.StartingFieldValue),
                        Builders<Transaction>.Filter.Lt(condition.FieldName, condition.EndingFieldValue));
                }
                else if (condition.Operator == OperationEnum.StartingWith)
                {
                    // Regex.Escape makes the user text literal and "i" makes the match
                    // case-insensitive, e.g. "A.B" becomes ^A\.B.* and matches "a.bc" but not
                    // "axb".
                    BsonRegularExpression regex = new BsonRegularExpression("^" + System.Text.RegularExpressions.Regex.Escape(condition.StartingFieldValue) + ".*", "i");
                    filter = Builders<Transaction>.Filter.Regex(condition.FieldName, regex);
                }
                else if (condition.Operator == OperationEnum.NotStartingWith)
                {
                    BsonRegularExpression regex = new BsonRegularExpression("^" + System.Text.RegularExpressions.Regex.Escape(condition.StartingFieldValue) + ".*", "i");
                    FilterDefinition<Transaction> filterValue = Builders<Transaction>.Filter.Regex(condition.FieldName, regex);
                    // In MongoDB, $not also matches documents that lack the field entirely, so
                    // such transactions pass this condition.
                    filter = Builders<Transaction>.Filter.Not(filterValue);
                }
                else if (condition.Operator == OperationEnum.EndingWith)
                {
                    // The parentheses only group the escaped text; the $ anchors the match at the
                    // end, so "com" matches "x.COM" but not "comx".
                    BsonRegularExpression regex = new BsonRegularExpression("(" + System.Text.RegularExpressions.Regex.Escape(condition.StartingFieldValue) + ")$", "i");
                    filter = Builders<Transaction>.Filter.Regex(condition.FieldName, regex);
                }
                else if (condition.Operator == OperationEnum.NotEndingWith)
                {
                    BsonRegularExpression regex = new BsonRegularExpression("(" + System.Text.RegularExpressions.Regex.Escape(condition.StartingFieldValue) + ")$", "i");
                    FilterDefinition<Transaction> filterValue = Builders<Transaction>.Filter.Regex(condition.FieldName, regex);
                    filter = Builders<Transaction>.Filter.Not(filterValue);
                }
                else if (condition.Operator == OperationEnum.Contains)
                {
                    // The leading and trailing .* make this an unanchored, case-insensitive
                    // substring match.
                    BsonRegularExpression regex = new BsonRegularExpression(".*(" + System.Text.RegularExpressions.Regex.Escape(condition.StartingFieldValue) + ").*", "i");
                    filter = Builders<Transaction>.Filter.Regex(condition.FieldName, regex);
                }
                else if (condition.Operator == OperationEnum.DoesNotContain)
                {
                    BsonRegularExpression regex = new BsonRegularExpression(".*(" + System.Text.RegularExpressions.Regex.Escape(condition.StartingFieldValue) + ").*", "i");
                    FilterDefinition<Transaction> filterValue = Builders<Transaction>.Filter.Regex(condition.FieldName, regex);
                    filter = Builders<Transaction>.Filter.Not(filterValue);
                }
                else if (condition.Operator == OperationEnum.IsNull)
                {
                    // Treats empty strings and nulls alike; a MongoDB equality test against null
                    // also matches documents where the field is missing.
                    filter = Builders<Transaction>.Filter.Eq(condition.FieldName, string.Empty) |
                             Builders<Transaction>.Filter.Eq(condition.FieldName, (string?)null);
                }
                else if (condition.Operator == OperationEnum.IsNotNull)
                {
                    // Requires the field to be both non-empty and non-null, the exact complement
                    // of the IsNull case above.
                    filter = Builders<Transaction>.Filter.Ne(condition.FieldName, string.Empty) &
                             Builders<Transaction>.Filter.Ne(condition.FieldName, (string?)null);
                }
                else if (condition.Operator == OperationEnum.IN)
                {
                    // The entries are not trimmed, so "a, b" yields "a" and " b", and the second
                    // value only matches text that has the leading space.
                    string[] values = condition.StartingFieldValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    filter = Builders<Transaction>.Filter.In(condition.FieldName, values);
                }
                else if (condition.Operator == OperationEnum.NOTIN)
                {
                    string[] values = condition.StartingFieldValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    filter = Builders<Transaction>.Filter.Nin(condition.FieldName, values);
                }

                filters.Add(filter);
            }
        }

        // MustSatisfyAllConditions joins every collected condition filter with AND. When false,
        // they are joined with OR. The IsArchived filter is always ANDed onto the result.
        if (searchModel.MustSatisfyAllConditions)
        {
            return archiveFilter & Builders<Transaction>.Filter.And(filters);
        }
        else if (filters.Count == 0)
        {
            // With OR and no usable conditions, only the archive filter applies, so every
            // transaction passes apart from the archive rule.
            return archiveFilter;
        }
        else
        {
            return archiveFilter & Builders<Transaction>.Filter.Or(filters);
        }
    }

    /// <summary>
    /// BuildColumnProperties must run first: it throws when the view is missing, and it supplies
    /// the stored view name that the sort settings are saved and loaded under.
    /// </summary>
    public async Task<List<Transaction>> GetAllAsync(string customerId, ShowSalesRequest request)
    {
        (string viewName, List<ColumnProperty> columnProperties) = await this.BuildColumnProperties(customerId, request).ConfigureAwait(false);
        request.ColumnProperties = columnProperties;

        string? sortColumn = null;
        bool sortAscending = true;

        // Sorting is remembered per folder only. Without a FolderId the request's SortColumn is
        // ignored and the CreatedTime default below applies.
        if (request.FolderId != null &&
            request.FolderId.HasValue)
        {
            if (!string.IsNullOrWhiteSpace(request.SortColumn))
            {
                sortColumn = request.SortColumn ?? "";
                sortAscending = request.SortAscending;
                // A descending choice is saved with a ":desc" suffix, e.g. Amount descending is
                // stored as "Amount:desc".
                await this.SaveSortColumnForTransactionViewOrDefaultAsync(customerId, request.FolderId.Value, request.IsSystemFolder == true, viewName, sortAscending ? sortColumn : sortColumn + ":desc").ConfigureAwait(false);
            }
            else
            {
                sortColumn = await this.GetSortColumnForTransactionViewOrDefaultAsync(customerId, request.FolderId.Value, request.IsSystemFolder == true, viewName).ConfigureAwait(false);
                sortColumn = sortColumn.Trim();
                sortAscending = true;

                // Only an upper-case or lower-case suffix is recognised: "Amount:desc" becomes
                // "Amount", descending, while "Amount:Desc" stays as written and sorts ascending.
                if (sortColumn.EndsWith(":DESC") || sortColumn.EndsWith(":desc"))
                {
                    sortAscending = false;
                    sortColumn = sortColumn.Replace(":DESC", "");
                    sortColumn = sortColumn.Replace(":desc", "");
                }

                // The settled sort is written back so the caller sees which sort was actually
                // applied.
                request.SortColumn = sortColumn;
                request.SortAscending = sortAscending;
            }
        }

        // The fallback sorts newest first by CreatedTime; it applies when there is no folder or
        // the stored value is blank.
        if (string.IsNullOrWhiteSpace(sortColumn))
        {
            sortColumn = "CreatedTime";
            sortAscending = false;
        }

        SortField sortField = new SortField()
        {
            FieldName = sortColumn,
            IsAscending = sortAscending
        };
        List<SortField> sortFields = new List<SortField>(1) { sortField };
        SortDefinition<Transaction> sortDefinition = CreateSortDefinition<Transaction>(sortFields);

        // Scoping by CustomerId is ANDed with every other condition, so results never cross
        // customers.
        FilterDefinition<Transaction> filter = CreateFilterDefinition<Transaction>(new Dictionary<string, object>() { { "CustomerId", customerId } });

        FilterDefinition<Transaction> additionalFilter = await this.BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);
        filter = filter & additionalFilter;

        PaginationOption paginationOption = new PaginationOption()
        {
            MaxItemsToFetch = request.MaxItemsToFetch,
            PageNumber = request.PageNumber
        };

        List<Transaction> output = await this.SearchAsync<Transaction>(MongoCollectionNames.Transaction, filter, sortDefinition, paginationOption).ConfigureAwait(false);
        return output;
    }

    /// <summary>
    /// Maps the view's JSON column names to Transaction property names, keeping first-seen order
    /// without duplicates, then turns them into grid column metadata. Throws a localized exception
    /// when the named view does not exist.
    /// </summary>
    private async Task<(string, List<ColumnProperty>)> BuildColumnProperties(string customerId, ShowSalesRequest request)
    {
        View view = await this.GetViewDetailsAsync(customerId, ViewTypeEnum.TransactionView, request.ViewName).ConfigureAwait(false) ?? throw new Exception(this.localizer["The specified view {0} does not exist", request.ViewName]);

        List<string> propertiesToFetch = new List<string>();
        ConcurrentDictionary<string, string> mapOfFieldNameByJsonName = Helpers.CreateMapOfFieldNameByJsonName(typeof(Transaction).GetProperties());
        foreach (ViewColumn viewColumn in view.Columns)
        {
            if (mapOfFieldNameByJsonName.ContainsKey(viewColumn.ColumnName))
            {
                string propertyName = mapOfFieldNameByJsonName[viewColumn.ColumnName];
                if (!string.IsNullOrWhiteSpace(propertyName))
                {
                    // One JSON name can map to several properties written as a comma list;
                    // "FirstName, LastName" adds FirstName and LastName as separate, trimmed
                    // entries.
                    if (propertyName.Contains(','))
                    {
                        foreach (string propertyNameValue in propertyName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                        {
                            string propertyNameTrimmed = propertyNameValue.Trim();
                            if (!propertiesToFetch.Contains(propertyNameTrimmed))
                            {
                                propertiesToFetch.Add(propertyNameTrimmed);
                            }
                        }
                    }
                    else
                    {
                        string propertyNameTrimmed = propertyName.Trim();
                        if (!propertiesToFetch.Contains(propertyNameTrimmed))
                        {
                            propertiesToFetch.Add(propertyNameTrimmed);
                        }
                    }
                }
            }
        }

        // Computed before the loops below, from the view's own properties; these are the required
        // fields the view did not ask for.
        List<string> mandatoryPropertiesToAdd = AddMandatoryTransactionProperties(propertiesToFetch);

        Dictionary<string, ColumnProperty> mapOfAvailableTransactionPropertiesByName = await this.BuildMapOfAvailableTransactionPropertiesByNameAsync(customerId).ConfigureAwait(false);

        // Build Column Properties
        List<ColumnProperty> columnProperties = new List<ColumnProperty>();

        foreach (string propertyName in propertiesToFetch)
        {
            string key = $"{DocumentTypeEnum.Transaction}_{propertyName}";
            ColumnProperty columnProperty;
            // Properties missing from the customer's map, or not allowed in the grid layout, are
            // dropped silently and keep no placeholder.
            if (mapOfAvailableTransactionPropertiesByName.TryGetValue(key, out columnProperty))
            {
                if (columnProperty.IsAvailableInGridLayout)
                {
                    columnProperties.Add(columnProperty);
                }
            }
        }

        // Mandatory fields are added whether or not they are available in the grid layout, and
        // they are marked hidden so they are fetched but not shown.
        foreach (string propertyName in mandatoryPropertiesToAdd)
        {
            string key = $"{DocumentTypeEnum.Transaction}_{propertyName}";
            ColumnProperty columnProperty;
            if (mapOfAvailableTransactionPropertiesByName.TryGetValue(key, out columnProperty))
            {
                columnProperty.IsHidden = true;
                columnProperties.Add(columnProperty);
            }
        }

        // Returns the view's stored name rather than request.ViewName, since the sort settings are
        // keyed by it.
        return (view.ViewName, columnProperties);
    }

    /// <summary>
    /// Returns the mandatory fields absent from propertiesToFetch, in the fixed order of
    /// GetListOfMandatoryTransactionFields. The match is exact and case-sensitive, so "itemid"
    /// would not stand in for "ItemId".
    /// </summary>
    private static List<string> AddMandatoryTransactionProperties(List<string> propertiesToFetch)
    {
        List<string> mandatoryTransactionFields = GetListOfMandatoryTransactionFields();
        List<string> mandatoryPropertiesToAdd = new List<string>();
        foreach (string propertyName in mandatoryTransactionFields)
        {
            if (!propertiesToFetch.Contains(propertyName))
            {
                mandatoryPropertiesToAdd.Add(propertyName);
            }
        }

        return mandatoryPropertiesToAdd;
    }

    private static List<string> GetListOfMandatoryTransactionFields()
    {
        List<string> fields = new List<string>();
        fields.Add("OrderLineItemId");
        fields.Add("ItemId");
        fields.Add("TransactionId");
        fields.Add("OrderId");
        fields.Add("CreatedDate");
        fields.Add("IsPaid");
        fields.Add("IsShipped");
        return fields;
    }

    /// <summary>
    /// Keys each available property as "DocumentType_PropertyName", the same form used for lookups
    /// in BuildColumnProperties, e.g. "Transaction_ItemId". Dictionary.Add throws if two properties
    /// produce the same key.
    /// </summary>
    public async Task<Dictionary<string, ColumnProperty>> BuildMapOfAvailableTransactionPropertiesByNameAsync(string customerId)
    {
        List<ColumnProperty> availableColumnPropertiesForTransactionViewAsync = await this.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, false).ConfigureAwait(false);

        Dictionary<string, ColumnProperty> mapOfAvailableTransactionPropertiesByName = new Dictionary<string, ColumnProperty>();
        foreach (ColumnProperty columnProperty in availableColumnPropertiesForTransactionViewAsync)
        {
            string keyValue = $"{columnProperty.DocumentType}_{columnProperty.PropertyName}";
            mapOfAvailableTransactionPropertiesByName.Add(keyValue, columnProperty);
        }

        return mapOfAvailableTransactionPropertiesByName;
    }
}

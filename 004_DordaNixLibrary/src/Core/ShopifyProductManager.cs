/*
 * Lists and counts one customer's Shopify products by building query text against a single
 * partition and handing it to the database layer. GetAllAsync calls BuildColumnPropertiesAsync to
 * turn the request's view into the grid's column definitions and the fields to select, then picks
 * a sort column and adds a filter from BuildWhereClauseAsync. It pages the results through a
 * PaginationOption. GetCountAsync reuses the same filter, so a count and its list agree as long as
 * the request is unchanged. The filter comes either from search conditions or from the selected
 * folder, which is a system folder, a hand-filled folder or a rule-based folder.
 */
using Azure;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.Core
{
    /// <summary>
    /// Holds no per-request state; results and column definitions are written back onto the request
    /// object passed in.
    /// </summary>
    public class ShopifyProductManager
    {
        /// <summary>
        /// Built from the same three dependencies as this class; used only to turn search
        /// parameters into a filter.
        /// </summary>
        private readonly Helpers _helpers;
        private readonly IDbManager db;
        private readonly ApiCredentials apiCredentials;
        private readonly IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer;

        public ShopifyProductManager(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, ApiCredentials apiCredentials)
        {
            this.db = db;
            this.localizer = localizer;
            this.apiCredentials = apiCredentials;
            _helpers = new Helpers(db, localizer, apiCredentials);
        }

        /// <summary>
        /// Returns a fixed list of seven column definitions, creating fresh objects on each call;
        /// only the Excel column names vary, through the localizer's lookup of each title. The key
        /// used elsewhere is DocumentType plus PropertyName, so "ShopifyProduct_Title" finds the
        /// Title entry.
        /// </summary>
        public Task<List<ColumnProperty>> GetListOfAvailablePropertiesAsync(string customerId, bool populateAvailableValues)
        {
            var list = new List<ColumnProperty>()
            {
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "id",
                    ColumnTitle = "Id",
                    ExcelColumnName = $"{localizer["Id"]}",
                    IsSearchable = true,
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.String,
                },
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "Title",
                    ColumnTitle = "Title",
                    ExcelColumnName = $"{localizer["Title"]}",
                    IsSearchable = true,
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.String,
                },
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "ProductType",
                    ColumnTitle = "Product Type",
                    ExcelColumnName = $"{localizer["Product Type"]}",
                    IsSearchable = true, 
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.String,
                }, 
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "Status",
                    ColumnTitle = "Status",
                    ExcelColumnName = $"{localizer["Status"]}",
                    IsSearchable = true,
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.String,
                },
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "PublishedAt",
                    ColumnTitle = "Published at",
                    ExcelColumnName = $"{localizer["Published at"]}",
                    IsSearchable = true,
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.DateTime,
                },
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "NumVariants",
                    ColumnTitle = "# Variants",
                    ExcelColumnName = $"{localizer["# Variants"]}",
                    IsSearchable = true,
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.Number,
                },
                new ColumnProperty()
                {
                    DocumentType = DocumentTypeEnum.ShopifyProduct,
                    PropertyName = "TotalQuantity",
                    ColumnTitle = "Total Quantity",
                    ExcelColumnName = $"{localizer["Total Quantity"]}",
                    IsSearchable = true,
                    IsAvailableInGridLayout = true,
                    DataType=DataTypeEnum.Number,
                },
            };

            // The list is built synchronously, so it is wrapped in a completed task to fit the
            // async signature.
            return Task.FromResult(list);
        }

        /// <summary>
        /// Returns the number of matching products together with a second query that selects only
        /// their ids under the same partition and filter; only the count query is run here.
        /// </summary>
        public async Task<(long, string)> GetCountAsync(string customerId, ShowShopifyProductsRequest request)
        {
            var whereClause = await BuildWhereClauseAsync(customerId, request);

            var partitionKey = db.MakePartitionKey(customerId, DocumentTypeEnum.ShopifyProduct);

            // The partition condition always comes first, and the optional filter is wrapped in
            // parentheses so that any OR inside it cannot escape the partition check.
            var sql = $"SELECT VALUE COUNT(1) FROM c where " +
                $"c.{nameof(ShopifyProduct.PartitionKey)} = '{partitionKey}'";
            if (!string.IsNullOrWhiteSpace(whereClause))
                sql += " AND (" + whereClause + ")";

            var sqlWithProperties = $"SELECT VALUE c.id FROM c where " +
                $"c.{nameof(ShopifyProduct.PartitionKey)} = '{partitionKey}'";
            if (!string.IsNullOrWhiteSpace(whereClause))
                sqlWithProperties += " AND (" + whereClause + ")";

            var count = await db.ExecuteCountSQLAsync(sql, CollectionIds.CustomerData);

            return (count, sqlWithProperties);
        }

        /// <summary>
        /// Sets request.ColumnProperties from the request's view (Overview when there is none) and
        /// returns that view with the properties to fetch for it.
        /// </summary>
        public async Task<(View, List<string>)> BuildColumnPropertiesAsync(string customerId, ShowShopifyProductsRequest request)
        {
            // When no saved view matches the request's view name, the default Overview view is
            // built and saved instead.
            var view = await db.GetViewDetailsAsync(customerId, ViewTypeEnum.ShopifyProductsView, request.ViewName);

            if (view == null)
                view = await CreateViewOverviewAsync().ConfigureAwait(false);

            var propertiesToFetch = new List<string>();

            // Maps each view column name (a JSON name) to one or more model field names; columns
            // missing from the map, or mapped to a blank value, add nothing.
            var map = Helpers.CreateMapOfFieldNameByJsonName(typeof(ShopifyProduct).GetProperties());

            foreach (var column in view.Columns)
            {
                if (map.ContainsKey(column.ColumnName))
                {
                    var fieldName = map[column.ColumnName];
                    if (!string.IsNullOrWhiteSpace(fieldName))
                    {
                        // A map value may list several fields separated by commas, and each of
                        // them is fetched. For example, "a, b" becomes "a" and "b" after trimming,
                        // and names already in the list are skipped so the SELECT holds no
                        // duplicates.
                        if (fieldName.Contains(","))
                        {
                            var parts = fieldName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            foreach (var part in parts)
                            {
                                var trimmed = part.Trim();
                                if (!propertiesToFetch.Contains(trimmed))
                                    propertiesToFetch.Add(trimmed);
                            }
                        }
                        else
                        {
                            var trimmed = fieldName.Trim();
                            if (!propertiesToFetch.Contains(trimmed))
                                propertiesToFetch.Add(trimmed);
                        }
                    }
                }
            }

            // Returns only the mandatory fields not already requested. With a view of just Title
            // and Status this returns id, Images and Variants.
            var mandatoryPropertiesToAdd = AddMandatoryProperties(propertiesToFetch);

            // Rebuilt on each call, so setting IsHidden below changes only this request's copies.
            var dict = await BuildMapOfAvailablePropertiesByNameAsync(customerId);

            var listOfColumnProperties = new List<ColumnProperty>();
            foreach (var propertyToFetch in propertiesToFetch)
            {
                // Keys match those built in BuildMapOfAvailablePropertiesByNameAsync. View fields
                // with no definition, or one not allowed in the grid, are fetched but get no grid
                // column.
                var cp = $"{DocumentTypeEnum.ShopifyProduct.ToString()}_{propertyToFetch}";
                if (dict.ContainsKey(cp))
                {
                    var col = dict[cp];
                    if (col.IsAvailableInGridLayout)
                        listOfColumnProperties.Add(col);
                }
            }

            // Mandatory fields become hidden columns only when a definition exists. In the example
            // above only "ShopifyProduct_id" is found, so id is added hidden while Images and
            // Variants are fetched without a column.
            foreach (var toAdd in mandatoryPropertiesToAdd)
            {
                var cp = $"{DocumentTypeEnum.ShopifyProduct.ToString()}_{toAdd}";
                if (!dict.TryGetValue(cp, out var col))
                    continue;
                col.IsHidden = true;
                listOfColumnProperties.Add(col);
            }
            // Visible view columns come first in view order, then the hidden mandatory ones.
            request.ColumnProperties = listOfColumnProperties;
            // The mandatory fields are appended after the column list is built so the SELECT
            // always includes them.
            propertiesToFetch.AddRange(mandatoryPropertiesToAdd);
            return (view, propertiesToFetch);
        }

        /// <summary>
        /// Must run BuildColumnPropertiesAsync first, because the view it resolves supplies the
        /// default sort and its field list forms the SELECT.
        /// </summary>
        public async Task<List<ShopifyProduct>> GetAllAsync(string customerId, ShowShopifyProductsRequest request)
        {
            var (view, propertiesToFetch) = await BuildColumnPropertiesAsync(customerId, request).ConfigureAwait(false);

            var sortColumn = string.Empty;
            bool sortAscending = false;

            // A caller's sort column is accepted only if it looks like a plain or dotted
            // identifier, such as "Variants.Price"; it is then prefixed with "c." and keeps the
            // caller's direction.
            if (!string.IsNullOrWhiteSpace(request.SortColumn) && Regex.IsMatch(request.SortColumn, "^[A-Za-z_][A-Za-z0-9_.]*$"))
            {
                sortColumn = "c." + request.SortColumn;
                sortAscending = request.SortAscending;
            }
            else
            {
                // Otherwise the view's stored sort is used, ascending unless it ends in ":DESC" or
                // ":desc". For example, "c.Title:desc" becomes "c.Title" sorted descending. The
                // stored value is expected to carry its own prefix, because none is added here.
                sortColumn = await db.GetSortColumnForShopifyProductsViewOrDefaultAsync(customerId, view.ViewName);
                sortAscending = true;

                if (sortColumn.EndsWith(":DESC") || sortColumn.EndsWith(":desc"))
                {
                    sortAscending = false;
                    sortColumn = sortColumn.Replace(":DESC", "");
                    sortColumn = sortColumn.Replace(":desc", "");
                }
            }

            // Modifies the list in place, before it is joined into the comma-separated SELECT
            // list.
            Helpers.AddPrefixToEachProperty(propertiesToFetch);

            var fieldsToFetch = string.Join(",", propertiesToFetch);

            var whereClause = await BuildWhereClauseAsync(customerId, request);

            var paginationOption = new PaginationOption()
            {
                MaxItemsToFetch = request.MaxItemsToFetch,
                ContinuationToken = request.ContinuationToken
            };

            var partitionKey = db.MakePartitionKey(customerId, DocumentTypeEnum.ShopifyProduct);

            var sql = $"SELECT {fieldsToFetch} FROM c where " +
                $"c.{nameof(ShopifyProduct.PartitionKey)} = '{partitionKey}'";
            if (!string.IsNullOrWhiteSpace(whereClause))
                sql += " AND (" + whereClause + ")";
            // Ascending order appends only a trailing space, leaving the query language's default
            // ascending order.
            sql += " ORDER BY " + sortColumn + " " + (sortAscending ? "" : "desc");

            var list = await db.ExecuteSQLAsync<ShopifyProduct>(sql, CollectionIds.CustomerData, paginationOption);

            // The database call sets the token on the shared PaginationOption when more pages
            // remain. It is Base64Url-encoded before being stored on the request so the next call
            // can resume from there.
            if (!string.IsNullOrWhiteSpace(paginationOption.ContinuationToken))
            {
                request.ContinuationToken = Base64UrlEncoder.Encode(paginationOption.ContinuationToken);
            }

            return list;
        }

        /// <summary>
        /// Builds the default view of ten product columns, marked system and public, and saves it
        /// under the fixed owner id "0" before returning it.
        /// </summary>
        private async Task<View> CreateViewOverviewAsync()
        {
            var view = new View()
            {
                ViewType = ViewTypeEnum.ShopifyProductsView.ToString(),
                ViewName = "Overview",
                IsSystem=true, 
                IsPublic=true,
                NumOfFrozenColumns=0,
                Columns = new List<ViewColumn>()
                {
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "Title" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "Status" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "TotalQuantity" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "ProductType" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "CreatedAt" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "Images" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "Options" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "PublishedAt" },
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "UpdatedAt" }, 
                    new ViewColumn() { TableName = DocumentTypeEnum.ShopifyProduct.ToString(), ColumnName = "Variants" }, 
                }
            };
            // Saved on each call that reaches this method, that is, whenever the requested view is
            // not found.
            await db.SaveViewAsync("0", view).ConfigureAwait(false);
            return view;
        }

        private async Task<Dictionary<string, ColumnProperty>> BuildMapOfAvailablePropertiesByNameAsync(string customerId)
        {
            var listAvailableProperties = await GetListOfAvailablePropertiesAsync(customerId, false);
            var dict = new Dictionary<string, ColumnProperty>();
            foreach (var property in listAvailableProperties)
            {
                var key = $"{property.DocumentType}_{property.PropertyName}";
                // Add throws on a repeated key; the fixed list from
                // GetListOfAvailablePropertiesAsync has distinct property names, so none repeat.
                dict.Add(key, property);
            }
            return dict;
        }

        /// <summary>
        /// Keeps the order of the mandatory list and leaves the input list unchanged; the caller
        /// appends the result itself.
        /// </summary>
        private List<string> AddMandatoryProperties(List<string> propertiesToFetch)
        {
            var mandatory = GetListOfMandatoryListingFields();
            var mandatoryPropertiesToAdd = new List<string>();
            foreach (var requiredProp in mandatory)
            {
                if (!propertiesToFetch.Contains(requiredProp))
                    mandatoryPropertiesToAdd.Add(requiredProp);
            }
            return mandatoryPropertiesToAdd;
        }

        /// <summary>
        /// These are the fields every query selects and every result carries, even when the view
        /// does not show them.
        /// </summary>
        private static List<string> GetListOfMandatoryListingFields()
        {
            return new List<string>()
            {
                 "id",
                 "Images",
                 "Variants",
            };
        }

        /// <summary>
        /// Search conditions take precedence: when at least one is present the folder selection is
        /// ignored, and the IncludeArchived flag passes only to the search filter.
        /// </summary>
        private async Task<string> BuildWhereClauseAsync(string customerId, ShowShopifyProductsRequest request)
        {
            if (request.SearchParams?.SearchConditions != null
                    && request.SearchParams.SearchConditions.Count > 0)
            {
                return _helpers.BuildWhereClauseForSearch(request.SearchParams, request.IncludeArchived);
            }
            else 
            {
                return await BuildFolderWhereClauseAsync(customerId, request);
            }
        }

        public async Task<string> BuildFolderWhereClauseAsync(string customerId, ShowShopifyProductsRequest request)
        {
            var whereClause = new StringBuilder();

            // With no FolderId, each branch leaves the builder empty. Callers then add no filter,
            // so every product in the partition matches.
            if (request.IsSystemFolder)
            {
                if (request.FolderId.HasValue)
                {
                    return await ForSystemFoldersAsync(customerId, request);
                }
            }
            else if (!request.IsRuleBasedFolder)
            {
                if (request.FolderId.HasValue)
                {
                    // A hand-filled folder lists product ids as strings; long.Parse throws on any
                    // that is not numeric.
                    var listOfIds = await db.GetAllFolderContentsInFolderAsync(customerId, request.FolderId.Value, ContentTypeEnum.SHOPIFYLI);
                    ICollection<long> listingIds = new List<long>();
                    foreach (var folderContent in listOfIds)
                    {
                        listingIds.Add(long.Parse(folderContent.ContentId));
                    }

                    var commaSeparatedIdsAsString = UtilsType.CollectionToCSV(listingIds, false, true, ",");
                    // An empty folder yields "1 = 2", a condition that matches nothing, so the
                    // result is an empty list rather than every product.
                    if (string.IsNullOrWhiteSpace(commaSeparatedIdsAsString))
                    {
                        whereClause.Append("1 = 2");
                    }
                    else
                    {
                        // Archived products are excluded only in this branch, not for system or
                        // rule-based folders.
                        whereClause.Append($"c.{nameof(ShopifyProduct.IsArchived)} = false AND c.id IN ({commaSeparatedIdsAsString})");
                    }
                }
            }
            else
            {
                // A rule-based folder joins one condition per rule; a missing folder or one with
                // no rules yields no filter.
                if (request.FolderId.HasValue)
                {
                    var userFolder = await db.GetUserFolderByIdAsync(customerId, request.FolderId.Value).ConfigureAwait(false);
           
                    if (userFolder != null && userFolder.RuleConditions != null)
                    {
                        foreach (var rule in userFolder.RuleConditions)
                        {
                            var columnType = rule.DataType;
    
                            // Packs the rule into the six pipe-separated fields read by the
                            // single-parameter builder, in the order field, type, operator, start
                            // value, end value, case flag.
                            var searchParamStr = $"{rule.FieldName}|{columnType}|{rule.Operator}|{rule.StartingFieldValue}|{rule.EndingFieldValue}|{rule.CaseSensitiveSearch}";

                            var whereForCondition = Helpers.BuildWhereClauseForSingleSearchParam(searchParamStr);

                            if (whereForCondition != null)
                            {
                                // A separator goes only between conditions, and a rule that yields
                                // null adds no separator. For example, with rules A, null and B
                                // and AllRuleConditionsMustBeTrue false, the result is "A OR B".
                                if (whereClause.Length > 0)
                                {
                                    if (userFolder.AllRuleConditionsMustBeTrue)
                                        whereClause.Append(" AND ");
                                    else
                                        whereClause.Append(" OR ");
                                }

                                whereClause.Append(whereForCondition.ToString());
                            }
                        }
                    }
                }
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Reads FolderId.Value directly, so it relies on the caller's HasValue check.
        /// </summary>
        private static async Task<string> ForSystemFoldersAsync(string customerId, ShowShopifyProductsRequest request)
        {
            var folderId = request.FolderId.Value;
            var whereClause = new StringBuilder();
            // Folder 2 matches products with a PublishedAt value, folder 3 those without one; any
            // other system folder id gives an empty string and so no filter.
            if (folderId == 2)
            {
                whereClause.Append($"NOT IS_NULL(c.PublishedAt)");
            }
            else if (folderId == 3)
            {
                whereClause.Append($"IS_NULL(c.PublishedAt)");
            }
            // No work is awaited here; the result is wrapped in a completed task to keep the async
            // signature.
            return await Task.FromResult(whereClause.ToString()).ConfigureAwait(false);
        }

    }
}

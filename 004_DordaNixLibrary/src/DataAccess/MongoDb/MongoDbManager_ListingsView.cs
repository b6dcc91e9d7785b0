/*
 * Builds MongoDB filters, sorts and column lists for querying a customer's listings and listing
 * templates, and runs them against the Listing collection. GetAllAsync and GetCountOfListingsAsync
 * share one path: BuildColumnProperties resolves the view's columns and stores them on the
 * request, then BuildWhereClauseAsync combines the template flag, folder rules, search conditions
 * and account/site filters. Every query also matches CustomerId. Several steps write back onto the
 * ShowListingsRequest (ColumnProperties, SortColumn, SortAscending, SearchParams), so callers see
 * the resolved values after the call. The remaining methods are simpler filtered fetches and
 * counts keyed on customer and listing status.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WLWebApp.Resources;
using System.Runtime.CompilerServices;
using FluentValidation;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Builds a filter from the arguments and fetches matching listings as JObjects. Empty or
        /// whitespace eBayUserId and eBaySiteId add no filter, so they match any account or site.
        /// </summary>
        public async Task<(List<JObject>, long count)> GetAllListings(string customerId, bool isTemplate, DownloadListingStatusEnum listingStatus, bool onlyUnsold, bool onlyFixedPrice, bool excludeVariationListings, DateTime? fromDate = null, string? eBayUserId = null, string? eBaySiteId = null, List<string>? propertiesToFetch = null, PaginationOption? paginationOption = null)
        {
            var matchFilterValueDict = new Dictionary<string, object>()
            {
                {"CustomerId", customerId},
                {"IsTemplate", isTemplate},
            };

            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                matchFilterValueDict.Add("eBayUserId", eBayUserId);
            }

            if (!string.IsNullOrWhiteSpace(eBaySiteId))
            {
                matchFilterValueDict.Add("Site", eBaySiteId);
            }

            // Keeps only documents whose NumVariations equals 0, which drops listings that have
            // variations.
            if (excludeVariationListings)
            {
                matchFilterValueDict.Add("NumVariations", 0);
            }

            var filter = CreateFilterDefinition<Models.Listing>(matchFilterValueDict);

            // A listing matches if any one of its three dates is strictly after fromDate. For
            // example, with fromDate 10:00, a listing created earlier but refreshed at 10:05 is
            // included.
            if (fromDate != null)
            {
                filter = filter & (Builders<Models.Listing>.Filter.Gt("DateCreated", fromDate.Value) | Builders<Models.Listing>.Filter.Gt("DateLastModifiedByWL", fromDate.Value) | Builders<Models.Listing>.Filter.Gt("DateLastRefreshed", fromDate.Value));
            }


            // Templates skip every status, unsold and fixed-price condition below, so
            // listingStatus, onlyUnsold and onlyFixedPrice only affect non-template queries.
            if (!isTemplate)
            {
                if (listingStatus == DownloadListingStatusEnum.Active)
                {
                    filter = filter & Builders<Models.Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active);
                }
                else if (listingStatus == DownloadListingStatusEnum.Ended)
                {
                    // "Ended" covers both the Ended and Completed status strings.
                    filter = filter & Builders<Models.Listing>.Filter.In(x => x.ListingStatus, new string[] { $"{ListingStatusCodeType.Ended}", $"{ListingStatusCodeType.Completed}" });

                    // onlyUnsold is only checked in the Ended branch and means at least one unit
                    // is still available.
                    if (onlyUnsold)
                    {
                        filter = filter & Builders<Models.Listing>.Filter.Gt(x => x.QuantityAvailable, 0);
                    }
                }
                

                // Unlike onlyUnsold, this applies to every status choice, including Active.
                if (onlyFixedPrice)
                {
                    filter = filter & Builders<Models.Listing>.Filter.Eq(x => x.ListingType, $"{ListingTypeCodeType.FixedPriceItem}");
                }
            }


            var listings = await SearchAsync<Models.Listing>(MongoCollectionNames.Listing, filter, null, paginationOption).ConfigureAwait(false);
            return (ConvertToJObjects(listings), 0);
        }

        /// <summary>
        /// Returns one page of active listings that have variations.
        /// </summary>
        public Task<List<Models.Listing>> GetBatchOfListingsWithVariationsForCustomer(string customerId, PaginationOption paginationOption)
        {
            var filter1Val = new Dictionary<string, object>()
            {
                {"CustomerId", customerId},
            };

            var filter = CreateFilterDefinition<Models.Listing>(filter1Val);

            // A document with a null ListingStatus counts as active here.
            filter = filter & (Builders<Models.Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active) | Builders<Models.Listing>.Filter.Eq("ListingStatus", BsonNull.Value));
            filter = filter & Builders<Models.Listing>.Filter.Gt(x => x.NumVariations, 0);
        
            // Without paging options, the batch size defaults to 1000 items.
            if (paginationOption == null)
            {
                paginationOption = new PaginationOption() { MaxItemsToFetch = 1000 };
            }

            return SearchAsync<Models.Listing>(MongoCollectionNames.Listing, filter, null, paginationOption);
        }

        /// <summary>
        /// Copies each model's ListingId in input order, keeping duplicates. An empty list gives an
        /// empty result.
        /// </summary>
        private static List<long> ExtractListingIds(List<Models.Listing> models)
        {
            var listingIds = new List<long>();
            foreach (var model in models)
            {
                listingIds.Add(model.ListingId);
            }

            return listingIds;
        }

        /// <summary>
        /// Resolves the view columns first, because BuildWhereClauseAsync and callers read
        /// request.ColumnProperties.
        /// </summary>
        public async Task<(long count, string? idsSql)> GetCountOfListingsAsync(string customerId, Library.Api.Requests.ShowListingsRequest request)
        {
            var columnData = await BuildColumnProperties(customerId, request).ConfigureAwait(false);
            var viewName = columnData.ViewName;
            var columnProperties = columnData.ColumnProperties;
            request.ColumnProperties = columnProperties;

            var filter = CreateFilterDefinition<Models.Listing>(new Dictionary<string, object>() { {"CustomerId", customerId} }) & await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);

            // The count uses the same where clause as the paged fetch, including the explicit
            // CustomerId match that GetAllAsync adds.
            var count = await this.Count<Library.DataAccess.Models.Listing>(MongoCollectionNames.Listing, filter);

            // The ids query comes back encrypted as the request's Query, from which GetAllIds
            // selects the same listings.
            return (count, GetIdsSql(MongoCollectionNames.Listing, filter));
        }

        /// <summary>
        /// Counts only listings whose status equals the Active name as a string. Templates are not
        /// excluded, because IsTemplate is not part of the filter.
        /// </summary>
        public Task<long> GetCountOfActiveListingsAsync(string customerId)
        {
            var matchFilterValueDict = new Dictionary<string, object>
            {
                {"CustomerId", customerId},
            };

            var filter = CreateFilterDefinition<Models.Listing>(matchFilterValueDict);
            filter = filter & Builders<Models.Listing>.Filter.Eq(l => l.ListingStatus, ListingStatusCodeType.Active.ToString());

            return Count<Models.Listing>(MongoCollectionNames.Listing, filter);
        }

        /// <summary>
        /// Fetches one page of listings for the requested view and folder, sorted by the saved or
        /// requested column.
        /// </summary>
        public async Task<List<Models.Listing>> GetAllAsync(string customerId, Library.Api.Requests.ShowListingsRequest request)
        {
            var columnData = await BuildColumnProperties(customerId, request).ConfigureAwait(false);
            var viewName = columnData.ViewName;
            var columnProperties = columnData.ColumnProperties;
            request.ColumnProperties = columnProperties;

            // Resolves the sort in three ways. With a folder and an explicit column, the column is
            // used and saved. With a folder but no column, the saved sort is loaded. Without a
            // folder, whatever the request carries is used.
            bool sortAscending = true;
            string sortColumn;

            if (request.FolderId != null)
            {
                if (!string.IsNullOrWhiteSpace(request.SortColumn))
                {
                    sortColumn = request.SortColumn;
                    sortAscending = request.SortAscending;

                    // The saved sort is one string, so descending order is stored with a ":desc"
                    // suffix, e.g. "Title:desc". Ascending is stored as the bare column name.
                    await SaveSortColumnForListingViewOrDefaultAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate, viewName, sortAscending ? sortColumn : sortColumn + ":desc").ConfigureAwait(false);
                }
                else
                {
                    // The loaded value may carry a ":DESC" or ":desc" suffix that must be stripped
                    // before it is used as a field name.
                    sortColumn = await GetSortColumnForListingViewOrDefaultAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate, viewName).ConfigureAwait(false);
                    sortColumn = sortColumn.Trim();
                    sortAscending = true;
                    if (sortColumn.EndsWith(":DESC") || sortColumn.EndsWith(":desc"))
                    {
                        sortAscending = false;
                        // Replace removes every occurrence, not only the trailing one. For
                        // example, "Title:desc" becomes "Title" with sortAscending false.
                        sortColumn = sortColumn.Replace(":DESC", "");
                        sortColumn = sortColumn.Replace(":desc", "");
                    }


                    // Writing the resolved sort back lets the caller report the order actually
                    // applied.
                    request.SortColumn = sortColumn;
                    request.SortAscending = sortAscending;
                }
            }
            else
            {
                sortColumn = request.SortColumn;
                sortAscending = request.SortAscending;
            }

            // If no sort column can be found, results are ordered by ListingId, descending.
            if (string.IsNullOrWhiteSpace(sortColumn))
            {
                sortColumn = "ListingId";
                sortAscending = false;
            }
            var sort1 = new SortField() { FieldName = sortColumn, IsAscending = sortAscending };
            var sortDefinition = CreateSortDefinition<Library.DataAccess.Models.Listing>(new List<SortField>(1) { sort1 });

            var matchFilterValueDict = new Dictionary<string, object>()
            {
                {"CustomerId", customerId},
            };

            var filter1 = CreateFilterDefinition<Models.Listing>(matchFilterValueDict);
            var filter = filter1 & await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);

            // PageNumber and MaxItemsToFetch pass straight from the request. The count for the
            // same filter comes from GetCountOfListingsAsync.
            var paginationOption = new PaginationOption { MaxItemsToFetch = request.MaxItemsToFetch, PageNumber = request.PageNumber };

            return await SearchAsync<Library.DataAccess.Models.Listing>(MongoCollectionNames.Listing, filter, sortDefinition, paginationOption).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the view's name and the ordered column properties to display: the view's own
        /// columns first, then mandatory ones marked hidden.
        /// </summary>
        private async Task<(string ViewName, List<Models.Shared.ColumnProperty> ColumnProperties)> BuildColumnProperties(string customerId, Library.Api.Requests.ShowListingsRequest request)
        {
            // Load all columns Id associated with the view to be displayed.
            var view = await GetViewDetailsAsync(customerId, request.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView, request.ViewName).ConfigureAwait(false);
            // An unknown view name stops the query with a localized error. The name is formatted
            // into the message.
            if (view == null)
            {
                throw new Exception(localizer["The specified view {0} does not exist", request.ViewName]);
            }

            // Map Column Names from the view, with the fields on Listing entity
            var propertiesToFetch = new List<string>();
            var listingType = typeof(Models.Listing);
            var listingProperties = listingType.GetProperties();
            // The map turns a view column's JSON name into one or more Listing field names. A
            // comma-separated value means the column shows several fields.
            var mapFieldNameByJsonName = Helpers.CreateMapOfFieldNameByJsonName(listingProperties);

            foreach (var viewColumn in view.Columns)
            {
                // View columns with no matching Listing property, or an empty mapped name, are
                // skipped silently.
                if (mapFieldNameByJsonName.ContainsKey(viewColumn.ColumnName))
                {
                    var listingFieldName = mapFieldNameByJsonName[viewColumn.ColumnName];
                    if (!string.IsNullOrWhiteSpace(listingFieldName))
                    {
                        if (listingFieldName.Contains(','))
                        {
                            //The fields are comma separated for this field, so we need to add all of those fields.
                            var subFieldsArray = listingFieldName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            foreach (var subFieldName in subFieldsArray)
                            {
                                var trimmedName = subFieldName.Trim();
                                // The checks keep propertiesToFetch free of duplicates while
                                // preserving first-seen order, even when two columns share a
                                // field.
                                if (!propertiesToFetch.Contains(trimmedName))
                                {
                                    propertiesToFetch.Add(trimmedName);
                                }
                            }
                        }
                        else
                        {
                            var trimmedName = listingFieldName.Trim();
                            if (!propertiesToFetch.Contains(trimmedName))
                            {
                                propertiesToFetch.Add(trimmedName);
                            }
                        }
                    }
                }
            }

            //Add mandatory fields to display
            var mandatoryPropertiesToAdd = AddMandatoryListingProperties(propertiesToFetch, request.IsTemplate);

            //Build list of available column properties
            var allColumnPropertiesByColumnName = await BuildMapOfAvailableListingPropertiesByNameAsync(customerId, request.IsTemplate).ConfigureAwait(false);

            // Lookup keys combine the document type and property name, e.g. "Listing_Title".
            // Requested properties missing from the map, or not available in the grid layout, are
            // left out.
            var availableListingProperties = new List<Models.Shared.ColumnProperty>();
            foreach (var requestedPropertyName in propertiesToFetch)
            {
                var key = $"{DocumentTypeEnum.Listing}_{requestedPropertyName}";
                if (allColumnPropertiesByColumnName.TryGetValue(key, out var property))
                {
                    var p = property;
                    if (p.IsAvailableInGridLayout)
                    {
                        availableListingProperties.Add(p);
                    }
                }
            }

            // Add mandatory properties
            foreach (var requestedPropertyName in mandatoryPropertiesToAdd)
            {
                var key = $"{DocumentTypeEnum.Listing}_{requestedPropertyName}";
                if (allColumnPropertiesByColumnName.TryGetValue(key, out var property))
                {
                    // Mandatory properties skip the grid-layout check and are flagged hidden, so
                    // they are fetched but not shown. The flag is set on the object taken from the
                    // map.
                    property.IsHidden = true;
                    availableListingProperties.Add(property);
                }
            }

            return new (view.ViewName, availableListingProperties);
        }

        /// <summary>
        /// Every branch starts from the IsTemplate match, so listings and templates never mix in
        /// one result.
        /// </summary>
        private async Task<FilterDefinition<Models.Listing>> BuildWhereClauseAsync(string customerId, Library.Api.Requests.ShowListingsRequest request)
        {
            FilterDefinition<Models.Listing> filter = Builders<Models.Listing>.Filter.Eq(x => x.IsTemplate, request.IsTemplate);

            // FolderId.Value throws if a rule-based folder request has no FolderId.
            if (request.IsRuleBasedFolder)
            {
                var folder = await GetUserFolderByIdAsync(customerId, request.FolderId.Value).ConfigureAwait(false);
                // A missing folder, or one with null rules, returns only the IsTemplate match. No
                // folder, account or site filter is applied in that case.
                if (folder == null || folder.RuleConditions == null)
                {
                    return filter;
                }


                // assign search conditions on the request object
                request.SearchParams = new Models.Shared.SearchModel()
                {
                    MustSatisfyAllConditions = folder.AllRuleConditionsMustBeTrue,
                    SearchWithinFolder = folder.SearchWithinFolder,
                    SearchConditions = new List<Models.Shared.RuleCondition>(folder.RuleConditions)
                };

                
            }

            // The search criteria is preferred over the folder filter
            if (request.SearchParams != null && request.SearchParams.SearchConditions != null && request.SearchParams.SearchConditions.Count > 0)
            {
                // IncludeArchived is passed to the search clause. The plain folder path below does
                // not use it.
                filter = filter & BuildWhereClauseForListingsSearch(request.SearchParams, request.IncludeArchived);

                // If the user selected "Search within folder", then we need to filter by folder properties too
                if (request.SearchParams.SearchWithinFolder)
                {
                    // Folder, account and site filters are added only when the search is limited
                    // to the folder. Otherwise a search covers all the customer's listings or
                    // templates.
                    if (request.IsSystemFolder)
                    {
                        filter = filter & await GetWhereClauseForSystemFolderAsync(customerId, request).ConfigureAwait(false);
                    }
                    else
                    {
                        filter = filter & await GetWhereClauseForUserManagedFolderAsync(customerId, request).ConfigureAwait(false);
                    }

                    if (!string.IsNullOrWhiteSpace(request.eBayUserId))
                    {
                        filter = filter & Builders<Models.Listing>.Filter.Eq("eBayUserId", request.eBayUserId);
                    }

                    if (!string.IsNullOrWhiteSpace(request.Site))
                    {
                        filter = filter & Builders<Models.Listing>.Filter.Eq("Site", request.Site);
                    }
                }

                // Returning here keeps the plain folder filter below from being added a second
                // time.
                return filter;
            }

            // Without search conditions, the folder filter always applies, chosen by system or
            // user-managed folder.
            if (request.IsSystemFolder)
            {
                filter = filter & await GetWhereClauseForSystemFolderAsync(customerId, request).ConfigureAwait(false);
            }
            else
            {
                filter = filter & await GetWhereClauseForUserManagedFolderAsync(customerId, request).ConfigureAwait(false);
            }

            if (!string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                filter = filter & Builders<Models.Listing>.Filter.Eq("eBayUserId", request.eBayUserId);
            }

            if (!string.IsNullOrWhiteSpace(request.Site))
            {
                filter = filter & Builders<Models.Listing>.Filter.Eq("Site", request.Site);
            }

            return filter;
        }

        /// <summary>
        /// Routes to the template or listing variant of the system-folder filter. Both require
        /// FolderId to be set, because .Value throws on null.
        /// </summary>
        private static Task<FilterDefinition<Models.Listing>> GetWhereClauseForSystemFolderAsync(string customerId, Library.Api.Requests.ShowListingsRequest request)
        {
            if (request.IsTemplate)
            {
                return GetListingTemplatesWhereClauseForSystemFolderAsync(customerId, request.FolderId.Value);
            }

            return GetListingsWhereClauseForSystemFolderAsync(customerId, request.FolderId.Value);
        }
    }
}

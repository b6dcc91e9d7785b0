using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        private const string NotArchived = " AND c.IsArchived = false";
        private const string StatusBlank = " AND (IS_NULL(c.ListingStatus) OR c.ListingStatus = '')";
        private const string StatusBlankEndedOrCompleted = " AND (IS_NULL(c.ListingStatus) OR c.ListingStatus IN ('', 'Completed', 'Ended'))";
        private const string StatusActive = " AND c.ListingStatus = 'Active'";
        private const string StatusEndedOrCompleted = " AND c.ListingStatus IN ('Ended', 'Completed')";
        private const string ScheduledNotProcessed = " AND c.ScheduleTime > @now AND IS_NULL(c.WLScheduleProcessedOn)";

        /// <summary>
        /// Conditions of the listing system folders (same folder ids and rules as the desktop manager).
        /// </summary>
        private static readonly Dictionary<long, string> listingSystemFolderConditions = new()
        {
            { 1, "" },
            { 2, NotArchived },
            { 4, NotArchived + " AND c.WaitingToUpload = false AND (IS_NULL(c.ScheduleTime) OR c.ScheduleTime < @now)" + StatusBlank },
            { 47, NotArchived + " AND c.WaitingToUpload = true" },
            { 43, NotArchived + " AND c.ListingStatus = '' AND c.NumPictures = 0" },
            { 5, NotArchived + " AND (IS_NULL(c.ListingStatus) OR c.ListingStatus IN ('', 'Active')) AND NOT (IS_NULL(c.SubmissionError) OR c.SubmissionError = '')" },
            { 6, NotArchived + StatusBlankEndedOrCompleted + ScheduledNotProcessed },
            { 15, NotArchived + StatusBlankEndedOrCompleted + ScheduledNotProcessed + " AND NOT IS_NULL(c.SubmitSequenceNumber)" },
            { 16, NotArchived + StatusBlankEndedOrCompleted + ScheduledNotProcessed + " AND IS_NULL(c.SubmitSequenceNumber)" },
            { 7, NotArchived + StatusActive },
            { 33, NotArchived + StatusActive + " AND c.HasUnansweredQuestions = true" },
            { 17, NotArchived + StatusActive + " AND c.ListingType = 'FixedPriceItem'" },
            { 18, NotArchived + StatusActive + " AND c.ListingType = 'Auction'" },
            { 21, NotArchived + StatusActive + " AND c.EndTime < @now" },
            { 19, NotArchived + StatusActive + " AND (c.ReasonHideFromSearch = 'OutOfStock' OR EXISTS(SELECT VALUE v FROM v IN c.Variations WHERE v.Quantity = 0))" },
            { 20, NotArchived + StatusActive + " AND NOT (IS_NULL(c.PictureDetails_GalleryErrorInfo) OR c.PictureDetails_GalleryErrorInfo = '')" },
            { 8, NotArchived + StatusEndedOrCompleted },
            { 9, NotArchived + StatusEndedOrCompleted + " AND c.QuantitySold > 0" },
            { 10, NotArchived + StatusEndedOrCompleted + " AND c.QuantitySold = 0" },
            { 46, "" },
            { 32, NotArchived + StatusEndedOrCompleted + " AND c.QuantitySold = 0 AND (IS_NULL(c.RelistedItemId) OR c.RelistedItemId = '')" },
            { 3, " AND c.IsArchived = true" },
        };

        private static readonly Dictionary<long, string> listingTemplateSystemFolderConditions = new()
        {
            { 1, "" },
            { 2, NotArchived },
            { 8, NotArchived + " AND c.WaitingToUpload = false AND IS_NULL(c.DateLastListingCreated) AND IS_NULL(c.ScheduleTime)" },
            { 6, NotArchived + " AND c.WaitingToUpload = true" },
            { 10, NotArchived + " AND c.NumPictures = 0" },
            { 11, NotArchived + ScheduledNotProcessed + " AND (IS_NULL(c.SubmissionError) OR c.SubmissionError = '')" },
            { 7, NotArchived + " AND NOT IS_NULL(c.DateLastListingCreated)" },
            { 3, NotArchived + " AND NOT (IS_NULL(c.SubmissionError) OR c.SubmissionError = '')" },
            { 4, " AND c.IsArchived = true" },
        };

        private static readonly string[] mandatoryListingFields = ["ListingId", "eBayItemId", "ListingType", "ListingStatus", "eBayUserId", "StartPrice", "ListingDuration", "QuantityAvailable", "Site", "Sku", "Title", "ViewItemURL", "SubmissionError", "IsLocallyEdited", "Pictures", "HasUnansweredQuestions"];
        private static readonly string[] mandatoryListingTemplateFields = ["ListingId", "ListingType", "eBayUserId", "StartPrice", "ListingDuration", "QuantityAvailable", "Site", "Sku", "Title", "SubmissionError", "Pictures"];

        /// <summary>
        /// The grid columns of the request's view, as in the desktop manager: the view's columns the grid
        /// can show, then the mandatory listing fields the view lacks, as hidden columns.
        /// </summary>
        private async Task<(string viewName, List<ColumnProperty> columnProperties)> BuildColumnPropertiesAsync(string customerId, ShowListingsRequest request)
        {
            var view = await GetViewDetailsAsync(customerId, request.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView, request.ViewName).ConfigureAwait(false)
                       ?? throw new Exception(localizer["The specified view {0} does not exist", request.ViewName]);
            // One view column can map to several comma-separated listing fields; each field is taken once.
            var mapOfFieldNameByJsonName = Helpers.CreateMapOfFieldNameByJsonName(typeof(Listing).GetProperties());
            var propertiesToFetch = view.Columns.Where(column => mapOfFieldNameByJsonName.ContainsKey(column.ColumnName))
                .SelectMany(column => mapOfFieldNameByJsonName[column.ColumnName].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Distinct().ToList();
            var mandatoryProperties = (request.IsTemplate ? mandatoryListingTemplateFields : mandatoryListingFields).Except(propertiesToFetch);

            // The available listing columns are the ones the listing manager offers online.
            var listingManager = new Core.ListingManager(this, localizer, new ConfigurationBuilder().Build(), NullLoggerFactory.Instance);
            var availablePropertiesByName = await listingManager.BuildMapOfAvailablePropertiesByNameAsync(customerId, request.IsTemplate).ConfigureAwait(false);
            var columnProperties = propertiesToFetch
                .Select(name => availablePropertiesByName.GetValueOrDefault($"{DocumentTypeEnum.Listing}_{name}"))
                .Where(property => property?.IsAvailableInGridLayout == true).Select(property => property!).ToList();
            foreach (var name in mandatoryProperties)
            {
                if (availablePropertiesByName.TryGetValue($"{DocumentTypeEnum.Listing}_{name}", out var property))
                {
                    property.IsHidden = true;
                    columnProperties.Add(property);
                }
            }
            return (view.ViewName, columnProperties);
        }

        /// <summary>
        /// WHERE conditions (after the partition key) for a listings view request: template flag, then
        /// the search conditions (a rule-based folder's rules become the search), and the system or
        /// user-managed folder, seller and site, which apply with a search only when searching within
        /// the folder.
        /// </summary>
        private async Task<(string conditions, Dictionary<string, object> parameters)> BuildWhereClauseAsync(string customerId, ShowListingsRequest request)
        {
            var parameters = new Dictionary<string, object> { { "@isTemplate", request.IsTemplate }, { "@now", DateTime.UtcNow } };
            var conditions = $" AND c.{nameof(Listing.IsTemplate)} = @isTemplate";
            if (request.IsRuleBasedFolder)
            {
                // A missing folder, or one without rules, leaves only the template filter.
                var folder = await GetUserFolderByIdAsync(customerId, request.FolderId!.Value).ConfigureAwait(false);
                if (folder?.RuleConditions == null)
                {
                    return (conditions, parameters);
                }
                request.SearchParams = new SearchModel
                {
                    MustSatisfyAllConditions = folder.AllRuleConditionsMustBeTrue,
                    SearchWithinFolder = folder.SearchWithinFolder,
                    SearchConditions = new List<RuleCondition>(folder.RuleConditions)
                };
            }
            if (request.SearchParams?.SearchConditions?.Count > 0)
            {
                conditions += BuildSearchConditions(request.SearchParams, request.IncludeArchived, true, parameters);
                if (!request.SearchParams.SearchWithinFolder)
                {
                    return (conditions, parameters);
                }
            }
            if (request.FolderId != null)
            {
                if (request.IsSystemFolder)
                {
                    var map = request.IsTemplate ? listingTemplateSystemFolderConditions : listingSystemFolderConditions;
                    conditions += map.GetValueOrDefault(request.FolderId.Value, "");
                }
                else
                {
                    // Listings of a user folder are those named by its folder contents; an empty folder matches none.
                    var folderContents = await GetAllFolderContentsInFolderAsync(customerId, request.FolderId.Value, request.IsTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI).ConfigureAwait(false);
                    var listingIds = folderContents.Select(fc => long.Parse(fc.ContentId!)).ToList();
                    conditions += $" AND ARRAY_CONTAINS(@listingIds, c.{nameof(Listing.ListingId)})";
                    parameters.Add("@listingIds", listingIds.Count > 0 ? listingIds : new List<long> { -1 });
                }
            }
            if (!string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                conditions += $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId";
                parameters.Add("@eBayUserId", request.eBayUserId);
            }
            if (!string.IsNullOrWhiteSpace(request.Site))
            {
                conditions += $" AND c.{nameof(Listing.Site)} = @site";
                parameters.Add("@site", request.Site);
            }
            return (conditions, parameters);
        }

        /// <summary>
        /// The query takes its values as parameters, so no self-contained ids query comes back.
        /// </summary>
        public async Task<(long count, string? idsSql)> GetCountOfListingsAsync(string customerId, ShowListingsRequest request)
        {
            request.ColumnProperties = (await BuildColumnPropertiesAsync(customerId, request).ConfigureAwait(false)).columnProperties;
            var (conditions, parameters) = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);
            return (await CountPartitionAsync(customerId, DocumentTypeEnum.Listing, conditions, parameters).ConfigureAwait(false), null);
        }

        public async Task<List<Listing>> GetAllAsync(string customerId, ShowListingsRequest request)
        {
            (var viewName, request.ColumnProperties) = await BuildColumnPropertiesAsync(customerId, request).ConfigureAwait(false);
            string? sortColumn = request.SortColumn;
            bool sortAscending = request.SortAscending;
            if (request.FolderId != null)
            {
                // An explicit sort is saved for the folder and view; without one the saved sort
                // (":desc" suffix for descending) is used and written back to the request.
                if (!string.IsNullOrWhiteSpace(sortColumn))
                {
                    await SaveSortColumnForListingViewOrDefaultAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate, viewName, sortAscending ? sortColumn : sortColumn + ":desc").ConfigureAwait(false);
                }
                else
                {
                    sortColumn = (await GetSortColumnForListingViewOrDefaultAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate, viewName).ConfigureAwait(false)).Trim();
                    sortAscending = !(sortColumn.EndsWith(":DESC") || sortColumn.EndsWith(":desc"));
                    sortColumn = sortColumn.Replace(":DESC", "").Replace(":desc", "");
                    request.SortColumn = sortColumn;
                    request.SortAscending = sortAscending;
                }
            }
            if (string.IsNullOrWhiteSpace(sortColumn) || !safeIdentifierRegex.IsMatch(sortColumn))
            {
                sortColumn = nameof(Listing.ListingId);
                sortAscending = false;
            }

            var (conditions, parameters) = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);
            conditions += $" ORDER BY c.{sortColumn} {(sortAscending ? "ASC" : "DESC")}";
            if (request.MaxItemsToFetch > 0)
            {
                conditions += " OFFSET @offset LIMIT @limit";
                parameters.Add("@offset", Math.Max(request.PageNumber - 1, 0) * request.MaxItemsToFetch);
                parameters.Add("@limit", request.MaxItemsToFetch);
            }
            return await QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing, conditions, parameters).ConfigureAwait(false);
        }
    }
}

using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        /// <summary>
        /// Runs "SELECT {select} FROM c" within the customer's partition for the document type,
        /// followed by the given conditions; parameter values are passed as query parameters.
        /// </summary>
        private Task<List<T>> QueryPartitionAsync<T>(string customerId, DocumentTypeEnum docType, string conditions,
            Dictionary<string, object>? parameters = null, PaginationOption? paginationOption = null, string select = "*")
        {
            var partitionKey = MakePartitionKey(customerId, docType);
            parameters ??= new Dictionary<string, object>();
            parameters["@pk"] = partitionKey;
            return ExecuteSQLAsync<T>($"SELECT {select} FROM c WHERE c.{PARTITION_KEY_NAME} = @pk{conditions}", parameters,
                CollectionIds.CustomerData, paginationOption ?? PaginationOption.MaxPaginationOption, partitionKey);
        }

        private async Task<long> CountPartitionAsync(string customerId, DocumentTypeEnum docType, string conditions, Dictionary<string, object>? parameters = null)
        {
            return (await QueryPartitionAsync<long>(customerId, docType, conditions, parameters, null, "VALUE COUNT(1)").ConfigureAwait(false)).Sum();
        }

        private async Task<List<long>> QueryListingIdsAsync(string customerId, string conditions, Dictionary<string, object>? parameters = null)
        {
            return await QueryPartitionAsync<long>(customerId, DocumentTypeEnum.Listing, conditions, parameters, null, $"VALUE c.{nameof(Listing.ListingId)}").ConfigureAwait(false);
        }

        private const string ActiveListingCondition = $" AND c.{nameof(Listing.ListingStatus)} = 'Active'";

        public async Task<string?> GetUnusedWLeBayIdAsync(string customerId)
        {
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                var baseDate = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return $"WL-{DateTime.UtcNow.Ticks - baseDate.Ticks}";
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public async Task<string?> GetUnusedUUIDAsync(string customerId)
        {
            for (int i = 0; i < 1000; i++)
            {
                string uUID = "WL-" + Guid.NewGuid();
                if (await CountPartitionAsync(customerId, DocumentTypeEnum.Listing, $" AND c.{nameof(Listing.UUID)} = @uuid",
                        new Dictionary<string, object> { { "@uuid", uUID } }).ConfigureAwait(false) == 0)
                {
                    return uUID;
                }
                await Task.Delay(1).ConfigureAwait(false);
            }

            throw new InvalidOperationException("Unable to generate unique UUID");
        }

        public async Task<int> GetCountOfListings(string customerId, bool onlyActive, bool withAvailableQtyGtZero)
        {
            var conditions = (onlyActive ? ActiveListingCondition : "") +
                             (withAvailableQtyGtZero ? $" AND c.{nameof(Listing.QuantityAvailable)} > 0" : "");
            return (int)await CountPartitionAsync(customerId, DocumentTypeEnum.Listing, conditions).ConfigureAwait(false);
        }

        public async Task<Listing?> GetListingByIdAsync(string customerId, long listingId, bool isTemplate, string eBayItemId,
            string? applicationData, string? uuid, bool validateIdRequired = true)
        {
            if (customerId == null)
            {
                throw new ArgumentNullException(nameof(customerId));
            }
            if (validateIdRequired && string.IsNullOrWhiteSpace(eBayItemId) && listingId <= 0 &&
                string.IsNullOrWhiteSpace(applicationData) && string.IsNullOrWhiteSpace(uuid))
            {
                throw new ArgumentNullException("At least one id parameter must be specified");
            }

            // One id is matched, in the order ListingId, eBayItemId, UUID, ApplicationData.
            (string field, object value) = listingId > 0 ? (nameof(Listing.ListingId), listingId)
                : !string.IsNullOrWhiteSpace(eBayItemId) ? (nameof(Listing.eBayItemId), eBayItemId)
                : !string.IsNullOrWhiteSpace(uuid) ? (nameof(Listing.UUID), uuid)
                : !string.IsNullOrWhiteSpace(applicationData) ? (nameof(Listing.ApplicationData), (object)applicationData)
                : (nameof(Listing.ListingId), -1L);
            var listings = await QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing,
                $" AND c.{nameof(Listing.IsTemplate)} = @isTemplate AND c.{field} = @value",
                new Dictionary<string, object> { { "@isTemplate", isTemplate }, { "@value", value } }).ConfigureAwait(false);

            // Duplicates are repaired as in the desktop manager: extra copies of an eBay item are
            // deleted, extra copies sharing a UUID or ApplicationData get fresh values.
            if (listings.Count > 1)
            {
                listings.Sort((l1, l2) => l1.ListingId.CompareTo(l2.ListingId));
                if (!string.IsNullOrWhiteSpace(eBayItemId))
                {
                    while (listings.Count > 1)
                    {
                        await DeleteListingAsync(customerId, listings[0]).ConfigureAwait(false);
                        listings.RemoveAt(0);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(uuid) || !string.IsNullOrWhiteSpace(applicationData))
                {
                    for (int i = 1; i < listings.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(uuid))
                            listings[i].UUID = await GetUnusedUUIDAsync(customerId).ConfigureAwait(false);
                        else
                            listings[i].ApplicationData = await GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
                        await SaveListingAsync(customerId, listings[i]).ConfigureAwait(false);
                    }
                    listings.RemoveRange(1, listings.Count - 1);
                }
            }

            Listing? listing = listings.FirstOrDefault();
            if (listing != null && listing.FolderId == null)
            {
                var folderContents = await GetFoldersForContentIdAsync(customerId, isTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI, $"{listing.ListingId}").ConfigureAwait(false);
                if (folderContents.Count > 0)
                {
                    listing.FolderId = folderContents[0].FolderId;
                }
            }
            return listing;
        }

        public async Task<bool> DoesListingExist(string customerId, string itemID)
        {
            return await GetListingByIdAsync(customerId, 0, false, itemID, null, null, false).ConfigureAwait(false) != null;
        }

        private Task<List<Listing>> GetListingsWhereAsync(string customerId, string conditions, params (string name, object value)[] values)
        {
            return QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing, conditions, values.ToDictionary(v => v.name, v => v.value));
        }

        public Task<List<Listing>> GetListingsBySku(string customerId, string listingStatus, string sku)
        {
            return GetListingsWhereAsync(customerId, $" AND c.{nameof(Listing.ListingStatus)} = @status AND c.{nameof(Listing.Sku)} = @sku",
                ("@status", listingStatus), ("@sku", sku));
        }

        public Task<List<Listing>> GetListingsByTitle(string customerId, string title)
        {
            return GetListingsWhereAsync(customerId, $" AND c.{nameof(Listing.Title)} = @title", ("@title", title));
        }

        public Task<List<Listing>> GetAllListingTemplatesHavingAutoListRule(string customerId, long ruleId)
        {
            return GetListingsWhereAsync(customerId, $" AND c.{nameof(Listing.IsTemplate)} = true AND c.{nameof(Listing.RuleId)} = @ruleId", ("@ruleId", ruleId));
        }

        public Task<List<long>> GetAllActiveListingIdsForDescriptionTemplateId(string customerId, long templateId)
        {
            return QueryListingIdsAsync(customerId, ActiveListingCondition + $" AND c.{nameof(Listing.AdTemplateId)} = @templateId",
                new Dictionary<string, object> { { "@templateId", templateId } });
        }

        public Task<List<Listing>> GetAllActiveListingsHavingUnansweredQuestions(string customerId)
        {
            return GetListingsWhereAsync(customerId, ActiveListingCondition + $" AND c.{nameof(Listing.HasUnansweredQuestions)} = true");
        }

        public Task<List<Listing>> GetAllActiveListingsHavingBestOfferCountGTZero(string customerId, string eBayUserId, PaginationOption? paginationOption = null)
        {
            // eBayUserId is always part of the match, even when null or blank.
            return QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing,
                $" AND c.{nameof(Listing.IsTemplate)} = false" + ActiveListingCondition +
                $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId AND c.{nameof(Listing.BestOfferCount)} > 0",
                new Dictionary<string, object> { { "@eBayUserId", eBayUserId } }, paginationOption);
        }

        public Task<List<long>> GetAllEditedListingsAsync(string customerId)
        {
            return GetAllLocallyEditedListingIds(customerId);
        }

        public Task<List<long>> GetAllLocallyEditedListingIds(string customerId)
        {
            return QueryListingIdsAsync(customerId, $" AND c.{nameof(Listing.IsTemplate)} = false" + ActiveListingCondition + $" AND c.{nameof(Listing.IsLocallyEdited)} = true");
        }

        public Task<List<long>> GetAllListingIdsWithForceEndFlagAsync(string customerId)
        {
            return QueryListingIdsAsync(customerId, $" AND c.{nameof(Listing.IsTemplate)} = false" + ActiveListingCondition +
                $" AND c.{nameof(Listing.QuantitySold)} = 0 AND c.{nameof(Listing.ForceEndListingBeforeAutoRenewal)} = true");
        }

        public Task<List<long>> GetAllWLScheduledListings(string customerId)
        {
            // Not yet processed, no status, and a schedule time at most 365 days ahead; earliest first.
            return QueryListingIdsAsync(customerId, $" AND c.{nameof(Listing.IsArchived)} = false" +
                $" AND IS_NULL(c.{nameof(Listing.WLScheduleProcessedOn)}) AND IS_NULL(c.{nameof(Listing.ListingStatus)})" +
                $" AND NOT IS_NULL(c.{nameof(Listing.ScheduleTime)}) AND c.{nameof(Listing.ScheduleTime)} < @maxTime" +
                $" ORDER BY c.{nameof(Listing.ScheduleTime)}", new Dictionary<string, object> { { "@maxTime", DateTime.UtcNow.AddDays(365) } });
        }

        public Task<List<long>> GetListingIdsActivePastEndTime(string customerId, string eBayUserId, PaginationOption paginationOption)
        {
            var parameters = new Dictionary<string, object> { { "@now", DateTime.UtcNow } };
            var conditions = ActiveListingCondition + $" AND c.{nameof(Listing.EndTime)} <= @now";
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                conditions += $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId";
                parameters.Add("@eBayUserId", eBayUserId);
            }
            return QueryListingIdsAsync(customerId, conditions, parameters);
        }

        public Task<List<Listing>> GetBatchOfListingsWithoutNumPicturesForCustomer(string customerId)
        {
            return GetListingsWhereAsync(customerId, $" AND (c.{nameof(Listing.ListingStatus)} = 'Active' OR IS_NULL(c.{nameof(Listing.ListingStatus)}))" +
                $" AND IS_NULL(c.{nameof(Listing.NumPictures)})");
        }

        public async Task<List<string>> GetBatchOfItemIds(string customerId, string eBayUserId)
        {
            var parameters = new Dictionary<string, object>();
            var conditions = $" AND c.{nameof(Listing.IsTemplate)} = false";
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                conditions += $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId";
                parameters.Add("@eBayUserId", eBayUserId);
            }
            // At most 100 listings per call.
            var listings = await QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing, conditions, parameters,
                new PaginationOption { MaxItemsToFetch = 100 }).ConfigureAwait(false);
            return listings.Take(100).Select(l => l.eBayItemId).ToList();
        }

        public async Task<List<string>> GetListOfDuplicateSkusAsync(string customerId)
        {
            var skus = await QueryPartitionAsync<string>(customerId, DocumentTypeEnum.Listing, ActiveListingCondition, null, null, $"VALUE c.{nameof(Listing.Sku)}").ConfigureAwait(false);
            return skus.Where(s => !string.IsNullOrWhiteSpace(s)).GroupBy(s => s).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        }

        public async Task<List<string>> GetSitesUsedInListings(string customerId, bool isTemplate, string? eBayUserId = null)
        {
            var parameters = new Dictionary<string, object> { { "@isTemplate", isTemplate } };
            var conditions = $" AND c.{nameof(Listing.IsTemplate)} = @isTemplate";
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                conditions += $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId";
                parameters.Add("@eBayUserId", eBayUserId);
            }
            var sites = await QueryPartitionAsync<string>(customerId, DocumentTypeEnum.Listing, conditions, parameters, null, $"DISTINCT VALUE c.{nameof(Listing.Site)}").ConfigureAwait(false);
            var sitesUsed = sites.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
            sitesUsed.Sort();
            return sitesUsed;
        }

        public async Task<int> GetCountOfActiveListingsForUser(string customerId, string eBayUserId)
        {
            return (int)await CountPartitionAsync(customerId, DocumentTypeEnum.Listing, ActiveListingCondition + $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId",
                new Dictionary<string, object> { { "@eBayUserId", eBayUserId } }).ConfigureAwait(false);
        }

        public Task<long> GetCountOfActiveListingsAsync(string customerId)
        {
            return CountPartitionAsync(customerId, DocumentTypeEnum.Listing, ActiveListingCondition);
        }

        private Task<long> CountActiveListingsForProfileAsync(string customerId, string profileField, string profileId)
        {
            return CountPartitionAsync(customerId, DocumentTypeEnum.Listing, ActiveListingCondition + $" AND c.{profileField} = @profileId",
                new Dictionary<string, object> { { "@profileId", profileId } });
        }

        public Task<long> GetCountOfActiveListingsForPaymentProfileId(string customerId, string policyId)
            => CountActiveListingsForProfileAsync(customerId, nameof(Listing.PaymentProfileId), policyId);

        public Task<long> GetCountOfActiveListingsForShippingProfileId(string customerId, string policyId)
            => CountActiveListingsForProfileAsync(customerId, nameof(Listing.ShippingProfileId), policyId);

        public Task<long> GetCountOfActiveListingsForReturnProfileId(string customerId, string policyId)
            => CountActiveListingsForProfileAsync(customerId, nameof(Listing.ReturnProfileId), policyId);

        private async Task<bool> AnyListingAsync(string customerId, string conditions, string name, long value)
        {
            return await CountPartitionAsync(customerId, DocumentTypeEnum.Listing, conditions, new Dictionary<string, object> { { name, value } }).ConfigureAwait(false) > 0;
        }

        public Task<bool> IsAutoListRuleInUseByAnyTemplateAsync(string customerId, long id)
            => AnyListingAsync(customerId, $" AND c.{nameof(Listing.RuleId)} = @id AND c.{nameof(Listing.IsTemplate)} = true", "@id", id);

        public Task<bool> IsAutoRelistRuleInUseByAnyListingAsync(string customerId, long id)
            => AnyListingAsync(customerId, $" AND c.{nameof(Listing.RuleId)} = @id AND c.{nameof(Listing.IsTemplate)} = false", "@id", id);

        public Task<bool> IsCompatibilitySetInUseByAnyListingOrTemplateAsync(string customerId, long id)
            => AnyListingAsync(customerId, $" AND c.{nameof(Listing.CSId)} = @id", "@id", id);

        private Task<List<Listing>> GetListingsForCSVFileNameAsync(string customerId, string csvFileName, bool isTemplate, int? fileRowNumber)
        {
            var parameters = new Dictionary<string, object> { { "@isTemplate", isTemplate }, { "@csvFileName", csvFileName } };
            var conditions = $" AND c.{nameof(Listing.IsTemplate)} = @isTemplate AND c.{nameof(Listing.CSVFileName)} = @csvFileName";
            if (fileRowNumber != null)
            {
                conditions += $" AND c.{nameof(Listing.FileRowNumber)} = @fileRowNumber";
                parameters.Add("@fileRowNumber", fileRowNumber.Value);
            }
            return QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing, conditions, parameters);
        }

        public Task<List<Listing>> GetListingByFileRowNumberForCSVFileNameAsync(string customerId, string csvFileName, bool isTemplate, int fileRowNumber)
        {
            ArgumentNullException.ThrowIfNull(customerId, nameof(customerId));
            return GetListingsForCSVFileNameAsync(customerId, csvFileName, isTemplate, fileRowNumber);
        }

        public async Task<bool> DoesFileRowNumberForCSVFileNameExistAsync(string customerId, string fileNameBeingUploaded, bool isTemplate, int fileRowNumber)
        {
            return (await GetListingByFileRowNumberForCSVFileNameAsync(customerId, fileNameBeingUploaded, isTemplate, fileRowNumber).ConfigureAwait(false)).Count > 0;
        }

        public async Task<List<int>> GetAllFileRowNumbersForCSVFileNameAsync(string customerId, string fileNameBeingUploaded, bool isTemplate)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentNullException(nameof(customerId));
            }
            if (string.IsNullOrWhiteSpace(fileNameBeingUploaded))
            {
                throw new ArgumentNullException(nameof(fileNameBeingUploaded));
            }
            var listings = await GetListingsForCSVFileNameAsync(customerId, fileNameBeingUploaded, isTemplate, null).ConfigureAwait(false);
            return listings.Where(l => l.FileRowNumber != null).Select(l => l.FileRowNumber!.Value).ToList();
        }

        public Task<(List<JObject>, long count)> GetAllListings(string customerId, bool isTemplate, DownloadListingStatusEnum listingStatus,
            bool onlyUnsold, bool onlyFixedPrice, bool excludeVariationListings, DateTime? fromDate = null, string? eBayUserId = null,
            string? eBaySiteId = null, List<string>? propertiesToFetch = null, PaginationOption? paginationOption = null)
        {
            return GetListingsAsync(customerId, isTemplate, listingStatus, fromDate, eBayUserId, eBaySiteId, excludeVariationListings,
                onlyUnsold, onlyFixedPrice, propertiesToFetch, paginationOption);
        }

        public Task<List<Listing>> GetAllListingsForCustomer(string customerId, bool isTemplate, DateTime? fromDate = null,
            string? eBayUserId = null, string? eBaySiteId = null, PaginationOption? paginationOption = null)
        {
            var parameters = new Dictionary<string, object> { { "@isTemplate", isTemplate } };
            var conditions = $" AND c.{nameof(Listing.IsTemplate)} = @isTemplate";
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                conditions += $" AND c.{nameof(Listing.eBayUserId)} = @eBayUserId";
                parameters.Add("@eBayUserId", eBayUserId);
            }
            if (!string.IsNullOrWhiteSpace(eBaySiteId))
            {
                conditions += $" AND c.{nameof(Listing.Site)} = @site";
                parameters.Add("@site", eBaySiteId);
            }
            if (fromDate != null)
            {
                conditions += $" AND (c.{nameof(Listing.DateCreated)} > @fromDate OR c.{nameof(Listing.DateLastModifiedByWL)} > @fromDate OR c.{nameof(Listing.DateLastRefreshed)} > @fromDate)";
                parameters.Add("@fromDate", fromDate.Value);
            }
            return QueryPartitionAsync<Listing>(customerId, DocumentTypeEnum.Listing, conditions, parameters, paginationOption);
        }

        public Task<List<long>> GetAllEndedListingIdsOlderThanSpecifiedDate(string customerId, DateTime? maxEndDate = null, PaginationOption? paginationOption = null)
        {
            // Ended or completed listings whose end time is before maxEndDate (now when not given).
            return QueryPartitionAsync<long>(customerId, DocumentTypeEnum.Listing,
                $" AND c.{nameof(Listing.IsTemplate)} = false AND (c.{nameof(Listing.ListingStatus)} = 'Ended' OR c.{nameof(Listing.ListingStatus)} = 'Completed')" +
                $" AND c.{nameof(Listing.EndTime)} < @maxEndDate",
                new Dictionary<string, object> { { "@maxEndDate", maxEndDate ?? DateTime.UtcNow } }, paginationOption, $"VALUE c.{nameof(Listing.ListingId)}");
        }

        public bool UpdateListingQuantityFieldsFromVariationsAsync(Listing listing)
        {
            bool didUpdate = false;
            if (listing.Variations != null && listing.Variations.Count > 0)
            {
                // Quantity fields are the sums over the variations; Quantity is available plus sold.
                int newTotaleBayQuantity = listing.Variations.Sum(v => v.Quantity);
                int newTotalQuantitySold = listing.Variations.Sum(v => v.QuantitySold ?? 0);
                if (listing.QuantityAvailable != newTotaleBayQuantity || listing.QuantitySold != newTotalQuantitySold)
                {
                    didUpdate = true;
                    listing.QuantityAvailable = newTotaleBayQuantity;
                    listing.QuantitySold = newTotalQuantitySold;
                    listing.Quantity = newTotaleBayQuantity + newTotalQuantitySold;
                }
            }
            else if (listing.QuantityAvailable == null || listing.QuantitySold == null)
            {
                didUpdate = true;
                listing.QuantityAvailable ??= 0;
                listing.QuantitySold ??= 0;
                listing.Quantity = listing.QuantityAvailable + listing.QuantitySold;
            }

            return didUpdate;
        }

        public async Task<bool> SaveListingAsync(string customerId, Listing listing)
        {
            UpdateListingQuantityFieldsFromVariationsAsync(listing);
            UtilsType.FixVariationPictures(listing);
            await ProcessForceEndFlag(listing).ConfigureAwait(false);
            await SetStandardFieldsAsync(customerId, listing).ConfigureAwait(false);

            var insertOk = false;
            try
            {
                insertOk = await SaveAsync(listing).ConfigureAwait(false);
                if (insertOk)
                {
                    WeakReferenceMessenger.Default.Send(new ListingSavedInDbMessage(listing));
                }
                else
                {
                    _logger?.LogError("Failed SaveAsync for eBayItemId: {eBayItemId}, ListingId: {listingId}", listing.eBayItemId, listing.ListingId);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError("Exception SaveAsync for eBayItemId: {eBayItemId}, ListingId: {listingId}, Exception: {message}",
                    listing.eBayItemId, listing.ListingId, ex.Message);
            }

            return insertOk;
        }

        public async Task<bool> DeleteListingAsync(string customerId, Listing listing)
        {
            await SetStandardFieldsAsync(customerId, listing).ConfigureAwait(false);
            return await DeleteAsync(listing).ConfigureAwait(false);
        }

        public async Task<bool> SaveListingEndedLog(string customerId, ListingEndedLog model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.ListingEndedLog.ToString();
            if (model.LogId == 0)
            {
                model.LogId = GetNextId(customerId, DocumentTypeEnum.ListingEndedLog);
            }
            model.id = $"{model.Type}_{model.LogId}";
            return await SaveAsync(model).ConfigureAwait(false);
        }

        public Task<bool> InsertListingsDownloadedViaApi(ListingsDownloadedViaApi model)
        {
            model.Type = DocumentTypeEnum.ListingsDownloadedViaApi.ToString();
            model.id = $"{model.Type}_{GetNextId(model.CustomerId, DocumentTypeEnum.ListingsDownloadedViaApi)}";
            return InsertAsync(model);
        }

        private async Task SetStandardFieldsAsync(string customerId, Listing model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.Listing.ToString();
            model.CreationMode ??= ListingCreationMode.CreatedOrEditedInWL;

            // A ListingId of 0 marks a listing never stored: it gets the next id and a creation date.
            if (model.ListingId == 0)
            {
                model.ListingId = GetNextId(customerId, DocumentTypeEnum.Listing);
                model.DateCreated = DateTime.UtcNow;
            }
            else
            {
                model.DateLastModifiedByWL = DateTime.UtcNow;
            }
            model.id = $"{model.Type}_{model.ListingId}";

            if (!model.IsTemplate)
            {
                // Listings keep existing ids; blank ones are filled with unused values.
                if (string.IsNullOrWhiteSpace(model.eBayItemId))
                    model.eBayItemId = await GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(model.ApplicationData))
                    model.ApplicationData = await GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(model.UUID))
                    model.UUID = await GetUnusedUUIDAsync(customerId).ConfigureAwait(false);
            }
            else
            {
                // Templates carry no marketplace-derived state into listings built from them.
                model.eBayItemId = string.Empty;
                model.ApplicationData = null;
                model.ListingStatus = null;
                model.QuantitySold = 0;
                model.BestOfferCount = 0;
                model.BestOfferStatus = null;
                model.TotalQuestionCount = 0;
                model.WatchCount = 0;
                model.SubmitSequenceNumber = null;
                model.ReviseSequenceNumber = null;
                model.EndSequenceNumber = null;
                model.ForceEndSequenceNumber = null;
                model.StartTime = null;
                model.EndTime = null;
                model.AdminEnded = false;
                model.HasPublicMessages = false;
                model.HasUnansweredQuestions = false;
                model.DispatchTimeMax = null;
                model.PaymentMethods = null;
                model.HitCount = null;
                model.ItemPolicyViolation_PolicyId = null;
                model.ItemPolicyViolation_PolicyText = null;
                model.RelistedItemId = null;
                model.ViewItemURL = null;
                model.BidCount = null;
                model.LeadCount = null;
                model.MinimumToBid = null;
            }

            if (model.Variations != null)
            {
                model.NumVariations = model.Variations.Count;
            }
            if (model.Pictures != null)
            {
                model.NumPictures = model.Pictures.Count;
            }
        }

        /// <summary>
        /// Compatibilities sit in a partition per listing; the id is the type plus CompatibilityId.
        /// </summary>
        private void SetStandardFields(string customerId, ListingCompatibility model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.ListingCompatibility.ToString();
            model.PartitionKey = MakePartitionKey(customerId, DocumentTypeEnum.ListingCompatibility, model.ListingId.ToString());
            if (model.CompatibilityId == 0)
            {
                model.CompatibilityId = GetNextId(customerId, DocumentTypeEnum.ListingCompatibility);
            }
            model.id = $"{model.Type}_{model.CompatibilityId}";
        }

        /// <summary>
        /// Schedules (or cancels) the ForceEndListing message one hour before the end time of a
        /// listing flagged ForceEndListingBeforeAutoRenewal.
        /// </summary>
        private async Task ProcessForceEndFlag(Listing listing)
        {
            if (listing.IsTemplate)
            {
                return;
            }
            if (listing.ForceEndListingBeforeAutoRenewal && listing.EndTime != null)
            {
                listing.EndTime = DateTime.SpecifyKind(listing.EndTime.Value, DateTimeKind.Utc);
                if (listing.EndTime.Value < DateTime.UtcNow.AddMinutes(5))
                {
                    // Nearly ended. Do nothing
                    return;
                }

                var deemedEndDateUtc = DateTime.SpecifyKind(listing.EndTime.Value.AddHours(-1), DateTimeKind.Utc);
                if (deemedEndDateUtc < DateTime.UtcNow.AddMinutes(1))
                {
                    deemedEndDateUtc = DateTime.UtcNow.AddMinutes(1);
                }
                if (listing.ForceEndSequenceNumber != null && listing.ForceEndTime == deemedEndDateUtc)
                {
                    return;
                }

                messageService ??= new MessageService(null);
                if (listing.ForceEndSequenceNumber != null)
                {
                    await messageService.CancelMessageAsync(listing.ForceEndSequenceNumber.Value).ConfigureAwait(false);
                }

                listing.ForceEndTime = deemedEndDateUtc;
                var qm = new QueueMessage(listing.CustomerId, MessageTypeEnum.ForceEndListing)
                {
                    ListingId = listing.ListingId,
                    EndReasonCode = EndReasonCodeType.NotAvailable.ToString(),
                    CheckForValidSubscription = false,
                    IsScheduled = true,
                    IsUserInitiated = false
                };
                await SaveMessage(qm).ConfigureAwait(false);
                listing.ForceEndSequenceNumber = await messageService.ScheduleMessageAsync(qm, deemedEndDateUtc).ConfigureAwait(false);
            }
            else if (listing.ForceEndSequenceNumber != null)
            {
                messageService ??= new MessageService(null);
                await messageService.CancelMessageAsync(listing.ForceEndSequenceNumber.Value).ConfigureAwait(false);
                listing.ForceEndTime = null;
                listing.ForceEndSequenceNumber = null;
            }
        }
    }
}

/*
 * Queries, counts, saves and deletes Listing documents in the Listing collection, always scoped to
 * one customer, as part of MongoDbManager. Most queries build a base equality filter from a
 * dictionary of field names and values, optionally AND it with typed Builders<Listing> clauses,
 * and pass it to SearchAsync or Count; methods that return ids hand the results to
 * ExtractListingIds. Saving runs a fixed pipeline: variation quantity and picture fixes, force-end
 * handling, SetStandardFieldsAsync to stamp customer, ids and timestamps, then SaveAsync and a
 * ListingSavedInDbMessage on success. GetUnusedUUIDAsync and GetUnusedWLeBayIdAsync supply the
 * "WL-" values that SetStandardFieldsAsync writes into blank identifier fields.
 */
namespace DordaNix.Library.DataAccess.MongoDb
{
    using CommunityToolkit.Mvvm.Messaging;
    using Microsoft.Extensions.Logging;

    using MongoDB.Bson;
    using MongoDB.Driver;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using DordaNix.Library.DataAccess.Models;
    using DordaNix.Library.DataAccess.Models.Shared;
    using DordaNix.Library.Messages;
    using DordaNix.Library.Types;

    public partial class MongoDbManager : IDbManager
    {
        #region Get Methods for Listings (GetListingIdsActivePastEndTime, GetBatchOfItemIds,... )

        /// <summary>
        /// Gets the listing ids active past end time.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="eBayUserId">The e bay user identifier.</param>
        /// <returns>List&lt;System.Int64&gt;.</returns>
        public async Task<List<long>> GetListingIdsActivePastEndTime(string customerId, string eBayUserId, PaginationOption paginationOption)
        {
            // The dictionary holds only equality conditions; the time comparison cannot be
            // expressed this way, so it is added as a typed clause after the base filter is built.
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() }
            };
            // A blank or whitespace eBayUserId means no seller restriction, so listings of every
            // eBay account of the customer are matched.
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                values.Add("eBayUserId", eBayUserId);
            }
            var listingFilter = CreateFilterDefinition<Listing>(values);
            // Lte against the current UTC time selects listings still marked Active whose EndTime
            // has already passed, e.g. an EndTime one minute ago matches while one a minute ahead
            // does not.
            listingFilter = listingFilter & Builders<Listing>.Filter.Lte(x => x.EndTime, DateTime.UtcNow);

            // The caller's paginationOption decides how many of the matching listings come back,
            // so the returned ids may be only one page of them.
            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, listingFilter, null, paginationOption).ConfigureAwait(false);
            return ExtractListingIds(listings);
        }

        /// <summary>
        /// Gets the batch of item ids.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;System.String&gt;&gt;.</returns>
        public async Task<List<string>> GetBatchOfItemIds(string customerId, string eBayUserId)
        {
            // Templates are excluded because only real listings carry an eBayItemId to collect.
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", false }
            };
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                values.Add("eBayUserId", eBayUserId);
            }
            // The batch is capped at 100 listings per call, so the returned list holds at most 100
            // item ids even when more listings match.
            var paginationOptions = new PaginationOption()
            {
                MaxItemsToFetch = 100
            };

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, paginationOptions).ConfigureAwait(false);
            var ebayItemIds = new List<string>();
            foreach (var listing in listings)
            {
                // The eBayItemId is copied as stored, with no check for a blank value.
                ebayItemIds.Add(listing.eBayItemId);
            }

            return ebayItemIds;
        }

        /// <summary>
        /// Gets all active listings having a best offer count greater than zero.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="eBayUserId">The e bay user identifier.</param>
        /// <param name="paginationOption">The pagination option.</param>
        /// <returns>Task&lt;List&lt;Listing&gt;&gt;.</returns>
        public Task<List<Listing>> GetAllActiveListingsHavingBestOfferCountGTZero(string customerId, string eBayUserId, PaginationOption paginationOption = null)
        {
            // Unlike the other eBayUserId queries, the eBayUserId entry is added unconditionally
            // here, so the value passed in is always part of the match.
            var listingFilter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", false },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "eBayUserId", eBayUserId }
            });
            // Gt with 0 keeps only listings where at least one best offer was counted, e.g.
            // BestOfferCount 1 matches and 0 does not.
            listingFilter = listingFilter & Builders<Listing>.Filter.Gt(x => x.BestOfferCount, 0);

            // With no paging supplied, MaxItemsToFetch is set to int.MaxValue so that in effect
            // every matching listing is returned.
            if (paginationOption == null)
            {
                paginationOption = new PaginationOption()
                {
                    MaxItemsToFetch = int.MaxValue
                };
            }

            return SearchAsync<Listing>(MongoCollectionNames.Listing, listingFilter, null, paginationOption);
        }

        /// <summary>
        /// Gets all listing templates having auto list rule defined.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="ruleId">The rule identifier.</param>
        /// <returns>Task&lt;List&lt;Listing&gt;&gt;.</returns>
        public Task<List<Listing>> GetAllListingTemplatesHavingAutoListRule(string customerId, long ruleId)
        {
            // RuleId is shared by templates and listings; IsTemplate true limits this to templates
            // using the given rule.
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", true },
                { "RuleId", ruleId }
            };

            return SearchAsync<Listing>(MongoCollectionNames.Listing, filter);
        }

        /// <summary>
        /// Gets all edited listings.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;System.Int64&gt;&gt;.</returns>
        public async Task<List<long>> GetAllEditedListingsAsync(string customerId)
        {
            // Only active non-template listings carrying the IsLocallyEdited flag are matched, and
            // only their ids are returned.
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", false },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "IsLocallyEdited", true }
            };

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);
            return ExtractListingIds(listings);
        }

        /// <summary>
        /// Gets the count of all listings with force end flag
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;System.Int64&gt;.</returns>
        public Task<long> GetCountOfAllListingsWithForceEndFlagAsync(string customerId)
        {
            // This filter must stay identical to the one in GetAllListingIdsWithForceEndFlagAsync,
            // otherwise the count would not match the number of ids that method returns.
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", false },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "QuantitySold", 0 },
                { "ForceEndListingBeforeAutoRenewal", true }
            };

            return Count<Listing>(MongoCollectionNames.Listing, filter);
        }

        /// <summary>
        /// Gets all listings with force end flag.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;System.Int64&gt;&gt;.</returns>
        public async Task<List<long>> GetAllListingIdsWithForceEndFlagAsync(string customerId)
        {
            // Same conditions as GetCountOfAllListingsWithForceEndFlagAsync, but the matching
            // listings are loaded so their ids can be returned.
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", false },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "QuantitySold", 0 },
                { "ForceEndListingBeforeAutoRenewal", true }
            };

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);
            return ExtractListingIds(listings);
        }

        /// <summary>
        /// Gets all wl scheduled listings.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;System.Int64&gt;&gt;.</returns>
        public async Task<List<long>> GetAllWLScheduledListings(string customerId)
        {
            // Archived entries are left out before the schedule conditions are added.
            var listingFilter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsArchived", false },
            });
            // Listings whose WLScheduleProcessedOn is already set are skipped, so each scheduled
            // entry is picked up here only until that field gets a value.
            listingFilter = listingFilter & Builders<Listing>.Filter.Eq(x => x.WLScheduleProcessedOn, null);
            // A null ListingStatus plus a non-null ScheduleTime selects entries that have a
            // schedule but no listing status yet; ScheduleTime must also lie less than 365 days
            // ahead of the current UTC time.
            listingFilter = listingFilter & Builders<Listing>.Filter.Eq(x => x.ListingStatus, null)
                & Builders<Listing>.Filter.Ne(x => x.ScheduleTime, null)
                & Builders<Listing>.Filter.Lt(x => x.ScheduleTime, DateTime.UtcNow.AddDays(365));  //scheduletime should be atmost 365 days in the future

            // No paging option is passed, so the result is sorted in memory after loading;
            // ScheduleTime.Value in the sort cannot be null because the filter requires
            // ScheduleTime to be set.
            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, listingFilter).ConfigureAwait(false);

            //sort in the ascending order (O to far in future)
            listings.Sort((x, y) => x.ScheduleTime.Value.CompareTo(y.ScheduleTime.Value));
            // The ids come out in ascending ScheduleTime order, earliest first, because
            // ExtractListingIds receives the sorted list.
            return ExtractListingIds(listings);
        }

        /// <summary>
        /// Gets the list of duplicate skus.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;System.String&gt;&gt;.</returns>
        public async Task<List<string>> GetListOfDuplicateSkusAsync(string customerId)
        {
            // Every active listing of the customer is loaded, across all eBay accounts, and the
            // duplicate check runs in memory.
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() }
            };

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);

            // skuSet records each SKU seen once; duplicateSkuSet collects those seen a second
            // time, so a SKU appearing three times is still reported once.
            var skuSet = new HashSet<string>();
            var duplicateSkuSet = new HashSet<string>();

            // Example: SKUs "A", "B", "A", "A" and a blank one give skuSet {A, B} and
            // duplicateSkuSet {A}, so the result is ["A"].
            foreach (var listing in listings)
            {
                // Blank or whitespace SKUs are ignored, so many listings without a SKU never count
                // as duplicates.
                if (string.IsNullOrWhiteSpace(listing.Sku)) continue;

                if (!skuSet.Contains(listing.Sku))
                {
                    skuSet.Add(listing.Sku);
                }
                else
                {
                    // Duplicate
                    if (!duplicateSkuSet.Contains(listing.Sku))
                    {
                        duplicateSkuSet.Add(listing.Sku);
                    }
                }
            }

            // The list takes the HashSet's enumeration order, so callers get no particular
            // ordering of the duplicate SKUs.
            var duplicateSkus = new List<string>(duplicateSkuSet.Count);
            duplicateSkus.AddRange(duplicateSkuSet);
            return duplicateSkus;
        }

        /// <summary>
        /// Returns whole active listings of the customer; a null paginationOption is passed on
        /// unchanged to SearchAsync.
        /// </summary>
        public Task<List<Listing>> GetAllActiveListings(string customerId, PaginationOption paginationOption = null)
        {
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
            };

            return SearchAsync<Listing>(MongoCollectionNames.Listing, filter, null, paginationOption);
        }

        #endregion Get Methods for Listings (GetListingIdsActivePastEndTime, GetBatchOfItemIds,... )

        #region Save/Create/Insert Methods for Listings (SaveListingAsync, InsertAsync, CreateOrUpdateAsync, ...)

        /// <summary>
        /// Gets the where clause for system folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="isTemplate">if set to <c>true</c> [is template].</param>
        /// <param name="systemFolderId">The system folder identifier.</param>
        /// <returns>FilterDefinition&lt;Listing&gt;.</returns>
        public static FilterDefinition<Listing> GetWhereClauseForSystemFolderAsync(string customerId, bool isTemplate, long systemFolderId)
        {
            // Every folder filter starts with the customer and the IsTemplate flag; for
            // non-template requests nothing else is added, whatever systemFolderId is.
            var listingFilter = Builders<Listing>.Filter.Eq(e => e.CustomerId, customerId);
            listingFilter &= Builders<Listing>.Filter.Eq(e => e.IsTemplate, isTemplate);

            // Only folder ids 2, 8 and 10 add template conditions; 1 and any other id leave the
            // filter matching all templates of the customer.
            if (isTemplate)
            {
                if (systemFolderId == 1)
                {
                    //No action
                }
                else if (systemFolderId == 2)
                {
                    // All Active Templates
                    listingFilter &= Builders<Listing>.Filter.Eq(e => e.IsArchived, false);
                }
                else if (systemFolderId == 8)
                {
                    // All Inactive Templates
                    listingFilter &= Builders<Listing>.Filter.Eq(e => e.IsArchived, false);
                    // Folder 8 also requires that no listing was ever created from the template
                    // and that it has no schedule, both fields being null.
                    listingFilter &= Builders<Listing>.Filter.Eq(e => e.DateLastListingCreated, null);
                    listingFilter &= Builders<Listing>.Filter.Eq(e => e.ScheduleTime, null);
                }
                else if (systemFolderId == 10)
                {
                    // All templates that need images
                    listingFilter &= Builders<Listing>.Filter.Eq(e => e.IsArchived, false);
                    // NumPictures is addressed by field name; SetStandardFieldsAsync keeps it
                    // equal to the Pictures count, so 0 means a stored empty picture list.
                    listingFilter &= Builders<Listing>.Filter.Eq("NumPictures", 0);
                    // A template with a SubmissionError is left out of this folder even if it has
                    // no pictures.
                    listingFilter &= Builders<Listing>.Filter.Eq(e => e.SubmissionError, null);
                }
            }

            return listingFilter;
        }

        /// <summary>
        /// Saves the listing asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="model">The model.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> SaveListingAsync(string customerId, Listing model)
        {
            // Quantity fields and variation pictures are adjusted before the force-end handling
            // and the standard fields, so all later steps see the corrected model.
            UpdateListingQuantityFieldsFromVariationsAsync(model);
            UtilsType.FixVariationPictures(model);

            // Force-end processing runs before SetStandardFieldsAsync; nothing is written to the
            // database until SaveAsync.
            await ProcessForceEndFlag(model).ConfigureAwait(false);

            // This runs outside the try block, so an exception from it, such as the one
            // GetUnusedUUIDAsync throws, reaches the caller instead of being logged.
            await SetStandardFieldsAsync(customerId, model).ConfigureAwait(false);

            var insertOk = false;
            try
            {
                // Only exceptions thrown by SaveAsync or by sending the message are caught; they
                // are logged with the message text, and the method then returns false.
                insertOk = await SaveAsync<Listing>(MongoCollectionNames.Listing, model).ConfigureAwait(false);
                if (insertOk)
                {
                    // The message is broadcast only after a successful save, so recipients never
                    // see a listing that failed to store.
                    WeakReferenceMessenger.Default.Send(new ListingSavedInDbMessage(model));
                }
                else
                {
                    // A false result from SaveAsync is logged with the item and listing ids so the
                    // failed record can be found.
                    _logger?.LogError("Failed SaveAsync for eBayItemId: {eBayItemId}, ListingId: {listingId}",
                        model.eBayItemId, model.ListingId);
                }
            }
            catch(Exception ex)
            {
                _logger?.LogError("Exception SaveAsync for eBayItemId: {eBayItemId}, ListingId: {listingId}, Exception: {message}",
                        model.eBayItemId, model.ListingId, ex.Message);
            }

            return insertOk;
        }
        #endregion Save/Create/Insert Methods for Listings (SaveListingAsync, InsertAsync, CreateOrUpdateAsync, ...)

        #region Delete Methods for Listings (DeleteListingAsync, ...)

        /// <summary>
        /// Deletes the listing asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="model">The model.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> DeleteListingAsync(string customerId, Listing model)
        {
            // The standard fields are applied before deletion, so the model object is changed as
            // in a save: a ListingId of 0 is given a new id and blank identifiers are filled even
            // though the document is removed.
            await SetStandardFieldsAsync(customerId, model).ConfigureAwait(false);

            // The document is removed by its id field, not by ListingId or customer.
            return await DeleteAsync<Listing>(MongoCollectionNames.Listing, model.id).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the standard fields asynchronously.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="model">The model.</param>
        /// <returns>Task.</returns>
        private async Task SetStandardFieldsAsync(string customerId, Listing model)
        {
            // CustomerId is always overwritten from the argument, so the stored document belongs
            // to the customer passed in, whatever the model held.
            model.CustomerId = customerId;

            // An existing CreationMode is kept; only a null one is set to CreatedOrEditedInWL.
            model.CreationMode ??= ListingCreationMode.CreatedOrEditedInWL;

            // ListingId 0 marks a new record: it receives the next id and a creation time;
            // otherwise only the last-modified time is refreshed.
            if (model.ListingId == 0)
            {
                model.ListingId = await GetNextId().ConfigureAwait(false);
                model.DateCreated = DateTime.UtcNow;
            }
            else
            {
                model.DateLastModifiedByWL = DateTime.UtcNow;
            }

            // Non-template listings get any missing identifiers filled; values already present are
            // never replaced.
            if (!model.IsTemplate)
            {
                // For Listings ensure Unique Application data value
                if (string.IsNullOrWhiteSpace(model.eBayItemId))
                {
                    // eBayItemId and ApplicationData are requested separately from
                    // GetUnusedWLeBayIdAsync, so each blank field receives its own "WL-" tick
                    // value.
                    model.eBayItemId = await GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
                }

                if (string.IsNullOrWhiteSpace(model.ApplicationData))
                {
                    model.ApplicationData = await GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
                }

                if (string.IsNullOrWhiteSpace(model.UUID))
                {
                    model.UUID = await GetUnusedUUIDAsync(customerId).ConfigureAwait(false);
                }
            }
            else
            {
                // Templates: for listings the values derived from eBay and which we may auto-modify should not be passed
                model.eBayItemId = string.Empty;
                // The template branch clears every field that is stored per eBay listing, so a
                // template never keeps status, sales, offer, sequence or timing data from a
                // listing.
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

            // The counters are refreshed only when the collection is present; a null Variations or
            // Pictures leaves the stored count unchanged.
            if (model.Variations != null)
            {
                model.NumVariations = model.Variations.Count;
            }

            if (model.Pictures != null)
            {
                model.NumPictures = model.Pictures.Count;
            }
        }
        #endregion Delete Methods for Listings (DeleteListingAsync, ...)

        #region Helper methods for Listings (ExtractListingIds, UpdateListingQuantityFieldsFromVariations, ...)
        public async Task<string> GetUnusedUUIDAsync(string customerId)
        {
            // This tries at most 1000 fresh GUIDs, each with a "WL-" prefix. A count of 0 listings
            // with that UUID means the value is not in use, so it is returned. If all tries fail,
            // InvalidOperationException is thrown.
            for (int i = 0; i < 1000; i++)
            {
                Guid guid = Guid.NewGuid();
                string uUID = "WL-" + guid;

                // The count is checked within the customer's listings only, so the same UUID could
                // exist under another customer.
                var ruleId = await Count<Listing>(MongoCollectionNames.Listing, new Dictionary<string, object> { { "CustomerId", customerId }, { nameof(Listing.UUID), uUID } }).ConfigureAwait(false);
                if (ruleId == 0)
                {
                    return uUID;
                }
                // A one-millisecond pause separates attempts before the next GUID is tried.
                await Task.Delay(1).ConfigureAwait(false);
            }

            throw new InvalidOperationException("Unable to generate unique UUID");
        }

        public async Task<string> GetUnusedWLeBayIdAsync(string customerId)
        {
            // Entry is gated by the class's semaphoreSlim, and the release sits in finally so an
            // exception cannot leave it held.
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // The value is the number of 100-nanosecond ticks elapsed since a fixed UTC base
                // instant; e.g. one second after that instant gives 10,000,000 ticks and
                // "WL-10000000".
                var baseDate = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long ticks = DateTime.UtcNow.Ticks - baseDate.Ticks;

                return $"WL-{ticks}";
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
        #endregion Helper methods for Listings (ExtractListingIds, UpdateListingQuantityFieldsFromVariations, ...)

        #region  Miscelleneous methods (GetCountOfListings, GetListingById, ... )

        /// <summary>
        /// Counts the customer's listings, optionally only active ones and optionally only those
        /// with QuantityAvailable above 0; both flags false counts every listing of the customer,
        /// templates included.
        /// </summary>
        public async Task<int> GetCountOfListings(string customerId, bool onlyActive, bool withAvailableQtyGtZero)
        {
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId }
            };
            if (onlyActive)
            {
                values.Add("ListingStatus", ListingStatusCodeType.Active.ToString());
            }

            var listingFilter = CreateFilterDefinition<Listing>(values);
            if (withAvailableQtyGtZero)
            {
                listingFilter = listingFilter & Builders<Listing>.Filter.Gt(x => x.QuantityAvailable, 0);
            }

            // Count returns a long that is cast to int for the caller.
            return (int)await Count<Listing>(MongoCollectionNames.Listing, listingFilter).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the count of active listings.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="eBayUserId">The e bay user identifier.</param>
        /// <returns>Task&lt;System.Int32&gt;.</returns>
        public async Task<int> GetCountOfActiveListingsForUser(string customerId, string eBayUserId)
        {
            // eBayUserId is always part of the match here, so the count covers one eBay account of
            // the customer.
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "eBayUserId", eBayUserId }
            };
            return (int)await Count<Listing>(MongoCollectionNames.Listing, values).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all active listing ids for description template identifier.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="descriptionTemplateId">The description template identifier.</param>
        /// <returns>Task&lt;List&lt;System.Int64&gt;&gt;.</returns>
        public async Task<List<long>> GetAllActiveListingIdsForDescriptionTemplateId(string customerId, long descriptionTemplateId)
        {
            // The description template id is matched against the AdTemplateId field.
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "AdTemplateId", descriptionTemplateId }
            };
            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);
            return ExtractListingIds(listings);
        }

        /// <summary>
        /// Gets a batch of listings that have no pictures associated with them.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;Listing&gt;&gt;.</returns>
        public Task<List<Listing>> GetBatchOfListingsWithoutNumPicturesForCustomer(string customerId)
        {
            var listingFilter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
            });
            // Matches listings whose status is "Active" or whose status is null, which covers
            // unsubmitted entries and templates.
            listingFilter = listingFilter & (Builders<Listing>.Filter.Eq(x => x.ListingStatus, "Active")
                | Builders<Listing>.Filter.Eq("ListingStatus", BsonNull.Value));
            // BsonNull for NumPictures matches documents where the field is null or absent, i.e.
            // ones never saved through SetStandardFieldsAsync with a Pictures list.
            listingFilter = listingFilter & Builders<Listing>.Filter.Eq("NumPictures", BsonNull.Value);
            return SearchAsync<Listing>(MongoCollectionNames.Listing, listingFilter);
        }

        /// <summary>
        /// Determines whether [is auto list rule in use by any template asynchronous] [the specified rule identifier].
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="ruleId">The rule identifier.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> IsAutoListRuleInUseByAnyTemplateAsync(string customerId, long ruleId)
        {
            // Templates and listings share the RuleId field; IsTemplate true here is what
            // separates this check from IsAutoRelistRuleInUseByAnyListingAsync.
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "RuleId", ruleId },
                { "IsTemplate", true }
            };
            // Any count above zero means in use, e.g. a single matching template yields true.
            var count = await Count<Listing>(MongoCollectionNames.Listing, values).ConfigureAwait(false);
            return count > 0;
        }

        /// <summary>
        /// Determines whether [is auto relist rule in use by any listing asynchronous] [the specified rule identifier].
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="ruleId">The rule identifier.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> IsAutoRelistRuleInUseByAnyListingAsync(string customerId, long ruleId)
        {
            // Same RuleId match as the template check, but restricted to non-template listings.
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "RuleId", ruleId },
                { "IsTemplate", false }
            };
            var count = await Count<Listing>(MongoCollectionNames.Listing, values).ConfigureAwait(false);
            return count > 0;
        }

        /// <summary>
        /// Determines whether [is compatibility set in use by any listing or template asynchronous] [the specified cs identifier].
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="csId">The cs identifier.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> IsCompatibilitySetInUseByAnyListingOrTemplateAsync(string customerId, long csId)
        {
            // No IsTemplate condition is given, so both templates and listings referencing the
            // CSId count.
            var values = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "CSId", csId }
            };
            var count = await Count<Listing>(MongoCollectionNames.Listing, values).ConfigureAwait(false);
            return count > 0;
        }
        #endregion Set/Get Methods for Listings (Listings, GetListingById, copyListingFields ...)
    }
}

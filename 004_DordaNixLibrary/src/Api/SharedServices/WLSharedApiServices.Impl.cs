/*
 * Puts listings into user folders, takes them out again, and runs bulk actions on listings for one
 * customer. Each bulk method first turns the request into listing ids by passing
 * ProcessAllEligible, Query and ListingIds to GetListingIdsFromRequestAsync, then loops over those
 * ids using the db and lm services. Folder membership is stored as FolderContent rows, while the
 * waiting-to-upload methods toggle a flag on each listing instead. Many writes are started as
 * tasks and awaited together with Task.WhenAll, so one failure surfaces only after other writes
 * may have run. Other methods export, duplicate, preview, update pictures, build barcode data and
 * answer eBay best offers.
 */
namespace DordaNix.Library.Api.SharedServices
{
    using Microsoft.Extensions.Localization;
    using DordaNix.Library.Api.Responses;
    using DordaNix.Library.DataAccess;
    using DordaNix.Library.Core;
    using DordaNix.Library.Types;
    using DordaNix.Library.eBayApi;
    using DordaNix.Library.Exceptions;
    using DordaNix.Library.Api.Requests;
    using DordaNix.Library.DataAccess.Models;
    using DordaNix.Library.DataAccess.Models.Shared;
    using WLWebApp.Resources;
    using System.Runtime.Versioning;


    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        public async Task<long> AddListingsToFolderAsync(string customerId, AddListingsToFolderRequest req)
        {
            // Zero and negative ids are rejected before any database call; a missing or rule-based
            // folder is caught after the lookup below.
            if (req.FolderId <= 0)
            {
                throw new InvalidInputDataException(localizer["Folder Id must be a positive integer value"]);
            }

            // The ListingIds list is only required when ProcessAllEligible is false; with it set,
            // a null or empty list passes here and is handed on with Query.
            if (!req.ProcessAllEligible)
            {
                if (req.ListingIds == null || req.ListingIds.Count <= 0)
                {
                    throw new InvalidInputDataException(localizer["At least one listing Id must be specified"]);
                }
            }

            // A null result and a rule-based folder both end the call before any folder content is
            // deleted or saved.
            var folder = await this.db.GetUserFolderByIdAsync(customerId, req.FolderId).ConfigureAwait(false);
            if (folder == null)
            {
                throw new InvalidInputDataException(localizer["There is no user folder with the specified FolderId"]);
            }
            else if (folder.IsRuleBased)
            {
                throw new InvalidInputDataException(localizer["Cannot put items in a Rule based folder"]);
            }

            var customerPreferences = await this.db.GetPreferencesAsync(customerId).ConfigureAwait(false);

            var tasks = new List<Task>();

            // make sure listing does not exist in any other folder
            var enforceOneItemOneFolderPolicy = true;
            // The customer can switch the policy off only when both preferences and FolderBehavior
            // exist; otherwise it stays true.
            if (customerPreferences is not null && customerPreferences.FolderBehavior is not null)
            {
                enforceOneItemOneFolderPolicy = customerPreferences.FolderBehavior.EnforceOneItemOneFolderPolicy;
            }

            // Ids are resolved only after the folder checks pass, so an invalid folder never
            // triggers the query.
            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);

            // Nothing here excludes the target folder, so a listing already in it has its row
            // deleted here and saved again below.
            if (enforceOneItemOneFolderPolicy)
            {
                foreach (var listingId in listingIds)
                {
                    // The content type is LT for templates and LI otherwise, and the id is stored
                    // as text, matching the rows written below.
                    var folderContents = await this.db.GetFoldersForContentIdAsync(customerId, req.IsTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI, $"{listingId}").ConfigureAwait(false);
                    foreach (var f in folderContents)
                    {
                       // The delete is not awaited here, so the deletes run in parallel. They
                       // all finish before any save below is started.
                       tasks.Add(this.db.DeleteFolderContent(customerId, f));   
                    }
                }
            }

            // With the policy off, tasks is empty and WhenAll completes at once; Clear lets the
            // same list collect the saves.
            await Task.WhenAll(tasks).ConfigureAwait(false);
            tasks.Clear();

            foreach (var listingId in listingIds)
            {
                // One FolderContent is built per id with the same LT/LI choice as the lookup
                // above, so a later enforcement pass finds it.
                var fc = new FolderContent()
                {
                    FolderId = req.FolderId,
                    ContentType = req.IsTemplate ? ContentTypeEnum.LT.ToString() : ContentTypeEnum.LI.ToString(),
                    ContentId = $"{listingId}",
                };

                tasks.Add(this.db.SaveFolderContent(customerId, fc));
            }

            // Every save is awaited together. If any one of them fails, the exception
            // comes out here after the other tasks have started, so some of the changes may
            // already be stored.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            // The count is of resolved ids, e.g. three ids give 3 whether or not any had been in
            // another folder before.
            return listingIds.Count;
        }

        public async Task<long> AddListingsToWaitingToUploadFolderAsync(string customerId, AddListingsToFolderRequest req)
        {
            // The only accepted FolderId is 6 for templates and 47 for non-templates; any other
            // value, including the other type's id, is rejected.
            if(req.IsTemplate && req.FolderId != 6)
            {
                throw new InvalidInputDataException(localizer["Invalid Folder Id"]);
            }

            if (!req.IsTemplate && req.FolderId != 47)
            {
                throw new InvalidInputDataException(localizer["Invalid Folder Id"]);
            }

            // As in the folder methods, explicit ids are needed only when ProcessAllEligible is
            // false.
            if (!req.ProcessAllEligible)
            {
                if (req.ListingIds == null || req.ListingIds.Count <= 0)
                {
                    throw new InvalidInputDataException(localizer["At least one listing Id must be specified"]);
                }
            }

            var tasks = new List<Task>();

            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);

            foreach (var listingId in listingIds)
            {
                // Listings are loaded one at a time; each save is started without waiting, so
                // loading continues while earlier saves run.
                var listing = await this.db.GetListingByIdAsync(customerId, listingId, req.IsTemplate, null, null, null, true).ConfigureAwait(false);
                // Ids that no longer resolve to a listing are skipped silently but are still
                // counted in the return value.
                if (listing != null)
                {
                    // The flag is set only when it is not already true (null counts as unset), the
                    // listing is not Active, and it has no schedule or its schedule time has
                    // passed in UTC; e.g. a listing scheduled an hour ahead is left untouched.
                    if (true != listing.WaitingToUpload && listing.ListingStatus != ListingStatusCodeType.Active.ToString() && (listing.ScheduleTime == null || listing.ScheduleTime <= DateTime.UtcNow))
                    {
                        listing.WaitingToUpload = true;
                        tasks.Add(this.db.SaveListingAsync(customerId, listing!));
                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            // Returns the number of resolved ids, not the number of listings changed.
            return listingIds.Count;
        }

        /// <summary>
        /// Reverses AddListingsToWaitingToUploadFolderAsync with the same folder id and listing id
        /// checks, clearing WaitingToUpload instead of setting it.
        /// </summary>
        public async Task<long> RemoveListingsFromWaitingToUploadFolderAsync(string customerId, AddListingsToFolderRequest req)
        {
            if (req.IsTemplate && req.FolderId != 6)
            {
                throw new InvalidInputDataException(localizer["Invalid Folder Id"]);
            }

            if (!req.IsTemplate && req.FolderId != 47)
            {
                throw new InvalidInputDataException(localizer["Invalid Folder Id"]);
            }

            if (!req.ProcessAllEligible)
            {
                if (req.ListingIds == null || req.ListingIds.Count <= 0)
                {
                    throw new InvalidInputDataException(localizer["At least one listing Id must be specified"]);
                }
            }

            var tasks = new List<Task>();

            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);

            foreach (var listingId in listingIds)
            {
                var listing = await this.db.GetListingByIdAsync(customerId, listingId, req.IsTemplate, null, null, null, true).ConfigureAwait(false);
                if (listing != null)
                {
                    // false != matches both true and null, so a listing whose flag was never set
                    // is also saved with false.
                    if (false != listing.WaitingToUpload)
                    {
                        listing.WaitingToUpload = false;
                        tasks.Add(this.db.SaveListingAsync(customerId, listing!));
                    }
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            return listingIds.Count;
        }

        /// <summary>
        /// Unlike the add method, this does not reject a rule-based folder; it only checks that the
        /// folder exists.
        /// </summary>
        public async Task RemoveListingsFromFolderAsync(string customerId, RemoveListingsFromFolderRequest req)
        {
            if (req.FolderId <= 0)
            {
                throw new InvalidInputDataException(localizer["Folder Id must be a positive integer value"]);
            }

            if (!req.ProcessAllEligible)
            {
                if (req.ListingIds == null || req.ListingIds.Count <= 0)
                {
                    throw new InvalidInputDataException(localizer["At least one listing Id must be specified"]);
                }
            }

            var folder = await this.db.GetUserFolderByIdAsync(customerId, req.FolderId).ConfigureAwait(false);
            if (folder == null)
            {
                throw new InvalidInputDataException(localizer["There is no user folder with the specified FolderId"]);
            }

            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);

            var tasks = new List<Task>();

            foreach (var listingId in listingIds)
            {
                // Each row is looked up in the target folder only, using the same LT/LI type and
                // text id that AddListingsToFolderAsync stores; ids without a row are ignored.
                var fc = await this.db.GetFolderContentByIdAsync(customerId, req.FolderId, req.IsTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI, $"{listingId}").ConfigureAwait(false);
                if (fc != null)
                {
                    tasks.Add(this.db.DeleteFolderContent(customerId, fc));
                }
            }

            // Deletes run in parallel and nothing is returned, so callers cannot tell how many
            // rows were removed.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }


        public async Task<List<ColumnProperty>> GetListOfAvailableSearchPropertiesForListingViewAsync(string customerId, bool isTemplate)
        {
            var searchableProperties = new List<ColumnProperty>();
            // Passes true as the second argument and keeps only IsSearchable entries; the sort
            // variant below passes false and filters on IsSortable instead.
            var availableProperties = await this.lm.GetListOfAvailablePropertiesAsync(customerId, true, isTemplate, IsDesktop).ConfigureAwait(false);
            foreach (var property in availableProperties)
            {
                if (property.IsSearchable)
                {
                    searchableProperties.Add(property);
                }
            }
            return searchableProperties;
        }

        public async Task<List<ColumnProperty>> GetListOfAvailableSortPropertiesForListingViewAsync(string customerId, bool isTemplate)
        {
            var returnValue = new List<ColumnProperty>();
            var availableProperties = await this.lm.GetListOfAvailablePropertiesAsync(customerId, false, isTemplate, IsDesktop).ConfigureAwait(false);
            returnValue = new List<ColumnProperty>();
            // Order follows GetListOfAvailablePropertiesAsync; an empty list comes back when
            // nothing is sortable.
            foreach (var property in availableProperties)
            {
                if (property.IsSortable)
                {
                    returnValue.Add(property);
                }
            }
            return returnValue;
        }

        public async Task TweetListingsAsync(string customerId, string employeeCustomerId, TweetListingsRequest req)
        {
            // Ids are resolved before the permission check, so the query runs even when the
            // employee lacks SubmitListings.
            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);

            // check permissions
            var permissionError = await this.CheckPermissionAsync(employeeCustomerId, DordaNix.Library.Types.Permission.SubmitListings);
            // A non-blank message means permission is denied, and that text becomes the exception
            // message.
            if(!string.IsNullOrWhiteSpace(permissionError))
            {
                throw new InsufficientPermissionException(permissionError);
            }

            string message2 = await lm.TweetAsync(customerId, listingIds).ConfigureAwait(false);

            // A non-blank string from TweetAsync is treated as failure and thrown as invalid
            // input; null or blank means success.
            if (!string.IsNullOrWhiteSpace(message2))
            {
                throw new InvalidInputDataException(message2);
            }

            return;
        }

        public async Task<List<long>> CreateListingsFromTemplates(string customerId, CreateListingTemplatesFromListingsRequest request)
        {
            var listingIds = await GetListingIdsFromRequestAsync(customerId, request.ProcessAllEligible, request.Query, request.ListingIds).ConfigureAwait(false);
            var newListingIds = new List<long>();

            for (var i = 0; i < listingIds.Count; i++)
            {
                // The third argument is true here and false in CreateTemplatesFromListings; the
                // other arguments are the same in both.
                var dupResults = await lm.DuplicateAsync(customerId, listingIds[i], true, 1, true, true).ConfigureAwait(false);
                // Only the first result's NewListingId is kept; a null or empty result adds
                // nothing, so the returned list can be shorter than the input.
                if (dupResults != null && dupResults.Count > 0)
                {
                    newListingIds.Add(dupResults[0].NewListingId);
                }
            }

            return newListingIds;
        }

        public async Task<List<long>> CreateTemplatesFromListings(string customerId, CreateListingTemplatesFromListingsRequest req)
        {
            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
            var newListingIds = new List<long>();

            for(var i = 0; i < listingIds.Count; i++)
            {
                var dupResults = await lm.DuplicateAsync(customerId, listingIds[i], false, 1, true, true).ConfigureAwait(false);
                // Same rule as above: ids whose duplication returns nothing are dropped without
                // error.
                if(dupResults != null && dupResults.Count > 0)
                {
                    newListingIds.Add(dupResults[0].NewListingId);
                }
            }

            return newListingIds;
        }

        /// <summary>
        /// Marked Windows-only, so platform-compatibility analysis flags calls from code not
        /// guarded for Windows.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public async Task<GenerateBarCodesResponse> GenerateBarCodesAsync(string customerId, GenerateBarCodesRequest req)
        {
            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
            GenerateBarCodesResponse response = new();

            for (var i = 0; i < listingIds.Count; i++)
            {
                var listing = await this.db.GetListingByIdAsync(customerId, listingIds[i], req.IsTemplate, null, null, null, true).ConfigureAwait(false);
                // Missing listings are skipped, so the response can hold fewer entries than ids;
                // entries keep id order.
                if(listing != null)
                {
                    string idValue;
                    string idType;

                    // UPC and EAN values equal to this text in any letter case are ignored; the
                    // ISBN fields are not compared with it.
                    var doesNotApply = "Does not apply".ToLowerInvariant();

                    // Identifiers are tried in a fixed order: UPC, ISBN, ISBN_13, EAN, Brand with
                    // MPN, then Title; e.g. a listing with UPC "Does Not Apply" and an EAN set
                    // uses the EAN.
                    if (!string.IsNullOrWhiteSpace(listing.UPC) && listing.UPC.ToLowerInvariant() != doesNotApply)
                    {
                        idType = "UPC";
                        idValue = listing.UPC;
                    } else if (!string.IsNullOrWhiteSpace(listing.ISBN))
                    {
                        idType = "ISBN";
                        idValue = listing.ISBN;
                    } else if (!string.IsNullOrWhiteSpace(listing.ISBN_13))
                    {
                        // ISBN_13 is reported with the same "ISBN" type as ISBN.
                        idType = "ISBN";
                        idValue = listing.ISBN_13;
                    }
                    else if (!string.IsNullOrWhiteSpace(listing.EAN) && listing.EAN.ToLowerInvariant() != doesNotApply)
                    {
                        idType = "EAN";
                        idValue = listing.EAN;
                    } else if (!string.IsNullOrWhiteSpace(listing.Brand) && !string.IsNullOrWhiteSpace(listing.MPN))
                    {
                        idType = "Brand/MPN";
                        idValue = listing.Brand + "/" + listing.MPN;
                    }
                    else
                    {
                        // Title is the fallback whatever its content, so every listing that is
                        // found gets an entry.
                        idType = "Title";
                        idValue = listing.Title;
                    }

                    // Only the chosen type and value are passed to GenerateBarCode; the listing id
                    // travels beside the code in BarCodeData.
                    var qrCode = GenerateBarCode(idType, idValue);

                    BarCodeData barCodeData = new()
                    {
                        ListingId = listing.ListingId,
                        IsTemplate = listing.IsTemplate,
                        Title = listing.Title,
                        IDType = idType,
                        IDValue = idValue,
                        QRCode = qrCode
                    };

                    response.BarCodes.Add(barCodeData);
                    
                }
            }

            return response;
        }

        public async Task<List<string>> ExportToExcelAsync(string customerId, ExportListingsRequest req)
        {
            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);

            // More than 10 ids is refused only for customers in trial; exactly 10 still passes,
            // and this check runs before the feature check.
            if (listingIds.Count > 10)
            {
                if(await IsInTrial(customerId).ConfigureAwait(false))
                {
                    throw new InvalidInputDataException(this.GetTrialPeriodLimitExceededMessage());
                }
            }

            // Customers without the CSVExport feature are refused here, before any file is
            // written.
            if (! await db.IsFeatureAvailableToCustomer(customerId, Feature.CSVExport).ConfigureAwait(false))
            {
                throw new FeatureNotAvailableForSubscription(this.localizer["To use this feature you need to upgrade your subscription level."].Value);
            }

            var exportedUrls = new List<string>();
            // Files hold at most 2000 listings unless a single file is requested; e.g. 4500 ids
            // give files of 2000, 2000 and 500.
            var maxListingsPerFile = req.ExportAsSingleFile ? Int32.MaxValue : 2000;
            while (listingIds.Count > 0)
            {
                var listingIdsForFile = new List<long>();
                // Ids are taken from the front of listingIds, emptying that list; the outer loop
                // stops once it is empty, so zero ids produce no files while the email below is
                // still sent with an empty list.
                for (var i = 0; i < maxListingsPerFile && listingIds.Count > 0; i++)
                {
                    listingIdsForFile.Add(listingIds[0]);
                    listingIds.RemoveAt(0);
                }

                // Files are produced one after another, and their paths are collected in export
                // order.
                var filePath = await ExportSpecifiedListingsToExcelAsync(customerId, req, listingIdsForFile).ConfigureAwait(false);
                exportedUrls.Add(filePath);
            }

            // The email goes out only after every export has finished; an exception in any export
            // ends the method before it.
            await this.SendListingsExportedEmailToCustomer(customerId, exportedUrls).ConfigureAwait(false);

            return exportedUrls;
        }

        public async Task<ListingResponse> RespondToBestOffer(string customerId, string employeeCustomerId, BestOfferResponseRequest request)
        {
            // Get the listing
            var listing = await this.db.GetListingByIdAsync(customerId, 0, false, request.eBayItemId, null, null, true).ConfigureAwait(false);
            // Nothing is sent to eBay when no listing matches the item id.
            if (listing == null)
            {
                throw new InvalidInputDataException(this.localizer["Specified listing does not exist"]);
            }

            // Get seller account
            SiteCodeType eBaySiteId = Enum.Parse<SiteCodeType>(listing.Site);
            // Enum.Parse throws if the stored Site or Currency text does not exactly name an enum
            // member, before any eBay call is made.
            CurrencyCodeType currencyId = Enum.Parse<CurrencyCodeType>(listing.Currency);

            // The account is looked up by the listing's own eBayUserId, so the reply goes out
            // through the account that holds the listing.
            var account = await this.db.GeteBaySellerAccountAsync(customerId, listing.eBayUserId).ConfigureAwait(false);
            if (account == null)
            {
                throw new InvalidInputDataException(this.localizer["Specified eBay account " + listing.eBayUserId + " is invalid"]);
            }

            var accountRunTimeEnv = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            // Get response from eBay
            var apiManager = new eBayAPIManagerType(this.apiCredentials, accountRunTimeEnv);
            var authToken = Helpers.GetAuthToken(account, accountRunTimeEnv);

            // request.ToAccept decides between accepting and declining; the counter offer price,
            // counter offer quantity and seller message are passed through unchanged.
            TradingApiResponse response = await apiManager.AcceptOrDeclineBestOffer(customerId, listing.eBayUserId, authToken, eBaySiteId, request.eBayItemId, request.bestOfferId, request.ToAccept, currencyId, request.CounterOfferPrice, request.CounterOfferQuantity, request.SellerResponse).ConfigureAwait(false);
            if (response.Response == null)
            {
                throw new NullResposeFromeBay("There was no response from eBay");
            }

            var respondToBestOfferResponse = (RespondToBestOfferResponseType)response.Response;

            var errors = new List<string>();
            if (respondToBestOfferResponse == null)
            {
                errors.Add(this.localizer["Error: No response from eBay"]);
                return null;
            }

            // Warning is treated like Success; any other Ack turns every returned error into a
            // localized message, and all of them are thrown together below.
            if (respondToBestOfferResponse.Ack != AckCodeType.Success && respondToBestOfferResponse.Ack != AckCodeType.Warning)
            {
                foreach (var error in respondToBestOfferResponse.Errors)
                {
                    errors.Add(this.localizer["Error: " + error.LongMessage + ", Code: " + error.ErrorCode]);
                }
            }

            // Process errors
            if (errors.Count > 0)
            {
                throw new InvalidInputDataException(errors);
            }

            // Update best offers
            var bestOffers = new Dictionary<string, ListingBestOffer>();
            // Stored offers are indexed by BestOfferId; Dictionary.Add throws if two stored offers
            // share an id.
            foreach (var bo in listing.BestOffers)
            {
                bestOffers.Add(bo.BestOfferId, bo);
            }

            foreach (var bo in respondToBestOfferResponse.RespondToBestOffer)
            {
                ListingBestOffer bestOffer;
                if (!bestOffers.TryGetValue(bo.BestOfferID, out bestOffer!))
                {
                    bestOffer = new ListingBestOffer();
                }

                bestOffer.BestOfferId = bo.BestOfferID;
                // Optional fields are copied only when their Specified flag is set, so an absent
                // value keeps the stored one instead of a default.
                if (bo.ExpirationTimeSpecified) bestOffer.ExpirationTime = bo.ExpirationTime;
                bestOffer.BuyerUserId = bo.Buyer.UserID;
                bestOffer.Price = Convert.ToDecimal(bo.Price.Value);
                if (bo.StatusSpecified) bestOffer.Status = bo.Status.ToString();
                if (bo.QuantitySpecified) bestOffer.Quantity = bo.Quantity;
                bestOffer.BuyerMessage = bo.BuyerMessage;
                bestOffer.SellerMessage = bo.SellerMessage;
                if (bo.BestOfferCodeTypeSpecified) bestOffer.BestOfferCodeType = bo.BestOfferCodeType.ToString();
                bestOffer.CallStatus = bo.CallStatus;
                if (bo.NewBestOfferSpecified) bestOffer.NewBestOffer = bo.NewBestOffer;
                if (bo.ImmediatePayEligibleSpecified) bestOffer.ImmediatePayEligible = bo.ImmediatePayEligible;
            }

            // The listing is saved once, after all offers are merged, and the response is mapped
            // from that updated listing.
            await this.db.SaveListingAsync(customerId, listing).ConfigureAwait(false);

            return UtilsType.CreateTargetFromSource<ListingResponse, Listing>(listing);
        }

        public async Task<ListingPreviewResponse> GeneratePreview(string customerId, long id, bool isTemplate)
        {
            // A missing id throws NotFoundException with the id formatted into the localized text.
            var listing = await this.db.GetListingByIdAsync(customerId, id, isTemplate, null, null, null, true).ConfigureAwait(false) ?? throw new NotFoundException(this.localizer["Specified listing with Id: {0} does not exist", id]);
			var warnings = new List<string>();
			var ebayApiItem = await this.lm.CreateItemFromListingAsync(customerId, listing, warnings).ConfigureAwait(false);
            // Only the Description of the built item reaches the response; warnings collected
            // during the build are not returned.
            return new ListingPreviewResponse() { HTMLContent = ebayApiItem.Description };
        }

        public async Task UpdatePictures(string customerId, UpdateListingPicturesRequest request, string activityLogId)
        {
            // Unlike GeneratePreview, a missing listing here is reported as invalid input.
            var listing = await this.db.GetListingByIdAsync(customerId, request.ListingId, request.IsTemplate, null, null, null, true).ConfigureAwait(false) ?? throw new InvalidInputDataException(this.localizer["NotFound", "Listing", request.ListingId]);
            // Ended and Completed listings cannot be changed; templates skip this status check.
            if (!listing.IsTemplate)
            {
                if (listing.ListingStatus == ListingStatusCodeType.Ended.ToString() || listing.ListingStatus == ListingStatusCodeType.Completed.ToString())
                {
                    throw new InvalidInputDataException(this.localizer["Can not update an ended Listing"]);
                }
            }

            listing.DateLastModifiedByWL = DateTime.UtcNow;
            // Only Active listings are marked locally edited; saving a listing in any other status
            // sets the flag to false.
            listing.IsLocallyEdited = listing.ListingStatus == ListingStatusCodeType.Active.ToString();

            // All existing pictures are replaced, so a request with no local paths leaves the
            // listing with no pictures.
            listing.Pictures = new List<Picture>();

            // Add Pictures
            if (request.UploadedPathsLocal != null && request.UploadedPathsLocal.Count > 0)
            {
                var i = 0;
                foreach (var picturePathLocal in request.UploadedPathsLocal)
                {
                    // Sno is 1-based, and the i-th local path pairs with the i-th entry of
                    // UploadedPaths, Thumbnails and Mediums; a shorter list yields null, e.g.
                    // three local paths and two thumbnails leave the third thumbnail null.
                    i++;
                    var pic = new Picture()
                    {
                        Sno = i,
                        UploadedPath = request.UploadedPaths.Count >= i ? request.UploadedPaths[i-1] : null,
                        UploadedPathLocal = picturePathLocal,
                        ThumbnailPath = request.Thumbnails.Count >= i? request.Thumbnails[i-1] : null,
                        MediumPath = request.Mediums.Count >= i ? request.Mediums[i-1] : null
                    };

                    listing.Pictures.Add(pic);
                }
            }

            var accountRunTimeEnv = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            // The save goes through lm.SaveListingInDb with the runtime environment name and
            // activityLogId, not through db.SaveListingAsync.
            await lm.SaveListingInDb(customerId, listing, accountRunTimeEnv.ToString(), null, activityLogId).ConfigureAwait(false);
        }

        public async Task<List<QueueMessage>> SendToShopifyAsync(string customerId, SendToShopifyRequest req)
        {
            var queueMessages = new List<QueueMessage>();
            List<long> listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
            // Each listing is sent in turn and awaited before the next starts, so an exception
            // stops the remaining sends.
            foreach(var listingId in listingIds)
            {
                await SendListingToShopifyAsync(customerId, listingId).ConfigureAwait(false);
            }

            return queueMessages;
        }
    }
}

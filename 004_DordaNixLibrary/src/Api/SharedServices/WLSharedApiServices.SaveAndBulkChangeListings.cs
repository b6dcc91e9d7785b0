/*
 * Backs the shared listing API with operations to undo edits, submit or schedule listings, queue
 * CSV imports, save a single listing from a request, list bulk-editable fields and queue bulk
 * changes. Most methods follow the same order: check the employee's permission, check that the
 * subscription includes the feature, resolve the listing IDs with GetListingIdsFromRequestAsync,
 * and enforce the trial limit. Only then do they act, either by awaiting work per listing or by
 * sending one queue message per item. Each call works out the customer's run-time environment once
 * and passes it as a string to every listing or message it handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Core;
using Microsoft.Extensions.Localization;
using WLWebApp.Resources;
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Resolves the target IDs and awaits UndoChangesAsync for one listing at a time, in order.
        /// Any non-blank string it returns counts as that listing's error and is collected without
        /// stopping the loop. The result is a pair keyed "errorMessages" whose list is empty when
        /// nothing reported an error.
        /// </summary>
        public async Task<KeyValuePair<string, List<string>>>
            UndoChangesToListingsAsync(string customerId, UndoChangesListingsRequest req)
        {

            // Validate   
            if (!req.ProcessAllEligible && (req.ListingIds == null))
            {
                // Explicit IDs are needed only when not processing all eligible listings; an empty
                // but non-null list passes this check.
                throw new InvalidInputDataException(@"Listing Ids must be specified");
            }

            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds)
                .ConfigureAwait(false);

            // Worked out once here and reused for every listing in the loop below.
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            var errorMessages = new List<string>();
            // Each undo is awaited before the next starts, so listings are handled strictly one
            // after another.
            foreach (var lid in listingIds)
            {
                var emsg = await lm.UndoChangesAsync(customerId, lid, runTimeEnvironment.ToString()).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(emsg) == false)
                {
                    errorMessages.Add(emsg);
                }
            }

            return new KeyValuePair<string, List<string>>("errorMessages", errorMessages);


        }

        /// <summary>
        /// Checks run in a fixed order and each throws before any listing is touched: permission,
        /// scheduling feature (only when scheduling), trial limit, then schedule time. After
        /// dispatching to the scheduling or immediate path, it awaits a support email and returns
        /// that path's result unchanged.
        /// </summary>
        public async Task<KeyValuePair<string, List<string>>>
            SubmitListingsAsync(string customerId, string employeeCustomerId, SubmitListingsRequest req, string activityLogId)
        {
            // Employees must have permissions to do this
            var msg = await CheckPermissionAsync(employeeCustomerId, Permission.SubmitListings);
            // CheckPermissionAsync signals denial with a non-blank message; a null or blank result
            // means the employee may proceed.
            if (string.IsNullOrWhiteSpace(msg) == false)
            {
                throw new InsufficientPermissionException(msg);
            }

            // Only scheduling is gated by the subscription feature; immediate submission skips
            // this check.
            if (req.ScheduleOnWL)
            {
                var isAvailable = await db.IsFeatureAvailableToCustomer(customerId, Feature.WLScheduling)
                .ConfigureAwait(false);
                if (isAvailable == false)
                {
                    throw new FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
                }
            }

            // Validate listing Ids
            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds)
                .ConfigureAwait(false);

            // Up to 10 listings are always allowed. With 11 or more, IsInTrial is queried and a
            // trial customer is rejected, so the trial lookup is skipped for small batches.
            if (listingIds.Count > 10)
            {
                // free subscribers during trial period may not submit more than 10
                if (await IsInTrial(customerId).ConfigureAwait(false))
                {
                    throw new InvalidInputDataException(GetTrialPeriodLimitExceededMessage());
                }
            }


            // Sorts in place, so the arrays passed to both submission paths and the list sent with
            // the support email are all in ascending ID order.
            listingIds.Sort();

            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            KeyValuePair<string, List<string>> slr;
            if (req.ScheduleOnWL)
            {
                // A schedule time is required only on the scheduling path; the immediate path
                // passes the nullable value through unchecked.
                if (req.ScheduleDateTimeUTC == null)
                {
                    throw new InvalidInputDataException(localizer["Schedule time not specified"]);
                }

                // The time must not be earlier than now plus two minutes. If the check runs at
                // 10:00:00 UTC, 10:01:59 is rejected and 10:02:00 is accepted.
                if (req.ScheduleDateTimeUTC.Value < DateTime.UtcNow.AddMinutes(2))
                {
                    throw new InvalidInputDataException(
                        localizer["Schedule time must be at least 2 minutes in future"]
                    );
                }

                // Schedule all listings  
                slr = await ScheduleListingsOnWLAsync(customerId,
                    req.IsTemplate,
                    listingIds.ToArray(),
                    req.ScheduleDateTimeUTC.Value, req.IncrementScheduleDateTimeInSecs,
                    runTimeEnvironment,
                    activityLogId);

            }
            else
            {
                // Submit all listing  
                slr = await SubmitListingsNowAsync(customerId,
                    req.IsTemplate,
                    listingIds.ToArray(),
                    req.ScheduleDateTimeUTC, req.IncrementScheduleDateTimeInSecs,
                    runTimeEnvironment,
                    activityLogId);
            }

            // Send email to support for tracking the SaaS Reseller in peak times. 
            await UtilsType.SendListingsSubmittedEmailToSupport(customerId, req, listingIds)
                .ConfigureAwait(false);

            // The support email is awaited before this return, so an exception from it reaches the
            // caller after the listings have already been handed to the chosen path.
            return slr;
        }

        /// <summary>
        /// After the CreateListings permission check and the CSVImport feature check, one
        /// CreateListingsFromCsv queue message is built and sent for each file URL. An empty Urls
        /// list sends nothing, and Urls must not be null because it is iterated directly.
        /// </summary>
        public async Task CreateListingsFromCsv(string customerId, string employeeCustomerId, CreateListingsFromCsvRequest request, string activityLogId)
        {
            // Employees must have permissions to do this
            var msg = await CheckPermissionAsync(employeeCustomerId, Permission.CreateListings);
            if (string.IsNullOrWhiteSpace(msg) == false)
            {
                throw new InsufficientPermissionException(msg);
            }
            var isAvailable = await db.IsFeatureAvailableToCustomer(customerId, Feature.CSVImport)
                .ConfigureAwait(false);
            if (isAvailable == false)
            {
                throw new FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
            }

            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            foreach (var url in request.Urls)
            {
                // IsInTrial is awaited again for every URL while the message is built, so each
                // message carries the trial state read at that moment.
                var mesg = new QueueMessage(customerId, runTimeEnvironment.ToString(), MessageTypeEnum.CreateListingsFromCsv)
                {
                    ActivityLogId = activityLogId,
                    FileURL = url,
                    IsTemplate = request.IsTemplate,
                    IsCustomerInTrialPeriod = await IsInTrial(customerId).ConfigureAwait(false)
                };

                // On desktop, each message is flagged with ProcessOnlyOnCreationComputer.
                if (IsDesktop)
                {
                    mesg.ProcessOnlyOnCreationComputer = true;
                }

                // Messages are sent one at a time in URL order; a failure stops the loop, and
                // messages for earlier URLs remain sent.
                await db.SaveAndSendMessage(mesg)
                    .ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Follows the same steps as CreateListingsFromCsv, including the CreateListings permission
        /// and the CSVImport feature. The only difference is that each message is typed
        /// UpdateListingsFromCsv.
        /// </summary>
        public async Task UpdateListingsFromCsv(string customerId, string employeeCustomerId, UpdateListingsFromCsvRequest request, string activityLogId)
        {
            // Employees must have permissions to do this
            var msg = await CheckPermissionAsync(employeeCustomerId, Permission.CreateListings);
            if (string.IsNullOrWhiteSpace(msg) == false)
            {
                throw new InsufficientPermissionException(msg);
            }
            var isAvailable = await db.IsFeatureAvailableToCustomer(customerId, Feature.CSVImport)
                .ConfigureAwait(false);
            if (isAvailable == false)
            {
                throw new FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
            }

            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            foreach (var url in request.Urls)
            {
                var mesg = new QueueMessage(customerId, runTimeEnvironment.ToString(), MessageTypeEnum.UpdateListingsFromCsv)
                {
                    ActivityLogId = activityLogId,
                    FileURL = url,
                    IsTemplate = request.IsTemplate,
                    IsCustomerInTrialPeriod = await IsInTrial(customerId)
                        .ConfigureAwait(false)
                };

                if (IsDesktop)
                {
                    mesg.ProcessOnlyOnCreationComputer = true;
                }

                await db.SaveAndSendMessage(mesg)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Either updates an existing listing or builds a new one. It then overwrites the listing's
        /// scalar fields and rebuilds its child collections from the request. New listings are
        /// saved first to get their ID, after which compatibilities, folder membership and the
        /// final SaveListingInDb call are handled. The response is built from the resulting listing
        /// model.
        /// </summary>
        public async Task<ListingResponse> SaveListingAsync(string customerId, string employeeCustomerId, ListingRequest request, string activityLogId)
        {
            Listing listing = null;

            // A positive ListingId means editing; zero or negative goes straight to creating a new
            // listing below.
            if (request.ListingId > 0)
            {
                // Employees must have permissions to do this
                var msg = await CheckPermissionAsync(employeeCustomerId, Permission.CreateListings);
                if (string.IsNullOrWhiteSpace(msg) == false)
                {
                    throw new InsufficientPermissionException(msg);
                }

                listing = await db.GetListingByIdAsync(customerId, request.ListingId, request.IsTemplate,
                    null,
                    null,
                    null,
                    true)
                    .ConfigureAwait(false);

                if (listing == null)
                {
                    // An unknown ID is reported as an error instead of falling back to creating a
                    // listing.
                    throw new InvalidInputDataException(localizer["NotFound", "Listing", request.ListingId]);
                }

                // A non-template listing that is Ended or Completed is not modified. Setting it to
                // null sends execution into the creation block, so the request's data becomes a
                // new listing with a fresh item ID. Templates are never treated this way.
                if ((listing.IsTemplate == false) && ((listing.ListingStatus == ListingStatusCodeType.Ended.ToString()) ||
                    (listing.ListingStatus == ListingStatusCodeType.Completed.ToString())))
                {
                    // Can't save changes to an ended listing
                    listing = null;
                    // Zeroing each CompatibilityID means SaveCompatibilitiesAsync receives the
                    // compatibilities without the IDs that belonged to the ended listing.
                    foreach (var comp in request.Compatibilities ?? new List<CompatibilityRequest>())
                    {
                        // Clear CompatibilityIds for compatibilities in the cloned listing
                        comp.CompatibilityID = 0;
                    }
                }
                else
                {
                    // IsLocallyEdited is recomputed on every save: true only for an Active
                    // listing, false for any other status.
                    listing.DateLastModifiedByWL = DateTime.UtcNow;
                    listing.IsLocallyEdited = (listing.ListingStatus == ListingStatusCodeType.Active.ToString()) ? true : false;
                }
            }

            // Reached both for requests without an ID and for edits of ended or completed
            // listings. The permission is checked again here, so the clone path checks it twice.
            if (listing == null)
            {
                // Employees must have permissions to do this
                var msg = await CheckPermissionAsync(employeeCustomerId, Permission.CreateListings);
                if (string.IsNullOrWhiteSpace(msg) == false)
                {
                    throw new InsufficientPermissionException(msg);
                }

                listing = new Listing()
                {
                    IsTemplate = request.IsTemplate,
                };

                // The same unused ID is stored as both eBayItemId and ApplicationData.
                var eBayItemId = await db.GetUnusedWLeBayIdAsync(customerId)
                            .ConfigureAwait(false);
                listing.eBayItemId = eBayItemId;
                listing.ApplicationData = eBayItemId;

                listing.DateCreated = DateTime.UtcNow;
            }

            // Checked only after any lookup and new-ID allocation, but before anything is
            // persisted.
            if (string.IsNullOrWhiteSpace(request.Title))
            {
                throw new InvalidInputDataException(localizer["Title must be entered"]);
            }

            // An existing UUID is kept; a new one is fetched only when the current value is null
            // or blank.
            if (string.IsNullOrWhiteSpace(listing.UUID))
            {
                listing.UUID = await db.GetUnusedUUIDAsync(customerId)  // This will change for duplicates first Sku then UPC, ISBN, MPN
                        .ConfigureAwait(false);
            }

            listing.Title = request.Title;
            listing.Site = request.Site;
            listing.PrimaryCategoryId = request.PrimaryCategoryId;
            listing.SecondaryCategory_CategoryId = request.SecondaryCategory_CategoryId;
            // "Chinese" is stored as "Auction"; any other listing type is copied as given.
            listing.ListingType = (request.ListingType == ListingTypeCodeType.Chinese.ToString()) ? ListingTypeCodeType.Auction.ToString() : request.ListingType;
            listing.ListingDuration = request.ListingDuration;
            listing.QuantityAvailable = request.QuantityAvailable;
            // Quantity is derived, not taken from the request. For example, 3 already sold plus 5
            // available gives 8.
            listing.Quantity = (listing.QuantitySold + listing.QuantityAvailable);
            listing.Currency = request.Currency;
            listing.StartPrice = request.StartPrice;
            listing.BuyItNowPrice = request.BuyItNowPrice;
            listing.ReservePrice = request.ReservePrice;
            listing.BestOfferAutoAcceptPrice = request.BestOfferAutoAcceptPrice;
            listing.MinimumBestOfferPrice = request.MinimumBestOfferPrice;
            listing.BestOfferEnabled = request.BestOfferEnabled;   // This cannot seems to be set via the API?
            listing.CategoryMappingAllowed = true;      // To allow store item counts to be updated 
            listing.PrivateListing = request.PrivateListing;
            listing.ConditionId = request.ConditionId;
            listing.ConditionDescriptors = request.ConditionDescriptors;
            listing.Storefront_StoreCategory2Id = request.Storefront_StoreCategory2Id;
            listing.Storefront_StoreCategoryId = request.Storefront_StoreCategoryId;
            listing.PictureVariationSpecificName = request.PictureVariationSpecificName;
            listing.eBayUserId = request.eBayUserId;
            listing.CharityId = request.CharityId;
            listing.DonationPercent = request.DonationPercent;
            listing.PaymentProfileId = request.PaymentProfileId;
            listing.ReturnProfileId = request.ReturnProfileId;
            listing.ShippingProfileId = request.ShippingProfileId;
            listing.StorageLocationId = request.StorageLocationId;
            listing.ConsignorId = request.ConsignorId;
            listing.ConsignorPolicyId = request.ConsignorPolicyId;
            listing.CustomFields = request.CustomFields;
            listing.Notes = request.Notes;
            listing.CrossBorderTrade = request.CrossBorderTrade;
            listing.OriginalRetailPrice = request.OriginalRetailPrice;

            listing.ValuesSelectedForEachVariationName = request.ValuesSelectedForEachVariationName;

            listing.VATDetails_VATPercent = request.VATDetails_VATPercent;
            listing.UseTaxTable = request.UseTaxTable;
            listing.ShippingPackage = request.ShippingPackage;
            listing.ShippingIrregular = request.ShippingIrregular;

            listing.eBayPlus = request.eBayPlus;
            listing.CFGroupName = request.CFGroupName;
            listing.ForceEndListingBeforeAutoRenewal = request.ForceEndListingBeforeAutoRenewal;

            listing.CSId = request.CSId;

            listing.SubTitle = request.SubTitle;
            listing.ConditionDescription = request.ConditionDescription;
            listing.LotSize = request.LotSize;

            listing.MeasurementSystem = request.MeasurementSystem;

            listing.PackageLength = request.PackageLength;
            listing.PackageWidth = request.PackageWidth;
            listing.PackageHeight = request.PackageHeight;
            listing.WeightMajor = request.WeightMajor;
            listing.WeightMinor = request.WeightMinor;

            listing.UPC = request.UPC;
            listing.ISBN = request.ISBN;
            listing.EAN = request.EAN;
            listing.Brand = request.Brand;
            listing.MPN = request.MPN;

            listing.Sku = request.Sku;

            listing.AverageUnitCost = request.AverageUnitCost;
            listing.AdTemplateId = request.AdTemplateId;

            listing.StorageLocationBin = request.StorageLocationBin;

            listing.Description = request.Description;
            listing.EligibleForPickupDropOff = request.EligibleForPickupDropOff;
            listing.EligibleForPickupInStore = request.EligibleForPickupInStore;

            listing.FolderId = request.FolderId;
            //--------------------------------------------------------------
            listing.Pictures = new List<Picture>();
            // The picture list is always replaced. Sno is numbered 1, 2, 3… in request order,
            // ignoring whatever the request's pictures carry, and a null or empty request list
            // leaves the listing with no pictures.
            if ((request.Pictures != null) && (request.Pictures.Count > 0))
            {
                var cnt = 0;
                foreach (var p in request.Pictures)
                {
                    cnt++;
                    var mp = new Picture
                    {
                        Sno = cnt,
                        UploadedPath = p.UploadedPath,
                        UploadedPathLocal = p.UploadedPathLocal,
                        MediumPath = p.MediumPath,
                        ThumbnailPath = p.ThumbnailPath
                    };
                    listing.Pictures.Add(mp);
                }
            }
            //--------------------------------------------------------------

            listing.ItemSpecifics = new List<ListingItemSpecific>();
            // Item specifics are de-duplicated by a "Name:Value" key, keeping the first occurrence
            // and its position. A null Value is stored as empty, so Color=null and Color="" both
            // become "Color:" and only the first is kept.
            var dictItemSpecs = new Dictionary<string, ListingItemSpecific>();
            if ((request.ItemSpecifics != null) && (request.ItemSpecifics.Count > 0))
            {
                foreach (var ns in request.ItemSpecifics)
                {
                    var mis = new ListingItemSpecific()
                    {
                        Name = ns.Name,
                        Value = ns.Value ?? string.Empty,
                    };

                    var key = mis.Name + ":" + mis.Value;

                    if (dictItemSpecs.ContainsKey(key) == false)
                    {
                        dictItemSpecs.Add(key, mis);

                        listing.ItemSpecifics.Add(mis);
                    }
                }
            }
            //--------------------------------------------------------------
            listing.Variations = new List<ListingVariation>();
            // Variations are replaced wholesale from the request, and NumVariations is later taken
            // from this rebuilt list.
            if ((request.Variations != null) && (request.Variations.Count > 0))
            {
                foreach (var variation in request.Variations)
                {
                    var mvariation = new ListingVariation()
                    {
                        VariationId = variation.VariationId,
                        SKU = variation.SKU,
                        StartPrice = variation.StartPrice,
                        Quantity = variation.Quantity,
                        NamesAndValues = variation.NamesAndValues,
                        UnitCost = variation.UnitCost,
                        UPC = variation.UPC,
                        ISBN = variation.ISBN,
                        EAN = variation.EAN,
                        OriginalRetailPrice = variation.OriginalRetailPrice,
                        MPN = variation.MPN
                    };

                    listing.Variations.Add(mvariation);

                    // Any item specific whose name and value match one of this variation's pairs
                    // is flagged IsUsedByVariations. A null value here concatenates to "Name:",
                    // which matches a specific saved with a null or empty value. NamesAndValues
                    // must not be null for any variation.
                    foreach (var n in variation.NamesAndValues)
                    {
                        var key = n.Name + ":" + n.Value;

                        if (dictItemSpecs.ContainsKey(key))
                        {
                            dictItemSpecs[key].IsUsedByVariations = true;
                        }
                    }
                }
            }
            //--------------------------------------------------------------
            listing.VariationPictures = new List<ListingVariationPicture>();
            // Unlike the main pictures, variation pictures keep the Sno values sent in the
            // request.
            if ((request.VariationPictures != null) && (request.VariationPictures.Count > 0))
            {
                foreach (var vp in request.VariationPictures)
                {
                    var mvp = new ListingVariationPicture()
                    {
                        VariationSpecificValue = vp.VariationSpecificValue
                    };

                    foreach (var p in vp.Pictures)
                    {
                        var mp = new Picture
                        {
                            Sno = p.Sno,
                            UploadedPath = p.UploadedPath,
                            UploadedPathLocal = p.UploadedPathLocal,
                            MediumPath = p.MediumPath,
                            ThumbnailPath = p.ThumbnailPath
                        };


                        mvp.Pictures.Add(mp);
                    }

                    listing.VariationPictures.Add(mvp);
                }
            }
            //--------------------------------------------------------------
            listing.ShippingCostOverride = new List<ListingShippingCostOverride>();
            // A missing ShippingServiceCost becomes 0; the other override fields are copied as
            // they are.
            if ((request.ShippingCostOverride != null) && (request.ShippingCostOverride.Count > 0))
            {
                foreach (var sco in request.ShippingCostOverride)
                {
                    var msco = new ListingShippingCostOverride()
                    {
                        ShippingServiceType = sco.ShippingServiceType,
                        ShippingServicePriority = sco.ShippingServicePriority,
                        ShippingServiceCost = sco.ShippingServiceCost ?? 0,
                        ShippingServiceAdditionalCost = sco.ShippingServiceAdditionalCost,
                        ShippingSurcharge = sco.ShippingSurcharge
                    };

                    listing.ShippingCostOverride.Add(msco);
                }
            }
            //--------------------------------------------------------------

            listing.NumVariations = (listing.Variations.Count);
            // Counts the compatibilities in the request, or 0 when none were sent.
            listing.NumCompatibilities = (request.Compatibilities == null) ? 0 : (request.Compatibilities.Count);

            // Only listings whose ListingId is still zero or less are passed to SaveListingAsync
            // here, which covers new and cloned listings. The steps below all read
            // listing.ListingId after this point.
            if (listing.ListingId <= 0)
            {
                var succeeded = await db.SaveListingAsync(customerId, listing)
                    .ConfigureAwait(false);

                if (succeeded == false)
                {
                    // A false result aborts the save before compatibilities, folders or
                    // SaveListingInDb are touched.
                    throw new SaveToDbException(localizer["ErrorUpdating", "listing", listing.ListingId].Value);
                }
            }

            // Null skips this step; an empty list is still passed to SaveCompatibilitiesAsync.
            if (request.Compatibilities != null)
            {
                await SaveCompatibilitiesAsync(customerId, listing.ListingId,
                    listing.IsTemplate, request.Compatibilities)
                    .ConfigureAwait(false);
            }

            // A FolderId greater than 0 adds the listing to that folder. A null or non-positive
            // FolderId removes the listing from every folder that currently holds it.
            if (((request.FolderId ?? 0) > 0))
            {
                var addToFolderRequest = new AddListingsToFolderRequest()
                {
                    FolderId = request.FolderId.Value,
                    IsTemplate = listing.IsTemplate,
                    ListingIds = new List<long>()
                };
                addToFolderRequest.ListingIds.Add(listing.ListingId);

                await AddListingsToFolderAsync(customerId, addToFolderRequest).ConfigureAwait(false);
            }
            else
            {
                var tasks = new List<Task>();
                // Folder contents are looked up by content type LI, with the listing ID as a
                // string.
                var existingFolderContents = await db.GetFoldersForContentIdAsync(customerId, ContentTypeEnum.LI,
                    $"{listing.ListingId}").ConfigureAwait(false);
                foreach (var fc in existingFolderContents)
                {
                    // The deletions are started together and awaited as a group; if any fails,
                    // WhenAll rethrows and the method stops before SaveListingInDb.
                    tasks.Add(db.DeleteFolderContent(customerId, fc));
                }
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }

            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

            // Runs for every path, new or existing, after the folder changes.
            await lm.SaveListingInDb(customerId, listing, runTimeEnvironment.ToString(), 
                null, activityLogId)
                .ConfigureAwait(false);

            return await CreateListingResponseFromListingModelAsync(customerId, listing, false)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the available properties, keeps only those marked IsAvailableInBulkEdit, and
        /// sorts them into three lists that keep their source order. TextFields and Pictures each
        /// get their own list; every other group falls into CommonFields.
        /// </summary>
        public async Task<Dictionary<string, List<ColumnProperty>>>
                    GetBulkEditableFieldsForViewAsync(string customerId, bool isTemplate)
        {
            var allEditableFields = await lm.GetListOfAvailablePropertiesAsync(customerId, true, isTemplate, IsDesktop)
                .ConfigureAwait(false);

            var commonFields = new List<ColumnProperty>();
            var customFields = new List<ColumnProperty>();
            var pictures = new List<ColumnProperty>();

            foreach (var colprops in allEditableFields)
            {
                if (colprops.IsAvailableInBulkEdit)
                {
                    if (colprops.BulkEditGroup == BulkEditGroupEnum.TextFields)
                    {
                        customFields.Add(colprops);
                    }
                    else if (colprops.BulkEditGroup == BulkEditGroupEnum.Pictures)
                    {
                        pictures.Add(colprops);
                    }
                    else
                    {
                        commonFields.Add(colprops);
                    }
                }
            }

            // All three keys are always present, named after the enum values, even when a list is
            // empty. The TextFields key holds the list named customFields.
            return new Dictionary<string, List<ColumnProperty>>()
                {
                    {$"{BulkEditGroupEnum.CommonFields}", commonFields },
                    {$"{BulkEditGroupEnum.TextFields}", customFields },
                    {$"{BulkEditGroupEnum.Pictures}", pictures }
                };

        }

        /// <summary>
        /// Validates the request, resolves the IDs, enforces the trial limit, then queues one
        /// BulkChangeListing message per listing. It returns a localized confirmation once every
        /// message has been sent.
        /// </summary>
        public async Task<string> BulkChangeListingsAsync(string customerId, string employeeCustomerId, BulkChangeRequest req, string activityLogId)
        {
            // IDs are required only when not processing all eligible listings; changed fields are
            // always required.
            if (!req.ProcessAllEligible)
            {
                if ((req.IdsToEdit == null) || (req.IdsToEdit.Count == 0))
                {
                    throw new InvalidInputDataException(localizer["Request does not specify any Ids to bulk change"]);
                }
            }
            if ((req.BulkEditFields == null) || (req.BulkEditFields.Count == 0))
            {
                throw new InvalidInputDataException(localizer["Request does not specify any changed fields to apply"]);
            }

            var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.IdsToEdit)
                .ConfigureAwait(false);
            // Unlike UndoChangesToListingsAsync, an empty resolved set is an error here, even when
            // processing all eligible listings.
            if ((listingIds == null) || (listingIds.Count == 0))
            {
                throw new InvalidInputDataException(localizer["No ListingIds specified"]);
            }

            // Uses the same trial rule as SubmitListingsAsync: more than 10 listings is rejected
            // only for trial customers.
            if (listingIds.Count > 10)
            {
                // free subscribers during trial period may not submit more than 10
                if (await IsInTrial(customerId).ConfigureAwait(false))
                {
                    throw new InvalidInputDataException(GetTrialPeriodLimitExceededMessage());
                }
            }

            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            var tasks = new List<Task>();
            // Up to 500 sends run concurrently. Each time 500 are pending they are awaited
            // together and the list is cleared. For example, 1,200 IDs run as blocks of 500 and
            // 500, and the last 200 are awaited after the loop.
            var maxTasksInBlock = 500;
            foreach (var lid in listingIds)
            {
                var mesg = new QueueMessage(customerId, runTimeEnvironment.ToString(), MessageTypeEnum.BulkChangeListing)
                {
                    ActivityLogId = activityLogId,
                    EmployeeCustomerId = employeeCustomerId,
                    ListingId = lid,
                    IsTemplate = req.IsTemplate,
                    ProcessEndedListings = req.ProcessEndedListings,
                    BulkEditFields = req.BulkEditFields
                };

                tasks.Add(db.SaveAndSendMessage(mesg));

                if (tasks.Count >= maxTasksInBlock)
                {
                    // If any send in a block fails, WhenAll rethrows and no later IDs are queued;
                    // messages from earlier blocks stay sent.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    tasks.Clear();
                }
            }
            // Awaits the final partial block; with no leftover tasks this completes immediately.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            // The same confirmation is returned however many listings were queued.
            return localizer["All bulk changes successfully queued and will be applied to all selected items"];
        }
    }
}

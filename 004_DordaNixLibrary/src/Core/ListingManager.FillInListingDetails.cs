/*
 * Copies an eBay ItemType onto a stored Listing. Listing details, selling status and quantities,
 * buyer requirements, item specifics and variations are each copied by a separate static filler
 * that reads one part of the item and writes the matching Listing fields. Pictures are handled by
 * an async step. It first compares the item's resolved picture URLs with the listing's stored
 * pictures and rebuilds them only when something differs, downloading, resizing and uploading
 * through the shared httpClient. Resolving an eBay picture URL may send a probe request, so even
 * the comparison pass uses the network. Several fillers return early and leave the listing's
 * previous values when their source section is null.
 */
using Ebay.Api.Shipping;
#nullable enable

namespace DordaNix.Library.Core;

using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using System.Globalization;
using System.Text;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

public partial class ListingManager
{
    /// <summary>
    /// Rebuilds listing.Pictures from item.PictureDetails.PictureURL, matching by position: the
    /// first eBay URL is compared with the first stored picture, and so on. A stored picture is
    /// reused when its URL and all three derived paths still match, so only new or changed
    /// positions are downloaded, resized and uploaded.
    /// </summary>
    private async Task UpdateListingPicturesFromItem(Listing listing, ItemType item)
    {
        // 1. Build the map of what we already have in the DB
        var mapOfUploadedUrlBySno = new Dictionary<int, Picture>();
        var sno = 1;
        foreach (var pic in listing.Pictures) { mapOfUploadedUrlBySno.Add(sno++, pic); }

        // 2. Detect changes by comparing URLs and stored paths
        bool hasAnyPictureChanged = false;
        if (item.PictureDetails?.PictureURL != null)
        {
            bool fetchOriginalImage = true;
            sno = 0;
            foreach (var pictureURLTmp in item.PictureDetails.PictureURL)
            {
                // Resolves the URL the same way the rebuild loop does, so an UploadedPath written
                // by an earlier rebuild compares equal when nothing changed on eBay.
                var (fileExtension, pictureURL) = await GetOriginalImageAndExtensionForBayImageAsync(pictureURLTmp, fetchOriginalImage).ConfigureAwait(false);
                // A position with no stored picture means eBay now has more pictures than the
                // listing, which counts as a change.
                if (mapOfUploadedUrlBySno.TryGetValue(++sno, out var picture))
                {
                    // Check if URL changed or if we are missing a local path
                    if (picture.UploadedPath != pictureURL || 
                        string.IsNullOrWhiteSpace(picture.UploadedPathLocal) || 
                        string.IsNullOrWhiteSpace(picture.MediumPath) || 
                        string.IsNullOrWhiteSpace(picture.ThumbnailPath))
                    {
                        hasAnyPictureChanged = true;
                        break;
                    }
                }
                else
                {
                    hasAnyPictureChanged = true;
                    break;
                }
            }
            // Catches eBay having fewer pictures than are stored. With three stored pictures and
            // two matching eBay URLs, sno ends at 2, 2 < 3, so the listing is rebuilt.
            if (sno < mapOfUploadedUrlBySno.Count) { hasAnyPictureChanged = true; }
        }
        else if (listing.Pictures.Count > 0)
        {
            // eBay removed pictures
            hasAnyPictureChanged = true;
        }

        // 3. ONLY if something changed, do the heavy download/resize work
        if (hasAnyPictureChanged)
        {
            // Clearing does not lose the old pictures for reuse, because the map still holds
            // references to the old Picture objects.
            listing.Pictures.Clear();
            // When eBay sent no picture list, the cleared collection stays empty.
            if (item.PictureDetails?.PictureURL != null)
            {
                bool fetchOriginalImage = true;
                sno = 0;
                foreach (var pictureURLTmp in item.PictureDetails.PictureURL)
                {
                    sno++;
                    // These stay null unless they are set before an exception, and whatever they
                    // hold is stored for this position.
                    string? pictureURL = null, pictureURLLocal = null, thumbnailUrl = null, mediumUrl = null;

                    try 
                    {
                        var (fileExtension, uploadedUrl) = await GetOriginalImageAndExtensionForBayImageAsync(pictureURLTmp, fetchOriginalImage).ConfigureAwait(false);
                        pictureURL = uploadedUrl;

                        // Check if we can reuse existing local paths from DB
                        if (mapOfUploadedUrlBySno.TryGetValue(sno, out var existing) && 
                            (string.IsNullOrWhiteSpace(existing.UploadedPath) || existing.UploadedPath == pictureURL) &&
                            !string.IsNullOrWhiteSpace(existing.UploadedPathLocal) &&
                            !string.IsNullOrWhiteSpace(existing.MediumPath) &&
                            !string.IsNullOrWhiteSpace(existing.ThumbnailPath))
                        {
                            // Reached when the stored URL is blank or already equal and all stored
                            // paths are present; a blank stored URL is filled in and its old local,
                            // medium and thumbnail paths are kept.
                            existing.UploadedPath = pictureURL; // Update URL only
                            pictureURLLocal = existing.UploadedPathLocal;
                            mediumUrl = existing.MediumPath;
                            thumbnailUrl = existing.ThumbnailPath;
                        }
                        else 
                        {
                            // SLOW PATH: Download and process (Only happens for NEW or CHANGED pictures)
                            if (pictureURLTmp.ToLowerInvariant().Contains("ebay")) {
                                // Only URLs whose unresolved form contains "ebay", in any case,
                                // are copied into blob storage. For other URLs the source URL
                                // itself serves as the local original.
                                var stream = await httpClient.GetStreamAsync(pictureURL).ConfigureAwait(false);
                                // Blob names combine the listing title, a size suffix and the
                                // extension. For example, title "Lamp" gives "Lamp_original.jpg",
                                // "Lamp_250x250.jpg" and "Lamp_50x50.jpg".
                                pictureURLLocal = await UtilsType.SavePictureInBlobStorage(listing.CustomerId, storageConnectionStringForImagesFolder, stream, listing.Title + "_original" + fileExtension).ConfigureAwait(false);
                            } else { pictureURLLocal = pictureURL; }

                            // Resizing logic...
                            var stream250 = await httpClient.GetStreamAsync(pictureURL).ConfigureAwait(false);
                            // The 250 version is resized from a fresh download of the resolved
                            // URL.
                            var ms250 = new MemoryStream();
                            await UtilsType.ResizeImage(stream250, ms250, fileExtension, 250).ConfigureAwait(false);
                            // Writing into a MemoryStream leaves its position after the written
                            // data, so the buffer is rewound for the upload to read the resized
                            // bytes from the start.
                            ms250.Seek(0, SeekOrigin.Begin);
                            mediumUrl = await UtilsType.SavePictureInBlobStorage(listing.CustomerId, storageConnectionStringForImagesFolder, ms250, listing.Title + "_250x250" + fileExtension).ConfigureAwait(false);

                            // The 50 thumbnail is made by downloading the just-uploaded medium
                            // copy from mediumUrl, so it depends on that upload returning a URL
                            // that can be fetched.
                            var stream50 = await httpClient.GetStreamAsync(mediumUrl).ConfigureAwait(false);
                            var ms50 = new MemoryStream();
                            await UtilsType.ResizeImage(stream50, ms50, fileExtension, 50).ConfigureAwait(false);
                            ms50.Seek(0, SeekOrigin.Begin);
                            thumbnailUrl = await UtilsType.SavePictureInBlobStorage(listing.CustomerId, storageConnectionStringForImagesFolder, ms50, listing.Title + "_50x50" + fileExtension).ConfigureAwait(false);
                        }
                    } catch (Exception) { }

                    // A Picture is added for every eBay URL even when processing threw. A position
                    // left with missing paths fails the next run's check and is processed again.
                    listing.Pictures.Add(new Picture { Sno = sno, UploadedPath = pictureURL, UploadedPathLocal = pictureURLLocal, ThumbnailPath = thumbnailUrl, MediumPath = mediumUrl });
                }
            }
        }
    }

    /// <summary>
    /// Returns the file extension taken from the URL. For eBay URLs when fetchOriginalImage is
    /// true, it can also return a variant URL whose last path segment is replaced by "$_57" plus
    /// that extension; the variant is used only if IsValidImage accepts it. Otherwise the input URL
    /// comes back unchanged.
    /// </summary>
    public static async Task<(string fileExtension, string imageUrl)> GetOriginalImageAndExtensionForBayImageAsync(string imageUrl, bool fetchOriginalImage)
    {
        // Lowercasing first makes the "ebay" test case-insensitive.
        bool isEbayImage = imageUrl.ToLowerInvariant().Contains("ebay", StringComparison.CurrentCulture);
        // Used when the URL contains no dot at all.
        string fileExtension = ".jpg";
        var idx = imageUrl.LastIndexOf('.');
        if (idx >= 0)
        {
            fileExtension = imageUrl[idx..];
            var idx2 = fileExtension.LastIndexOf('?');
            if (idx2 >= 0) { fileExtension = fileExtension.Substring(0, idx2); }
            if (fetchOriginalImage && isEbayImage)
            {
                var imageUrlTmp0 = imageUrl.Substring(0, idx);
                var idx0 = imageUrlTmp0.LastIndexOf('/');
                if (idx0 >= 0)
                {
                    var imageUrlTmp = imageUrlTmp0.Substring(0, idx0) + "/$_57" + fileExtension;
                    if (await IsValidImage(imageUrlTmp).ConfigureAwait(false)) { imageUrl = imageUrlTmp; }
                }
            }
        }
        return (fileExtension, imageUrl);
    }

    /// <summary>
    /// Downloads the image and reads its header with ImageSharp's Image.Identify. Returns false for
    /// an image exactly 80 by 80, or when the download or identification throws, which is logged;
    /// returns true otherwise.
    /// </summary>
    private static async Task<bool> IsValidImage(string imageUrl)
    {
        var isValid = true;
        try
        {
            // The using disposes the response stream once the header has been read.
            using var stream = await httpClient.GetStreamAsync(imageUrl).ConfigureAwait(false);
            var imageInfo = Image.Identify(stream);
            if (imageInfo.Width == imageInfo.Height && imageInfo.Width == 80) { isValid = false; }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Exception downloading imageUrl: " + imageUrl + ", ex: " + ex.Message);
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Builds a candidate listing UUID and looks it up for the customer through
    /// db.GetListingByIdAsync.
    /// </summary>
    private static async Task<string> GetUnusedUUIDAsync(IDbManager db, string customerId)
    {
        var needToCheck = true;
        string uuid = null!;
        while (needToCheck)
        {
            // A GUID without hyphens: 32 hexadecimal characters.
            uuid = Guid.NewGuid().ToString().Replace("-", "");
            var res = await db.GetListingByIdAsync(customerId, 0, false, null, null, uuid, true).ConfigureAwait(false);
            if (res == null)
            {
                break;
            }

            needToCheck = false;
        }

        return uuid;
    }

    /// <summary>
    /// Copies ListingDetails and ShippingPackageDetails onto the listing. For value-type fields the
    /// eBay types carry a matching *Specified flag, and the flag, not the value, decides whether
    /// eBay sent the field. When the flag is unset, the listing gets false or null.
    /// </summary>
    private static void FillInListingDetails(Listing dataObj, ItemType item)
    {
        if (item.ListingDetails == null)
        {
            // With no ListingDetails the method returns before the shipping block too, so the
            // shipping package fields keep their previous values.
            return;
        }

        if (item.ListingDetails.AdultSpecified)
        {
            dataObj.Adult = item.ListingDetails.Adult;
        }
        else
        {
            dataObj.Adult = false;
        }

        if (item.ListingDetails.BestOfferAutoAcceptPrice != null)
        {
            #pragma warning disable CS8629 // Nullable value type may be null.
            // Reference-type amounts are checked for null instead of a flag, and the amount's
            // Value is cast to decimal.
            dataObj.BestOfferAutoAcceptPrice = (decimal)item.ListingDetails.BestOfferAutoAcceptPrice.Value;
            #pragma warning restore CS8629 // Nullable value type may be null.
        }
        else
        {
            dataObj.BestOfferAutoAcceptPrice = null;
        }

        if (item.ListingDetails.EndTimeSpecified)
        {
            dataObj.EndTime = item.ListingDetails.EndTime;
        }
        else
        {
            dataObj.EndTime = null;
        }

        if (item.ListingDetails.HasPublicMessagesSpecified)
        {
            dataObj.HasPublicMessages = item.ListingDetails.HasPublicMessages;
        }
        else
        {
            dataObj.HasPublicMessages = false;
        }

        if (item.ListingDetails.HasReservePriceSpecified)
        {
            dataObj.HasReservePrice = item.ListingDetails.HasReservePrice;
        }
        else
        {
            dataObj.HasReservePrice = false;
        }

        if (item.ListingDetails.HasUnansweredQuestionsSpecified)
        {
            dataObj.HasUnansweredQuestions = item.ListingDetails.HasUnansweredQuestions;
        }
        else
        {
            dataObj.HasUnansweredQuestions = false;
        }

        // Unlike the fields around it, LotSize is not reset when unspecified, so a previous value
        // survives.
        if (item.LotSizeSpecified)
        {
            dataObj.LotSize = item.LotSize;
        }

        if (item.ListingDetails.MinimumBestOfferPrice != null)
        {
            #pragma warning disable CS8629 // Nullable value type may be null.
            dataObj.MinimumBestOfferPrice = (decimal)item.ListingDetails.MinimumBestOfferPrice.Value;
            #pragma warning restore CS8629 // Nullable value type may be null.
        }
        else
        {
            dataObj.MinimumBestOfferPrice = null;
        }

        if (!string.IsNullOrWhiteSpace(item.ListingDetails.RelistedItemID))
        {
            dataObj.RelistedItemId = item.ListingDetails.RelistedItemID;
        }
        else
        {
            dataObj.RelistedItemId = null;
        }

        if (item.ListingDetails.StartTimeSpecified)
        {
            dataObj.StartTime = item.ListingDetails.StartTime;
        }
        else
        {
            dataObj.StartTime = null;
        }

        if (item.ListingDetails.ViewItemURL != null)
        {
            dataObj.ViewItemURL = item.ListingDetails.ViewItemURL;
        }
        else
        {
            dataObj.ViewItemURL = null;
        }

        // Copied as it is, null included.
        dataObj.SecondChanceOriginalItemId = item.ListingDetails.SecondChanceOriginalItemID;

        if (item.ShippingPackageDetails != null)
        {
            // When the details exist but a flag is unset, the previous listing value is kept. Only
            // a missing ShippingPackageDetails clears both fields.
            if (item.ShippingPackageDetails.ShippingPackageSpecified)
            {
                dataObj.ShippingPackage = item.ShippingPackageDetails.ShippingPackage.ToString();
            }

            if (item.ShippingPackageDetails.ShippingIrregularSpecified)
            {
                dataObj.ShippingIrregular = item.ShippingPackageDetails.ShippingIrregular;
            }
        }
        else
        {
            dataObj.ShippingPackage = null;
            dataObj.ShippingIrregular = null;
        }
    }

    /// <summary>
    /// Copies SellingStatus prices, counts and state onto the listing and derives the available
    /// quantity. Returns without changes when SellingStatus is null, which also leaves Quantity
    /// untouched even though Quantity comes from the item itself.
    /// </summary>
    private static void FillInListingStatus(Listing dataObj, ItemType item)
    {
        if (item.SellingStatus == null)
        {
            return;
        }

        if (item.SellingStatus.AdminEndedSpecified)
        {
            dataObj.AdminEnded = item.SellingStatus.AdminEnded;
        }
        else
        {
            dataObj.AdminEnded = false;
        }

        if (item.SellingStatus.BidCountSpecified)
        {
            dataObj.BidCount = item.SellingStatus.BidCount;
        }
        else
        {
            dataObj.BidCount = null;
        }

        if (item.SellingStatus.CurrentPrice != null)
        {
            #pragma warning disable CS8629 // Nullable value type may be null.
            dataObj.CurrentPrice = (decimal)item.SellingStatus.CurrentPrice.Value;
            #pragma warning restore CS8629 // Nullable value type may be null.
        }
        else
        {
            dataObj.CurrentPrice = null;
        }

        if (item.SellingStatus.LeadCountSpecified)
        {
            dataObj.LeadCount = item.SellingStatus.LeadCount;
        }
        else
        {
            dataObj.LeadCount = null;
        }

        // The enum is written as its name text whether or not eBay set it.
        dataObj.ListingStatus = item.SellingStatus.ListingStatus.ToString();

        if (item.SellingStatus.MinimumToBid != null)
        {
            #pragma warning disable CS8629 // Nullable value type may be null.
            dataObj.MinimumToBid = (decimal)item.SellingStatus.MinimumToBid.Value;
            #pragma warning restore CS8629 // Nullable value type may be null.
        }
        else
        {
            dataObj.MinimumToBid = null;
        }

        if (item.SellingStatus.ReserveMetSpecified)
        {
            dataObj.ReserveMet = item.SellingStatus.ReserveMet;
        }
        else
        {
            dataObj.ReserveMet = false;
        }

        // Quantity is read from the item, not from SellingStatus. Unspecified counts become 0, so
        // the subtraction below always has numbers.
        if (item.QuantitySpecified)
        {
            dataObj.Quantity = item.Quantity;
        }
        else
        {
            dataObj.Quantity = 0;
        }

        if (item.SellingStatus.QuantitySoldSpecified)
        {
            dataObj.QuantitySold = item.SellingStatus.QuantitySold;
        }
        else
        {
            dataObj.QuantitySold = 0;
        }

        // For example, Quantity 10 and QuantitySold 4 give 6.
        dataObj.QuantityAvailable = dataObj.Quantity - dataObj.QuantitySold;

        if (item.SellingStatus.PromotionalSaleDetails != null)
        {
            #pragma warning disable CS8629 // Nullable value type may be null.
            // The presence of PromotionalSaleDetails alone decides; its OriginalPrice amount is
            // cast to decimal.
            dataObj.OriginalPrice = (decimal)item.SellingStatus.PromotionalSaleDetails.OriginalPrice.Value;
            #pragma warning restore CS8629 // Nullable value type may be null.
        }
        else
        {
            dataObj.OriginalPrice = null;
        }
    }

    /// <summary>
    /// Builds one ListingBRD from item.BuyerRequirementDetails and replaces
    /// listing.BuyerRequirements with a single-element list. When eBay sent no buyer requirements,
    /// the existing list is left as it is.
    /// </summary>
    public static void FillInBuyerRequirementDetails(Listing listing, ItemType item)
    {
        if (item.BuyerRequirementDetails == null)
        {
            return;
        }

        var listingBRD = new ListingBRD();
        // Inside a present block, each subfield is set only when its own flag is set and otherwise
        // stays at the new object's default.
        if (item.BuyerRequirementDetails.MaximumItemRequirements != null)
        {
            if (item.BuyerRequirementDetails.MaximumItemRequirements.MaximumItemCountSpecified)
            {
                listingBRD.MaximumItemRequirements_ItemCount = item.BuyerRequirementDetails.MaximumItemRequirements.MaximumItemCount;
            }
            if (item.BuyerRequirementDetails.MaximumItemRequirements.MinimumFeedbackScoreSpecified)
            {
                listingBRD.MaximumItemRequirements_MinFeedbackScore = item.BuyerRequirementDetails.MaximumItemRequirements.MinimumFeedbackScore;
            }
        }
        else
        {
            listingBRD.MaximumItemRequirements_ItemCount = null;
            listingBRD.MaximumItemRequirements_MinFeedbackScore = null;
        }

        if (item.BuyerRequirementDetails.MaximumUnpaidItemStrikesInfo != null)
        {
            if (item.BuyerRequirementDetails.MaximumUnpaidItemStrikesInfo.CountSpecified)
            {
                listingBRD.MaximumUnpaidItemStrikes_Count = item.BuyerRequirementDetails.MaximumUnpaidItemStrikesInfo.Count;
            }
            if (item.BuyerRequirementDetails.MaximumUnpaidItemStrikesInfo.PeriodSpecified)
            {
                // Period is stored as its enum name.
                listingBRD.MaximumUnpaidItemStrikes_Period = item.BuyerRequirementDetails.MaximumUnpaidItemStrikesInfo.Period.ToString();
            }
        }
        else
        {
            listingBRD.MaximumUnpaidItemStrikes_Count = null;
            listingBRD.MaximumUnpaidItemStrikes_Period = null;
        }

        if (item.BuyerRequirementDetails.ShipToRegistrationCountrySpecified)
        {
            listingBRD.ShipToRegistrationCountry = item.BuyerRequirementDetails.ShipToRegistrationCountry;
        }
        else
        {
            listingBRD.ShipToRegistrationCountry = null;
        }

        if (item.BuyerRequirementDetails.ZeroFeedbackScoreSpecified)
        {
            listingBRD.ZeroFeedbackScore = item.BuyerRequirementDetails.ZeroFeedbackScore;
        }
        else
        {
            listingBRD.ZeroFeedbackScore = null;
        }

        listing.BuyerRequirements = new List<ListingBRD> { listingBRD };
    }

    /// <summary>
    /// Flattens item specifics into one ListingItemSpecific per name and value, so "Color" with
    /// values Red and Blue becomes two rows. Entries from Variations.VariationSpecificsSet are
    /// added after them with IsUsedByVariations set, so a name can appear once from each source.
    /// The listing's list is always replaced, with an empty one when neither source exists.
    /// </summary>
    private static void FillInItemSpecifics(Listing listing, ItemType item)
    {
        var list = new List<ListingItemSpecific>();
        ListingItemSpecific? listingTmp;
        if (item.ItemSpecifics != null)
        {
            foreach (var nameValueListType in item.ItemSpecifics)
            {
                foreach (var value in nameValueListType.Value)
                {
                    listingTmp = new ListingItemSpecific { Name = nameValueListType.Name, Value = value };
                    // Source stays unset when eBay did not specify it.
                    if (nameValueListType.SourceSpecified)
                    {
                        listingTmp.Source = nameValueListType.Source.ToString();
                    }

                    list.Add(listingTmp);
                }
            }
        }
        if (item.Variations != null)
        {
            if (item.Variations.VariationSpecificsSet != null)
            {
                foreach (var nameValueListType in item.Variations.VariationSpecificsSet)
                {
                    foreach (var value in nameValueListType.Value)
                    {
                        listingTmp = new ListingItemSpecific { Name = nameValueListType.Name, Value = value };
                        if (nameValueListType.SourceSpecified)
                        {
                            listingTmp.Source = nameValueListType.Source.ToString();
                        }

                        listingTmp.IsUsedByVariations = true;
                        list.Add(listingTmp);
                    }
                }
            }
        }

        listing.ItemSpecifics = list;
    }

    /// <summary>
    /// Replaces the listing's variations and the per-name value sets from item.Variations. Both
    /// lists are reset first, so a null item.Variations leaves them empty.
    /// </summary>
    private static void FillInVariations(Listing listing, ItemType item)
    {
        listing.Variations = new List<ListingVariation>();
        listing.ValuesSelectedForEachVariationName = new List<NameAndValues>();

        // The reset above happens before this check, so a null item still clears the listing's
        // lists before throwing.
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        if (item.Variations == null)
        {
            return;
        }

        var awsItemVariationList = new List<ListingVariation>();

        foreach (var v in item.Variations.Variation)
        {
            var dataObjVariation = new ListingVariation();
            // Each id comes from the current UTC tick count, taken separately for each variation.
            dataObjVariation.VariationId = DateTime.UtcNow.Ticks;
            dataObjVariation.SKU = v.SKU;
            // StartPrice's Value is read without a null check.
            dataObjVariation.StartPrice = (decimal)v.StartPrice.Value;

            // quantitySold is kept in a local for the subtraction below.
            var quantity = v.Quantity;
            var quantitySold = -1;
            if (v.QuantitySpecified)
            {
                dataObjVariation.Quantity = quantity;
            }

            if (v.SellingStatus != null)
            {
                if (v.SellingStatus.QuantitySoldSpecified)
                {
                    quantitySold = v.SellingStatus.QuantitySold;
                    dataObjVariation.QuantitySold = v.SellingStatus.QuantitySold;
                    // The stored Quantity becomes what remains: an eBay quantity of 10 with 3 sold
                    // is stored as 7. Without a sold count it stays eBay's total.
                    dataObjVariation.Quantity = (quantity - quantitySold);
                }
            }

            if (v.UnitsAvailableSpecified)
            {
                dataObjVariation.UnitsAvailable = v.UnitsAvailable;
            }

            if (v.VariationProductListingDetails != null)
            {
                dataObjVariation.EAN = v.VariationProductListingDetails.EAN;
                dataObjVariation.ISBN = v.VariationProductListingDetails.ISBN;
                dataObjVariation.UPC = v.VariationProductListingDetails.UPC;
            }

            // Encodes the variation's own specifics as "Name=Value" pairs joined by "||", keeping
            // only the first value per name. Color [Red] and Size [M, L] give "Color=Red||Size=M",
            // and a name with no values yields "Name=".
            StringBuilder variationSpecifics = new StringBuilder();
            foreach (var vp in v.VariationSpecifics)
            {
                if (variationSpecifics.Length > 0)
                {
                    variationSpecifics.Append("||");
                }

                variationSpecifics.Append(vp.Name);
                variationSpecifics.Append('=');
                foreach (var vpValue in vp.Value)
                {
                    variationSpecifics.Append(vpValue);
                    break;
                }
            }

            dataObjVariation.VariationSpecifics = variationSpecifics.ToString();

            // Sets QuantitySold again from the same source, giving the same value as above.
            if (v.SellingStatus != null)
            {
                if (v.SellingStatus.QuantitySoldSpecified)
                {
                    dataObjVariation.QuantitySold = v.SellingStatus.QuantitySold;
                }
            }

            // The object is already in the list, so the discount fields set below still reach the
            // stored variation.
            awsItemVariationList.Add(dataObjVariation);

            // Discount amounts are converted with Convert.ToDecimal from the amount's Value.
            // Exposure and pricing treatment are kept as text only when their flags are set.
            if (v.DiscountPriceInfo != null)
            {
                if (v.DiscountPriceInfo.MadeForOutletComparisonPrice != null)
                {
                    dataObjVariation.MadeForOutletComparisonPrice = Convert.ToDecimal(v.DiscountPriceInfo.MadeForOutletComparisonPrice.Value);
                }

                if (v.DiscountPriceInfo.MinimumAdvertisedPrice != null)
                {
                    dataObjVariation.MinimumAdvertisedPrice = Convert.ToDecimal(v.DiscountPriceInfo.MinimumAdvertisedPrice.Value);
                }

                if (v.DiscountPriceInfo.MinimumAdvertisedPriceExposureSpecified)
                {
                    dataObjVariation.MinimumAdvertisedPriceExposure = Convert.ToString(v.DiscountPriceInfo.MinimumAdvertisedPriceExposure, CultureInfo.InvariantCulture);
                }

                if (v.DiscountPriceInfo.OriginalRetailPrice != null)
                {
                    dataObjVariation.OriginalRetailPrice = Convert.ToDecimal(v.DiscountPriceInfo.OriginalRetailPrice.Value);
                }

                if (v.DiscountPriceInfo.PricingTreatmentSpecified)
                {
                    dataObjVariation.PricingTreatment = v.DiscountPriceInfo.PricingTreatment.ToString();
                }

                // These two are copied directly, without a flag check.
                dataObjVariation.SoldOffeBay = v.DiscountPriceInfo.SoldOffeBay;
                dataObjVariation.SoldOneBay = v.DiscountPriceInfo.SoldOneBay;

                // MPN is taken only from the first name-value entry, and only when
                // DiscountPriceInfo is present; it uses the first value of that entry.
                if ( v.VariationProductListingDetails != null &&
                    v.VariationProductListingDetails.NameValueList != null &&
                    v.VariationProductListingDetails.NameValueList[0].Name == "MPN")
                {
                    dataObjVariation.MPN = v.VariationProductListingDetails.NameValueList[0].Value[0];
                }
            }
        }

        listing.Variations = awsItemVariationList;

        // Copies each name's full value list for the variation set, so Size [S, M, L] keeps all
        // three values, unlike the single value kept per variation above.
        foreach (var n in item.Variations.VariationSpecificsSet)
        {
            var dataObj = new NameAndValues
            {
                Name = n.Name,
                Values = new List<string>(n.Value)
            };
            listing.ValuesSelectedForEachVariationName.Add(dataObj);
        }

    }
}

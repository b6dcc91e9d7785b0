/*
 * Copies an eBay ItemType, as returned by the trading API, into the local Listing model so the
 * stored row mirrors the live item. FillListingFromItemAsync is the entry point: it first calls
 * FillInProductDetailsAsync for title, description, product identifiers, package size and
 * pictures. It then maps dozens of scalar fields one by one, resolves a UUID and a storage
 * location through the db field, and finally hands the listing to a chain of FillIn helpers for
 * details, status, buyer requirements, specifics, variations and shipping overrides. Most fields
 * follow one rule: if the item carries the value it is copied, otherwise the listing field is
 * reset to null or false so data from an earlier refresh does not linger, though several fields
 * keep their earlier value when absent. RemoveDordaNixLogo strips an injected logo block from the
 * description HTML before it is stored.
 */
using System.Linq.Expressions;
using System.Text;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;

namespace DordaNix.Library.Core
{
    public partial class ListingManager
    {
        /// <summary>
        /// Mutates the listing passed in and returns that same instance. customerId scopes both the
        /// UUID fallback and the storage-location lookup, and both of those awaited steps go
        /// through the db field, so it must be usable before this runs.
        /// </summary>
        private async Task<Listing> FillListingFromItemAsync(Listing listing, string customerId, ItemType item,
            DateTime? timeRequestProcessed)
        {
            // A caller-supplied time becomes the refresh stamp; with none given, the current UTC
            // clock is used instead.
            if (timeRequestProcessed != null)
                listing.DateLastRefreshed = timeRequestProcessed;
            else
                listing.DateLastRefreshed = DateTime.UtcNow;

            // Runs first because it sets Description, which HasDordaNixLogo reads, and it also
            // updates pictures. The later steps overwrite only their own fields, so this call does
            // not depend on them.
            await FillInProductDetailsAsync(listing, item).ConfigureAwait(false);
           
            listing.eBayItemId = item.ItemID;
            // An item whose UUID is null, empty or whitespace gets one from GetUnusedUUIDAsync for
            // this customer instead of storing the blank value.
            listing.UUID = !string.IsNullOrWhiteSpace(item.UUID)
                ? item.UUID
                : await GetUnusedUUIDAsync(db, customerId).ConfigureAwait(false);
            // A null Seller leaves eBayUserId as it was rather than clearing it.
            if (item.Seller != null)
                listing.eBayUserId = item.Seller.UserID;

            // The eBay classes pair many value-type fields with a ...Specified flag that says
            // whether the value was present; here and below an unspecified flag maps to false or
            // null instead of copying the type's default value.
            if (item.AutoPaySpecified)
                listing.AutoPay = item.AutoPay;
            else
                listing.AutoPay = false;

            // With BestOfferDetails present, BestOfferAmount, BestOfferCount and BestOfferStatus
            // are written only when their own value is there, so an absent one keeps what the
            // listing held before; only a null BestOfferDetails clears all four.
            if (item.BestOfferDetails != null)
            {
                if (item.BestOfferDetails.BestOffer != null)
                    listing.BestOfferAmount = (decimal)item.BestOfferDetails.BestOffer.Value;

                if (item.BestOfferDetails.BestOfferCountSpecified)
                    listing.BestOfferCount = item.BestOfferDetails.BestOfferCount;

                listing.BestOfferEnabled = item.BestOfferDetails.BestOfferEnabled;
                if (item.BestOfferDetails.BestOfferStatusSpecified)
                    listing.BestOfferStatus = item.BestOfferDetails.BestOfferStatus.ToString();
            }
            else
            {
                listing.BestOfferAmount = null;
                listing.BestOfferCount = null;
                listing.BestOfferEnabled = false;
                listing.BestOfferStatus = null;
            }

            // MaxBid needs both the bidding block and its MaxBid amount; if either is missing the
            // field is cleared.
            if (item.BiddingDetails != null && item.BiddingDetails.MaxBid != null)
                listing.MaxBid = (decimal)item.BiddingDetails.MaxBid.Value;
            else
                listing.MaxBid = null;

            if (item.BuyerResponsibleForShippingSpecified)
                listing.BuyerResponsibleForShipping = item.BuyerResponsibleForShipping;
            else
                listing.BuyerResponsibleForShipping = false;

            if (item.BuyItNowPrice != null)
                listing.BuyItNowPrice = (decimal)item.BuyItNowPrice.Value;
            else
                listing.BuyItNowPrice = null;

            listing.CategoryMappingAllowed = item.CategoryMappingAllowed;

            if (item.ConditionDisplayName != null)
                listing.ConditionDisplayName = item.ConditionDisplayName;
            else
                listing.ConditionDisplayName = null;

            // The numeric condition id is stored as its string form, e.g. 1000 becomes "1000".
            if (item.ConditionIDSpecified)
                listing.ConditionId = item.ConditionID.ToString();
            else
                listing.ConditionId = null;
            // A null or empty descriptor array leaves the earlier descriptors in place instead of
            // clearing them.
            if (item.ConditionDescriptors != null && item.ConditionDescriptors.Length > 0)
                listing.ConditionDescriptors = item.ConditionDescriptors;

            listing.ApplicationData = item.ApplicationData;

            // Enum-typed values such as country, currency and site are stored as their member
            // names via ToString, not as numbers.
            if (item.CountrySpecified)
                listing.Country = item.Country.ToString();
            else
                listing.Country = null;

            if (item.CurrencySpecified)
                listing.Currency = item.Currency.ToString();
            else
                listing.Currency = null;

            if (item.DisableBuyerRequirementsSpecified)
                listing.DisableBuyerRequirements = item.DisableBuyerRequirements;
            else
                listing.DisableBuyerRequirements = false;

            if (item.GetItFastSpecified)
                listing.GetItFast = item.GetItFast;
            else
                listing.GetItFast = false;

            if (item.HitCountSpecified)
                listing.HitCount = item.HitCount;
            else
                listing.HitCount = null;

            // Policy id and text are taken together only when the id is flagged as present; a
            // policy text without a specified id is treated as no violation.
            if (item.ItemPolicyViolation is { PolicyIDSpecified: true })
            {
                listing.ItemPolicyViolation_PolicyId = item.ItemPolicyViolation.PolicyID;
                listing.ItemPolicyViolation_PolicyText = item.ItemPolicyViolation.PolicyText;
            }
            else
            {
                listing.ItemPolicyViolation_PolicyId = null;
                listing.ItemPolicyViolation_PolicyText = null;
            }

            if (item.DispatchTimeMaxSpecified)
                listing.DispatchTimeMax = item.DispatchTimeMax;
            else
                listing.DispatchTimeMax = null;

            if (item.ListingTypeSpecified)
            {
                if (item.ListingType == ListingTypeCodeType.Chinese) //listing type chinese doesn't exist anymore so change it to auction
                    listing.ListingType = ListingTypeCodeType.Auction.ToString();
                else
                    listing.ListingType = item.ListingType.ToString();
            }
            else
                listing.ListingType = null;

            if (item.ListingDuration != null)
                listing.ListingDuration = item.ListingDuration;
            else
                listing.ListingDuration = null;

            // Each enhancement name is appended followed by a comma, e.g. two enhancements A and B
            // give "A,B,"; an empty array gives an empty string rather than null.
            if (item.ListingEnhancement != null)
            {
                var commaSeparatedString = new StringBuilder();
                foreach (var enhancement in item.ListingEnhancement)
                {
                    commaSeparatedString.Append(enhancement);
                    commaSeparatedString.Append(',');
                }

                listing.ListingEnhancement = commaSeparatedString.ToString();
            }
            else
                listing.ListingEnhancement = null;

            listing.Location = item.Location;

            // Starts from an empty string and adds a comma only before the second and later
            // values, e.g. three methods give "A,B,C"; an empty array leaves an empty string
            // rather than null.
            if (item.PaymentMethods != null)
            {
                listing.PaymentMethods = string.Empty;
                foreach (var value in item.PaymentMethods)
                {
                    if (listing.PaymentMethods != null && listing.PaymentMethods.Length > 0)
                        listing.PaymentMethods += ",";
                    listing.PaymentMethods += value.ToString();
                }
            }
            else
                listing.PaymentMethods = null;

            // When the details block exists but does not flag them, gallery status and picture
            // source keep their earlier values; the gallery error info is overwritten every time,
            // possibly with null.
            if (item.PictureDetails != null)
            {
                listing.PictureDetails_GalleryErrorInfo = item.PictureDetails.GalleryErrorInfo;
                if (item.PictureDetails.GalleryStatusSpecified)
                    listing.PictureDetails_GalleryStatus = item.PictureDetails.GalleryStatus.ToString();

                if (item.PictureDetails.PictureSourceSpecified)
                    listing.PictureSource = item.PictureDetails.PictureSource.ToString();
            }
            else
            {
                listing.PictureDetails_GalleryErrorInfo = null;
                listing.PictureDetails_GalleryStatus = null;
                listing.PictureSource = null;
            }

            listing.PostalCode = item.PostalCode;

            if (item.PrimaryCategory != null)
            {
                listing.PrimaryCategoryId = item.PrimaryCategory.CategoryID;
            }
            else
            {
                listing.PrimaryCategoryId = null;
            }

            if (item.ReservePrice != null)
                listing.ReservePrice = (decimal)item.ReservePrice.Value;
            else
                listing.ReservePrice = null;

            // there's lots of stuff in the secondary categories doc and it looks like lots of categories are missing from the PrimaryCategory
            // so hopefully this will be enoug to uniquely identify the category
            if (item.SecondaryCategory != null)
                listing.SecondaryCategory_CategoryId = item.SecondaryCategory.CategoryID;
            else
                listing.SecondaryCategory_CategoryId = null;

            if (item.ScheduleTimeSpecified)
                listing.ScheduleTime = item.ScheduleTime;
            else
                listing.ScheduleTime = null;

            // Locations are joined with commas, e.g. ["US","CA"] gives "US,CA"; an empty array
            // gives an empty string.
            if (item.ShipToLocations != null)
                listing.ShipToLocations = string.Join(',', item.ShipToLocations);
            else
                listing.ShipToLocations = null;

            if (item.SiteSpecified)
                listing.Site = item.Site.ToString();
            else
                listing.Site = null;

            if (item.StartPrice != null)
                listing.StartPrice = (decimal)item.StartPrice.Value;
            else
                listing.StartPrice = null;

            if (item.Storefront != null)
            {
                listing.Storefront_StoreCategory2Id = item.Storefront.StoreCategory2ID;
                listing.Storefront_StoreCategoryId = item.Storefront.StoreCategoryID;
                listing.Storefront_StoreURL = item.Storefront.StoreURL;
            }
            else
            {
                listing.Storefront_StoreCategory2Id = null;
                listing.Storefront_StoreCategoryId = null;
                listing.Storefront_StoreURL = null;
            }

            if (item.TotalQuestionCountSpecified)
                listing.TotalQuestionCount = item.TotalQuestionCount;
            else
                listing.TotalQuestionCount = null;

            if (item.WatchCountSpecified)
                listing.WatchCount = item.WatchCount;
            else
                listing.WatchCount = null;

            // Each profile id is written only when its profile exists and flags the id, so a
            // missing one keeps its earlier value; only a null SellerProfiles clears all three.
            if (item.SellerProfiles != null)
            {
                if (item.SellerProfiles.SellerPaymentProfile is { PaymentProfileIDSpecified: true })
                    listing.PaymentProfileId = item.SellerProfiles.SellerPaymentProfile.PaymentProfileID.ToString();

                if (item.SellerProfiles.SellerReturnProfile is { ReturnProfileIDSpecified: true })
                    listing.ReturnProfileId = item.SellerProfiles.SellerReturnProfile.ReturnProfileID.ToString();

                if (item.SellerProfiles.SellerShippingProfile is { ShippingProfileIDSpecified: true })
                    listing.ShippingProfileId = item.SellerProfiles.SellerShippingProfile.ShippingProfileID.ToString();
            }
            else
            {
                listing.PaymentProfileId = null;
                listing.ReturnProfileId = null;
                listing.ShippingProfileId = null;
            }

            // The gate is whether the charity flag is specified, not its value; inside it,
            // DonationPercent keeps its earlier value when the percent is unspecified.
            if (item.Charity is { CharityListingSpecified: true })
            {
                listing.CharityId = item.Charity.CharityID;
                if (item.Charity.DonationPercentSpecified)
                    listing.DonationPercent = Convert.ToDecimal(item.Charity.DonationPercent);
            }
            else
            {
                listing.CharityId = null;
                listing.DonationPercent = null;
            }

            // The lookup runs only for a non-blank Country, which was set above from item.Country,
            // and uses the country, postal code and location already copied onto the listing; a
            // blank country stores 0 rather than null.
            long? id = null;
            if (!string.IsNullOrWhiteSpace(listing.Country))
            {
                id = await db.FindOrCreateStorageLocationID(customerId, listing.Country, listing.PostalCode,
                    listing.Location).ConfigureAwait(false);
            }

            listing.StorageLocationId = id ?? 0;

            if (item.HideFromSearchSpecified)
                listing.HideFromSearch = item.HideFromSearch;
            else
                listing.HideFromSearch = false;

            if (item.ReasonHideFromSearchSpecified)
                listing.ReasonHideFromSearch = item.ReasonHideFromSearch.ToString();
            else
                listing.ReasonHideFromSearch = null;

            // True only for a specified SKU tracking method; any other method or an absent flag
            // gives false.
            if (item.InventoryTrackingMethodSpecified && item.InventoryTrackingMethod ==
                InventoryTrackingMethodCodeType.SKU)
                listing.IsInventoryTrackingMethodSKU = true;
            else
                listing.IsInventoryTrackingMethodSKU = false;

            listing.eBayNotes = item.eBayNotes;

            // Joined with commas the same way as ShipToLocations.
            if (item.CrossBorderTrade != null)
                listing.CrossBorderTrade = String.Join(',', item.CrossBorderTrade);

            else
                listing.CrossBorderTrade = null;

            // Inside the block, the four prices, the exposure and the pricing treatment are
            // written only when present, so missing ones keep earlier values, while SoldOffeBay
            // and SoldOneBay are always copied; a null block clears all seven.
            if (item.DiscountPriceInfo != null)
            {
                if (item.DiscountPriceInfo.MadeForOutletComparisonPrice != null)
                    listing.MadeForOutletComparisonPrice = Convert.ToDecimal(item.DiscountPriceInfo.MadeForOutletComparisonPrice
                        .Value);
                if (item.DiscountPriceInfo.MinimumAdvertisedPrice != null)
                    listing.MinimumAdvertisedPrice = Convert.ToDecimal(item.DiscountPriceInfo.MinimumAdvertisedPrice.Value);

                if (item.DiscountPriceInfo.MinimumAdvertisedPriceExposureSpecified)
                    listing.MinimumAdvertisedPriceExposure =
                        Convert.ToString(item.DiscountPriceInfo.MinimumAdvertisedPriceExposure);

                if (item.DiscountPriceInfo.OriginalRetailPrice != null)
                    listing.OriginalRetailPrice =
                        Convert.ToDecimal(item.DiscountPriceInfo.OriginalRetailPrice.Value);

                if (item.DiscountPriceInfo.PricingTreatmentSpecified)
                    listing.PricingTreatment = item.DiscountPriceInfo.PricingTreatment.ToString();

                listing.SoldOffeBay = item.DiscountPriceInfo.SoldOffeBay;
                listing.SoldOneBay = item.DiscountPriceInfo.SoldOneBay;
            }
            else
            {
                listing.MadeForOutletComparisonPrice = null;
                listing.MinimumAdvertisedPrice = null;
                listing.MinimumAdvertisedPriceExposure = null;
                listing.OriginalRetailPrice = null;
                listing.PricingTreatment = null;
                listing.SoldOffeBay = null;
                listing.SoldOneBay = null;
            }

            // Counts occurrences of a fixed listing-tool address, first in http form and then in
            // https form, in the raw eBay description before any logo stripping. Each IndexOf
            // resumes one character after the previous hit, and the first loop exits with
            // flaggedCount back at -1, so the second scan starts at index 0. Example: one http
            // link and two https links give FlaggedCount 3 and IsFlagged true.
            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                var flaggedCount = -1;
                var tempCount = 0;

                while ((flaggedCount = item.Description.IndexOf("http://www.listingtool.example", flaggedCount + 1)) != -1)
                    tempCount++;

                while ((flaggedCount = item.Description.IndexOf("https://www.listingtool.example", flaggedCount + 1)) != -1)
                    tempCount++;

                listing.IsFlagged = tempCount > 0;
                listing.FlaggedCount = tempCount;
            }
            else
            {
                listing.IsFlagged = false;
                listing.FlaggedCount = 0;
            }

            // VATPercent becomes 0 when the block exists without a percent but null when the block
            // is absent, so the two values mean different things; each business flag needs both
            // its Specified flag and a true value.
            if (item.VATDetails != null)
            {
                listing.VATDetails_BusinessSeller =
                    item.VATDetails.BusinessSellerSpecified && item.VATDetails.BusinessSeller;
                listing.VATDetails_RestrictedToBusiness = item.VATDetails.RestrictedToBusinessSpecified &&
                                                          item.VATDetails.RestrictedToBusiness;
                listing.VATDetails_VATId = item.VATDetails.VATID;
                listing.VATDetails_VATPercent = item.VATDetails.VATPercentSpecified
                    ? Convert.ToDecimal(item.VATDetails.VATPercent)
                    : decimal.Zero;
                listing.VATDetails_VATSite = item.VATDetails.VATSite;
            }
            else
            {
                listing.VATDetails_BusinessSeller = false;
                listing.VATDetails_RestrictedToBusiness = false;
                listing.VATDetails_VATId = null;
                listing.VATDetails_VATPercent = null;
                listing.VATDetails_VATSite = null;
            }
            // If it's a motors listing, with Components,
            // the sales tax percentages aren't downloaded as part of the item.
            // The tax table will also not be set
            // To tell if we should just use the tax table, or not.
            // It's sufficient to just check if the useTaxTable flag is set
            if (item.UseTaxTableSpecified && item.UseTaxTable)
                listing.UseTaxTable = item.UseTaxTable;
            else if (item.ShippingDetails != null)
            {
                // Reached only when UseTaxTable is not specified as true; a non-empty tax table
                // turns UseTaxTable on, otherwise it is off. When UseTaxTable does arrive true,
                // the branch above leaves SalesTaxPercent, SalesTaxState and ShippingIncludedInTax
                // untouched.
                if (item.ShippingDetails.TaxTable != null && item.ShippingDetails.TaxTable.Length > 0)
                    listing.UseTaxTable = true;
                else
                    listing.UseTaxTable = false;

                // Sales-tax fields are written only for a specified percent above zero; a zero or
                // missing percent leaves the earlier percent, state and shipping flag in place.
                if (item.ShippingDetails.SalesTax != null && item.ShippingDetails.SalesTax.SalesTaxPercentSpecified &&
                    item.ShippingDetails.SalesTax.SalesTaxPercent > 0)
                {
                    listing.SalesTaxPercent = (decimal)item.ShippingDetails.SalesTax.SalesTaxPercent;
                    listing.SalesTaxState = item.ShippingDetails.SalesTax.SalesTaxState;

                    if (item.ShippingDetails.SalesTax.ShippingIncludedInTaxSpecified)
                        listing.ShippingIncludedInTax = item.ShippingDetails.SalesTax.ShippingIncludedInTax;
                }
            }
            else
            {
                // With no shipping details at all, UseTaxTable is set to true and all sales-tax
                // fields are cleared.
                listing.UseTaxTable = true;
                listing.SalesTaxPercent = null;
                listing.SalesTaxState = null;
                listing.ShippingIncludedInTax = null;
            }

            if (item.AvailableForPickupDropOffSpecified)
                listing.AvailableForPickupDropOff = item.AvailableForPickupDropOff;
            else
                listing.AvailableForPickupDropOff = null;

            if (item.CeilingPrice != null)
                listing.CeilingPrice = (decimal)item.CeilingPrice.Value;
            else
                listing.CeilingPrice = null;

            if (item.DigitalGoodInfo != null && item.DigitalGoodInfo.DigitalDeliverySpecified)
                listing.DigitalDelivery = item.DigitalGoodInfo.DigitalDelivery;
            else
                listing.DigitalDelivery = null;

            if (item.eBayPlusSpecified)
                listing.eBayPlus = item.eBayPlus;
            else
                listing.eBayPlus = null;

            if (item.eMailDeliveryAvailableSpecified)
                listing.eMailDeliveryAvailable = item.eMailDeliveryAvailable;
            else
                listing.eMailDeliveryAvailable = null;

            if (item.FloorPrice != null)
                listing.FloorPrice = (decimal)item.FloorPrice.Value;
            else
                listing.FloorPrice = null;

            if (item.QuantityRestrictionPerBuyer != null && item.QuantityRestrictionPerBuyer.MaximumQuantitySpecified)
                listing.MaximumQuantity = item.QuantityRestrictionPerBuyer.MaximumQuantity;
            else
                listing.MaximumQuantity = null;

            if (item.TopRatedListingSpecified)
                listing.TopRatedListing = item.TopRatedListing;
            else
                listing.TopRatedListing = null;

            // Counts variation entries; a missing block or array gives 0.
            if (item.Variations != null && item.Variations.Variation != null)
                listing.NumVariations = item.Variations.Variation.Length;
            else
                listing.NumVariations = 0;

            // An explicit compatibility count wins; otherwise the list length is used, e.g. no
            // count flag and a list of 12 entries gives 12; neither gives 0.
            if (item.ItemCompatibilityCountSpecified)
                listing.NumCompatibilities = item.ItemCompatibilityCount;
            else if (item.ItemCompatibilityList != null && item.ItemCompatibilityList.Compatibility != null)
                listing.NumCompatibilities = item.ItemCompatibilityList.Compatibility.Length;
            else
                listing.NumCompatibilities = 0;

            // Both pickup flags are false unless PickupInStoreDetails exists and flags that
            // particular value.
            if (item.PickupInStoreDetails is { EligibleForPickupDropOffSpecified: true })
                listing.EligibleForPickupDropOff = item.PickupInStoreDetails.EligibleForPickupDropOff;
            else
                listing.EligibleForPickupDropOff = false;

            if (item.PickupInStoreDetails is { EligibleForPickupInStoreSpecified: true })
                listing.EligibleForPickupInStore = item.PickupInStoreDetails.EligibleForPickupInStore;
            else
                listing.EligibleForPickupInStore = false;

            // Cleared on every refresh regardless of the item's content.
            listing.WLSchedulingError = null;

            // An empty video array is stored as null, the same as a missing one.
            if (item.VideoDetails != null && item.VideoDetails.Length > 0)
                listing.VideoIds = item.VideoDetails;
            else
                listing.VideoIds = null;

            // These helpers run after every scalar field above is set, so they see the refreshed
            // values; FillInVariationPicturesAsync is the only awaited call in this group.
            FillInListingDetails(listing, item);
            FillInListingStatus(listing, item);
            FillInBuyerRequirementDetails(listing, item);
            FillInItemSpecifics(listing, item);
            FillInVariations(listing, item);
            await FillInVariationPicturesAsync(listing, item).ConfigureAwait(false);
            FillInShippingCostOverrides(listing, item);

            // The same instance that was passed in.
            return listing;
        }

        /// <summary>
        /// Reads dataObj.AdTemplateId to decide how to treat the description, so that field must
        /// already be set on the listing before this call.
        /// </summary>
        private async Task FillInProductDetailsAsync(Listing dataObj, ItemType item)
        {
            // A non-blank seller-provided title wins; otherwise the eBay Title is used.
            if (string.IsNullOrWhiteSpace(item.SellerProvidedTitle))
                dataObj.Title = item.Title;
            else
                dataObj.Title = item.SellerProvidedTitle;

            if (!string.IsNullOrWhiteSpace(item.SubTitle))
                dataObj.SubTitle = item.SubTitle;
            else
                dataObj.SubTitle = null;

            // The logo is stripped before template extraction so the extraction works on text
            // without the logo block; an AdTemplateId above 0 also removes the template wrapper,
            // while 0 or null stores the stripped text as is.
            var description = RemoveDordaNixLogo(item.Description);

            if (dataObj.AdTemplateId.HasValue && dataObj.AdTemplateId.Value > 0)
                dataObj.Description =
                    ExtractDescriptionFromeBayDescriptionIfAdTemplateWasUsed(description);
            else
                dataObj.Description = description;

            // Computed on the already stripped and extracted text, so it reports logo markup that
            // survived those steps, not what the raw eBay description held.
            dataObj.HasWLLogo = HasDordaNixLogo(dataObj.Description);
            dataObj.ConditionDescription = string.IsNullOrWhiteSpace(item.ConditionDescription) ? null :
                item.ConditionDescription;
            dataObj.Sku = string.IsNullOrWhiteSpace(item.SKU) ? null : item.SKU;
            
            if (item.ProductListingDetails != null)
            {
                dataObj.UPC = string.IsNullOrWhiteSpace(item.ProductListingDetails.UPC) ? null :
                    item.ProductListingDetails.UPC;

                // A 10-character value goes to ISBN and any other length, such as a 13-character
                // one, to ISBN_13; a blank value leaves both untouched.
                if (!string.IsNullOrWhiteSpace(item.ProductListingDetails.ISBN))
                {
                    if (item.ProductListingDetails.ISBN.Length == 10)
                        dataObj.ISBN = item.ProductListingDetails.ISBN;
                    else
                        dataObj.ISBN_13 = item.ProductListingDetails.ISBN;
                }

                dataObj.EAN = string.IsNullOrWhiteSpace(item.ProductListingDetails.EAN) ? null :
                    item.ProductListingDetails.EAN;

                // A blank Brand is set to null, while a blank MPN keeps its earlier value.
                if (item.ProductListingDetails.BrandMPN != null)
                {
                    dataObj.Brand = string.IsNullOrWhiteSpace(item.ProductListingDetails.BrandMPN.Brand) ? null :
                        item.ProductListingDetails.BrandMPN.Brand;
                    if (!string.IsNullOrWhiteSpace(item.ProductListingDetails.BrandMPN.MPN))
                        dataObj.MPN = item.ProductListingDetails.BrandMPN.MPN;
                }

                dataObj.eBayProductReferenceId = string.IsNullOrWhiteSpace(item.ProductListingDetails.ProductReferenceID)
                    ? null : item.ProductListingDetails.ProductReferenceID;
                dataObj.eBayProductDetailsURL = string.IsNullOrWhiteSpace(item.ProductListingDetails.DetailsURL) ? null :
                    item.ProductListingDetails.DetailsURL;
                dataObj.IncludeStockPhotoURL = item.ProductListingDetails.IncludeStockPhotoURL;
                dataObj.UseStockPhotoURLAsGallery = item.ProductListingDetails.UseStockPhotoURLAsGallery;
                dataObj.StockPhotoURL = item.ProductListingDetails.StockPhotoURL;
                dataObj.IncludeeBayProductDetails = item.ProductListingDetails.IncludeeBayProductDetails;

                // NameValueList entries are read after the direct fields and overwrite them, e.g.
                // a "UPC" entry replaces ProductListingDetails.UPC. Only the first value of each
                // entry is used, a later entry with the same name wins, names matching none of the
                // branches are ignored, and both "MPN" and "Manufacturer Part Number" map to MPN.
                if (item.ProductListingDetails.NameValueList != null)
                {
                    foreach (var tempNameValue in item.ProductListingDetails.NameValueList)
                        if (tempNameValue.Name == "UPC")
                        {
                            dataObj.UPC = tempNameValue.Value[0];
                        }
                        else if (tempNameValue.Name == "ISBN")
                        {
                            if (tempNameValue.Value[0].Length == 10)
                                dataObj.ISBN = tempNameValue.Value[0];
                            else
                                dataObj.ISBN_13 = tempNameValue.Value[0];
                        }
                        else if (tempNameValue.Name == "EAN")
                        {
                            dataObj.EAN = tempNameValue.Value[0];
                        }
                        else if (tempNameValue.Name == "Brand")
                        {
                            dataObj.Brand = tempNameValue.Value[0];
                        }
                        else if (tempNameValue.Name is "MPN" or "Manufacturer Part Number")
                        {
                            dataObj.MPN = tempNameValue.Value[0];
                        }
                }
            }

            if (item.ShippingPackageDetails != null)
            {
                // Default used only when no unit is given anywhere: English for the US and
                // eBayMotors sites, Metric for every other site.
                var measurementSystem = (item.Site == SiteCodeType.US || item.Site == SiteCodeType.eBayMotors)
                    ? MeasurementSystemCodeType.English.ToString()
                    : MeasurementSystemCodeType.Metric.ToString();

                // An explicit MeasurementUnit wins, then the first of length, width, depth, major
                // weight and minor weight whose own system is specified; e.g. a US item with no
                // unit and only WeightMajor flagged Metric gets Metric.
                if (item.ShippingPackageDetails.MeasurementUnitSpecified)
                    dataObj.MeasurementSystem = item.ShippingPackageDetails.MeasurementUnit.ToString();
                else if (item.ShippingPackageDetails.PackageLength is { measurementSystemSpecified: true })
                    dataObj.MeasurementSystem = item.ShippingPackageDetails.PackageLength.measurementSystem.ToString();
                else if (item.ShippingPackageDetails.PackageWidth is { measurementSystemSpecified: true })
                    dataObj.MeasurementSystem = item.ShippingPackageDetails.PackageWidth.measurementSystem.ToString();
                else if (item.ShippingPackageDetails.PackageDepth is { measurementSystemSpecified: true })
                    dataObj.MeasurementSystem = item.ShippingPackageDetails.PackageDepth.measurementSystem.ToString();
                else if (item.ShippingPackageDetails.WeightMajor is { measurementSystemSpecified: true })
                    dataObj.MeasurementSystem = item.ShippingPackageDetails.WeightMajor.measurementSystem.ToString();
                else if (item.ShippingPackageDetails.WeightMinor is { measurementSystemSpecified: true })
                    dataObj.MeasurementSystem = item.ShippingPackageDetails.WeightMinor.measurementSystem.ToString();
                else
                    dataObj.MeasurementSystem = measurementSystem;

                // Each dimension and weight is copied only when present, so missing ones keep
                // earlier values; eBay's PackageDepth is stored as PackageHeight.
                if (item.ShippingPackageDetails.PackageLength != null)
                    dataObj.PackageLength = item.ShippingPackageDetails.PackageLength.Value;
                if (item.ShippingPackageDetails.PackageWidth != null)
                    dataObj.PackageWidth = item.ShippingPackageDetails.PackageWidth.Value;
                if (item.ShippingPackageDetails.PackageDepth != null)
                    dataObj.PackageHeight = item.ShippingPackageDetails.PackageDepth.Value;
                if (item.ShippingPackageDetails.WeightMajor != null)
                    dataObj.WeightMajor = item.ShippingPackageDetails.WeightMajor.Value;
                if (item.ShippingPackageDetails.WeightMinor != null)
                    dataObj.WeightMinor = item.ShippingPackageDetails.WeightMinor.Value;
            }

            // Pictures are updated last, after all text, product and package fields are filled.
            await UpdateListingPicturesFromItem(dataObj, item).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the input unchanged when HasDordaNixLogo finds no logo. Otherwise it tries three
        /// start/end marker pairs in turn and cuts the text from the start index up to the end
        /// index, e.g. "A" + start marker + logo HTML + end marker + "B" becomes "AB" when the end
        /// index lands just past the end marker.
        /// </summary>
        private static string RemoveDordaNixLogo(string description)
        {
            if (!HasDordaNixLogo(description)) return description;

            var returnValue = description;
            // An exception anywhere in the cuts is swallowed; since returnValue changes only after
            // both substrings succeed, the caller then gets the description as it was.
            try
            {
                // First attempt uses the primary start marker; index2 is then advanced by a marker
                // length so the cut extends beyond where the end marker begins.
                var index1 = returnValue.IndexOf(SharedNonUIConstants.StartLogoComment);
                var index2 = returnValue.IndexOf(SharedNonUIConstants.EndLogoComment1);

                if (index1 != -1 && index2 != -1)
                    index2 += SharedNonUIConstants.EndLogoComment.Length;
                else
                {
                    // Reached when the primary start marker or the end marker is missing; retries
                    // with the alternate start marker and the same end marker.
                    index1 = returnValue.IndexOf(SharedNonUIConstants.StartLogoComment1);
                    index2 = returnValue.IndexOf(SharedNonUIConstants.EndLogoComment1);
                    if (index1 != -1 && index2 != -1)
                        index2 += SharedNonUIConstants.EndLogoComment.Length;
                }

                // Keeps the text before index1 and everything from index2 to the end, dropping the
                // block in between.
                if (index1 != -1 && index2 != -1)
                {
                    var beginning = returnValue.Substring(0, index1);
                    var end = returnValue.Substring(index2, returnValue.Length - index2);
                    returnValue = beginning + end;
                }
                else
                {
                    // Last resort: a fixed table opening tag serves as the start marker; if it or
                    // the end marker is missing, the description is returned unchanged.
                    var startString = "<table align=\"center\" style=\"border-spacing: 0px;\" width:\"100%\";=\"\">";
                    index1 = returnValue.IndexOf(startString);
                    index2 = returnValue.IndexOf(SharedNonUIConstants.EndLogoComment1);
                    if (index1 != -1 && index2 != -1)
                        index2 += SharedNonUIConstants.EndLogoComment1.Length;

                    if (index1 != -1 && index2 != -1)
                    {
                        var beginning = returnValue.Substring(0, index1);
                        var end = returnValue.Substring(index2, returnValue.Length - index2);
                        returnValue = beginning + end;
                    }
                }
            }
            catch (Exception)
            {
            }

            return returnValue;
        }
    }
}

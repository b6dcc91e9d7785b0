/*
 * Carries one listing's data, plus lookup lists for editing it, as flat properties serialized with
 * Newtonsoft.Json. Most members are plain auto-properties, and the logic sits in a few places. The
 * comma-separated CrossBorderTrade string is read and rewritten only through GetCrossBorderTrade
 * and SetCrossBorderTrade. Three boolean visibility properties are built on those two methods,
 * each tied to one fixed token. FolderId is a JSON-ignored view of the first element of FolderIds,
 * and the name properties with internal setters can only be filled by code in this assembly.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Responses
{
    /// <summary>
    /// Nullable numbers and dates stay null when no value is given. The non-nullable bool, long and
    /// decimal properties fall back to false or 0, so for those a missing value and an explicit
    /// false or zero look the same.
    /// </summary>
    public class ListingResponse
    {
        /// <summary>
        /// Non-nullable, so a new instance reads 0 until an id is assigned.
        /// </summary>
        public long ListingId { get; set; }
        public bool IsTemplate { get; set; }
        public string eBayItemId { get; set; }
        public string ListingStatus { get; set; }
        public string Site { get; set; }
        public string PrimaryCategoryId { get; set; }
        public string SecondaryCategory_CategoryId { get; set; }
        public string FreeAddedCategory_CategoryId { get; set; }
        public string ListingType { get; set; }
        public string ListingDuration { get; set; }
        public int? Quantity { get; set; }
        public int? QuantitySold { get; set; }
        public int? QuantityAvailable { get; set; }
        public string Country { get; set; }
        public string Currency { get; set; }
        public decimal? StartPrice { get; set; }
        public decimal? CurrentPrice { get; set; }
        public decimal? BuyItNowPrice { get; set; }
        public decimal? ReservePrice { get; set; }
        public decimal? BestOfferAmount { get; set; }
        public decimal? MaxBid { get; set; }
        public decimal? BestOfferAutoAcceptPrice { get; set; }
        public decimal? MinimumBestOfferPrice { get; set; }
        public int? BestOfferCount { get; set; }
        public string BestOfferStatus { get; set; }
        public long? TotalQuestionCount { get; set; }
        public long? WatchCount { get; set; }
        public DateTime? ScheduleTime { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool AdminEnded { get; set; }
        public bool ApplyShippingDiscount { get; set; }
        public bool AutoPay { get; set; }
        public bool BestOfferEnabled { get; set; }
        public bool BuyerResponsibleForShipping { get; set; }
        public bool CategoryBasedAttributesPrefill { get; set; }
        public bool CategoryMappingAllowed { get; set; }
        public bool DisableBuyerRequirements { get; set; }
        public bool GetItFast { get; set; }
        public bool IntegratedMerchantCreditCardEnabled { get; set; }
        public bool ListingDesigner_OptimalPictureSize { get; set; }
        public bool PrivateListing { get; set; }
        public bool ThirdPartyCheckoutIntegration { get; set; }
        public bool Adult { get; set; }
        public bool BindingAuction { get; set; }
        public bool CheckoutEnabled { get; set; }
        public bool HasPublicMessages { get; set; }
        public bool HasReservePrice { get; set; }
        public bool HasUnansweredQuestions { get; set; }
        public bool PayPerLeadEnabled { get; set; }
        public bool ReserveMet { get; set; }
        public bool SecondChanceEligible { get; set; }
        public int? DispatchTimeMax { get; set; }
        public string Location { get; set; }
        public string PaymentMethods { get; set; }
        public string PayPalEmailAddress { get; set; }
        public string PostalCode { get; set; }
        public string ShipToLocations { get; set; }
        public string ExcludeShipToLocations { get; set; }
        public string ConditionDisplayName { get; set; }
        public string ConditionId { get; set; }
        /// <summary>
        /// An array rather than a List, and null unless assigned.
        /// </summary>
        public ConditionDescriptorType[] ConditionDescriptors { get; set; }
        public string ApplicationData { get; set; }
        public int? GiftIcon { get; set; }
        public long? HitCount { get; set; }
        public long? ItemPolicyViolation_PolicyId { get; set; }
        public string ItemPolicyViolation_PolicyText { get; set; }
        public int? ListingDesigner_LayoutId { get; set; }
        public int? ListingDesigner_ThemeId { get; set; }
        public string ListingEnhancement { get; set; }
        public string ListingSubtype2 { get; set; }
        public string GalleryDuration { get; set; }
        public string GalleryURL { get; set; }
        public string PhotoDisplay { get; set; }
        public string PictureSource { get; set; }
        public long? Storefront_StoreCategory2Id { get; set; }
        public long? Storefront_StoreCategoryId { get; set; }
        public string Storefront_StoreURL { get; set; }
        public string PictureVariationSpecificName { get; set; }
        public bool HasGalleryError { get; set; }
        public string PictureDetails_GalleryErrorInfo { get; set; }
        public string PictureDetails_GalleryStatus { get; set; }
        public string RelistedItemId { get; set; }
        public string ViewItemURL { get; set; }
        public int? BidCount { get; set; }
        public int? LeadCount { get; set; }
        public decimal? MinimumToBid { get; set; }
        public string eBayUserId { get; set; }
        public string CharityId { get; set; }
        public decimal? DonationPercent { get; set; }
        public string PaymentProfileId { get; set; }
        public string ReturnProfileId { get; set; }
        public string ShippingProfileId { get; set; }
        public string SubmissionError { get; set; }
        public DateTime? WLScheduleProcessedOn { get; set; }
        public long? StorageLocationId { get; set; }
        public long? ConsignorId { get; set; }
        public long? ConsignorPolicyId { get; set; }
        public string SecondChanceOriginalItemId { get; set; }
        public bool HideFromSearch { get; set; }
        public string ReasonHideFromSearch { get; set; }
        public bool IsArchived { get; set; }
        /// <summary>
        /// No initializer, so this is null until set; code that adds entries must create the list
        /// first.
        /// </summary>
        public List<NameAndValue> CustomFields { get; set; }
        public bool SentToTwitter { get; set; }
        public bool SentToFacebook { get; set; }
        public string RelistFromeBayItemId { get; set; }
        public bool IsFlagged { get; set; }
        public bool OutOfStock { get; set; }
        public bool IsInventoryTrackingMethodSKU { get; set; }
        public DateTime? DateLastModifiedByWL { get; set; }
        public DateTime? DateLastRefreshed { get; set; }
        public string Notes { get; set; }
        public string eBayNotes { get; set; }
        public DateTime? DateCreated { get; set; }
        /// <summary>
        /// A comma-separated list of tokens with no trimming. The get and set methods below parse
        /// it, and the three InternationalSiteVisibility properties edit it in place.
        /// </summary>
        public string CrossBorderTrade { get; set; }
        /// <summary>
        /// Reports whether country appears as a whole token, for example "GB,Australia" with "GB"
        /// gives true, while "GBR" gives false.
        /// </summary>
        public bool GetCrossBorderTrade(string country)
        {
            // Null, empty and whitespace-only strings all count as holding no tokens, and return
            // false without splitting.
            if (!string.IsNullOrWhiteSpace(this.CrossBorderTrade))
            {
                // RemoveEmptyEntries drops the blanks left by doubled or trailing commas, but
                // spaces are kept: "GB, Australia" splits into "GB" and " Australia", so a lookup
                // of "Australia" fails.
                var entries = new List<string>(this.CrossBorderTrade.Split(",", StringSplitOptions.RemoveEmptyEntries));

                // List<string>.Contains compares ordinally, so the match is case-sensitive.
                return entries.Contains(country);
            }
            return false;
        }
        /// <summary>
        /// Adds country to the token list when value is true and removes it when false, then writes
        /// the list back as a comma-joined string.
        /// </summary>
        public void SetCrossBorderTrade(string country, bool value)
        {
            // Replaces null or whitespace with an empty string so that Split has something to work
            // on and the result starts with no tokens.
            if (string.IsNullOrWhiteSpace(this.CrossBorderTrade))
                this.CrossBorderTrade = string.Empty;

            var entries = new List<string>(this.CrossBorderTrade.Split(",", StringSplitOptions.RemoveEmptyEntries));

            if (value)
            {
                // The check keeps a single copy when a token that is already there is added again.
                if (!entries.Contains(country))
                    entries.Add(country);
            }
            else
            {
                // Remove drops only the first match, so with "GB,GB" clearing GB leaves "GB", and
                // the getter still returns true.
                if (entries.Contains(country))
                    entries.Remove(country);
            }

            // The string is rewritten even when nothing changed, which compacts it:
            // "GB,,Australia" becomes "GB,Australia". Removing the last token leaves an empty
            // string rather than null.
            this.CrossBorderTrade = string.Join(",", entries);
        }
        /// <summary>
        /// These have a public get and set, so Newtonsoft.Json writes them out and calls their
        /// setters when reading. It sets properties in the order they appear in the JSON, so
        /// whichever comes later wins: a later CrossBorderTrade value replaces what these setters
        /// wrote, and a later visibility flag edits the string.
        /// </summary>
        public bool InternationalSiteVisibilityNA
        {
            // The token is exactly "North America", and because matching is ordinal, "north
            // america" in the stored string does not count.
            get { return GetCrossBorderTrade("North America"); }
            set { SetCrossBorderTrade("North America", value); }
        }
        public bool InternationalSiteVisibilityUK
        {
            // This one uses the code "GB", while the other two use full region names.
            get { return GetCrossBorderTrade("GB"); }
            set { SetCrossBorderTrade("GB", value); }
        }
        public bool InternationalSiteVisibilityAU
        {
            get { return GetCrossBorderTrade("Australia"); }
            set { SetCrossBorderTrade("Australia", value); }
        }
        public decimal? MadeForOutletComparisonPrice { get; set; }
        public decimal? MinimumAdvertisedPrice { get; set; }
        public string MinimumAdvertisedPriceExposure { get; set; }
        public decimal? OriginalRetailPrice { get; set; }
        public string PricingTreatment { get; set; }
        public bool? SoldOffeBay { get; set; }
        public bool? SoldOneBay { get; set; }
        public decimal? OriginalPrice { get; set; }
        public List<NameAndValues> ValuesSelectedForEachVariationName { get; set; }
        public bool AutoList { get; set; }
        public bool VATDetails_BusinessSeller { get; set; }
        public bool VATDetails_RestrictedToBusiness { get; set; }
        public string VATDetails_VATId { get; set; }
        public decimal? VATDetails_VATPercent { get; set; }
        public string VATDetails_VATSite { get; set; }
        public bool UseTaxTable { get; set; }
        public string ShippingPackage { get; set; }
        public bool? ShippingIrregular { get; set; }
        public long? WLPaymentProfileId { get; set; }
        public long? WLShippingProfileId { get; set; }
        public long? WLReturnProfileId { get; set; }
        public bool MarkedAsSoldOffeBay { get; set; }
        public decimal? SalesTaxPercent { get; set; }
        public string SalesTaxState { get; set; }
        public bool? ShippingIncludedInTax { get; set; }
        public bool? WaitingToUpload { get; set; }
        public long? ListingTemplateId { get; set; }
        public bool? AvailableForPickupDropOff { get; set; }
        public decimal? CeilingPrice { get; set; }
        public bool? DigitalDelivery { get; set; }
        public bool? eBayPlus { get; set; }
        public bool? eMailDeliveryAvailable { get; set; }
        public decimal? FloorPrice { get; set; }
        public string GiftServices { get; set; }
        public int? MaximumQuantity { get; set; }
        public bool? TopRatedListing { get; set; }
        /// <summary>
        /// Starts as an empty string, not null, so a new instance can be read without a null check.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public long NumVariations { get; set; }
        public long? BaseListingId { get; set; }
        /// <summary>
        /// Non-nullable, so an instance that is never assigned reports 0.
        /// </summary>
        public decimal MaxRecordedPrice { get; set; }
        public string UUID { get; set; } 
        public string CFGroupName { get; set; }
        /// <summary>
        /// Starts as an empty list, unlike Compatibilities and the other lists below, which are
        /// null until assigned.
        /// </summary>
        public List<string> CompatibilityNames { get; set; } = new List<string>();
        public long? ShopifyId { get; set; }
        public bool EligibleForPickupDropOff { get; set; }
        public bool EligibleForPickupInStore { get; set; }
        public int? DaysActive { get; set; }
        public long NumCompatibilities { get; set; }
        public bool ForceEndListingBeforeAutoRenewal { get; set; }
        public long CSId { get; set; }
        public string SubTitle { get; set; }
        public string ConditionDescription { get; set; }
        public int? LotSize { get; set; }
        public string MeasurementSystem { get; set; }
        public decimal? PackageLength { get; set; }
        public decimal? PackageWidth { get; set; }
        public decimal? PackageHeight { get; set; }
        public decimal? WeightMajor { get; set; }
        public decimal? WeightMinor { get; set; }
        public decimal? MetricPackageLength { get; set; }
        public decimal? MetricPackageWidth { get; set; }
        public decimal? MetricPackageHeight { get; set; }
        public decimal? MetricWeightMajor { get; set; }
        public decimal? MetricWeightMinor { get; set; }
        public string UPC { get; set; }
        public string ISBN { get; set; }
        public string ISBN_13 { get; set; }
        public string EAN { get; set; }
        public string Brand { get; set; }
        public string MPN { get; set; }
        public string eBayProductReferenceId { get; set; }
        public string eBayProductId { get; set; }
        public string eBayProductDetailsURL { get; set; }
        public string Sku { get; set; }
        public decimal AverageUnitCost { get; set; }
        public long? AdTemplateId { get; set; }
        public string StorageLocationBin { get; set; }
        public string ASIN { get; set; }
        public string Mfg { get; set; }
        public string AmznTitle { get; set; }
        public string AmznDescription { get; set; }
        public string Bullet1 { get; set; }
        public string Bullet2 { get; set; }
        public string Bullet3 { get; set; }
        public string Bullet4 { get; set; }
        public string Bullet5 { get; set; }
        public string Platinum1 { get; set; }
        public string Platinum2 { get; set; }
        public string Platinum3 { get; set; }
        public string Platinum4 { get; set; }
        public string Platinum5 { get; set; }
        public string Keyword1 { get; set; }
        public string Keyword2 { get; set; }
        public string Keyword3 { get; set; }
        public string Keyword4 { get; set; }
        public string Keyword5 { get; set; }
        public string GenericKeywords { get; set; }
        public string Tags { get; set; }
        public string Vendor { get; set; }
        public bool IncludeStockPhotoURL { get; set; }
        public bool UseStockPhotoURLAsGallery { get; set; }
        public string StockPhotoURL { get; set; }
        public bool IncludeeBayProductDetails { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This list and the nine that follow it have no initializer and read as null until set.
        /// </summary>
        public List<Picture> Pictures { get; set; }
        public List<ListingBestOffer> BestOffers { get; set; }
        public List<ListingBRD> BuyerRequirements { get; set; }
        public List<ListingItemSpecific> ItemSpecifics { get; set; }
        public List<CompatibilityResponse> Compatibilities { get; set; }
        public List<ListingVariation> Variations { get; set; }
        public List<ListingVariationPicture> VariationPictures { get; set; }
        public List<ListingShippingCostOverride> ShippingCostOverride { get; set; }
        public List<ListingPosted> Posted { get; set; }
        public List<ListingTweeted> Tweeted { get; set; }
        /// <summary>
        /// Left out of JSON so that only FolderIds is sent and read, which avoids setting the first
        /// folder twice during deserialization.
        /// </summary>
        [JsonIgnore]
        public long? FolderId
        {
            get
            {
                // The getter tolerates a null or empty FolderIds and returns null in both cases.
                if (this.FolderIds != null && this.FolderIds.Count > 0)
                {
                    return this.FolderIds[0];
                }
                return null;
            }
            set
            {
                // The setter reads FolderIds.Count with no null check, so it throws a
                // NullReferenceException if FolderIds was set to null, for example by a JSON null.
                if (this.FolderIds.Count == 0)
                {
                    // Assigning null when the list is empty changes nothing.
                    if (value != null)
                        this.FolderIds.Add((long)value);
                }
                else
                {
                    // With [5,9], assigning 7 gives [7,9]. Assigning null removes the first id and
                    // gives [9], so FolderId then reads 9 rather than null.
                    if (value != null)
                        this.FolderIds[0] = (long)value;
                    else
                        this.FolderIds.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// A new instance starts with an empty list, which keeps the FolderId setter working until
        /// something replaces the list.
        /// </summary>
        public List<long> FolderIds { get; set; } = new List<long>();
        public bool IsLocallyEdited { get; set; }
        /// <summary>
        /// The internal setters mean only this assembly can fill these names. Newtonsoft.Json by
        /// default skips non-public setters when reading, so they stay null after deserialization,
        /// although they are still written out.
        /// </summary>
        public string PaymentProfileName { get; internal set; }
        public string ShippingProfileName { get; internal set; }
        public string ReturnProfileName { get; internal set; }
        public string ConsignorName { get; internal set; }
        public string ConsignorPolicyName { get; internal set; }
        public string DescriptionTemplateName { get; internal set; }
        public string StoreCategoryName1 { get; internal set; }
        public string StoreCategoryName2 { get; internal set; }
        public string StorageLocationName { get; internal set; }
        public string PrimaryCategoryName { get; internal set; }
        public string SecondaryCategoryName { get; internal set; }
        /// <summary>
        /// Created with every instance, so EditorSupport itself is never null unless it is
        /// replaced.
        /// </summary>
        public EditorSupport EditorSupport { get; set; } = new EditorSupport();
    }

    /// <summary>
    /// Groups the choices offered alongside a listing. Only AvailableStorageLocations and
    /// AvailableRootCategories start as empty lists; every other member is null until filled.
    /// </summary>
    public class EditorSupport
    {
        public List<DordaNix.Library.DataAccess.Models.DescriptionTemplate> AvailableDescriptionTemplates { get; set; }
        public List<UserManagedFolderData> AvailableUserManagedFolders { get; set; }
        public List<DordaNix.Library.DataAccess.Models.Consignor> AvailableConsignors { get; set; }
        public List<DordaNix.Library.DataAccess.Models.ConsignorPolicy> AvailableConsignorPolicies { get; set; }
        /// <summary>
        /// These two start empty, so callers can add to them directly.
        /// </summary>
        public List<DordaNix.Library.DataAccess.Models.StorageLocation> AvailableStorageLocations { get; set; } = new List<DordaNix.Library.DataAccess.Models.StorageLocation>();
        public List<DordaNix.Library.DataAccess.Models.eBayCategory> AvailableRootCategories { get; set; } = new List<DordaNix.Library.DataAccess.Models.eBayCategory>();
        public DordaNix.Library.DataAccess.Models.eBayCategory PrimaryCategoryDetails { get; set; }
        public List<DordaNix.Library.DataAccess.Models.StoreCategory> AvailableStoreCategories { get; set; }
        /// <summary>
        /// Maps each string key to a list of string options. Like AvailableCurrenciesBySite, it is
        /// null until assigned.
        /// </summary>
        public Dictionary<string, List<string>> AvailableDurations { get; set; }
        public List<DordaNix.Library.DataAccess.Models.WLPaymentPolicy> AvailablePaymentPolicies { get; set; }
        public List<DordaNix.Library.DataAccess.Models.WLFulfillmentPolicy> AvailableShippingPolicies { get; set; }
        public List<DordaNix.Library.DataAccess.Models.WLReturnPolicy> AvailableReturnPolicies { get; set; }
        public List<DordaNix.Library.DataAccess.Models.CustomField> AvailableCustomFields { get; set; }
        public ItemSpecificsResponse AvailableItemSpecifics { get; set; }
        public Dictionary<string, List<string>> AvailableCurrenciesBySite { get; set; }
        public List<DordaNix.Library.DataAccess.Models.eBaySellerAccount> AvailableAccounts { get; set; }
        public List<string> AvailableSites { get; set; }
    }
    /// <summary>
    /// Holds one descriptor id and a list of value ids, which start as an empty string and an empty
    /// list, so neither reads as null on a new instance.
    /// </summary>
    public class ConditionDescriptor
    {
        public string ConditionDescriptorId { get; set; } = string.Empty;
        public List<string> ConditionDescriptorValueId { get; set; } = new List<string>();
    }

}

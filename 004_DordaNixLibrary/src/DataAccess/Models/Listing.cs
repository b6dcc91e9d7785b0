/*
 * Holds one listing or listing template as a flat set of properties, plus child lists for
 * pictures, variations, item specifics, best offers, shipping overrides and similar rows. Several
 * setters keep pairs of members in step. Assigning a raw delimited string rebuilds its parsed
 * list. Assigning a metric measurement copies it to the general field when MeasurementSystem is
 * "Metric". Assigning a gallery or scheduling error updates HasGalleryError or SubmissionError.
 * Getter-only properties work out their value on each read, such as the thumbnail, twelve numbered
 * picture paths, cross-border visibility flags and the creation mode. Members marked JsonIgnore
 * stay out of Newtonsoft.Json, so JSON carries only their parsed or synced counterparts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
  public class Listing : BaseModel
  {
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Fee amounts keyed by a string name; it starts empty rather than null, so callers can add to
    /// it or enumerate it without a null check.
    /// </summary>
    public Dictionary<string, double> eBayFees { get; set; } = new Dictionary<string, double>();
    public List<NameAndValue> CustomFields { get; set; } = new List<NameAndValue>();
    public List<NameAndValues> ValuesSelectedForEachVariationName { get; set; } = new List<NameAndValues>();
    /// <summary>
    /// Nullable, but it defaults to false, so a new listing reads false until something sets it to
    /// true or to null.
    /// </summary>
    public bool? WaitingToUpload { get; set; } = false;
    public string MeasurementSystem { get; set; } = string.Empty;
    public List<Picture> Pictures { get; set; } = new List<Picture>();
    public List<ListingBestOffer> BestOffers { get; set; } = new List<ListingBestOffer>();
    public List<ListingVariationPicture> VariationPictures { get; set; } = new List<ListingVariationPicture>();
    public List<ListingShippingCostOverride> ShippingCostOverride { get; set; } = new List<ListingShippingCostOverride>();
    public List<string> CompatibilityNames { get; set; } = new List<string>();
    public List<string> SubmissionHistory { get; set; } = new List<string>();

    /// <summary>
    /// Pictures, VariationPictures and ShippingCostOverride already get lists from their
    /// initializers. ItemSpecifics and Variations get an empty list only here, so a new Listing
    /// never starts with those two null. BuyerRequirements, Posted and Tweeted are not set here and
    /// start as null.
    /// </summary>
    public Listing()
    {
      Pictures = new List<Picture>();
      ItemSpecifics = new List<ListingItemSpecific>(); //All for the whole listing (this model), per-variation if there are any
      Variations = new List<ListingVariation>();
      VariationPictures = new List<ListingVariationPicture>();
      ShippingCostOverride = new();
    }
    /// <summary>
    /// Apart from eBayItemId, the string and array properties from here on have no initializer and
    /// start as null.
    /// </summary>
    public long ListingId { get; set; }
    public string eBayItemId { get; set; } = string.Empty;
    public bool IsTemplate { get; set; }
    public string ListingStatus { get; set; }
    public string Site { get; set; }
    public string PrimaryCategoryId { get; set; }
    public string SecondaryCategory_CategoryId { get; set; }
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
    public long? SubmitSequenceNumber { get; set; }
    public long? ReviseSequenceNumber { get; set; }
    public long? EndSequenceNumber { get; set; }
    public long? ForceEndSequenceNumber { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool AdminEnded { get; set; }
    public bool AutoPay {  get; set; }
    public bool BestOfferEnabled { get; set; }
    public bool BuyerResponsibleForShipping { get; set; }
    public bool CategoryMappingAllowed { get; set; }
    public bool DisableBuyerRequirements { get; set; }
    public bool GetItFast { get; set; }
    public bool PrivateListing { get; set; }
    public bool Adult { get; set; }
    public bool HasPublicMessages { get; set; }
    public bool HasReservePrice {  get; set; }
    public bool HasUnansweredQuestions {  get; set; }
    public bool ReserveMet {  get; set; }
    public int? DispatchTimeMax { get; set; }
    public string Location { get; set; }
    public string PaymentMethods { get; set; }
    public string PostalCode { get; set; }
    public string ShipToLocations { get; set; }
    public string ConditionDisplayName { get; set; }
    public string ConditionId { get; set; }
    public ConditionDescriptorType[] ConditionDescriptors { get; set; }
    public string ApplicationData { get; set; }
    public long? HitCount { get; set; }
    public long? ItemPolicyViolation_PolicyId { get; set; }
    public string ItemPolicyViolation_PolicyText { get; set; }
    public string ListingEnhancement { get; set; }
    public string PictureSource { get; set; }
    public long? Storefront_StoreCategory2Id { get; set; }
    public long? Storefront_StoreCategoryId { get; set; }
    public string Storefront_StoreURL { get; set; }
    public string PictureVariationSpecificName { get; set; }

    //These fields are handy for when presenting info in the UI: bool HasGalleryError (whether PictureDetails_GalleryErrorInfo has anything)
    public bool HasGalleryError { get; set; }
    /// <summary>
    /// Backing field for PictureDetails_GalleryErrorInfo; only that setter writes it, and the
    /// setter also refreshes HasGalleryError.
    /// </summary>
    private string _pictureDetails_GalleryErrorInfo;
    /// <summary>
    /// Assigning this recomputes HasGalleryError: null, empty or whitespace-only text gives false,
    /// and any other text gives true. For example, "   " gives false and "timeout" gives true.
    /// HasGalleryError has its own public setter, so a direct write to it holds only until this
    /// property is assigned again.
    /// </summary>
    public string PictureDetails_GalleryErrorInfo
    {
      get => _pictureDetails_GalleryErrorInfo;
      set
      {
        _pictureDetails_GalleryErrorInfo = value;
        HasGalleryError = !string.IsNullOrWhiteSpace(value);
      }
    }

    public string PictureDetails_GalleryStatus { get; set; }
    public string RelistedItemId { get; set; }
    public string ViewItemURL { get; set; }
    public int? BidCount { get; set; }
    public int? LeadCount { get; set; }
    public decimal? MinimumToBid { get; set; }
    /// <summary>
    /// Backing field for eBayUserId; once set through the property it holds only lowercased text.
    /// </summary>
    private string _eBayUserId;
    /// <summary>
    /// The setter lowercases with the invariant culture, so "SellerOne" is stored as "sellerone".
    /// Null, empty or whitespace values are ignored and the previous id stays, so this setter
    /// cannot clear the id back to null.
    /// </summary>
    public string eBayUserId
    {
      get => _eBayUserId;
      set
      {
        if (!string.IsNullOrWhiteSpace(value))
        {
          _eBayUserId = value.ToLowerInvariant();
        }
      }
    }
    /// <summary>
    /// Newtonsoft.Json neither writes nor reads this value.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public long ProductId { get; set; }
    public string CharityId { get; set; }
    public decimal? DonationPercent {  get; set; }
    public string PaymentProfileId { get; set; }
    public string ReturnProfileId { get; set; }
    public string ShippingProfileId { get; set; }
    /// <summary>
    /// The WLSchedulingError setter also writes this; writing here directly does not change
    /// WLSchedulingError.
    /// </summary>
    public string SubmissionError { get; set; }
    private string _wLSchedulingError;
    /// <summary>
    /// Kept out of JSON. Its value still reaches JSON through SubmissionError, which the setter
    /// overwrites with the same text, null included.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string WLSchedulingError
    {
      get => _wLSchedulingError;
      set
      {
        _wLSchedulingError = value;
        //SubmissionError is what the UI queries, so we need to keep both of these synced
        SubmissionError = value;
      }
    }
    public DateTime? WLScheduleProcessedOn { get; set; }
    public long? StorageLocationId { get; set; }
    public long? ConsignorId { get; set; }
    public long? ConsignorPolicyId { get; set; }
    public string SecondChanceOriginalItemId { get; set; }
    public bool HideFromSearch { get; set; }
    public string ReasonHideFromSearch { get; set; }
    public bool IsArchived { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public long? FolderId { get; set; }
    private string _cfNamesAndValues;
    /// <summary>
    /// Raw custom-field string. Assigning it replaces CustomFields wholesale with the list built by
    /// Helpers.CreateListOfCustomFields, so any entries added to CustomFields earlier are lost.
    /// Only the parsed CustomFields list is serialized.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string CFNamesAndValues
    {
      get => _cfNamesAndValues;
      set
      {
        _cfNamesAndValues = value;
        CustomFields = Helpers.CreateListOfCustomFields(value);
      }
    }

    public bool SentToTwitter { get; set; }
    public bool SentToFacebook { get; set; }
    public string RelistFromeBayItemId { get; set; }
    public long? RelistedAsListingId { get; set; }
    public bool IsFlagged { get; set; }
    public int FlaggedCount { get; set; }
    public bool IsInventoryTrackingMethodSKU { get; set; }
    public DateTime? DateLastModifiedByWL { get; set; }
    public DateTime? DateLastRefreshed { get; set; }
    public string Notes { get; set; }
    public string eBayNotes {  get; set; }
    public DateTime? DateCreated { get; set; }
    /// <summary>
    /// Comma-separated region list read by the three InternationalSiteVisibility getters below.
    /// </summary>
    public string CrossBorderTrade { get; set; }
    /// <summary>
    /// True only when one comma-separated entry equals "North America" exactly. The split removes
    /// empty entries but does not trim them, so "GB,North America" gives true while "GB, North
    /// America" gives false, because that entry is " North America". Matching is case-sensitive,
    /// and a null or whitespace CrossBorderTrade gives false.
    /// </summary>
    public bool InternationalSiteVisibilityNA
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(CrossBorderTrade))
        {
          List<string> vals = new(CrossBorderTrade.Split(",", StringSplitOptions.RemoveEmptyEntries));
          return vals.Contains("North America");
        }
        return false;
      }
    }
    /// <summary>
    /// Same split and exact match as above, looking for the entry "GB"; for example, "GB,Australia"
    /// gives true here and in the AU property.
    /// </summary>
    public bool InternationalSiteVisibilityUK
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(CrossBorderTrade))
        {
          List<string> vals = new(CrossBorderTrade.Split(",", StringSplitOptions.RemoveEmptyEntries));
          return vals.Contains("GB");
        }
        return false;
      }
    }
    /// <summary>
    /// Same rule with the entry "Australia"; each of the three getters splits CrossBorderTrade
    /// afresh on every read.
    /// </summary>
    public bool InternationalSiteVisibilityAU
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(CrossBorderTrade))
        {
          List<string> vals = new(CrossBorderTrade.Split(",", StringSplitOptions.RemoveEmptyEntries));
          return vals.Contains("Australia");
        }
        return false;
      }
    }
    public decimal? MadeForOutletComparisonPrice { get; set; }
    public decimal? MinimumAdvertisedPrice { get; set; }
    public string MinimumAdvertisedPriceExposure { get; set; }
    public decimal? OriginalRetailPrice { get; set; }
    public string PricingTreatment { get; set; }
    public bool? SoldOffeBay { get; set; }
    public bool? SoldOneBay {  get; set; }
    public decimal? OriginalPrice { get; set; }
    private string _selectedValuesForEachVariationName;
    /// <summary>
    /// Raw variation-selection string. Assigning it rebuilds ValuesSelectedForEachVariationName
    /// through Helpers.CreateListOfSelectedValuesForEachVariationName, replacing the previous list,
    /// and only that rebuilt list goes to JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string SelectedValuesForEachVariationName
    {
      get => _selectedValuesForEachVariationName;
      set
      {
        _selectedValuesForEachVariationName = value;
        ValuesSelectedForEachVariationName = Helpers.CreateListOfSelectedValuesForEachVariationName(value);
      }
    }
    public bool VATDetails_BusinessSeller { get; set; }
    public bool VATDetails_RestrictedToBusiness { get; set; }
    public string VATDetails_VATId { get; set; }
    public decimal? VATDetails_VATPercent { get; set; }
    public string VATDetails_VATSite { get; set; }
    public bool UseTaxTable {  get; set; }
    public string ShippingPackage { get; set; }
    public bool? ShippingIrregular { get; set; }
    public bool MarkedAsSoldOffeBay {  get; set; }
    public decimal? SalesTaxPercent { get; set; }
    public string SalesTaxState { get; set; }
    public bool? ShippingIncludedInTax { get; set; }
    public long? ListingTemplateId { get; set; }
    public bool? AvailableForPickupDropOff { get; set; }
    public decimal? CeilingPrice { get; set; }
    public bool? DigitalDelivery { get; set; }
    public bool? eBayPlus { get; set; }
    public bool? eMailDeliveryAvailable { get; set; }
    public decimal? FloorPrice { get; set; }
    public int? MaximumQuantity {  get; set; }
    public bool? TopRatedListing { get; set; }
    public long NumVariations { get; set; }
    public long NumPictures { get; set; }
    public decimal MaxRecordedPrice { get; set; }
    public string UUID {  get; set; }
    public string CFGroupName { get; set; }
    public long? ShopifyId { get; set; }
    public bool EligibleForPickupDropOff { get; set; }
    public bool EligibleForPickupInStore { get; set; }
    public long NumCompatibilities { get; set; }
    public bool ForceEndListingBeforeAutoRenewal {  get; set; }
    public long CSId { get; set; }
    public string SubTitle { get; set; }
    public string ConditionDescription { get; set; }
    public int? LotSize { get; set; }
    public decimal? PackageLength { get; set; }
    public decimal? PackageWidth { get; set; }
    public decimal? PackageHeight { get; set; }
    public decimal? WeightMajor { get; set; }
    public decimal? WeightMinor { get; set; }
    /// <summary>
    /// WeightInGrams and WeightInOunces are left out of JSON and are not tied to WeightMajor,
    /// WeightMinor or the metric setters in this class.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public decimal? WeightInGrams { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public decimal? WeightInOunces { get; set; }
    /// <summary>
    /// The five Metric properties share one rule. The value is always kept in its backing field,
    /// but it is copied to the matching general field only when MeasurementSystem is exactly
    /// "Metric" at assignment time (case-sensitive). Set MeasurementSystem first: with
    /// MeasurementSystem "English", MetricPackageLength = 30 leaves PackageLength as it was, and
    /// switching MeasurementSystem to "Metric" afterwards copies nothing.
    /// </summary>
    private decimal? _metricPackageLength;
    [Newtonsoft.Json.JsonIgnore]
    public decimal? MetricPackageLength
    {
      get => _metricPackageLength;
      set
      {
        _metricPackageLength = value;
        if (MeasurementSystem == "Metric")
        {
          PackageLength = value;
        }
      }
    }
    /// <summary>
    /// Same rule as MetricPackageLength, copying into PackageWidth.
    /// </summary>
    private decimal? _metricPackageWidth;
    [Newtonsoft.Json.JsonIgnore]
    public decimal? MetricPackageWidth
    {
      get => _metricPackageWidth;
      set
      {
        _metricPackageWidth = value;
        if (MeasurementSystem == "Metric")
        {
          PackageWidth = value;
        }
      }
    }
    /// <summary>
    /// Same rule, copying into PackageHeight.
    /// </summary>
    private decimal? _metricPackageHeight;
    [Newtonsoft.Json.JsonIgnore]
    public decimal? MetricPackageHeight
    { 
      get => _metricPackageHeight;
      set
      {
        _metricPackageHeight = value;
        if (MeasurementSystem == "Metric")
        {
          PackageHeight = value;
        }
      }
    }
    /// <summary>
    /// Same rule, copying into WeightMajor.
    /// </summary>
    private decimal? _metricWeightMajor;
    [Newtonsoft.Json.JsonIgnore]
    public decimal? MetricWeightMajor
    { 
      get => _metricWeightMajor;
      set
      {
        _metricWeightMajor = value;
        if (MeasurementSystem == "Metric")
        {
          WeightMajor = value;
        }
      }
    }
    /// <summary>
    /// Same rule, copying into WeightMinor.
    /// </summary>
    private decimal? _metricWeightMinor;
    [Newtonsoft.Json.JsonIgnore]
    public decimal? MetricWeightMinor
    { 
      get => _metricWeightMinor;
      set
      {
        _metricWeightMinor = value;
        if (MeasurementSystem == "Metric")
        {
          WeightMinor = value;
        }
      }
    }
    public string UPC { get; set; }
    public string ISBN { get; set; }
    public string ISBN_13 { get; set; }
    public string EAN { get; set; }
    public string Brand { get; set; }
    public string MPN { get; set; }
    public string eBayProductReferenceId { get; set; }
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
    public string Platinum1 {  get; set; }
    public string Platinum2 {  get; set; }
    public string Platinum3 {  get; set; }
    public string Platinum4 {  get; set; }
    public string Platinum5 {  get; set; }
    public string Keyword1 {  get; set; }
    public string Keyword2 {  get; set; }
    public string Keyword3 {  get; set; }
    public string Keyword4 {  get; set; }
    public string Keyword5 {  get; set; }
    public string GenericKeywords { get; set; }
    public string Tags { get; set; }
    public string Vendor { get; set; }
    public bool IncludeStockPhotoURL { get; set; }
    public bool UseStockPhotoURLAsGallery { get; set; }
    public string StockPhotoURL { get; set; }
    public bool IncludeeBayProductDetails { get; set; }
    public DateTime? DateLastListingCreated { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Returns the first picture's ThumbnailPath, or its UploadedPath when that thumbnail path is
    /// null, empty or whitespace. Returns null when Pictures is null or empty. Only Pictures[0] is
    /// consulted, so later pictures never supply the thumbnail.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string Thumbnail
    {
      get
      {
        if (Pictures != null && Pictures.Count > 0)
        {
          if (!string.IsNullOrWhiteSpace(Pictures[0].ThumbnailPath))
          {
            return Pictures[0].ThumbnailPath;
          }
          return Pictures[0].UploadedPath;
        }
        return null;
      }
    }
    #region Picture Locations For Use in Templates
    /// <summary>
    /// Each PictureLocN returns Pictures[N-1].UploadedPath, ignoring ThumbnailPath. It returns null
    /// when Pictures is null or has fewer than N entries; with three pictures, PictureLoc3 gives
    /// the third path and PictureLoc4 through PictureLoc12 give null. Pictures beyond the twelfth
    /// have no property here.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc1
    {
      get
      {
        int idx = 0;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc2
    {
      get
      {
        int idx = 1;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc3
    {
      get
      {
        int idx = 2;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc4
    {
      get
      {
        int idx = 3;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc5
    {
      get
      {
        int idx = 4;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc6
    {
      get
      {
        int idx = 5;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc7
    {
      get
      {
        int idx = 6;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc8
    {
      get
      {
        int idx = 7;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc9
    {
      get
      {
        int idx = 8;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc10
    {
      get
      {
        int idx = 9;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc11
    {
      get
      {
        int idx = 10;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    [Newtonsoft.Json.JsonIgnore]
    public string PictureLoc12
    {
      get
      {
        int idx = 11;
        if (Pictures != null && Pictures.Count > idx)
        {
          return Pictures[idx].UploadedPath;
        }
        return null;
      }
    }
    #endregion
    /// <summary>
    /// Neither an initializer nor the constructor sets this, so it is null until assigned.
    /// </summary>
    public List<ListingBRD> BuyerRequirements {  get; set; } //Buyer requirements
    public List<ListingItemSpecific> ItemSpecifics { get; set; }
    public List<ListingVariation> Variations { get; set; }
    /// <summary>
    /// Also starts null; IsPosted guards against that.
    /// </summary>
    public List<ListingPosted> Posted { get; set; }
    /// <summary>
    /// True only when Posted is non-null and has at least one entry; being getter-only, it reflects
    /// Posted on every read.
    /// </summary>
    public bool IsPosted
    {
      get => Posted != null && Posted.Count > 0;
    }
    public List<ListingTweeted> Tweeted { get; set; }
    /// <summary>
    /// Same rule as IsPosted, applied to Tweeted.
    /// </summary>
    public bool IsTweeted
    {
      get => Tweeted != null && Tweeted.Count > 0;
    }
    #region Auto Execution Correlation
    //These two exist because they are created as temp data tables for a batch insert.
    public long? RuleId { get; set; }
    /// <summary>
    /// Matches ListingRule.ExecutionTime in name and type; RuleId here is nullable, while
    /// ListingRule.RuleId is not.
    /// </summary>
    public DateTime? ExecutionTime { get; set; }
    #endregion
    #region Read Only Fields
    public string eBayItemIdCreated { get; set; }
    public string ExecutionStatus { get; set; }
    public bool IsMissingOneBay { get; set; }
    public long DuplicatedFrom { get; set; }
    public bool IsLocallyEdited { get; set; }
    public long? PromotionalSaleId { get; set; }
    public DateTime? ForceEndTime { get; set; }
    #region CSV Detail
    /// <summary>
    /// The CSV file name for the job where the item was created. Not stored, it's just used so when things go wrong we know the file to look at.
    /// This is just a file name, no path.
    /// </summary>
    public string CSVFileName { get; set; }
    /// <summary>
    /// The CSV file row number for the job where the item was created. Not stored, it's just used so when things go wrong we know the row to look at.
    /// </summary>
    public int? FileRowNumber { get; set; }
    #endregion
    /// <summary>
    /// With no mode assigned, the getter works one out instead of returning null. ApplicationData
    /// starting with "WL-" gives CreatedOrEditedInWL; anything else, including null or whitespace,
    /// gives ImportedFromeBay. For example, "WL-7" yields CreatedOrEditedInWL. An assigned mode
    /// always wins, and assigning null brings back the worked-out value, so this getter never
    /// returns null. StartsWith here uses the current culture and is case-sensitive.
    /// </summary>
    public ListingCreationMode? CreationMode
    {
        get
        {
            if (!_creationMode.HasValue)
            {
                //If the listing has a specific creation mode defined, use that.
                //Otherwise, if the listing has WL's ApplicationData header, it was created in WL
                if (!string.IsNullOrWhiteSpace(ApplicationData) && ApplicationData.StartsWith("WL-"))
                {
                    return ListingCreationMode.CreatedOrEditedInWL;
                }
                //Otherwise, it was imported from eBay
                return ListingCreationMode.ImportedFromeBay;
            }
            return _creationMode;
        }
        set
        {
            _creationMode = value;
        }
    }
    /// <summary>
    /// Null means no mode was assigned; CreationMode then falls back to the ApplicationData check.
    /// </summary>
    private ListingCreationMode? _creationMode;
    public DateTime? BestOffersLastUpdatedOn { get; set; }
    public string[] VideoIds { get; set; }
    public bool HasWLLogo { get; set; }
    #endregion
    #region Supplemental Display Data
    /// <summary>
    /// The display names in this region have internal setters, so only code in this assembly can
    /// fill them, and JsonIgnore keeps them out of JSON in both directions.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string PaymentProfileName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string ShippingProfileName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string ReturnProfileName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string ConsignorName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string ConsignorPolicyName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string DescriptionTemplateName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string StoreCategoryName1 { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string StoreCategoryName2 { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string StorageLocationName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string PrimaryCategoryName { get; internal set; }
    [Newtonsoft.Json.JsonIgnore]
    public string SecondaryCategoryName { get; internal set; }
    #endregion
  }

}

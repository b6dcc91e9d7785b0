// eBay Trading API schema types (urn:ebay:apis:eBLBaseComponents), in the style of the xsd-generated
// classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;
using Ebay.Api.Shipping;

namespace DordaNix.Library
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AmountType
    {
        [XmlAttribute] public CurrencyCodeType currencyID { get; set; }
        [XmlText] public double Value { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MeasureType
    {
        [XmlAttribute] public string unit { get; set; }
        [XmlAttribute] public MeasurementSystemCodeType measurementSystem { get; set; }
        [XmlIgnore] public bool measurementSystemSpecified { get; set; }
        [XmlText] public decimal Value { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class DistanceType
    {
        public int DistanceMeasurement { get; set; }
        public string DistanceUnit { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class NameValueListType
    {
        public string Name { get; set; }
        [XmlElement("Value")] public string[] Value { get; set; }
        public string Source { get; set; }
        [XmlIgnore] public bool SourceSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ConditionDescriptorType
    {
        public string Name { get; set; }
        [XmlElement("Value")] public string[] Value { get; set; }
        public string AdditionalInfo { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ConditionType
    {
        public int ID { get; set; }
        [XmlIgnore] public bool IDSpecified { get; set; }
        public string DisplayName { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ConditionValuesType
    {
        [XmlElement("Condition")] public ConditionType[] Condition { get; set; }
        public string ConditionHelpURL { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingDurationReferenceType
    {
        [XmlAttribute] public ListingTypeCodeType type { get; set; }
        [XmlIgnore] public bool typeSpecified { get; set; }
        [XmlText] public string Value { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingDurationDefinitionsType
    {
        [XmlElement("ListingDuration")] public ListingDurationDefinitionType[] ListingDuration { get; set; }
        [XmlAttribute] public int Version { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingDurationDefinitionType
    {
        [XmlElement("Duration")] public string[] Duration { get; set; }
        [XmlAttribute] public int durationSetID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CategoryType
    {
        public bool BestOfferEnabled { get; set; }
        [XmlIgnore] public bool BestOfferEnabledSpecified { get; set; }
        public bool AutoPayEnabled { get; set; }
        [XmlIgnore] public bool AutoPayEnabledSpecified { get; set; }
        public bool B2BVATEnabled { get; set; }
        [XmlIgnore] public bool B2BVATEnabledSpecified { get; set; }
        public string CategoryID { get; set; }
        public int CategoryLevel { get; set; }
        [XmlIgnore] public bool CategoryLevelSpecified { get; set; }
        public string CategoryName { get; set; }
        [XmlElement("CategoryParentID")] public string[] CategoryParentID { get; set; }
        public bool Expired { get; set; }
        [XmlIgnore] public bool ExpiredSpecified { get; set; }
        public bool IntlAutosFixedCat { get; set; }
        [XmlIgnore] public bool IntlAutosFixedCatSpecified { get; set; }
        public bool LeafCategory { get; set; }
        [XmlIgnore] public bool LeafCategorySpecified { get; set; }
        public bool Virtual { get; set; }
        [XmlIgnore] public bool VirtualSpecified { get; set; }
        public bool ORPA { get; set; }
        [XmlIgnore] public bool ORPASpecified { get; set; }
        public bool ORRA { get; set; }
        [XmlIgnore] public bool ORRASpecified { get; set; }
        public bool LSD { get; set; }
        [XmlIgnore] public bool LSDSpecified { get; set; }
        public bool SellerGuaranteeEligible { get; set; }
        [XmlIgnore] public bool SellerGuaranteeEligibleSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddressType
    {
        public string Name { get; set; }
        public string Street { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string CityName { get; set; }
        public string County { get; set; }
        public string StateOrProvince { get; set; }
        public CountryCodeType Country { get; set; }
        [XmlIgnore] public bool CountrySpecified { get; set; }
        public string CountryName { get; set; }
        public string Phone { get; set; }
        public CountryCodeType PhoneCountryCode { get; set; }
        [XmlIgnore] public bool PhoneCountryCodeSpecified { get; set; }
        public string PhoneCountryPrefix { get; set; }
        public string PhoneAreaOrCityCode { get; set; }
        public string PhoneLocalNumber { get; set; }
        public string PostalCode { get; set; }
        public string AddressID { get; set; }
        public string AddressOwner { get; set; }
        [XmlIgnore] public bool AddressOwnerSpecified { get; set; }
        public string ReferenceID { get; set; }
        public string InternationalName { get; set; }
        public string InternationalStateAndCity { get; set; }
        public string InternationalStreet { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone2 { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class UserType
    {
        public string Email { get; set; }
        public string UserID { get; set; }
        public int FeedbackScore { get; set; }
        [XmlIgnore] public bool FeedbackScoreSpecified { get; set; }
        public AddressType RegistrationAddress { get; set; }
        public DateTime RegistrationDate { get; set; }
        [XmlIgnore] public bool RegistrationDateSpecified { get; set; }
        public SiteCodeType Site { get; set; }
        [XmlIgnore] public bool SiteSpecified { get; set; }
        public string Status { get; set; }
        public bool eBayGoodStanding { get; set; }
        [XmlIgnore] public bool eBayGoodStandingSpecified { get; set; }
        public SellerType SellerInfo { get; set; }
        public string BillingEmail { get; set; }
        public string FeedbackRatingStar { get; set; }
        [XmlIgnore] public bool FeedbackRatingStarSpecified { get; set; }
        public string PayPalAccountLevel { get; set; }
        [XmlIgnore] public bool PayPalAccountLevelSpecified { get; set; }
        public string PayPalAccountStatus { get; set; }
        [XmlIgnore] public bool PayPalAccountStatusSpecified { get; set; }
        public string PayPalAccountType { get; set; }
        [XmlIgnore] public bool PayPalAccountTypeSpecified { get; set; }
        [XmlElement("SkypeID")] public string[] SkypeID { get; set; }
        public bool UserIDChanged { get; set; }
        [XmlIgnore] public bool UserIDChangedSpecified { get; set; }
        [XmlElement("UserSubscription")] public string[] UserSubscription { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerType
    {
        public bool StoreOwner { get; set; }
        [XmlIgnore] public bool StoreOwnerSpecified { get; set; }
        public string StoreURL { get; set; }
        public SiteCodeType StoreSite { get; set; }
        [XmlIgnore] public bool StoreSiteSpecified { get; set; }
        public bool TopRatedSeller { get; set; }
        [XmlIgnore] public bool TopRatedSellerSpecified { get; set; }
        public bool DomesticRateTable { get; set; }
        [XmlIgnore] public bool DomesticRateTableSpecified { get; set; }
        public FeatureEligibilityType FeatureEligibility { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SimpleUserType
    {
        public string UserID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BiddingDetailsType
    {
        public AmountType MaxBid { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CharityType
    {
        public string CharityID { get; set; }
        public float DonationPercent { get; set; }
        [XmlIgnore] public bool DonationPercentSpecified { get; set; }
        public bool CharityListing { get; set; }
        [XmlIgnore] public bool CharityListingSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CrossPromotionsType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaymentDetailsType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReviseStatusType
    {
        public bool ItemRevised { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SearchDetailsType
    {
        public bool BuyItNowEnabled { get; set; }
        [XmlIgnore] public bool BuyItNowEnabledSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ExtendedProducerResponsibilityType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CustomPoliciesType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ExtendedContactDetailsType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BuyerProtectionDetailsType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BusinessSellerDetailsType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RegulatoryType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class UnitInfoType
    {
        public string UnitType { get; set; }
        public double UnitQuantity { get; set; }
        [XmlIgnore] public bool UnitQuantitySpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class DigitalGoodInfoType
    {
        public bool DigitalDelivery { get; set; }
        [XmlIgnore] public bool DigitalDeliverySpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ItemPolicyViolationType
    {
        public long PolicyID { get; set; }
        [XmlIgnore] public bool PolicyIDSpecified { get; set; }
        public string PolicyText { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class QuantityRestrictionPerBuyerInfoType
    {
        public int MaximumQuantity { get; set; }
        [XmlIgnore] public bool MaximumQuantitySpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PickupInStoreDetailsType
    {
        public bool EligibleForPickupInStore { get; set; }
        [XmlIgnore] public bool EligibleForPickupInStoreSpecified { get; set; }
        public bool EligibleForPickupDropOff { get; set; }
        [XmlIgnore] public bool EligibleForPickupDropOffSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingOverrideType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BuyerRequirementDetailsType
    {
        public bool ShipToRegistrationCountry { get; set; }
        [XmlIgnore] public bool ShipToRegistrationCountrySpecified { get; set; }
        public bool ZeroFeedbackScore { get; set; }
        [XmlIgnore] public bool ZeroFeedbackScoreSpecified { get; set; }
        public MaximumItemRequirementsType MaximumItemRequirements { get; set; }
        public MaximumUnpaidItemStrikesInfoType MaximumUnpaidItemStrikesInfo { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MaximumItemRequirementsType
    {
        public int MaximumItemCount { get; set; }
        [XmlIgnore] public bool MaximumItemCountSpecified { get; set; }
        public int MinimumFeedbackScore { get; set; }
        [XmlIgnore] public bool MinimumFeedbackScoreSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MaximumUnpaidItemStrikesInfoType
    {
        public int Count { get; set; }
        [XmlIgnore] public bool CountSpecified { get; set; }
        public string Period { get; set; }
        [XmlIgnore] public bool PeriodSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingDetailsType
    {
        public bool Adult { get; set; }
        [XmlIgnore] public bool AdultSpecified { get; set; }
        public bool BindingAuction { get; set; }
        [XmlIgnore] public bool BindingAuctionSpecified { get; set; }
        public bool CheckoutEnabled { get; set; }
        [XmlIgnore] public bool CheckoutEnabledSpecified { get; set; }
        public AmountType ConvertedBuyItNowPrice { get; set; }
        public AmountType ConvertedStartPrice { get; set; }
        public AmountType ConvertedReservePrice { get; set; }
        public bool HasReservePrice { get; set; }
        [XmlIgnore] public bool HasReservePriceSpecified { get; set; }
        public DateTime StartTime { get; set; }
        [XmlIgnore] public bool StartTimeSpecified { get; set; }
        public DateTime EndTime { get; set; }
        [XmlIgnore] public bool EndTimeSpecified { get; set; }
        public string ViewItemURL { get; set; }
        public bool HasUnansweredQuestions { get; set; }
        [XmlIgnore] public bool HasUnansweredQuestionsSpecified { get; set; }
        public bool HasPublicMessages { get; set; }
        [XmlIgnore] public bool HasPublicMessagesSpecified { get; set; }
        public string SecondChanceOriginalItemID { get; set; }
        public string ViewItemURLForNaturalSearch { get; set; }
        public AmountType MinimumBestOfferPrice { get; set; }
        public AmountType BestOfferAutoAcceptPrice { get; set; }
        public string RelistedItemID { get; set; }
        public EndReasonCodeType EndingReason { get; set; }
        [XmlIgnore] public bool EndingReasonSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellingStatusType
    {
        public int BidCount { get; set; }
        [XmlIgnore] public bool BidCountSpecified { get; set; }
        public AmountType BidIncrement { get; set; }
        public AmountType ConvertedCurrentPrice { get; set; }
        public AmountType CurrentPrice { get; set; }
        public UserType HighBidder { get; set; }
        public int LeadCount { get; set; }
        [XmlIgnore] public bool LeadCountSpecified { get; set; }
        public AmountType MinimumToBid { get; set; }
        public int QuantitySold { get; set; }
        [XmlIgnore] public bool QuantitySoldSpecified { get; set; }
        public bool ReserveMet { get; set; }
        [XmlIgnore] public bool ReserveMetSpecified { get; set; }
        public bool SecondChanceEligible { get; set; }
        [XmlIgnore] public bool SecondChanceEligibleSpecified { get; set; }
        public ListingStatusCodeType ListingStatus { get; set; }
        [XmlIgnore] public bool ListingStatusSpecified { get; set; }
        public int QuantitySoldByPickupInStore { get; set; }
        [XmlIgnore] public bool QuantitySoldByPickupInStoreSpecified { get; set; }
        public PromotionalSaleDetailsType PromotionalSaleDetails { get; set; }
        public bool AdminEnded { get; set; }
        [XmlIgnore] public bool AdminEndedSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PromotionalSaleDetailsType
    {
        public AmountType OriginalPrice { get; set; }
        public DateTime StartTime { get; set; }
        [XmlIgnore] public bool StartTimeSpecified { get; set; }
        public DateTime EndTime { get; set; }
        [XmlIgnore] public bool EndTimeSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class StorefrontType
    {
        public long StoreCategoryID { get; set; }
        public long StoreCategory2ID { get; set; }
        public string StoreURL { get; set; }
        public string StoreName { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VATDetailsType
    {
        public bool BusinessSeller { get; set; }
        [XmlIgnore] public bool BusinessSellerSpecified { get; set; }
        public bool RestrictedToBusiness { get; set; }
        [XmlIgnore] public bool RestrictedToBusinessSpecified { get; set; }
        public float VATPercent { get; set; }
        [XmlIgnore] public bool VATPercentSpecified { get; set; }
        public string VATSite { get; set; }
        public string VATID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BestOfferDetailsType
    {
        public int BestOfferCount { get; set; }
        [XmlIgnore] public bool BestOfferCountSpecified { get; set; }
        public bool BestOfferEnabled { get; set; }
        [XmlIgnore] public bool BestOfferEnabledSpecified { get; set; }
        public AmountType BestOffer { get; set; }
        public BestOfferStatusCodeType BestOfferStatus { get; set; }
        [XmlIgnore] public bool BestOfferStatusSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PictureDetailsType
    {
        public GalleryTypeCodeType GalleryType { get; set; }
        [XmlIgnore] public bool GalleryTypeSpecified { get; set; }
        public string PhotoDisplay { get; set; }
        [XmlElement("PictureURL")] public string[] PictureURL { get; set; }
        public string PictureSource { get; set; }
        [XmlIgnore] public bool PictureSourceSpecified { get; set; }
        public string GalleryStatus { get; set; }
        [XmlIgnore] public bool GalleryStatusSpecified { get; set; }
        public string GalleryErrorInfo { get; set; }
        [XmlElement("ExternalPictureURL")] public string[] ExternalPictureURL { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ProductListingDetailsType
    {
        public bool IncludeStockPhotoURL { get; set; }
        public bool UseStockPhotoURLAsGallery { get; set; }
        public string StockPhotoURL { get; set; }
        public string ProductReferenceID { get; set; }
        public string DetailsURL { get; set; }
        public string ISBN { get; set; }
        public string UPC { get; set; }
        public string EAN { get; set; }
        public BrandMPNType BrandMPN { get; set; }
        public bool IncludeeBayProductDetails { get; set; }
        [XmlElement("NameValueList")] public NameValueListType[] NameValueList { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BrandMPNType
    {
        public string Brand { get; set; }
        public string MPN { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ItemCompatibilityListType
    {
        [XmlElement("Compatibility")] public ItemCompatibilityType[] Compatibility { get; set; }
        public bool ReplaceAll { get; set; }
        [XmlIgnore] public bool ReplaceAllSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ItemCompatibilityType
    {
        public bool Delete { get; set; }
        [XmlElement("NameValueList")] public NameValueListType[] NameValueList { get; set; }
        public string CompatibilityNotes { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class DiscountPriceInfoType
    {
        public AmountType OriginalRetailPrice { get; set; }
        public AmountType MinimumAdvertisedPrice { get; set; }
        public string MinimumAdvertisedPriceExposure { get; set; }
        [XmlIgnore] public bool MinimumAdvertisedPriceExposureSpecified { get; set; }
        public PricingTreatmentCodeType PricingTreatment { get; set; }
        [XmlIgnore] public bool PricingTreatmentSpecified { get; set; }
        public bool SoldOneBay { get; set; }
        public bool SoldOffeBay { get; set; }
        public AmountType MadeForOutletComparisonPrice { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerProfilesType
    {
        public SellerShippingProfileType SellerShippingProfile { get; set; }
        public SellerReturnProfileType SellerReturnProfile { get; set; }
        public SellerPaymentProfileType SellerPaymentProfile { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerShippingProfileType
    {
        public long ShippingProfileID { get; set; }
        [XmlIgnore] public bool ShippingProfileIDSpecified { get; set; }
        public string ShippingProfileName { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerReturnProfileType
    {
        public long ReturnProfileID { get; set; }
        [XmlIgnore] public bool ReturnProfileIDSpecified { get; set; }
        public string ReturnProfileName { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerPaymentProfileType
    {
        public long PaymentProfileID { get; set; }
        [XmlIgnore] public bool PaymentProfileIDSpecified { get; set; }
        public string PaymentProfileName { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingServiceCostOverrideType
    {
        public int ShippingServicePriority { get; set; }
        [XmlIgnore] public bool ShippingServicePrioritySpecified { get; set; }
        public ShippingServiceType ShippingServiceType { get; set; }
        [XmlIgnore] public bool ShippingServiceTypeSpecified { get; set; }
        public AmountType ShippingServiceCost { get; set; }
        public AmountType ShippingServiceAdditionalCost { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShipPackageDetailsType
    {
        public MeasurementSystemCodeType MeasurementUnit { get; set; }
        [XmlIgnore] public bool MeasurementUnitSpecified { get; set; }
        public MeasureType PackageDepth { get; set; }
        public MeasureType PackageLength { get; set; }
        public MeasureType PackageWidth { get; set; }
        public bool ShippingIrregular { get; set; }
        [XmlIgnore] public bool ShippingIrregularSpecified { get; set; }
        public ShippingPackageCodeType ShippingPackage { get; set; }
        [XmlIgnore] public bool ShippingPackageSpecified { get; set; }
        public MeasureType WeightMajor { get; set; }
        public MeasureType WeightMinor { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReturnPolicyType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VariationsType
    {
        [XmlElement("Variation")] public VariationType[] Variation { get; set; }
        [XmlElement("Pictures")] public PicturesType[] Pictures { get; set; }
        [XmlArrayItem("NameValueList", IsNullable = false)] public NameValueListType[] VariationSpecificsSet { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VariationType
    {
        public string SKU { get; set; }
        public AmountType StartPrice { get; set; }
        public int Quantity { get; set; }
        [XmlIgnore] public bool QuantitySpecified { get; set; }
        [XmlArrayItem("NameValueList", IsNullable = false)] public NameValueListType[] VariationSpecifics { get; set; }
        public int UnitsAvailable { get; set; }
        [XmlIgnore] public bool UnitsAvailableSpecified { get; set; }
        public SellingStatusType SellingStatus { get; set; }
        public string VariationTitle { get; set; }
        public VariationProductListingDetailsType VariationProductListingDetails { get; set; }
        public DiscountPriceInfoType DiscountPriceInfo { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VariationProductListingDetailsType
    {
        public string ISBN { get; set; }
        public string UPC { get; set; }
        public string EAN { get; set; }
        [XmlElement("NameValueList")] public NameValueListType[] NameValueList { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PicturesType
    {
        public string VariationSpecificName { get; set; }
        [XmlElement("VariationSpecificPictureSet")] public VariationSpecificPictureSetType[] VariationSpecificPictureSet { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VariationSpecificPictureSetType
    {
        public string VariationSpecificValue { get; set; }
        [XmlElement("PictureURL")] public string[] PictureURL { get; set; }
        [XmlElement("ExternalPictureURL")] public string[] ExternalPictureURL { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingDetailsType
    {
        public SalesTaxType SalesTax { get; set; }
        [XmlArrayItem("TaxJurisdiction", IsNullable = false)] public TaxJurisdictionType[] TaxTable { get; set; }
        [XmlElement("ShipmentTrackingDetails")] public ShipmentTrackingDetailsType[] ShipmentTrackingDetails { get; set; }
        public int SellingManagerSalesRecordNumber { get; set; }
        [XmlIgnore] public bool SellingManagerSalesRecordNumberSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SalesTaxType
    {
        public float SalesTaxPercent { get; set; }
        [XmlIgnore] public bool SalesTaxPercentSpecified { get; set; }
        public string SalesTaxState { get; set; }
        public bool ShippingIncludedInTax { get; set; }
        [XmlIgnore] public bool ShippingIncludedInTaxSpecified { get; set; }
        public AmountType SalesTaxAmount { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShipmentTrackingDetailsType
    {
        public string ShippingCarrierUsed { get; set; }
        public string ShipmentTrackingNumber { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShipmentType
    {
        [XmlElement("ShipmentTrackingDetails")] public ShipmentTrackingDetailsType[] ShipmentTrackingDetails { get; set; }
        public DateTime ShippedTime { get; set; }
        [XmlIgnore] public bool ShippedTimeSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingServiceOptionsType
    {
        public string ShippingService { get; set; }
        public AmountType ShippingServiceCost { get; set; }
        public AmountType ShippingServiceAdditionalCost { get; set; }
        public int ShippingServicePriority { get; set; }
        [XmlIgnore] public bool ShippingServicePrioritySpecified { get; set; }
        public AmountType ShippingInsuranceCost { get; set; }
        public AmountType ImportCharge { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingCostSummaryType
    {
        public AmountType ShippingServiceCost { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class OrderType
    {
        public string OrderID { get; set; }
        public OrderStatusCodeType OrderStatus { get; set; }
        [XmlIgnore] public bool OrderStatusSpecified { get; set; }
        public AmountType AdjustmentAmount { get; set; }
        public AmountType AmountPaid { get; set; }
        public AmountType AmountSaved { get; set; }
        public CheckoutStatusType CheckoutStatus { get; set; }
        public ShippingDetailsType ShippingDetails { get; set; }
        public string CreatingUserRole { get; set; }
        [XmlIgnore] public bool CreatingUserRoleSpecified { get; set; }
        public DateTime CreatedTime { get; set; }
        [XmlIgnore] public bool CreatedTimeSpecified { get; set; }
        [XmlElement("PaymentMethods")] public BuyerPaymentMethodCodeType[] PaymentMethods { get; set; }
        public AddressType ShippingAddress { get; set; }
        public ShippingServiceOptionsType ShippingServiceSelected { get; set; }
        public AmountType Subtotal { get; set; }
        public AmountType Total { get; set; }
        [XmlArrayItem("Transaction", IsNullable = false)] public TransactionType[] TransactionArray { get; set; }
        public string BuyerUserID { get; set; }
        public DateTime PaidTime { get; set; }
        [XmlIgnore] public bool PaidTimeSpecified { get; set; }
        public DateTime ShippedTime { get; set; }
        [XmlIgnore] public bool ShippedTimeSpecified { get; set; }
        public string PaymentHoldStatus { get; set; }
        [XmlIgnore] public bool PaymentHoldStatusSpecified { get; set; }
        public AmountType RefundAmount { get; set; }
        public string RefundStatus { get; set; }
        public bool IsMultiLegShipping { get; set; }
        [XmlIgnore] public bool IsMultiLegShippingSpecified { get; set; }
        public MultiLegShippingDetailsType MultiLegShippingDetails { get; set; }
        public PaymentsInformationType MonetaryDetails { get; set; }
        public string SellerUserID { get; set; }
        public string CancelStatus { get; set; }
        [XmlIgnore] public bool CancelStatusSpecified { get; set; }
        public string BuyerCheckoutMessage { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CheckoutStatusType
    {
        public string eBayPaymentStatus { get; set; }
        [XmlIgnore] public bool eBayPaymentStatusSpecified { get; set; }
        public DateTime LastModifiedTime { get; set; }
        [XmlIgnore] public bool LastModifiedTimeSpecified { get; set; }
        public string PaymentMethod { get; set; }
        [XmlIgnore] public bool PaymentMethodSpecified { get; set; }
        public string Status { get; set; }
        [XmlIgnore] public bool StatusSpecified { get; set; }
        public bool IntegratedMerchantCreditCardEnabled { get; set; }
        [XmlIgnore] public bool IntegratedMerchantCreditCardEnabledSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MultiLegShippingDetailsType
    {
        public MultiLegShipmentType SellerShipmentToLogisticsProvider { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MultiLegShipmentType
    {
        public AddressType ShipToAddress { get; set; }
        public MultiLegShippingServiceType ShippingServiceDetails { get; set; }
        public int ShippingTimeMin { get; set; }
        [XmlIgnore] public bool ShippingTimeMinSpecified { get; set; }
        public int ShippingTimeMax { get; set; }
        [XmlIgnore] public bool ShippingTimeMaxSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MultiLegShippingServiceType
    {
        public string ShippingService { get; set; }
        public AmountType TotalShippingCost { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaymentsInformationType
    {
        public PaymentInformationType Payments { get; set; }
        public RefundInformationType Refunds { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaymentInformationType
    {
        [XmlElement("Payment")] public PaymentTransactionType[] Payment { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RefundInformationType
    {
        [XmlElement("Refund")] public RefundTransactionInfoType[] Refund { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaymentTransactionType
    {
        public string PaymentStatus { get; set; }
        public string Payer { get; set; }
        public string Payee { get; set; }
        public DateTime PaymentTime { get; set; }
        [XmlIgnore] public bool PaymentTimeSpecified { get; set; }
        public AmountType PaymentAmount { get; set; }
        public string ReferenceID { get; set; }
        public AmountType FeeOrCreditAmount { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RefundTransactionInfoType
    {
        public string RefundStatus { get; set; }
        public string RefundType { get; set; }
        public string RefundTo { get; set; }
        public DateTime RefundTime { get; set; }
        [XmlIgnore] public bool RefundTimeSpecified { get; set; }
        public AmountType RefundAmount { get; set; }
        public string ReferenceID { get; set; }
        public AmountType FeeOrCreditAmount { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class TransactionType
    {
        public AmountType AmountPaid { get; set; }
        public AmountType AdjustmentAmount { get; set; }
        public AmountType ConvertedAdjustmentAmount { get; set; }
        public UserType Buyer { get; set; }
        public ShippingDetailsType ShippingDetails { get; set; }
        public AmountType ConvertedAmountPaid { get; set; }
        public AmountType ConvertedTransactionPrice { get; set; }
        public DateTime CreatedDate { get; set; }
        [XmlIgnore] public bool CreatedDateSpecified { get; set; }
        public string DepositType { get; set; }
        [XmlIgnore] public bool DepositTypeSpecified { get; set; }
        public ItemType Item { get; set; }
        public int QuantityPurchased { get; set; }
        [XmlIgnore] public bool QuantityPurchasedSpecified { get; set; }
        public TransactionStatusType Status { get; set; }
        public string TransactionID { get; set; }
        public AmountType TransactionPrice { get; set; }
        public bool BestOfferSale { get; set; }
        [XmlIgnore] public bool BestOfferSaleSpecified { get; set; }
        public ShippingServiceOptionsType ShippingServiceSelected { get; set; }
        public string BuyerCheckoutMessage { get; set; }
        public string BuyerPaidStatus { get; set; }
        public string SellerPaidStatus { get; set; }
        [XmlIgnore] public bool SellerPaidStatusSpecified { get; set; }
        public DateTime PaidTime { get; set; }
        [XmlIgnore] public bool PaidTimeSpecified { get; set; }
        public DateTime ShippedTime { get; set; }
        [XmlIgnore] public bool ShippedTimeSpecified { get; set; }
        public AmountType TotalPrice { get; set; }
        public FeedbackInfoType FeedbackLeft { get; set; }
        public FeedbackInfoType FeedbackReceived { get; set; }
        public OrderType ContainingOrder { get; set; }
        public double? FinalValueFee { get; set; }
        public SiteCodeType TransactionSiteID { get; set; }
        [XmlIgnore] public bool TransactionSiteIDSpecified { get; set; }
        public string Platform { get; set; }
        [XmlIgnore] public bool PlatformSpecified { get; set; }
        public VariationType Variation { get; set; }
        public string PaisaPayID { get; set; }
        public TaxesType Taxes { get; set; }
        public string OrderLineItemID { get; set; }
        public bool SellerContactBuyerByEmail { get; set; }
        [XmlIgnore] public bool SellerContactBuyerByEmailSpecified { get; set; }
        public DateTime InvoiceSentTime { get; set; }
        [XmlIgnore] public bool InvoiceSentTimeSpecified { get; set; }
        public bool IntangibleItem { get; set; }
        [XmlIgnore] public bool IntangibleItemSpecified { get; set; }
        public AmountType RefundAmount { get; set; }
        public bool IsMultiLegShipping { get; set; }
        [XmlIgnore] public bool IsMultiLegShippingSpecified { get; set; }
        public ListingCheckoutRedirectPreferenceType ListingCheckoutRedirectPreference { get; set; }
        public AmountType ActualShippingCost { get; set; }
        public AmountType ActualHandlingCost { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class TransactionStatusType
    {
        public string eBayPaymentStatus { get; set; }
        [XmlIgnore] public bool eBayPaymentStatusSpecified { get; set; }
        public string CheckoutStatus { get; set; }
        [XmlIgnore] public bool CheckoutStatusSpecified { get; set; }
        public DateTime LastTimeModified { get; set; }
        [XmlIgnore] public bool LastTimeModifiedSpecified { get; set; }
        public string PaymentMethodUsed { get; set; }
        [XmlIgnore] public bool PaymentMethodUsedSpecified { get; set; }
        public string CompleteStatus { get; set; }
        [XmlIgnore] public bool CompleteStatusSpecified { get; set; }
        public bool BuyerSelectedShipping { get; set; }
        [XmlIgnore] public bool BuyerSelectedShippingSpecified { get; set; }
        public string PaymentHoldStatus { get; set; }
        [XmlIgnore] public bool PaymentHoldStatusSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class FeedbackInfoType
    {
        public string CommentText { get; set; }
        public CommentTypeCodeType CommentType { get; set; }
        [XmlIgnore] public bool CommentTypeSpecified { get; set; }
        public string TargetUser { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class TaxesType
    {
        public AmountType TotalTaxAmount { get; set; }
        [XmlElement("TaxDetails")] public TaxDetailsType[] TaxDetails { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class TaxDetailsType
    {
        public string Imposition { get; set; }
        public string TaxDescription { get; set; }
        public AmountType TaxAmount { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingCheckoutRedirectPreferenceType
    {
        public string ProStoresStoreName { get; set; }
        public string SellerThirdPartyUsername { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class FeedbackDetailType
    {
        public string CommentingUser { get; set; }
        public int CommentingUserScore { get; set; }
        [XmlIgnore] public bool CommentingUserScoreSpecified { get; set; }
        public string CommentText { get; set; }
        public DateTime CommentTime { get; set; }
        public CommentTypeCodeType CommentType { get; set; }
        public string ItemID { get; set; }
        public string Role { get; set; }
        public string FeedbackID { get; set; }
        public string TransactionID { get; set; }
        public string OrderLineItemID { get; set; }
        public string ItemTitle { get; set; }
        public AmountType ItemPrice { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MemberMessageType
    {
        public MessageTypeCodeType MessageType { get; set; }
        [XmlIgnore] public bool MessageTypeSpecified { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        [XmlElement("RecipientID")] public string[] RecipientID { get; set; }
        public string ParentMessageID { get; set; }
        public string SenderID { get; set; }
        public string SenderEmail { get; set; }
        public string MessageID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class MemberMessageExchangeType
    {
        public ItemType Item { get; set; }
        public MemberMessageType Question { get; set; }
        [XmlElement("Response")] public string[] Response { get; set; }
        public string MessageStatus { get; set; }
        [XmlIgnore] public bool MessageStatusSpecified { get; set; }
        public DateTime CreationDate { get; set; }
        [XmlIgnore] public bool CreationDateSpecified { get; set; }
        public DateTime LastModifiedDate { get; set; }
        [XmlIgnore] public bool LastModifiedDateSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BestOfferType
    {
        public string BestOfferID { get; set; }
        public DateTime ExpirationTime { get; set; }
        [XmlIgnore] public bool ExpirationTimeSpecified { get; set; }
        public UserType Buyer { get; set; }
        public AmountType Price { get; set; }
        public BestOfferStatusCodeType Status { get; set; }
        [XmlIgnore] public bool StatusSpecified { get; set; }
        public int Quantity { get; set; }
        [XmlIgnore] public bool QuantitySpecified { get; set; }
        public string BuyerMessage { get; set; }
        public string SellerMessage { get; set; }
        public string BestOfferCodeType { get; set; }
        [XmlIgnore] public bool BestOfferCodeTypeSpecified { get; set; }
        public string CallStatus { get; set; }
        public bool ImmediatePayEligible { get; set; }
        [XmlIgnore] public bool ImmediatePayEligibleSpecified { get; set; }
        public bool NewBestOffer { get; set; }
        [XmlIgnore] public bool NewBestOfferSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class StoreType
    {
        public string Name { get; set; }
        public string SubscriptionLevel { get; set; }
        [XmlIgnore] public bool SubscriptionLevelSpecified { get; set; }
        public string Description { get; set; }
        public string URL { get; set; }
        public string URLPath { get; set; }
        [XmlArrayItem("CustomCategory", IsNullable = false)] public StoreCustomCategoryType[] CustomCategories { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class StoreCustomCategoryType
    {
        public long CategoryID { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        [XmlElement("ChildCategory")] public StoreCustomCategoryType[] ChildCategory { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerProfilePreferencesType
    {
        public bool SellerProfileOptedIn { get; set; }
        [XmlIgnore] public bool SellerProfileOptedInSpecified { get; set; }
        [XmlArrayItem("SupportedSellerProfile", IsNullable = false)] public SupportedSellerProfileType[] SupportedSellerProfiles { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SupportedSellerProfileType
    {
        public long ProfileID { get; set; }
        [XmlIgnore] public bool ProfileIDSpecified { get; set; }
        public string ProfileType { get; set; }
        public string ProfileName { get; set; }
        public string ShortSummary { get; set; }
        [XmlElement("CategoryGroup")] public CategoryGroupType[] CategoryGroup { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CategoryGroupType
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}

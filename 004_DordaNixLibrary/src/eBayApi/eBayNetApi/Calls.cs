// eBay Trading API schema types (urn:ebay:apis:eBLBaseComponents), in the style of the xsd-generated
// classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;
using Ebay.Api.Shipping;
using Library.Models.Ebay.XML;
using DordaNix.Library.Models.eBay;

namespace DordaNix.Library
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AbstractRequestType
    {
        [XmlElement("DetailLevel")] public DetailLevelCodeType[] DetailLevel { get; set; }
        public string ErrorLanguage { get; set; }
        public string Version { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AbstractResponseType
    {
        public DateTime Timestamp { get; set; }
        public AckCodeType Ack { get; set; }
        [XmlElement("Errors")] public ErrorType[] Errors { get; set; }
        public string Version { get; set; }
        public string Build { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ErrorType
    {
        public string ShortMessage { get; set; }
        public string LongMessage { get; set; }
        public string ErrorCode { get; set; }
        public SeverityCodeType SeverityCode { get; set; }
        [XmlElement("ErrorParameters")] public ErrorParameterType[] ErrorParameters { get; set; }
        public ErrorClassificationCodeType ErrorClassification { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ErrorParameterType
    {
        [XmlAttribute] public string ParamID { get; set; }
        public string Value { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaginationType
    {
        public int EntriesPerPage { get; set; }
        [XmlIgnore] public bool EntriesPerPageSpecified { get; set; }
        public int PageNumber { get; set; }
        [XmlIgnore] public bool PageNumberSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaginationResultType
    {
        public int TotalNumberOfPages { get; set; }
        [XmlIgnore] public bool TotalNumberOfPagesSpecified { get; set; }
        public int TotalNumberOfEntries { get; set; }
        [XmlIgnore] public bool TotalNumberOfEntriesSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class EndItemRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public EndReasonCodeType EndingReason { get; set; }
        [XmlIgnore] public bool EndingReasonSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class EndItemResponseType : AbstractResponseType
    {
        public DateTime EndTime { get; set; }
        [XmlIgnore] public bool EndTimeSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RelistItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
        [XmlElement("DeletedField")] public string[] DeletedField { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RelistItemResponseType : AbstractResponseType
    {
        public string ItemID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RelistFixedPriceItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
        [XmlElement("DeletedField")] public string[] DeletedField { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RelistFixedPriceItemResponseType : AbstractResponseType
    {
        public string ItemID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddItemResponseType : AbstractResponseType
    {
        public string ItemID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [XmlArrayItem("Fee", IsNullable = false)] public FeeType[] Fees { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddFixedPriceItemResponseType : AbstractResponseType
    {
        public string ItemID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [XmlArrayItem("Fee", IsNullable = false)] public FeeType[] Fees { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VerifyAddItemResponseType : AbstractResponseType
    {
        [XmlArrayItem("Fee", IsNullable = false)] public FeeType[] Fees { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VerifyAddFixedPriceItemResponseType : AbstractResponseType
    {
        [XmlArrayItem("Fee", IsNullable = false)] public FeeType[] Fees { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class FeeType
    {
        public string Name { get; set; }
        public AmountType Fee { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetItemRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public bool IncludeWatchCount { get; set; }
        [XmlIgnore] public bool IncludeWatchCountSpecified { get; set; }
        public bool IncludeItemSpecifics { get; set; }
        [XmlIgnore] public bool IncludeItemSpecificsSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetItemResponseType : AbstractResponseType
    {
        public ItemType Item { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetSellerListResponseType : AbstractResponseType
    {
        public PaginationResultType PaginationResult { get; set; }
        public bool HasMoreItems { get; set; }
        [XmlIgnore] public bool HasMoreItemsSpecified { get; set; }
        [XmlArrayItem("Item", IsNullable = false)] public ItemType[] ItemArray { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetMyMessagesRequestType : AbstractRequestType
    {
        public DateTime StartTime { get; set; }
        [XmlIgnore] public bool StartTimeSpecified { get; set; }
        public DateTime EndTime { get; set; }
        [XmlIgnore] public bool EndTimeSpecified { get; set; }
        public PaginationType Pagination { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetMyMessagesResponseType : AbstractResponseType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetMemberMessagesRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public MessageTypeCodeType MailMessageType { get; set; }
        [XmlIgnore] public bool MailMessageTypeSpecified { get; set; }
        public DateTime StartCreationTime { get; set; }
        [XmlIgnore] public bool StartCreationTimeSpecified { get; set; }
        public DateTime EndCreationTime { get; set; }
        [XmlIgnore] public bool EndCreationTimeSpecified { get; set; }
        public PaginationType Pagination { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetMemberMessagesResponseType : AbstractResponseType
    {
        [XmlArrayItem("MemberMessageExchange", IsNullable = false)] public MemberMessageExchangeType[] MemberMessage { get; set; }
        public PaginationResultType PaginationResult { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddMemberMessageRTQRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public MemberMessageType MemberMessage { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddMemberMessageRTQResponseType : AbstractResponseType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetBestOffersRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public string BestOfferID { get; set; }
        public BestOfferStatusCodeType BestOfferStatus { get; set; }
        [XmlIgnore] public bool BestOfferStatusSpecified { get; set; }
        public PaginationType Pagination { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetBestOffersResponseType : AbstractResponseType
    {
        [XmlArrayItem("BestOffer", IsNullable = false)] public BestOfferType[] BestOfferArray { get; set; }
        public PaginationResultType PaginationResult { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RespondToBestOfferRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        [XmlElement("BestOfferID")] public string[] BestOfferID { get; set; }
        public BestOfferActionCodeType Action { get; set; }
        [XmlIgnore] public bool ActionSpecified { get; set; }
        public string SellerResponse { get; set; }
        public AmountType CounterOfferPrice { get; set; }
        public int CounterOfferQuantity { get; set; }
        [XmlIgnore] public bool CounterOfferQuantitySpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RespondToBestOfferResponseType : AbstractResponseType
    {
        [XmlArrayItem("BestOffer", IsNullable = false)] public BestOfferType[] RespondToBestOffer { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetOrdersRequestType : AbstractRequestType
    {
        [XmlArrayItem("OrderID", IsNullable = false)] public string[] OrderIDArray { get; set; }
        public DateTime CreateTimeFrom { get; set; }
        [XmlIgnore] public bool CreateTimeFromSpecified { get; set; }
        public DateTime CreateTimeTo { get; set; }
        [XmlIgnore] public bool CreateTimeToSpecified { get; set; }
        public DateTime ModTimeFrom { get; set; }
        [XmlIgnore] public bool ModTimeFromSpecified { get; set; }
        public DateTime ModTimeTo { get; set; }
        [XmlIgnore] public bool ModTimeToSpecified { get; set; }
        public PaginationType Pagination { get; set; }
        public SortOrderCodeType SortingOrder { get; set; }
        [XmlIgnore] public bool SortingOrderSpecified { get; set; }
        public bool IncludeFinalValueFee { get; set; }
        [XmlIgnore] public bool IncludeFinalValueFeeSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetOrdersResponseType : AbstractResponseType
    {
        public PaginationResultType PaginationResult { get; set; }
        public bool HasMoreOrders { get; set; }
        [XmlIgnore] public bool HasMoreOrdersSpecified { get; set; }
        public OrderArrayType OrderArray { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class OrderArrayType
    {
        [XmlElement("Order")] public OrderType[] Order { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CompleteSaleRequestType : AbstractRequestType
    {
        public string OrderLineItemID { get; set; }
        public ShipmentType Shipment { get; set; }
        public bool Paid { get; set; }
        [XmlIgnore] public bool PaidSpecified { get; set; }
        public bool Shipped { get; set; }
        [XmlIgnore] public bool ShippedSpecified { get; set; }
        public string OrderID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CompleteSaleResponseType : AbstractResponseType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class LeaveFeedbackRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public string CommentText { get; set; }
        public CommentTypeCodeType CommentType { get; set; }
        [XmlIgnore] public bool CommentTypeSpecified { get; set; }
        public string TransactionID { get; set; }
        public string TargetUser { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class LeaveFeedbackResponseType : AbstractResponseType
    {
        public string FeedbackID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetFeedbackRequestType : AbstractRequestType
    {
        public FeedbackTypeCodeType FeedbackType { get; set; }
        [XmlIgnore] public bool FeedbackTypeSpecified { get; set; }
        public PaginationType Pagination { get; set; }
        public string OrderLineItemID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetFeedbackResponseType : AbstractResponseType
    {
        [XmlArrayItem("FeedbackDetail", IsNullable = false)] public FeedbackDetailType[] FeedbackDetailArray { get; set; }
        public PaginationResultType PaginationResult { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetUserRequestType : AbstractRequestType
    {
        public bool IncludeFeatureEligibility { get; set; }
        [XmlIgnore] public bool IncludeFeatureEligibilitySpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetUserResponseType : AbstractResponseType
    {
        public UserType User { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetStoreRequestType : AbstractRequestType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetStoreResponseType : AbstractResponseType
    {
        public StoreType Store { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetShippingDiscountProfilesRequestType : AbstractRequestType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetShippingDiscountProfilesResponseType : AbstractResponseType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetUserPreferencesResponseType : AbstractResponseType
    {
        public SellerProfilePreferencesType SellerProfilePreferences { get; set; }
        public bool OutOfStockControlPreference { get; set; }
        [XmlIgnore] public bool OutOfStockControlPreferenceSpecified { get; set; }
        public bool OfferGlobalShippingProgramPreference { get; set; }
        [XmlIgnore] public bool OfferGlobalShippingProgramPreferenceSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetCategoriesResponseType : AbstractResponseType
    {
        [XmlArrayItem("Category", IsNullable = false)] public CategoryType[] CategoryArray { get; set; }
        public int CategoryCount { get; set; }
        [XmlIgnore] public bool CategoryCountSpecified { get; set; }
        public string CategoryVersion { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetCategoryFeaturesResponseType : AbstractResponseType
    {
        public string CategoryVersion { get; set; }
        [XmlElement("Category")] public CategoryFeatureType[] Category { get; set; }
        public SiteDefaultsType SiteDefaults { get; set; }
        public FeatureDefinitionsType FeatureDefinitions { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetCategoryMappingsResponseType : AbstractResponseType
    {
        [XmlElement("CategoryMapping")] public CategoryMappingType[] CategoryMapping { get; set; }
        public string CategoryVersion { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CategoryMappingType
    {
        [XmlAttribute] public string oldID { get; set; }
        [XmlAttribute] public string id { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetDescriptionTemplatesResponseType : AbstractResponseType
    {
        [XmlElement("DescriptionTemplate")] public DescriptionTemplateType[] DescriptionTemplate { get; set; }
        [XmlElement("ThemeGroup")] public ThemeGroupType[] ThemeGroup { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class DescriptionTemplateType
    {
        public int GroupID { get; set; }
        public int ID { get; set; }
        public string ImageURL { get; set; }
        public string Name { get; set; }
        public string TemplateXML { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ThemeGroupType
    {
        public int GroupID { get; set; }
        public string GroupName { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetUserPreferencesRequestType : AbstractRequestType
    {
        public bool ShowBidderNoticePreferences { get; set; }
        public bool ShowCombinedPaymentPreferences { get; set; }
        public bool ShowSellerPaymentPreferences { get; set; }
        public bool ShowEndOfAuctionEmailPreferences { get; set; }
        [XmlIgnore] public bool ShowEndOfAuctionEmailPreferencesSpecified { get; set; }
        public bool ShowSellerFavoriteItemPreferences { get; set; }
        [XmlIgnore] public bool ShowSellerFavoriteItemPreferencesSpecified { get; set; }
        public bool ShowProStoresPreferences { get; set; }
        [XmlIgnore] public bool ShowProStoresPreferencesSpecified { get; set; }
        public bool ShowEmailShipmentTrackingNumberPreference { get; set; }
        [XmlIgnore] public bool ShowEmailShipmentTrackingNumberPreferenceSpecified { get; set; }
        public bool ShowRequiredShipPhoneNumberPreference { get; set; }
        [XmlIgnore] public bool ShowRequiredShipPhoneNumberPreferenceSpecified { get; set; }
        public bool ShowSellerExcludeShipToLocationPreference { get; set; }
        [XmlIgnore] public bool ShowSellerExcludeShipToLocationPreferenceSpecified { get; set; }
        public bool ShowUnpaidItemAssistancePreference { get; set; }
        [XmlIgnore] public bool ShowUnpaidItemAssistancePreferenceSpecified { get; set; }
        public bool ShowPurchaseReminderEmailPreferences { get; set; }
        [XmlIgnore] public bool ShowPurchaseReminderEmailPreferencesSpecified { get; set; }
        public bool ShowUnpaidItemAssistanceExclusionList { get; set; }
        [XmlIgnore] public bool ShowUnpaidItemAssistanceExclusionListSpecified { get; set; }
        public bool ShowSellerProfilePreferences { get; set; }
        public bool ShowSellerReturnPreferences { get; set; }
        [XmlIgnore] public bool ShowSellerReturnPreferencesSpecified { get; set; }
        public bool ShowGlobalShippingProgramPreference { get; set; }
        [XmlIgnore] public bool ShowGlobalShippingProgramPreferenceSpecified { get; set; }
        public bool ShowDispatchCutoffTimePreferences { get; set; }
        [XmlIgnore] public bool ShowDispatchCutoffTimePreferencesSpecified { get; set; }
        public bool ShowGlobalShippingProgramListingPreference { get; set; }
        [XmlIgnore] public bool ShowGlobalShippingProgramListingPreferenceSpecified { get; set; }
        public bool ShowOverrideGSPServiceWithIntlServicePreference { get; set; }
        [XmlIgnore] public bool ShowOverrideGSPServiceWithIntlServicePreferenceSpecified { get; set; }
        public bool ShowPickupDropoffPreferences { get; set; }
        [XmlIgnore] public bool ShowPickupDropoffPreferencesSpecified { get; set; }
        public bool ShowOutOfStockControlPreference { get; set; }
        [XmlIgnore] public bool ShowOutOfStockControlPreferenceSpecified { get; set; }
        public bool ShoweBayPLUSPreference { get; set; }
        [XmlIgnore] public bool ShoweBayPLUSPreferenceSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GeteBayDetailsResponseType : AbstractResponseType
    {
        [XmlElement("CountryDetails")] public CountryDetailsType[] CountryDetails { get; set; }
        [XmlElement("CurrencyDetails")] public CurrencyDetailsType[] CurrencyDetails { get; set; }
        [XmlElement("DispatchTimeMaxDetails")] public DispatchTimeMaxDetailsType[] DispatchTimeMaxDetails { get; set; }
        [XmlElement("PaymentOptionDetails")] public PaymentOptionDetailsType[] PaymentOptionDetails { get; set; }
        [XmlElement("RegionDetails")] public RegionDetailsType[] RegionDetails { get; set; }
        [XmlElement("ShippingLocationDetails")] public ShippingLocationDetailsType[] ShippingLocationDetails { get; set; }
        [XmlElement("ShippingServiceDetails")] public ShippingServiceDetailsType[] ShippingServiceDetails { get; set; }
        [XmlElement("SiteDetails")] public SiteDetailsType[] SiteDetails { get; set; }
        [XmlElement("TaxJurisdiction")] public TaxJurisdictionType[] TaxJurisdiction { get; set; }
        [XmlElement("URLDetails")] public URLDetailsType[] URLDetails { get; set; }
        [XmlElement("TimeZoneDetails")] public TimeZoneDetailsType[] TimeZoneDetails { get; set; }
        [XmlElement("ItemSpecificDetails")] public ItemSpecificDetailsType[] ItemSpecificDetails { get; set; }
        [XmlElement("UnitOfMeasurementDetails")] public UnitOfMeasurementDetailsType[] UnitOfMeasurementDetails { get; set; }
        [XmlElement("RegionOfOriginDetails")] public RegionOfOriginDetailsType[] RegionOfOriginDetails { get; set; }
        [XmlElement("ShippingPackageDetails")] public ShippingPackageDetailsType[] ShippingPackageDetails { get; set; }
        [XmlElement("ShippingCarrierDetails")] public ShippingCarrierDetailsType[] ShippingCarrierDetails { get; set; }
        public ReturnPolicyDetailsType ReturnPolicyDetails { get; set; }
        [XmlElement("ListingStartPriceDetails")] public ListingStartPriceDetailsType[] ListingStartPriceDetails { get; set; }
        public VariationDetailsType VariationDetails { get; set; }
        [XmlElement("ExcludeShippingLocationDetails")] public ExcludeShippingLocationDetailsType[] ExcludeShippingLocationDetails { get; set; }
        [XmlElement("RecoupmentPolicyDetails")] public RecoupmentPolicyDetailsType[] RecoupmentPolicyDetails { get; set; }
        [XmlElement("ShippingCategoryDetails")] public ShippingCategoryDetailsType[] ShippingCategoryDetails { get; set; }
        [XmlElement("ListingFeatureDetails")] public ListingFeatureDetailsType[] ListingFeatureDetails { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CountryDetailsType
    {
        public string Country { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class CurrencyDetailsType
    {
        public string Currency { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class DispatchTimeMaxDetailsType
    {
        public int DispatchTimeMax { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PaymentOptionDetailsType
    {
        public string PaymentOption { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RegionDetailsType
    {
        public string RegionID { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingLocationDetailsType
    {
        public string ShippingLocation { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingServiceDetailsType
    {
        public string Description { get; set; }
        public bool ExpeditedService { get; set; }
        [XmlIgnore] public bool ExpeditedServiceSpecified { get; set; }
        public bool InternationalService { get; set; }
        [XmlIgnore] public bool InternationalServiceSpecified { get; set; }
        public string ShippingService { get; set; }
        public int ShippingServiceID { get; set; }
        public int ShippingTimeMax { get; set; }
        [XmlIgnore] public bool ShippingTimeMaxSpecified { get; set; }
        public int ShippingTimeMin { get; set; }
        [XmlIgnore] public bool ShippingTimeMinSpecified { get; set; }
        public string ShippingServiceCode { get; set; }
        [XmlIgnore] public bool ShippingServiceCodeSpecified { get; set; }
        [XmlElement("ServiceType")] public ShippingTypeCodeType[] ServiceType { get; set; }
        [XmlElement("ShippingPackage")] public string[] ShippingPackage { get; set; }
        public bool DimensionsRequired { get; set; }
        [XmlIgnore] public bool DimensionsRequiredSpecified { get; set; }
        public bool ValidForSellingFlow { get; set; }
        [XmlIgnore] public bool ValidForSellingFlowSpecified { get; set; }
        public bool SurchargeApplicable { get; set; }
        [XmlIgnore] public bool SurchargeApplicableSpecified { get; set; }
        [XmlElement("ShippingCarrier")] public string[] ShippingCarrier { get; set; }
        public bool CODService { get; set; }
        [XmlIgnore] public bool CODServiceSpecified { get; set; }
        [XmlElement("DeprecationDetails")] public AnnouncementMessageType[] DeprecationDetails { get; set; }
        public int MappedToShippingServiceID { get; set; }
        [XmlIgnore] public bool MappedToShippingServiceIDSpecified { get; set; }
        public string CostGroupFlat { get; set; }
        [XmlElement("ShippingServicePackageDetails")] public ShippingServicePackageDetailsType[] ShippingServicePackageDetails { get; set; }
        public bool WeightRequired { get; set; }
        [XmlIgnore] public bool WeightRequiredSpecified { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
        public string ShippingCategory { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AnnouncementMessageType
    {
        public DateTime AnnouncementStartTime { get; set; }
        public DateTime EventTime { get; set; }
        public string MessageType { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingServicePackageDetailsType
    {
        public string Name { get; set; }
        public bool DimensionsRequired { get; set; }
        [XmlIgnore] public bool DimensionsRequiredSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SiteDetailsType
    {
        public string Site { get; set; }
        public int SiteID { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class TaxJurisdictionType
    {
        public string JurisdictionID { get; set; }
        public string JurisdictionName { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class URLDetailsType
    {
        public string URLType { get; set; }
        public string URL { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class TimeZoneDetailsType
    {
        public string TimeZoneID { get; set; }
        public string StandardLabel { get; set; }
        public string StandardOffset { get; set; }
        public string DaylightSavingsLabel { get; set; }
        public string DaylightSavingsOffset { get; set; }
        public bool DaylightSavingsInEffect { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ItemSpecificDetailsType
    {
        public int MaxItemSpecificsPerItem { get; set; }
        public int MaxValuesPerName { get; set; }
        public int MaxCharactersPerValue { get; set; }
        public int MaxCharactersPerName { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class UnitOfMeasurementDetailsType
    {
        [XmlElement("UnitOfMeasurement")] public UnitOfMeasurementType[] UnitOfMeasurement { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class UnitOfMeasurementType
    {
        [XmlElement("AlternateText")] public string[] AlternateText { get; set; }
        public string SuggestedText { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RegionOfOriginDetailsType
    {
        public string RegionOfOrigin { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingPackageDetailsType
    {
        public string PackageID { get; set; }
        public string Description { get; set; }
        public string ShippingPackage { get; set; }
        public bool DefaultValue { get; set; }
        public bool DimensionsSupported { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingCarrierDetailsType
    {
        public int ShippingCarrierID { get; set; }
        public string Description { get; set; }
        public string ShippingCarrier { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReturnPolicyDetailsType
    {
        [XmlElement("Refund")] public RefundDetailsType[] Refund { get; set; }
        [XmlElement("ReturnsWithin")] public ReturnsWithinDetailsType[] ReturnsWithin { get; set; }
        [XmlElement("ReturnsAccepted")] public ReturnsAcceptedDetailsType[] ReturnsAccepted { get; set; }
        public bool Description { get; set; }
        [XmlIgnore] public bool DescriptionSpecified { get; set; }
        [XmlElement("WarrantyOffered")] public WarrantyOfferedDetailsType[] WarrantyOffered { get; set; }
        [XmlElement("WarrantyType")] public WarrantyTypeDetailsType[] WarrantyType { get; set; }
        [XmlElement("WarrantyDuration")] public WarrantyDurationDetailsType[] WarrantyDuration { get; set; }
        public bool EAN { get; set; }
        [XmlIgnore] public bool EANSpecified { get; set; }
        [XmlElement("ShippingCostPaidBy")] public ShippingCostPaidByDetailsType[] ShippingCostPaidBy { get; set; }
        [XmlElement("RestockingFeeValue")] public RestockingFeeValueDetailsType[] RestockingFeeValue { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RefundDetailsType
    {
        public string RefundOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReturnsWithinDetailsType
    {
        public string ReturnsWithinOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReturnsAcceptedDetailsType
    {
        public string ReturnsAcceptedOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class WarrantyOfferedDetailsType
    {
        public string WarrantyOfferedOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class WarrantyTypeDetailsType
    {
        public string WarrantyTypeOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class WarrantyDurationDetailsType
    {
        public string WarrantyDurationOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingCostPaidByDetailsType
    {
        public string ShippingCostPaidByOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RestockingFeeValueDetailsType
    {
        public string RestockingFeeValueOption { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingStartPriceDetailsType
    {
        public string Description { get; set; }
        public string ListingType { get; set; }
        public AmountType StartPrice { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
        public double MinBuyItNowPricePercent { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VariationDetailsType
    {
        public int MaxVariationsPerItem { get; set; }
        public int MaxNamesPerVariationSpecificsSet { get; set; }
        public int MaxValuesPerVariationSpecificsSetName { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ExcludeShippingLocationDetailsType
    {
        public string Description { get; set; }
        public string Location { get; set; }
        public string Region { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class RecoupmentPolicyDetailsType
    {
        public string EnforcedOnListingSite { get; set; }
        public string EnforcedOnRegistrationSite { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingCategoryDetailsType
    {
        public string ShippingCategory { get; set; }
        public string Description { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ListingFeatureDetailsType
    {
        public string BoldTitle { get; set; }
        public string Border { get; set; }
        public string Highlight { get; set; }
        public string GiftIcon { get; set; }
        public string HomePageFeatured { get; set; }
        public string FeaturedFirst { get; set; }
        public string FeaturedPlus { get; set; }
        public string ProPack { get; set; }
        public string DetailVersion { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}

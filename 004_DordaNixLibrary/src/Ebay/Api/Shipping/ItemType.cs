#pragma warning disable 1591

using DordaNix.Library;

namespace Ebay.Api.Shipping {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:ebay:apis:eBLBaseComponents")]
    public class ItemType {
        
        private string applicationDataField;
        
        private bool autoPayField;
        
        private bool autoPayFieldSpecified;
        
        private BiddingDetailsType biddingDetailsField;
        
        private BuyerProtectionCodeType buyerProtectionField;
        
        private bool buyerProtectionFieldSpecified;
        
        private AmountType buyItNowPriceField;
        
        private bool categoryMappingAllowedField;
        
        private CharityType charityField;
        
        private CountryCodeType countryField;
        
        private bool countryFieldSpecified;
        
        private CrossPromotionsType crossPromotionField;
        
        private CurrencyCodeType currencyField;
        
        private bool currencyFieldSpecified;
        
        private string descriptionField;
        
        private DescriptionReviseModeCodeType descriptionReviseModeField;
        
        private bool descriptionReviseModeFieldSpecified;
        
        private DistanceType distanceField;
        
        private string itemIDField;
        
        private ListingDetailsType listingDetailsField;
        
        private string listingDurationField;
        
        private ListingEnhancementsCodeType[] listingEnhancementField;
        
        private ListingTypeCodeType listingTypeField;
        
        private bool listingTypeFieldSpecified;
        
        private string locationField;
        
        private int lotSizeField;
        
        private bool lotSizeFieldSpecified;
        
        private string partnerCodeField;
        
        private string partnerNameField;
        
        private PaymentDetailsType paymentDetailsField;
        
        private BuyerPaymentMethodCodeType[] paymentMethodsField;
        
        private string payPalEmailAddressField;
        
        private CategoryType primaryCategoryField;
        
        private bool privateListingField;
        
        private bool privateListingFieldSpecified;
        
        private ProductListingDetailsType productListingDetailsField;
        
        private int quantityField;
        
        private bool quantityFieldSpecified;
        
        private string privateNotesField;
        
        private string regionIDField;
        
        private bool relistLinkField;
        
        private bool relistLinkFieldSpecified;
        
        private bool isItemEMSEligibleField;
        
        private bool isItemEMSEligibleFieldSpecified;
        
        private AmountType reservePriceField;
        
        private ReviseStatusType reviseStatusField;
        
        private System.DateTime scheduleTimeField;
        
        private bool scheduleTimeFieldSpecified;
        
        private CategoryType secondaryCategoryField;
        
        private CategoryType freeAddedCategoryField;
        
        private UserType sellerField;
        
        private SellingStatusType sellingStatusField;
        
        private ShippingDetailsType shippingDetailsField;
        
        private string[] shipToLocationsField;
        
        private SiteCodeType siteField;
        
        private bool siteFieldSpecified;
        
        private AmountType startPriceField;
        
        private StorefrontType storefrontField;
        
        private string subTitleField;
        
        private string timeLeftField;
        
        private string titleField;
        
        private string uUIDField;
        
        private VATDetailsType vATDetailsField;
        
        private string sellerVacationNoteField;
        
        private long watchCountField;
        
        private bool watchCountFieldSpecified;
        
        private long hitCountField;
        
        private bool hitCountFieldSpecified;
        
        private bool disableBuyerRequirementsField;
        
        private bool disableBuyerRequirementsFieldSpecified;
        
        private BestOfferDetailsType bestOfferDetailsField;
        
        private bool locationDefaultedField;
        
        private bool locationDefaultedFieldSpecified;
        
        private bool useTaxTableField;
        
        private bool useTaxTableFieldSpecified;
        
        private bool getItFastField;
        
        private bool getItFastFieldSpecified;
        
        private bool buyerResponsibleForShippingField;
        
        private bool buyerResponsibleForShippingFieldSpecified;
        
        private bool limitedWarrantyEligibleField;
        
        private bool limitedWarrantyEligibleFieldSpecified;
        
        private string eBayNotesField;
        
        private long questionCountField;
        
        private bool questionCountFieldSpecified;
        
        private bool relistedField;
        
        private bool relistedFieldSpecified;
        
        private int quantityAvailableField;
        
        private bool quantityAvailableFieldSpecified;
        
        private string sKUField;
        
        private SearchDetailsType searchDetailsField;
        
        private string postalCodeField;
        
        private PictureDetailsType pictureDetailsField;
        
        private string[] videoDetailsField;
        
        private ExtendedProducerResponsibilityType extendedProducerResponsibilityField;
        
        private CustomPoliciesType customPoliciesField;
        
        private int dispatchTimeMaxField;
        
        private bool dispatchTimeMaxFieldSpecified;
        
        private bool bestOfferEnabledField;
        
        private bool bestOfferEnabledFieldSpecified;
        
        private bool localListingField;
        
        private bool localListingFieldSpecified;
        
        private AddressType sellerContactDetailsField;
        
        private long totalQuestionCountField;
        
        private bool totalQuestionCountFieldSpecified;
        
        private bool proxyItemField;
        
        private bool proxyItemFieldSpecified;
        
        private ExtendedContactDetailsType extendedSellerContactDetailsField;
        
        private int leadCountField;
        
        private bool leadCountFieldSpecified;
        
        private int newLeadCountField;
        
        private bool newLeadCountFieldSpecified;
        
        private NameValueListType[] itemSpecificsField;
        
        private string groupCategoryIDField;
        
        private AmountType classifiedAdPayPerLeadFeeField;
        
        private bool bidGroupItemField;
        
        private bool bidGroupItemFieldSpecified;
        
        private BuyerProtectionDetailsType applyBuyerProtectionField;
        
        private ListingSubtypeCodeType listingSubtype2Field;
        
        private bool listingSubtype2FieldSpecified;
        
        private bool mechanicalCheckAcceptedField;
        
        private bool mechanicalCheckAcceptedFieldSpecified;
        
        private ItemPolicyViolationType itemPolicyViolationField;
        
        private string[] crossBorderTradeField;
        
        private BusinessSellerDetailsType businessSellerDetailsField;
        
        private AmountType buyerGuaranteePriceField;
        
        private BuyerRequirementDetailsType buyerRequirementDetailsField;
        
        private ReturnPolicyType returnPolicyField;
        
        private SiteCodeType[] paymentAllowedSiteField;
        
        private InventoryTrackingMethodCodeType inventoryTrackingMethodField;
        
        private bool inventoryTrackingMethodFieldSpecified;
        
        private bool integratedMerchantCreditCardEnabledField;
        
        private bool integratedMerchantCreditCardEnabledFieldSpecified;
        
        private VariationsType variationsField;
        
        private ItemCompatibilityListType itemCompatibilityListField;
        
        private int itemCompatibilityCountField;
        
        private bool itemCompatibilityCountFieldSpecified;
        
        private int conditionIDField;
        
        private bool conditionIDFieldSpecified;
        
        private ConditionDescriptorType[] conditionDescriptorsField;
        
        private string conditionDescriptionField;
        
        private string conditionDisplayNameField;
        
        private RegulatoryType regulatoryField;
        
        private string taxCategoryField;
        
        private QuantityAvailableHintCodeType quantityAvailableHintField;
        
        private bool quantityAvailableHintFieldSpecified;
        
        private int quantityThresholdField;
        
        private bool quantityThresholdFieldSpecified;
        
        private DiscountPriceInfoType discountPriceInfoField;
        
        private string sellerProvidedTitleField;
        
        private string vINField;
        
        private string vINLinkField;
        
        private string vRMField;
        
        private string vRMLinkField;
        
        private SellerProfilesType sellerProfilesField;
        
        private ShippingServiceCostOverrideType[] shippingServiceCostOverrideListField;
        
        private ShippingOverrideType shippingOverrideField;
        
        private ShipPackageDetailsType shippingPackageDetailsField;
        
        private bool topRatedListingField;
        
        private bool topRatedListingFieldSpecified;
        
        private QuantityRestrictionPerBuyerInfoType quantityRestrictionPerBuyerField;
        
        private AmountType floorPriceField;
        
        private AmountType ceilingPriceField;
        
        private bool isIntermediatedShippingEligibleField;
        
        private bool isIntermediatedShippingEligibleFieldSpecified;
        
        private UnitInfoType unitInfoField;
        
        private long relistParentIDField;
        
        private bool relistParentIDFieldSpecified;
        
        private string conditionDefinitionField;
        
        private bool hideFromSearchField;
        
        private bool hideFromSearchFieldSpecified;
        
        private ReasonHideFromSearchCodeType reasonHideFromSearchField;
        
        private bool reasonHideFromSearchFieldSpecified;
        
        private PickupInStoreDetailsType pickupInStoreDetailsField;
        
        private bool ignoreQuantityField;
        
        private bool ignoreQuantityFieldSpecified;
        
        private bool availableForPickupDropOffField;
        
        private bool availableForPickupDropOffFieldSpecified;
        
        private bool eligibleForPickupDropOffField;
        
        private bool eligibleForPickupDropOffFieldSpecified;
        
        private bool liveAuctionField;
        
        private bool liveAuctionFieldSpecified;
        
        private DigitalGoodInfoType digitalGoodInfoField;
        
        private bool eBayPlusField;

        private bool eBayPlusFieldSpecified;

        private bool eBayPlusEligibleField;

        private bool eBayPlusEligibleFieldSpecified;

        private bool eMailDeliveryAvailableField;

        private bool eMailDeliveryAvailableFieldSpecified;

        private bool isSecureDescriptionField;

        private bool isSecureDescriptionFieldSpecified;

        public ItemType() {
            this.categoryMappingAllowedField = false;
        }
        
        public string ApplicationData {
            get {
                return this.applicationDataField;
            }
            set {
                this.applicationDataField = value;
            }
        }
        
        public bool AutoPay {
            get {
                return this.autoPayField;
            }
            set {
                this.autoPayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoPaySpecified {
            get {
                return this.autoPayFieldSpecified;
            }
            set {
                this.autoPayFieldSpecified = value;
            }
        }
        
        public BiddingDetailsType BiddingDetails {
            get {
                return this.biddingDetailsField;
            }
            set {
                this.biddingDetailsField = value;
            }
        }
        
        public BuyerProtectionCodeType BuyerProtection {
            get {
                return this.buyerProtectionField;
            }
            set {
                this.buyerProtectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuyerProtectionSpecified {
            get {
                return this.buyerProtectionFieldSpecified;
            }
            set {
                this.buyerProtectionFieldSpecified = value;
            }
        }
        
        public AmountType BuyItNowPrice {
            get {
                return this.buyItNowPriceField;
            }
            set {
                this.buyItNowPriceField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CategoryMappingAllowed {
            get {
                return this.categoryMappingAllowedField;
            }
            set {
                this.categoryMappingAllowedField = value;
            }
        }
        
        public CharityType Charity {
            get {
                return this.charityField;
            }
            set {
                this.charityField = value;
            }
        }

        public CountryCodeType Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CountrySpecified {
            get {
                return this.countryFieldSpecified;
            }
            set {
                this.countryFieldSpecified = value;
            }
        }
        
        public CrossPromotionsType CrossPromotion {
            get {
                return this.crossPromotionField;
            }
            set {
                this.crossPromotionField = value;
            }
        }
        
        public CurrencyCodeType Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurrencySpecified {
            get {
                return this.currencyFieldSpecified;
            }
            set {
                this.currencyFieldSpecified = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public DescriptionReviseModeCodeType DescriptionReviseMode {
            get {
                return this.descriptionReviseModeField;
            }
            set {
                this.descriptionReviseModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescriptionReviseModeSpecified {
            get {
                return this.descriptionReviseModeFieldSpecified;
            }
            set {
                this.descriptionReviseModeFieldSpecified = value;
            }
        }
        
        public DistanceType Distance {
            get {
                return this.distanceField;
            }
            set {
                this.distanceField = value;
            }
        }
        
        public string ItemID {
            get {
                return this.itemIDField;
            }
            set {
                this.itemIDField = value;
            }
        }
        
        public ListingDetailsType ListingDetails {
            get {
                return this.listingDetailsField;
            }
            set {
                this.listingDetailsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string ListingDuration {
            get {
                return this.listingDurationField;
            }
            set {
                this.listingDurationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ListingEnhancement")]
        public ListingEnhancementsCodeType[] ListingEnhancement {
            get {
                return this.listingEnhancementField;
            }
            set {
                this.listingEnhancementField = value;
            }
        }
        
        public ListingTypeCodeType ListingType {
            get {
                return this.listingTypeField;
            }
            set {
                this.listingTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ListingTypeSpecified {
            get {
                return this.listingTypeFieldSpecified;
            }
            set {
                this.listingTypeFieldSpecified = value;
            }
        }
        
        public string Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        public int LotSize {
            get {
                return this.lotSizeField;
            }
            set {
                this.lotSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LotSizeSpecified {
            get {
                return this.lotSizeFieldSpecified;
            }
            set {
                this.lotSizeFieldSpecified = value;
            }
        }
        
        public string PartnerCode {
            get {
                return this.partnerCodeField;
            }
            set {
                this.partnerCodeField = value;
            }
        }
        
        public string PartnerName {
            get {
                return this.partnerNameField;
            }
            set {
                this.partnerNameField = value;
            }
        }
        
        public PaymentDetailsType PaymentDetails {
            get {
                return this.paymentDetailsField;
            }
            set {
                this.paymentDetailsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PaymentMethods")]
        public BuyerPaymentMethodCodeType[] PaymentMethods {
            get {
                return this.paymentMethodsField;
            }
            set {
                this.paymentMethodsField = value;
            }
        }
        
        public string PayPalEmailAddress {
            get {
                return this.payPalEmailAddressField;
            }
            set {
                this.payPalEmailAddressField = value;
            }
        }
        
        public CategoryType PrimaryCategory {
            get {
                return this.primaryCategoryField;
            }
            set {
                this.primaryCategoryField = value;
            }
        }
        
        public bool PrivateListing {
            get {
                return this.privateListingField;
            }
            set {
                this.privateListingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrivateListingSpecified {
            get {
                return this.privateListingFieldSpecified;
            }
            set {
                this.privateListingFieldSpecified = value;
            }
        }
        
        public ProductListingDetailsType ProductListingDetails {
            get {
                return this.productListingDetailsField;
            }
            set {
                this.productListingDetailsField = value;
            }
        }
        
        public int Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantitySpecified {
            get {
                return this.quantityFieldSpecified;
            }
            set {
                this.quantityFieldSpecified = value;
            }
        }
        
        public string PrivateNotes {
            get {
                return this.privateNotesField;
            }
            set {
                this.privateNotesField = value;
            }
        }
        
        public string RegionID {
            get {
                return this.regionIDField;
            }
            set {
                this.regionIDField = value;
            }
        }
        
        public bool RelistLink {
            get {
                return this.relistLinkField;
            }
            set {
                this.relistLinkField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelistLinkSpecified {
            get {
                return this.relistLinkFieldSpecified;
            }
            set {
                this.relistLinkFieldSpecified = value;
            }
        }
        
        public bool IsItemEMSEligible {
            get {
                return this.isItemEMSEligibleField;
            }
            set {
                this.isItemEMSEligibleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsItemEMSEligibleSpecified {
            get {
                return this.isItemEMSEligibleFieldSpecified;
            }
            set {
                this.isItemEMSEligibleFieldSpecified = value;
            }
        }
        
        public AmountType ReservePrice {
            get {
                return this.reservePriceField;
            }
            set {
                this.reservePriceField = value;
            }
        }
        
        public ReviseStatusType ReviseStatus {
            get {
                return this.reviseStatusField;
            }
            set {
                this.reviseStatusField = value;
            }
        }
        
        public System.DateTime ScheduleTime {
            get {
                return this.scheduleTimeField;
            }
            set {
                this.scheduleTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScheduleTimeSpecified {
            get {
                return this.scheduleTimeFieldSpecified;
            }
            set {
                this.scheduleTimeFieldSpecified = value;
            }
        }
        
        public CategoryType SecondaryCategory {
            get {
                return this.secondaryCategoryField;
            }
            set {
                this.secondaryCategoryField = value;
            }
        }
        
        public CategoryType FreeAddedCategory {
            get {
                return this.freeAddedCategoryField;
            }
            set {
                this.freeAddedCategoryField = value;
            }
        }
        
        public UserType Seller {
            get {
                return this.sellerField;
            }
            set {
                this.sellerField = value;
            }
        }
        
        public SellingStatusType SellingStatus {
            get {
                return this.sellingStatusField;
            }
            set {
                this.sellingStatusField = value;
            }
        }
        
        public ShippingDetailsType ShippingDetails {
            get {
                return this.shippingDetailsField;
            }
            set {
                this.shippingDetailsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ShipToLocations")]
        public string[] ShipToLocations {
            get {
                return this.shipToLocationsField;
            }
            set {
                this.shipToLocationsField = value;
            }
        }
        
        public SiteCodeType Site {
            get {
                return this.siteField;
            }
            set {
                this.siteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SiteSpecified {
            get {
                return this.siteFieldSpecified;
            }
            set {
                this.siteFieldSpecified = value;
            }
        }
        
        public AmountType StartPrice {
            get {
                return this.startPriceField;
            }
            set {
                this.startPriceField = value;
            }
        }
        
        public StorefrontType Storefront {
            get {
                return this.storefrontField;
            }
            set {
                this.storefrontField = value;
            }
        }
        
        public string SubTitle {
            get {
                return this.subTitleField;
            }
            set {
                this.subTitleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
        public string TimeLeft {
            get {
                return this.timeLeftField;
            }
            set {
                this.timeLeftField = value;
            }
        }
        
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        public string UUID {
            get {
                return this.uUIDField;
            }
            set {
                this.uUIDField = value;
            }
        }
        
        public VATDetailsType VATDetails {
            get {
                return this.vATDetailsField;
            }
            set {
                this.vATDetailsField = value;
            }
        }
        
        public string SellerVacationNote {
            get {
                return this.sellerVacationNoteField;
            }
            set {
                this.sellerVacationNoteField = value;
            }
        }
        
        public long WatchCount {
            get {
                return this.watchCountField;
            }
            set {
                this.watchCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WatchCountSpecified {
            get {
                return this.watchCountFieldSpecified;
            }
            set {
                this.watchCountFieldSpecified = value;
            }
        }
        
        public long HitCount {
            get {
                return this.hitCountField;
            }
            set {
                this.hitCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HitCountSpecified {
            get {
                return this.hitCountFieldSpecified;
            }
            set {
                this.hitCountFieldSpecified = value;
            }
        }
        
        public bool DisableBuyerRequirements {
            get {
                return this.disableBuyerRequirementsField;
            }
            set {
                this.disableBuyerRequirementsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableBuyerRequirementsSpecified {
            get {
                return this.disableBuyerRequirementsFieldSpecified;
            }
            set {
                this.disableBuyerRequirementsFieldSpecified = value;
            }
        }
        
        public BestOfferDetailsType BestOfferDetails {
            get {
                return this.bestOfferDetailsField;
            }
            set {
                this.bestOfferDetailsField = value;
            }
        }
        
        public bool LocationDefaulted {
            get {
                return this.locationDefaultedField;
            }
            set {
                this.locationDefaultedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LocationDefaultedSpecified {
            get {
                return this.locationDefaultedFieldSpecified;
            }
            set {
                this.locationDefaultedFieldSpecified = value;
            }
        }
        
        public bool UseTaxTable {
            get {
                return this.useTaxTableField;
            }
            set {
                this.useTaxTableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseTaxTableSpecified {
            get {
                return this.useTaxTableFieldSpecified;
            }
            set {
                this.useTaxTableFieldSpecified = value;
            }
        }
        
        public bool GetItFast {
            get {
                return this.getItFastField;
            }
            set {
                this.getItFastField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GetItFastSpecified {
            get {
                return this.getItFastFieldSpecified;
            }
            set {
                this.getItFastFieldSpecified = value;
            }
        }
        
        public bool BuyerResponsibleForShipping {
            get {
                return this.buyerResponsibleForShippingField;
            }
            set {
                this.buyerResponsibleForShippingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuyerResponsibleForShippingSpecified {
            get {
                return this.buyerResponsibleForShippingFieldSpecified;
            }
            set {
                this.buyerResponsibleForShippingFieldSpecified = value;
            }
        }
        
        public bool LimitedWarrantyEligible {
            get {
                return this.limitedWarrantyEligibleField;
            }
            set {
                this.limitedWarrantyEligibleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LimitedWarrantyEligibleSpecified {
            get {
                return this.limitedWarrantyEligibleFieldSpecified;
            }
            set {
                this.limitedWarrantyEligibleFieldSpecified = value;
            }
        }
        
        public string eBayNotes {
            get {
                return this.eBayNotesField;
            }
            set {
                this.eBayNotesField = value;
            }
        }
        
        public long QuestionCount {
            get {
                return this.questionCountField;
            }
            set {
                this.questionCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuestionCountSpecified {
            get {
                return this.questionCountFieldSpecified;
            }
            set {
                this.questionCountFieldSpecified = value;
            }
        }
        
        public bool Relisted {
            get {
                return this.relistedField;
            }
            set {
                this.relistedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelistedSpecified {
            get {
                return this.relistedFieldSpecified;
            }
            set {
                this.relistedFieldSpecified = value;
            }
        }
        
        public int QuantityAvailable {
            get {
                return this.quantityAvailableField;
            }
            set {
                this.quantityAvailableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityAvailableSpecified {
            get {
                return this.quantityAvailableFieldSpecified;
            }
            set {
                this.quantityAvailableFieldSpecified = value;
            }
        }
        
        public string SKU {
            get {
                return this.sKUField;
            }
            set {
                this.sKUField = value;
            }
        }
        
        public SearchDetailsType SearchDetails {
            get {
                return this.searchDetailsField;
            }
            set {
                this.searchDetailsField = value;
            }
        }
        
        public string PostalCode {
            get {
                return this.postalCodeField;
            }
            set {
                this.postalCodeField = value;
            }
        }
        
        public PictureDetailsType PictureDetails {
            get {
                return this.pictureDetailsField;
            }
            set {
                this.pictureDetailsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("VideoID", IsNullable=false)]
        public string[] VideoDetails {
            get {
                return this.videoDetailsField;
            }
            set {
                this.videoDetailsField = value;
            }
        }
        
        public ExtendedProducerResponsibilityType ExtendedProducerResponsibility {
            get {
                return this.extendedProducerResponsibilityField;
            }
            set {
                this.extendedProducerResponsibilityField = value;
            }
        }
        
        public CustomPoliciesType CustomPolicies {
            get {
                return this.customPoliciesField;
            }
            set {
                this.customPoliciesField = value;
            }
        }
        
        public int DispatchTimeMax {
            get {
                return this.dispatchTimeMaxField;
            }
            set {
                this.dispatchTimeMaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DispatchTimeMaxSpecified {
            get {
                return this.dispatchTimeMaxFieldSpecified;
            }
            set {
                this.dispatchTimeMaxFieldSpecified = value;
            }
        }
        
        public bool BestOfferEnabled {
            get {
                return this.bestOfferEnabledField;
            }
            set {
                this.bestOfferEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BestOfferEnabledSpecified {
            get {
                return this.bestOfferEnabledFieldSpecified;
            }
            set {
                this.bestOfferEnabledFieldSpecified = value;
            }
        }
        
        public bool LocalListing {
            get {
                return this.localListingField;
            }
            set {
                this.localListingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LocalListingSpecified {
            get {
                return this.localListingFieldSpecified;
            }
            set {
                this.localListingFieldSpecified = value;
            }
        }
        
        public AddressType SellerContactDetails {
            get {
                return this.sellerContactDetailsField;
            }
            set {
                this.sellerContactDetailsField = value;
            }
        }
        
        public long TotalQuestionCount {
            get {
                return this.totalQuestionCountField;
            }
            set {
                this.totalQuestionCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalQuestionCountSpecified {
            get {
                return this.totalQuestionCountFieldSpecified;
            }
            set {
                this.totalQuestionCountFieldSpecified = value;
            }
        }
        
        public bool ProxyItem {
            get {
                return this.proxyItemField;
            }
            set {
                this.proxyItemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProxyItemSpecified {
            get {
                return this.proxyItemFieldSpecified;
            }
            set {
                this.proxyItemFieldSpecified = value;
            }
        }
        
        public ExtendedContactDetailsType ExtendedSellerContactDetails {
            get {
                return this.extendedSellerContactDetailsField;
            }
            set {
                this.extendedSellerContactDetailsField = value;
            }
        }
        
        public int LeadCount {
            get {
                return this.leadCountField;
            }
            set {
                this.leadCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LeadCountSpecified {
            get {
                return this.leadCountFieldSpecified;
            }
            set {
                this.leadCountFieldSpecified = value;
            }
        }
        
        public int NewLeadCount {
            get {
                return this.newLeadCountField;
            }
            set {
                this.newLeadCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NewLeadCountSpecified {
            get {
                return this.newLeadCountFieldSpecified;
            }
            set {
                this.newLeadCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("NameValueList", IsNullable=false)]
        public NameValueListType[] ItemSpecifics {
            get {
                return this.itemSpecificsField;
            }
            set {
                this.itemSpecificsField = value;
            }
        }
        
        public string GroupCategoryID {
            get {
                return this.groupCategoryIDField;
            }
            set {
                this.groupCategoryIDField = value;
            }
        }
        
        public AmountType ClassifiedAdPayPerLeadFee {
            get {
                return this.classifiedAdPayPerLeadFeeField;
            }
            set {
                this.classifiedAdPayPerLeadFeeField = value;
            }
        }
        
        public bool BidGroupItem {
            get {
                return this.bidGroupItemField;
            }
            set {
                this.bidGroupItemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BidGroupItemSpecified {
            get {
                return this.bidGroupItemFieldSpecified;
            }
            set {
                this.bidGroupItemFieldSpecified = value;
            }
        }
        
        public BuyerProtectionDetailsType ApplyBuyerProtection {
            get {
                return this.applyBuyerProtectionField;
            }
            set {
                this.applyBuyerProtectionField = value;
            }
        }
        
        public ListingSubtypeCodeType ListingSubtype2 {
            get {
                return this.listingSubtype2Field;
            }
            set {
                this.listingSubtype2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ListingSubtype2Specified {
            get {
                return this.listingSubtype2FieldSpecified;
            }
            set {
                this.listingSubtype2FieldSpecified = value;
            }
        }
        
        public bool MechanicalCheckAccepted {
            get {
                return this.mechanicalCheckAcceptedField;
            }
            set {
                this.mechanicalCheckAcceptedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MechanicalCheckAcceptedSpecified {
            get {
                return this.mechanicalCheckAcceptedFieldSpecified;
            }
            set {
                this.mechanicalCheckAcceptedFieldSpecified = value;
            }
        }
        
        public ItemPolicyViolationType ItemPolicyViolation {
            get {
                return this.itemPolicyViolationField;
            }
            set {
                this.itemPolicyViolationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CrossBorderTrade")]
        public string[] CrossBorderTrade {
            get {
                return this.crossBorderTradeField;
            }
            set {
                this.crossBorderTradeField = value;
            }
        }
        
        public BusinessSellerDetailsType BusinessSellerDetails {
            get {
                return this.businessSellerDetailsField;
            }
            set {
                this.businessSellerDetailsField = value;
            }
        }
        
        public AmountType BuyerGuaranteePrice {
            get {
                return this.buyerGuaranteePriceField;
            }
            set {
                this.buyerGuaranteePriceField = value;
            }
        }
        
        public BuyerRequirementDetailsType BuyerRequirementDetails {
            get {
                return this.buyerRequirementDetailsField;
            }
            set {
                this.buyerRequirementDetailsField = value;
            }
        }
        
        public ReturnPolicyType ReturnPolicy {
            get {
                return this.returnPolicyField;
            }
            set {
                this.returnPolicyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PaymentAllowedSite")]
        public SiteCodeType[] PaymentAllowedSite {
            get {
                return this.paymentAllowedSiteField;
            }
            set {
                this.paymentAllowedSiteField = value;
            }
        }
        
        public InventoryTrackingMethodCodeType InventoryTrackingMethod {
            get {
                return this.inventoryTrackingMethodField;
            }
            set {
                this.inventoryTrackingMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InventoryTrackingMethodSpecified {
            get {
                return this.inventoryTrackingMethodFieldSpecified;
            }
            set {
                this.inventoryTrackingMethodFieldSpecified = value;
            }
        }
        
        public bool IntegratedMerchantCreditCardEnabled {
            get {
                return this.integratedMerchantCreditCardEnabledField;
            }
            set {
                this.integratedMerchantCreditCardEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegratedMerchantCreditCardEnabledSpecified {
            get {
                return this.integratedMerchantCreditCardEnabledFieldSpecified;
            }
            set {
                this.integratedMerchantCreditCardEnabledFieldSpecified = value;
            }
        }
        
        public VariationsType Variations {
            get {
                return this.variationsField;
            }
            set {
                this.variationsField = value;
            }
        }
        
        public ItemCompatibilityListType ItemCompatibilityList {
            get {
                return this.itemCompatibilityListField;
            }
            set {
                this.itemCompatibilityListField = value;
            }
        }
        
        public int ItemCompatibilityCount {
            get {
                return this.itemCompatibilityCountField;
            }
            set {
                this.itemCompatibilityCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemCompatibilityCountSpecified {
            get {
                return this.itemCompatibilityCountFieldSpecified;
            }
            set {
                this.itemCompatibilityCountFieldSpecified = value;
            }
        }
        
        public int ConditionID {
            get {
                return this.conditionIDField;
            }
            set {
                this.conditionIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConditionIDSpecified {
            get {
                return this.conditionIDFieldSpecified;
            }
            set {
                this.conditionIDFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ConditionDescriptor", IsNullable=false)]
        public ConditionDescriptorType[] ConditionDescriptors {
            get {
                return this.conditionDescriptorsField;
            }
            set {
                this.conditionDescriptorsField = value;
            }
        }
        
        public string ConditionDescription {
            get {
                return this.conditionDescriptionField;
            }
            set {
                this.conditionDescriptionField = value;
            }
        }
        
        public string ConditionDisplayName {
            get {
                return this.conditionDisplayNameField;
            }
            set {
                this.conditionDisplayNameField = value;
            }
        }
        
        public RegulatoryType Regulatory {
            get {
                return this.regulatoryField;
            }
            set {
                this.regulatoryField = value;
            }
        }
        
        public string TaxCategory {
            get {
                return this.taxCategoryField;
            }
            set {
                this.taxCategoryField = value;
            }
        }
        
        public QuantityAvailableHintCodeType QuantityAvailableHint {
            get {
                return this.quantityAvailableHintField;
            }
            set {
                this.quantityAvailableHintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityAvailableHintSpecified {
            get {
                return this.quantityAvailableHintFieldSpecified;
            }
            set {
                this.quantityAvailableHintFieldSpecified = value;
            }
        }
        
        public int QuantityThreshold {
            get {
                return this.quantityThresholdField;
            }
            set {
                this.quantityThresholdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityThresholdSpecified {
            get {
                return this.quantityThresholdFieldSpecified;
            }
            set {
                this.quantityThresholdFieldSpecified = value;
            }
        }
        
        public DiscountPriceInfoType DiscountPriceInfo {
            get {
                return this.discountPriceInfoField;
            }
            set {
                this.discountPriceInfoField = value;
            }
        }
        
        public string SellerProvidedTitle {
            get {
                return this.sellerProvidedTitleField;
            }
            set {
                this.sellerProvidedTitleField = value;
            }
        }
        
        public string VIN {
            get {
                return this.vINField;
            }
            set {
                this.vINField = value;
            }
        }
        
        public string VINLink {
            get {
                return this.vINLinkField;
            }
            set {
                this.vINLinkField = value;
            }
        }
        
        public string VRM {
            get {
                return this.vRMField;
            }
            set {
                this.vRMField = value;
            }
        }
        
        public string VRMLink {
            get {
                return this.vRMLinkField;
            }
            set {
                this.vRMLinkField = value;
            }
        }
        
        public SellerProfilesType SellerProfiles {
            get {
                return this.sellerProfilesField;
            }
            set {
                this.sellerProfilesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ShippingServiceCostOverride", IsNullable=false)]
        public ShippingServiceCostOverrideType[] ShippingServiceCostOverrideList {
            get {
                return this.shippingServiceCostOverrideListField;
            }
            set {
                this.shippingServiceCostOverrideListField = value;
            }
        }
        
        public ShippingOverrideType ShippingOverride {
            get {
                return this.shippingOverrideField;
            }
            set {
                this.shippingOverrideField = value;
            }
        }
        
        public ShipPackageDetailsType ShippingPackageDetails {
            get {
                return this.shippingPackageDetailsField;
            }
            set {
                this.shippingPackageDetailsField = value;
            }
        }
        
        public bool TopRatedListing {
            get {
                return this.topRatedListingField;
            }
            set {
                this.topRatedListingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TopRatedListingSpecified {
            get {
                return this.topRatedListingFieldSpecified;
            }
            set {
                this.topRatedListingFieldSpecified = value;
            }
        }
        
        public QuantityRestrictionPerBuyerInfoType QuantityRestrictionPerBuyer {
            get {
                return this.quantityRestrictionPerBuyerField;
            }
            set {
                this.quantityRestrictionPerBuyerField = value;
            }
        }
        
        public AmountType FloorPrice {
            get {
                return this.floorPriceField;
            }
            set {
                this.floorPriceField = value;
            }
        }
        
        public AmountType CeilingPrice {
            get {
                return this.ceilingPriceField;
            }
            set {
                this.ceilingPriceField = value;
            }
        }
        
        public bool IsIntermediatedShippingEligible {
            get {
                return this.isIntermediatedShippingEligibleField;
            }
            set {
                this.isIntermediatedShippingEligibleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsIntermediatedShippingEligibleSpecified {
            get {
                return this.isIntermediatedShippingEligibleFieldSpecified;
            }
            set {
                this.isIntermediatedShippingEligibleFieldSpecified = value;
            }
        }
        
        public UnitInfoType UnitInfo {
            get {
                return this.unitInfoField;
            }
            set {
                this.unitInfoField = value;
            }
        }
        
        public long RelistParentID {
            get {
                return this.relistParentIDField;
            }
            set {
                this.relistParentIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelistParentIDSpecified {
            get {
                return this.relistParentIDFieldSpecified;
            }
            set {
                this.relistParentIDFieldSpecified = value;
            }
        }
        
        public string ConditionDefinition {
            get {
                return this.conditionDefinitionField;
            }
            set {
                this.conditionDefinitionField = value;
            }
        }
        
        public bool HideFromSearch {
            get {
                return this.hideFromSearchField;
            }
            set {
                this.hideFromSearchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideFromSearchSpecified {
            get {
                return this.hideFromSearchFieldSpecified;
            }
            set {
                this.hideFromSearchFieldSpecified = value;
            }
        }
        
        public ReasonHideFromSearchCodeType ReasonHideFromSearch {
            get {
                return this.reasonHideFromSearchField;
            }
            set {
                this.reasonHideFromSearchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReasonHideFromSearchSpecified {
            get {
                return this.reasonHideFromSearchFieldSpecified;
            }
            set {
                this.reasonHideFromSearchFieldSpecified = value;
            }
        }
        
        public PickupInStoreDetailsType PickupInStoreDetails {
            get {
                return this.pickupInStoreDetailsField;
            }
            set {
                this.pickupInStoreDetailsField = value;
            }
        }
        
        public bool IgnoreQuantity {
            get {
                return this.ignoreQuantityField;
            }
            set {
                this.ignoreQuantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreQuantitySpecified {
            get {
                return this.ignoreQuantityFieldSpecified;
            }
            set {
                this.ignoreQuantityFieldSpecified = value;
            }
        }
        
        public bool AvailableForPickupDropOff {
            get {
                return this.availableForPickupDropOffField;
            }
            set {
                this.availableForPickupDropOffField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AvailableForPickupDropOffSpecified {
            get {
                return this.availableForPickupDropOffFieldSpecified;
            }
            set {
                this.availableForPickupDropOffFieldSpecified = value;
            }
        }
        
        public bool EligibleForPickupDropOff {
            get {
                return this.eligibleForPickupDropOffField;
            }
            set {
                this.eligibleForPickupDropOffField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EligibleForPickupDropOffSpecified {
            get {
                return this.eligibleForPickupDropOffFieldSpecified;
            }
            set {
                this.eligibleForPickupDropOffFieldSpecified = value;
            }
        }
        
        public bool LiveAuction {
            get {
                return this.liveAuctionField;
            }
            set {
                this.liveAuctionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LiveAuctionSpecified {
            get {
                return this.liveAuctionFieldSpecified;
            }
            set {
                this.liveAuctionFieldSpecified = value;
            }
        }
        
        public DigitalGoodInfoType DigitalGoodInfo {
            get {
                return this.digitalGoodInfoField;
            }
            set {
                this.digitalGoodInfoField = value;
            }
        }
        
        public bool eBayPlus {
            get {
                return this.eBayPlusField;
            }
            set {
                this.eBayPlusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool eBayPlusSpecified {
            get {
                return this.eBayPlusFieldSpecified;
            }
            set {
                this.eBayPlusFieldSpecified = value;
            }
        }
        
        public bool eBayPlusEligible {
            get {
                return this.eBayPlusEligibleField;
            }
            set {
                this.eBayPlusEligibleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool eBayPlusEligibleSpecified {
            get {
                return this.eBayPlusEligibleFieldSpecified;
            }
            set {
                this.eBayPlusEligibleFieldSpecified = value;
            }
        }
        
        public bool eMailDeliveryAvailable {
            get {
                return this.eMailDeliveryAvailableField;
            }
            set {
                this.eMailDeliveryAvailableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool eMailDeliveryAvailableSpecified {
            get {
                return this.eMailDeliveryAvailableFieldSpecified;
            }
            set {
                this.eMailDeliveryAvailableFieldSpecified = value;
            }
        }
        
        public bool IsSecureDescription {
            get {
                return this.isSecureDescriptionField;
            }
            set {
                this.isSecureDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSecureDescriptionSpecified {
            get {
                return this.isSecureDescriptionFieldSpecified;
            }
            set {
                this.isSecureDescriptionFieldSpecified = value;
            }
        }
    }
}

#pragma warning restore 1591

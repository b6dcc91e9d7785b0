// eBay Trading API schema types (urn:ebay:apis:eBLBaseComponents), in the style of the xsd-generated
// classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;

namespace DordaNix.Library
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class AdFormatEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class AdditionalCompatibilityEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class AttributeConversionEnabledFeatureDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BasicUpgradePackEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BestOfferAutoAcceptEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BestOfferAutoDeclineEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BestOfferCounterEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BestOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BrandMPNIdentifierEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class BuyerGuaranteeEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdAutoAcceptEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdAutoDeclineEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdBestOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdCompanyNameEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdContactByAddressEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdContactByEmailEnabledDefintionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdContactByPhoneEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdCounterOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdPayPerLeadEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdPaymentMethodEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdPhoneCountDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdShippingMethodEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ClassifiedAdStreetCountDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class CombinedFixedPriceTreatmentEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class CompatibleVehicleTypeDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ConditionEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ConditionValuesDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class CrossBorderTradeAustraliaEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class CrossBorderTradeGBEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class CrossBorderTradeNorthAmericaEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class DepositSupportedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class DigitalGoodDeliveryEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class DomesticReturnsAcceptedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class DomesticReturnsDurationDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class DomesticReturnsShipmentPayeeDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class DutchBINEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class EANEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class EANIdentifierEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class EpidSupportedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ExpressConditionRequiredDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ExpressEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ExpressPicturesRequiredDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class FreeGalleryPlusEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class FreePicturePackEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class GlobalShippingEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class Group1MaxFlatShippingCostDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class Group2MaxFlatShippingCostDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class Group3MaxFlatShippingCostDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class HandlingTimeEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class HomePageFeaturedEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class INEscrowWorkflowTimelineDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ISBNEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ISBNIdentifierEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class InternationalReturnsAcceptedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class InternationalReturnsDurationDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class InternationalReturnsShipmentPayeeDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ItemCompatibilityEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ItemSpecificsEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class KTypeSupportedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ListingEnhancementDurationDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalListingDistancesNonSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalListingDistancesRegularDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalListingDistancesSpecialtyDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketAdFormatEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketAutoAcceptEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketAutoDeclineEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketBestOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketCompanyNameEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketContactByAddressEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketContactByEmailEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketContactByPhoneEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketCounterOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketNonSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketPaymentMethodCheckOutEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketPhoneCountDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketPremiumSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketRegularSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketSellerContactDetailsEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketShippingMethodEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketSpecialitySubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class LocalMarketStreetCountDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class MaxFlatShippingCostCBTExemptDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class MaxFlatShippingCostDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class MaxGranularFitmentCountDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class MaxItemCompatibilityDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class MinItemCompatibilityDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class MinimumReservePriceDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class NonSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PaisaPayFullEscrowEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PayPalBuyerProtectionEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PayPalRequiredDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PayPalRequiredForStoreOwnerDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PaymentMethodDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PaymentOptionsGroupEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PickupDropOffEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class PremiumSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ProPackEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ProPackPlusEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ProductCreationEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ProductRequiredEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ProfileCategoryGroupDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class RegularSubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ReturnPolicyDescriptionEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ReturnPolicyEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class RevisePriceAllowedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ReviseQuantityAllowedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class SafePaymentRequiredDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class SellerContactDetailsEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class SellerProvidedTitleSupportedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ShippingTermRequiredDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class SkypeMeNonTransactionalEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class SkypeMeTransactionalEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class SpecialitySubscriptionDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class StoreInventoryEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class StoreOwnerExtendedListingDurationsDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class StoreOwnerExtendedListingDurationsEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class TCREnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class UPCEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class UPCIdentifierEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class UserConsentRequiredDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class VINSupportedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class VRMSupportedDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ValueCategoryDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class ValuePackEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class VariationsEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProAdFormatEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProAutoAcceptEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProAutoDeclineEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProBestOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProCompanyNameEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProContactByAddressEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProContactByEmailEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProContactByPhoneEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProCounterOfferEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProPaymentMethodCheckOutEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProPhoneCountDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProSellerContactDetailsEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProShippingMethodEnabledDefinitionType { }
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")] public partial class eBayMotorsProStreetCountDefinitionType { }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class FeatureEligibilityType
    {
        public bool QualifiesForBuyItNow { get; set; }
        [XmlIgnore] public bool QualifiesForBuyItNowSpecified { get; set; }
        public bool QualifiesForBuyItNowMultiple { get; set; }
        [XmlIgnore] public bool QualifiesForBuyItNowMultipleSpecified { get; set; }
        public bool QualifiedForAuctionOneDayDuration { get; set; }
        [XmlIgnore] public bool QualifiedForAuctionOneDayDurationSpecified { get; set; }
        public bool QualifiesForVariations { get; set; }
        [XmlIgnore] public bool QualifiesForVariationsSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class FeedbackPeriodType
    {
        public int PeriodInDays { get; set; }
        public int Count { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AverageRatingSummaryType
    {
        public string FeedbackSummaryPeriod { get; set; }
        [XmlIgnore] public bool FeedbackSummaryPeriodSpecified { get; set; }
        [XmlElement("AverageRatingDetails")] public AverageRatingDetailsType[] AverageRatingDetails { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SellerRoleMetricsType
    {
        public int PositiveFeedbackLeftCount { get; set; }
        [XmlIgnore] public bool PositiveFeedbackLeftCountSpecified { get; set; }
        public int NegativeFeedbackLeftCount { get; set; }
        [XmlIgnore] public bool NegativeFeedbackLeftCountSpecified { get; set; }
        public int NeutralFeedbackLeftCount { get; set; }
        [XmlIgnore] public bool NeutralFeedbackLeftCountSpecified { get; set; }
        public float FeedbackLeftPercent { get; set; }
        [XmlIgnore] public bool FeedbackLeftPercentSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class BuyerRoleMetricsType
    {
        public int PositiveFeedbackLeftCount { get; set; }
        [XmlIgnore] public bool PositiveFeedbackLeftCountSpecified { get; set; }
        public int NegativeFeedbackLeftCount { get; set; }
        [XmlIgnore] public bool NegativeFeedbackLeftCountSpecified { get; set; }
        public int NeutralFeedbackLeftCount { get; set; }
        [XmlIgnore] public bool NeutralFeedbackLeftCountSpecified { get; set; }
        public float FeedbackLeftPercent { get; set; }
        [XmlIgnore] public bool FeedbackLeftPercentSpecified { get; set; }
    }
}

using System.Xml.Serialization;
using DordaNix.Library;

namespace Library.Models.Ebay.XML;

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:ebay:apis:eBLBaseComponents")]
public class CategoryFeatureType {
    
    private string categoryIDField;

    public string CategoryID {
        get {
            return this.categoryIDField;
        }
        set {
            this.categoryIDField = value;
        }
    }

    private ListingDurationReferenceType[] listingDurationField;

    [System.Xml.Serialization.XmlElementAttribute("ListingDuration")]
    public ListingDurationReferenceType[] ListingDuration {
        get {
            return this.listingDurationField;
        }
        set {
            this.listingDurationField = value;
        }
    }

    private bool shippingTermsRequiredField;

    private bool shippingTermsRequiredFieldSpecified;

    public bool ShippingTermsRequired {
        get {
            return this.shippingTermsRequiredField;
        }
        set {
            this.shippingTermsRequiredField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ShippingTermsRequiredSpecified {
        get {
            return this.shippingTermsRequiredFieldSpecified;
        }
        set {
            this.shippingTermsRequiredFieldSpecified = value;
        }
    }

    private bool bestOfferEnabledField;

    private bool bestOfferEnabledFieldSpecified;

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

    private bool dutchBINEnabledField;

    private bool dutchBINEnabledFieldSpecified;

    public bool DutchBINEnabled {
        get {
            return this.dutchBINEnabledField;
        }
        set {
            this.dutchBINEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DutchBINEnabledSpecified {
        get {
            return this.dutchBINEnabledFieldSpecified;
        }
        set {
            this.dutchBINEnabledFieldSpecified = value;
        }
    }

    private bool userConsentRequiredField;

    private bool userConsentRequiredFieldSpecified;

    public bool UserConsentRequired {
        get {
            return this.userConsentRequiredField;
        }
        set {
            this.userConsentRequiredField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool UserConsentRequiredSpecified {
        get {
            return this.userConsentRequiredFieldSpecified;
        }
        set {
            this.userConsentRequiredFieldSpecified = value;
        }
    }

    private bool homePageFeaturedEnabledField;

    private bool homePageFeaturedEnabledFieldSpecified;

    public bool HomePageFeaturedEnabled {
        get {
            return this.homePageFeaturedEnabledField;
        }
        set {
            this.homePageFeaturedEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HomePageFeaturedEnabledSpecified {
        get {
            return this.homePageFeaturedEnabledFieldSpecified;
        }
        set {
            this.homePageFeaturedEnabledFieldSpecified = value;
        }
    }

    private bool proPackEnabledField;

    private bool proPackEnabledFieldSpecified;

    public bool ProPackEnabled {
        get {
            return this.proPackEnabledField;
        }
        set {
            this.proPackEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ProPackEnabledSpecified {
        get {
            return this.proPackEnabledFieldSpecified;
        }
        set {
            this.proPackEnabledFieldSpecified = value;
        }
    }

    private bool basicUpgradePackEnabledField;

    private bool basicUpgradePackEnabledFieldSpecified;

    public bool BasicUpgradePackEnabled {
        get {
            return this.basicUpgradePackEnabledField;
        }
        set {
            this.basicUpgradePackEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BasicUpgradePackEnabledSpecified {
        get {
            return this.basicUpgradePackEnabledFieldSpecified;
        }
        set {
            this.basicUpgradePackEnabledFieldSpecified = value;
        }
    }

    private bool valuePackEnabledField;

    private bool valuePackEnabledFieldSpecified;

    public bool ValuePackEnabled {
        get {
            return this.valuePackEnabledField;
        }
        set {
            this.valuePackEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ValuePackEnabledSpecified {
        get {
            return this.valuePackEnabledFieldSpecified;
        }
        set {
            this.valuePackEnabledFieldSpecified = value;
        }
    }

    private bool proPackPlusEnabledField;

    private bool proPackPlusEnabledFieldSpecified;

    public bool ProPackPlusEnabled {
        get {
            return this.proPackPlusEnabledField;
        }
        set {
            this.proPackPlusEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ProPackPlusEnabledSpecified {
        get {
            return this.proPackPlusEnabledFieldSpecified;
        }
        set {
            this.proPackPlusEnabledFieldSpecified = value;
        }
    }

    private AdFormatEnabledCodeType adFormatEnabledField;

    private bool adFormatEnabledFieldSpecified;

    public AdFormatEnabledCodeType AdFormatEnabled {
        get {
            return this.adFormatEnabledField;
        }
        set {
            this.adFormatEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AdFormatEnabledSpecified {
        get {
            return this.adFormatEnabledFieldSpecified;
        }
        set {
            this.adFormatEnabledFieldSpecified = value;
        }
    }

    private bool bestOfferCounterEnabledField;

    private bool bestOfferCounterEnabledFieldSpecified;

    public bool BestOfferCounterEnabled {
        get {
            return this.bestOfferCounterEnabledField;
        }
        set {
            this.bestOfferCounterEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BestOfferCounterEnabledSpecified {
        get {
            return this.bestOfferCounterEnabledFieldSpecified;
        }
        set {
            this.bestOfferCounterEnabledFieldSpecified = value;
        }
    }

    private bool bestOfferAutoDeclineEnabledField;

    private bool bestOfferAutoDeclineEnabledFieldSpecified;

    public bool BestOfferAutoDeclineEnabled {
        get {
            return this.bestOfferAutoDeclineEnabledField;
        }
        set {
            this.bestOfferAutoDeclineEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BestOfferAutoDeclineEnabledSpecified {
        get {
            return this.bestOfferAutoDeclineEnabledFieldSpecified;
        }
        set {
            this.bestOfferAutoDeclineEnabledFieldSpecified = value;
        }
    }

    private bool localMarketSpecialitySubscriptionField;

    private bool localMarketSpecialitySubscriptionFieldSpecified;

    public bool LocalMarketSpecialitySubscription {
        get {
            return this.localMarketSpecialitySubscriptionField;
        }
        set {
            this.localMarketSpecialitySubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketSpecialitySubscriptionSpecified {
        get {
            return this.localMarketSpecialitySubscriptionFieldSpecified;
        }
        set {
            this.localMarketSpecialitySubscriptionFieldSpecified = value;
        }
    }

    private bool localMarketRegularSubscriptionField;

    private bool localMarketRegularSubscriptionFieldSpecified;

    public bool LocalMarketRegularSubscription {
        get {
            return this.localMarketRegularSubscriptionField;
        }
        set {
            this.localMarketRegularSubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketRegularSubscriptionSpecified {
        get {
            return this.localMarketRegularSubscriptionFieldSpecified;
        }
        set {
            this.localMarketRegularSubscriptionFieldSpecified = value;
        }
    }

    private bool localMarketPremiumSubscriptionField;

    private bool localMarketPremiumSubscriptionFieldSpecified;

    public bool LocalMarketPremiumSubscription {
        get {
            return this.localMarketPremiumSubscriptionField;
        }
        set {
            this.localMarketPremiumSubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketPremiumSubscriptionSpecified {
        get {
            return this.localMarketPremiumSubscriptionFieldSpecified;
        }
        set {
            this.localMarketPremiumSubscriptionFieldSpecified = value;
        }
    }

    private bool localMarketNonSubscriptionField;

    private bool localMarketNonSubscriptionFieldSpecified;

    public bool LocalMarketNonSubscription {
        get {
            return this.localMarketNonSubscriptionField;
        }
        set {
            this.localMarketNonSubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketNonSubscriptionSpecified {
        get {
            return this.localMarketNonSubscriptionFieldSpecified;
        }
        set {
            this.localMarketNonSubscriptionFieldSpecified = value;
        }
    }

    private bool expressEnabledField;

    private bool expressEnabledFieldSpecified;

    public bool ExpressEnabled {
        get {
            return this.expressEnabledField;
        }
        set {
            this.expressEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExpressEnabledSpecified {
        get {
            return this.expressEnabledFieldSpecified;
        }
        set {
            this.expressEnabledFieldSpecified = value;
        }
    }

    private bool expressPicturesRequiredField;

    private bool expressPicturesRequiredFieldSpecified;

    public bool ExpressPicturesRequired {
        get {
            return this.expressPicturesRequiredField;
        }
        set {
            this.expressPicturesRequiredField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExpressPicturesRequiredSpecified {
        get {
            return this.expressPicturesRequiredFieldSpecified;
        }
        set {
            this.expressPicturesRequiredFieldSpecified = value;
        }
    }

    private bool expressConditionRequiredField;

    private bool expressConditionRequiredFieldSpecified;

    public bool ExpressConditionRequired {
        get {
            return this.expressConditionRequiredField;
        }
        set {
            this.expressConditionRequiredField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExpressConditionRequiredSpecified {
        get {
            return this.expressConditionRequiredFieldSpecified;
        }
        set {
            this.expressConditionRequiredFieldSpecified = value;
        }
    }

    private double minimumReservePriceField;

    private bool minimumReservePriceFieldSpecified;

    public double MinimumReservePrice {
        get {
            return this.minimumReservePriceField;
        }
        set {
            this.minimumReservePriceField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MinimumReservePriceSpecified {
        get {
            return this.minimumReservePriceFieldSpecified;
        }
        set {
            this.minimumReservePriceFieldSpecified = value;
        }
    }

    private bool sellerContactDetailsEnabledField;

    private bool sellerContactDetailsEnabledFieldSpecified;

    public bool SellerContactDetailsEnabled {
        get {
            return this.sellerContactDetailsEnabledField;
        }
        set {
            this.sellerContactDetailsEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SellerContactDetailsEnabledSpecified {
        get {
            return this.sellerContactDetailsEnabledFieldSpecified;
        }
        set {
            this.sellerContactDetailsEnabledFieldSpecified = value;
        }
    }

    private bool transactionConfirmationRequestEnabledField;

    private bool transactionConfirmationRequestEnabledFieldSpecified;

    public bool TransactionConfirmationRequestEnabled {
        get {
            return this.transactionConfirmationRequestEnabledField;
        }
        set {
            this.transactionConfirmationRequestEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TransactionConfirmationRequestEnabledSpecified {
        get {
            return this.transactionConfirmationRequestEnabledFieldSpecified;
        }
        set {
            this.transactionConfirmationRequestEnabledFieldSpecified = value;
        }
    }

    private bool storeInventoryEnabledField;

    private bool storeInventoryEnabledFieldSpecified;

    public bool StoreInventoryEnabled {
        get {
            return this.storeInventoryEnabledField;
        }
        set {
            this.storeInventoryEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StoreInventoryEnabledSpecified {
        get {
            return this.storeInventoryEnabledFieldSpecified;
        }
        set {
            this.storeInventoryEnabledFieldSpecified = value;
        }
    }

    private bool skypeMeTransactionalEnabledField;

    private bool skypeMeTransactionalEnabledFieldSpecified;

    public bool SkypeMeTransactionalEnabled {
        get {
            return this.skypeMeTransactionalEnabledField;
        }
        set {
            this.skypeMeTransactionalEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SkypeMeTransactionalEnabledSpecified {
        get {
            return this.skypeMeTransactionalEnabledFieldSpecified;
        }
        set {
            this.skypeMeTransactionalEnabledFieldSpecified = value;
        }
    }
    
    private bool skypeMeNonTransactionalEnabledField;

    private bool skypeMeNonTransactionalEnabledFieldSpecified;
    
    public bool SkypeMeNonTransactionalEnabled {
        get {
            return this.skypeMeNonTransactionalEnabledField;
        }
        set {
            this.skypeMeNonTransactionalEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SkypeMeNonTransactionalEnabledSpecified {
        get {
            return this.skypeMeNonTransactionalEnabledFieldSpecified;
        }
        set {
            this.skypeMeNonTransactionalEnabledFieldSpecified = value;
        }
    }

    private ClassifiedAdPaymentMethodEnabledCodeType classifiedAdPaymentMethodEnabledField;

    private bool classifiedAdPaymentMethodEnabledFieldSpecified;

    public ClassifiedAdPaymentMethodEnabledCodeType ClassifiedAdPaymentMethodEnabled {
        get {
            return this.classifiedAdPaymentMethodEnabledField;
        }
        set {
            this.classifiedAdPaymentMethodEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdPaymentMethodEnabledSpecified {
        get {
            return this.classifiedAdPaymentMethodEnabledFieldSpecified;
        }
        set {
            this.classifiedAdPaymentMethodEnabledFieldSpecified = value;
        }
    }

    private bool classifiedAdShippingMethodEnabledField;

    private bool classifiedAdShippingMethodEnabledFieldSpecified;

    public bool ClassifiedAdShippingMethodEnabled {
        get {
            return this.classifiedAdShippingMethodEnabledField;
        }
        set {
            this.classifiedAdShippingMethodEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdShippingMethodEnabledSpecified {
        get {
            return this.classifiedAdShippingMethodEnabledFieldSpecified;
        }
        set {
            this.classifiedAdShippingMethodEnabledFieldSpecified = value;
        }
    }

    private ClassifiedAdBestOfferEnabledCodeType classifiedAdBestOfferEnabledField;

    private bool classifiedAdBestOfferEnabledFieldSpecified;

    public ClassifiedAdBestOfferEnabledCodeType ClassifiedAdBestOfferEnabled {
        get {
            return this.classifiedAdBestOfferEnabledField;
        }
        set {
            this.classifiedAdBestOfferEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdBestOfferEnabledSpecified {
        get {
            return this.classifiedAdBestOfferEnabledFieldSpecified;
        }
        set {
            this.classifiedAdBestOfferEnabledFieldSpecified = value;
        }
    }

    private bool classifiedAdCounterOfferEnabledField;

    private bool classifiedAdCounterOfferEnabledFieldSpecified;

    public bool ClassifiedAdCounterOfferEnabled {
        get {
            return this.classifiedAdCounterOfferEnabledField;
        }
        set {
            this.classifiedAdCounterOfferEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdCounterOfferEnabledSpecified {
        get {
            return this.classifiedAdCounterOfferEnabledFieldSpecified;
        }
        set {
            this.classifiedAdCounterOfferEnabledFieldSpecified = value;
        }
    }

    private bool classifiedAdAutoDeclineEnabledField;

    private bool classifiedAdAutoDeclineEnabledFieldSpecified;

    public bool ClassifiedAdAutoDeclineEnabled {
        get {
            return this.classifiedAdAutoDeclineEnabledField;
        }
        set {
            this.classifiedAdAutoDeclineEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdAutoDeclineEnabledSpecified {
        get {
            return this.classifiedAdAutoDeclineEnabledFieldSpecified;
        }
        set {
            this.classifiedAdAutoDeclineEnabledFieldSpecified = value;
        }
    }

    private bool classifiedAdContactByPhoneEnabledField;

    private bool classifiedAdContactByPhoneEnabledFieldSpecified;

    public bool ClassifiedAdContactByPhoneEnabled {
        get {
            return this.classifiedAdContactByPhoneEnabledField;
        }
        set {
            this.classifiedAdContactByPhoneEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdContactByPhoneEnabledSpecified {
        get {
            return this.classifiedAdContactByPhoneEnabledFieldSpecified;
        }
        set {
            this.classifiedAdContactByPhoneEnabledFieldSpecified = value;
        }
    }

    private bool classifiedAdContactByEmailEnabledField;

    private bool classifiedAdContactByEmailEnabledFieldSpecified;

    public bool ClassifiedAdContactByEmailEnabled {
        get {
            return this.classifiedAdContactByEmailEnabledField;
        }
        set {
            this.classifiedAdContactByEmailEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdContactByEmailEnabledSpecified {
        get {
            return this.classifiedAdContactByEmailEnabledFieldSpecified;
        }
        set {
            this.classifiedAdContactByEmailEnabledFieldSpecified = value;
        }
    }
    
    private bool safePaymentRequiredField;

    private bool safePaymentRequiredFieldSpecified;
    
    public bool SafePaymentRequired {
        get {
            return this.safePaymentRequiredField;
        }
        set {
            this.safePaymentRequiredField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SafePaymentRequiredSpecified {
        get {
            return this.safePaymentRequiredFieldSpecified;
        }
        set {
            this.safePaymentRequiredFieldSpecified = value;
        }
    }
    
    private bool classifiedAdPayPerLeadEnabledField;

    private bool classifiedAdPayPerLeadEnabledFieldSpecified;
    
    public bool ClassifiedAdPayPerLeadEnabled {
        get {
            return this.classifiedAdPayPerLeadEnabledField;
        }
        set {
            this.classifiedAdPayPerLeadEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdPayPerLeadEnabledSpecified {
        get {
            return this.classifiedAdPayPerLeadEnabledFieldSpecified;
        }
        set {
            this.classifiedAdPayPerLeadEnabledFieldSpecified = value;
        }
    }

    private ItemSpecificsEnabledCodeType itemSpecificsEnabledField;

    private bool itemSpecificsEnabledFieldSpecified;

    public ItemSpecificsEnabledCodeType ItemSpecificsEnabled {
        get {
            return this.itemSpecificsEnabledField;
        }
        set {
            this.itemSpecificsEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ItemSpecificsEnabledSpecified {
        get {
            return this.itemSpecificsEnabledFieldSpecified;
        }
        set {
            this.itemSpecificsEnabledFieldSpecified = value;
        }
    }

    private bool paisaPayFullEscrowEnabledField;

    private bool paisaPayFullEscrowEnabledFieldSpecified;
    
    public bool PaisaPayFullEscrowEnabled {
        get {
            return this.paisaPayFullEscrowEnabledField;
        }
        set {
            this.paisaPayFullEscrowEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PaisaPayFullEscrowEnabledSpecified {
        get {
            return this.paisaPayFullEscrowEnabledFieldSpecified;
        }
        set {
            this.paisaPayFullEscrowEnabledFieldSpecified = value;
        }
    }

    private bool brandMPNIdentifierEnabledField;

    private bool brandMPNIdentifierEnabledFieldSpecified;

    public bool BrandMPNIdentifierEnabled {
        get {
            return this.brandMPNIdentifierEnabledField;
        }
        set {
            this.brandMPNIdentifierEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BrandMPNIdentifierEnabledSpecified {
        get {
            return this.brandMPNIdentifierEnabledFieldSpecified;
        }
        set {
            this.brandMPNIdentifierEnabledFieldSpecified = value;
        }
    }

    private bool classifiedAdAutoAcceptEnabledField;

    private bool classifiedAdAutoAcceptEnabledFieldSpecified;

    public bool ClassifiedAdAutoAcceptEnabled {
        get {
            return this.classifiedAdAutoAcceptEnabledField;
        }
        set {
            this.classifiedAdAutoAcceptEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdAutoAcceptEnabledSpecified {
        get {
            return this.classifiedAdAutoAcceptEnabledFieldSpecified;
        }
        set {
            this.classifiedAdAutoAcceptEnabledFieldSpecified = value;
        }
    }

    private bool bestOfferAutoAcceptEnabledField;

    private bool bestOfferAutoAcceptEnabledFieldSpecified;

    public bool BestOfferAutoAcceptEnabled {
        get {
            return this.bestOfferAutoAcceptEnabledField;
        }
        set {
            this.bestOfferAutoAcceptEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BestOfferAutoAcceptEnabledSpecified {
        get {
            return this.bestOfferAutoAcceptEnabledFieldSpecified;
        }
        set {
            this.bestOfferAutoAcceptEnabledFieldSpecified = value;
        }
    }

    private bool crossBorderTradeNorthAmericaEnabledField;

    private bool crossBorderTradeNorthAmericaEnabledFieldSpecified;

    public bool CrossBorderTradeNorthAmericaEnabled {
        get {
            return this.crossBorderTradeNorthAmericaEnabledField;
        }
        set {
            this.crossBorderTradeNorthAmericaEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CrossBorderTradeNorthAmericaEnabledSpecified {
        get {
            return this.crossBorderTradeNorthAmericaEnabledFieldSpecified;
        }
        set {
            this.crossBorderTradeNorthAmericaEnabledFieldSpecified = value;
        }
    }

    private bool crossBorderTradeGBEnabledField;

    private bool crossBorderTradeGBEnabledFieldSpecified;

    public bool CrossBorderTradeGBEnabled {
        get {
            return this.crossBorderTradeGBEnabledField;
        }
        set {
            this.crossBorderTradeGBEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CrossBorderTradeGBEnabledSpecified {
        get {
            return this.crossBorderTradeGBEnabledFieldSpecified;
        }
        set {
            this.crossBorderTradeGBEnabledFieldSpecified = value;
        }
    }

    private bool crossBorderTradeAustraliaEnabledField;

    private bool crossBorderTradeAustraliaEnabledFieldSpecified;

    public bool CrossBorderTradeAustraliaEnabled {
        get {
            return this.crossBorderTradeAustraliaEnabledField;
        }
        set {
            this.crossBorderTradeAustraliaEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CrossBorderTradeAustraliaEnabledSpecified {
        get {
            return this.crossBorderTradeAustraliaEnabledFieldSpecified;
        }
        set {
            this.crossBorderTradeAustraliaEnabledFieldSpecified = value;
        }
    }
    
    private bool payPalBuyerProtectionEnabledField;

    private bool payPalBuyerProtectionEnabledFieldSpecified;
    
    public bool PayPalBuyerProtectionEnabled {
        get {
            return this.payPalBuyerProtectionEnabledField;
        }
        set {
            this.payPalBuyerProtectionEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PayPalBuyerProtectionEnabledSpecified {
        get {
            return this.payPalBuyerProtectionEnabledFieldSpecified;
        }
        set {
            this.payPalBuyerProtectionEnabledFieldSpecified = value;
        }
    }
    
    private bool buyerGuaranteeEnabledField;

    private bool buyerGuaranteeEnabledFieldSpecified;
    
    public bool BuyerGuaranteeEnabled {
        get {
            return this.buyerGuaranteeEnabledField;
        }
        set {
            this.buyerGuaranteeEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BuyerGuaranteeEnabledSpecified {
        get {
            return this.buyerGuaranteeEnabledFieldSpecified;
        }
        set {
            this.buyerGuaranteeEnabledFieldSpecified = value;
        }
    }
    
    private bool combinedFixedPriceTreatmentEnabledField;

    private bool combinedFixedPriceTreatmentEnabledFieldSpecified;
    
    public bool CombinedFixedPriceTreatmentEnabled {
        get {
            return this.combinedFixedPriceTreatmentEnabledField;
        }
        set {
            this.combinedFixedPriceTreatmentEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CombinedFixedPriceTreatmentEnabledSpecified {
        get {
            return this.combinedFixedPriceTreatmentEnabledFieldSpecified;
        }
        set {
            this.combinedFixedPriceTreatmentEnabledFieldSpecified = value;
        }
    }
    
    private string[] galleryFeaturedDurationsField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("Duration", DataType="token", IsNullable=false)]
    public string[] GalleryFeaturedDurations {
        get {
            return this.galleryFeaturedDurationsField;
        }
        set {
            this.galleryFeaturedDurationsField = value;
        }
    }
    
    private bool payPalRequiredField;

    private bool payPalRequiredFieldSpecified;
    
    public bool PayPalRequired {
        get {
            return this.payPalRequiredField;
        }
        set {
            this.payPalRequiredField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PayPalRequiredSpecified {
        get {
            return this.payPalRequiredFieldSpecified;
        }
        set {
            this.payPalRequiredFieldSpecified = value;
        }
    }

    private AdFormatEnabledCodeType eBayMotorsProAdFormatEnabledField;

    private bool eBayMotorsProAdFormatEnabledFieldSpecified;

    public AdFormatEnabledCodeType eBayMotorsProAdFormatEnabled {
        get {
            return this.eBayMotorsProAdFormatEnabledField;
        }
        set {
            this.eBayMotorsProAdFormatEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProAdFormatEnabledSpecified {
        get {
            return this.eBayMotorsProAdFormatEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProAdFormatEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProContactByPhoneEnabledField;

    private bool eBayMotorsProContactByPhoneEnabledFieldSpecified;

    public bool eBayMotorsProContactByPhoneEnabled {
        get {
            return this.eBayMotorsProContactByPhoneEnabledField;
        }
        set {
            this.eBayMotorsProContactByPhoneEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProContactByPhoneEnabledSpecified {
        get {
            return this.eBayMotorsProContactByPhoneEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProContactByPhoneEnabledFieldSpecified = value;
        }
    }

    private int eBayMotorsProPhoneCountField;

    private bool eBayMotorsProPhoneCountFieldSpecified;

    public int eBayMotorsProPhoneCount {
        get {
            return this.eBayMotorsProPhoneCountField;
        }
        set {
            this.eBayMotorsProPhoneCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProPhoneCountSpecified {
        get {
            return this.eBayMotorsProPhoneCountFieldSpecified;
        }
        set {
            this.eBayMotorsProPhoneCountFieldSpecified = value;
        }
    }

    private bool eBayMotorsProContactByAddressEnabledField;

    private bool eBayMotorsProContactByAddressEnabledFieldSpecified;

    public bool eBayMotorsProContactByAddressEnabled {
        get {
            return this.eBayMotorsProContactByAddressEnabledField;
        }
        set {
            this.eBayMotorsProContactByAddressEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProContactByAddressEnabledSpecified {
        get {
            return this.eBayMotorsProContactByAddressEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProContactByAddressEnabledFieldSpecified = value;
        }
    }

    private int eBayMotorsProStreetCountField;

    private bool eBayMotorsProStreetCountFieldSpecified;

    public int eBayMotorsProStreetCount {
        get {
            return this.eBayMotorsProStreetCountField;
        }
        set {
            this.eBayMotorsProStreetCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProStreetCountSpecified {
        get {
            return this.eBayMotorsProStreetCountFieldSpecified;
        }
        set {
            this.eBayMotorsProStreetCountFieldSpecified = value;
        }
    }

    private bool eBayMotorsProCompanyNameEnabledField;

    private bool eBayMotorsProCompanyNameEnabledFieldSpecified;

    public bool eBayMotorsProCompanyNameEnabled {
        get {
            return this.eBayMotorsProCompanyNameEnabledField;
        }
        set {
            this.eBayMotorsProCompanyNameEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProCompanyNameEnabledSpecified {
        get {
            return this.eBayMotorsProCompanyNameEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProCompanyNameEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProContactByEmailEnabledField;

    private bool eBayMotorsProContactByEmailEnabledFieldSpecified;

    public bool eBayMotorsProContactByEmailEnabled {
        get {
            return this.eBayMotorsProContactByEmailEnabledField;
        }
        set {
            this.eBayMotorsProContactByEmailEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProContactByEmailEnabledSpecified {
        get {
            return this.eBayMotorsProContactByEmailEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProContactByEmailEnabledFieldSpecified = value;
        }
    }

    private ClassifiedAdBestOfferEnabledCodeType eBayMotorsProBestOfferEnabledField;

    private bool eBayMotorsProBestOfferEnabledFieldSpecified;

    public ClassifiedAdBestOfferEnabledCodeType eBayMotorsProBestOfferEnabled {
        get {
            return this.eBayMotorsProBestOfferEnabledField;
        }
        set {
            this.eBayMotorsProBestOfferEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProBestOfferEnabledSpecified {
        get {
            return this.eBayMotorsProBestOfferEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProBestOfferEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProAutoAcceptEnabledField;

    private bool eBayMotorsProAutoAcceptEnabledFieldSpecified;

    public bool eBayMotorsProAutoAcceptEnabled {
        get {
            return this.eBayMotorsProAutoAcceptEnabledField;
        }
        set {
            this.eBayMotorsProAutoAcceptEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProAutoAcceptEnabledSpecified {
        get {
            return this.eBayMotorsProAutoAcceptEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProAutoAcceptEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProAutoDeclineEnabledField;

    private bool eBayMotorsProAutoDeclineEnabledFieldSpecified;

    public bool eBayMotorsProAutoDeclineEnabled {
        get {
            return this.eBayMotorsProAutoDeclineEnabledField;
        }
        set {
            this.eBayMotorsProAutoDeclineEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProAutoDeclineEnabledSpecified {
        get {
            return this.eBayMotorsProAutoDeclineEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProAutoDeclineEnabledFieldSpecified = value;
        }
    }

    private ClassifiedAdPaymentMethodEnabledCodeType eBayMotorsProPaymentMethodCheckOutEnabledField;

    private bool eBayMotorsProPaymentMethodCheckOutEnabledFieldSpecified;

    public ClassifiedAdPaymentMethodEnabledCodeType eBayMotorsProPaymentMethodCheckOutEnabled {
        get {
            return this.eBayMotorsProPaymentMethodCheckOutEnabledField;
        }
        set {
            this.eBayMotorsProPaymentMethodCheckOutEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProPaymentMethodCheckOutEnabledSpecified {
        get {
            return this.eBayMotorsProPaymentMethodCheckOutEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProPaymentMethodCheckOutEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProShippingMethodEnabledField;

    private bool eBayMotorsProShippingMethodEnabledFieldSpecified;

    public bool eBayMotorsProShippingMethodEnabled {
        get {
            return this.eBayMotorsProShippingMethodEnabledField;
        }
        set {
            this.eBayMotorsProShippingMethodEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProShippingMethodEnabledSpecified {
        get {
            return this.eBayMotorsProShippingMethodEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProShippingMethodEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProCounterOfferEnabledField;

    private bool eBayMotorsProCounterOfferEnabledFieldSpecified;

    public bool eBayMotorsProCounterOfferEnabled {
        get {
            return this.eBayMotorsProCounterOfferEnabledField;
        }
        set {
            this.eBayMotorsProCounterOfferEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProCounterOfferEnabledSpecified {
        get {
            return this.eBayMotorsProCounterOfferEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProCounterOfferEnabledFieldSpecified = value;
        }
    }

    private bool eBayMotorsProSellerContactDetailsEnabledField;

    private bool eBayMotorsProSellerContactDetailsEnabledFieldSpecified;

    public bool eBayMotorsProSellerContactDetailsEnabled {
        get {
            return this.eBayMotorsProSellerContactDetailsEnabledField;
        }
        set {
            this.eBayMotorsProSellerContactDetailsEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool eBayMotorsProSellerContactDetailsEnabledSpecified {
        get {
            return this.eBayMotorsProSellerContactDetailsEnabledFieldSpecified;
        }
        set {
            this.eBayMotorsProSellerContactDetailsEnabledFieldSpecified = value;
        }
    }

    private AdFormatEnabledCodeType localMarketAdFormatEnabledField;

    private bool localMarketAdFormatEnabledFieldSpecified;

    public AdFormatEnabledCodeType LocalMarketAdFormatEnabled {
        get {
            return this.localMarketAdFormatEnabledField;
        }
        set {
            this.localMarketAdFormatEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketAdFormatEnabledSpecified {
        get {
            return this.localMarketAdFormatEnabledFieldSpecified;
        }
        set {
            this.localMarketAdFormatEnabledFieldSpecified = value;
        }
    }

    private bool localMarketContactByPhoneEnabledField;

    private bool localMarketContactByPhoneEnabledFieldSpecified;

    public bool LocalMarketContactByPhoneEnabled {
        get {
            return this.localMarketContactByPhoneEnabledField;
        }
        set {
            this.localMarketContactByPhoneEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketContactByPhoneEnabledSpecified {
        get {
            return this.localMarketContactByPhoneEnabledFieldSpecified;
        }
        set {
            this.localMarketContactByPhoneEnabledFieldSpecified = value;
        }
    }

    private int localMarketPhoneCountField;

    private bool localMarketPhoneCountFieldSpecified;

    public int LocalMarketPhoneCount {
        get {
            return this.localMarketPhoneCountField;
        }
        set {
            this.localMarketPhoneCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketPhoneCountSpecified {
        get {
            return this.localMarketPhoneCountFieldSpecified;
        }
        set {
            this.localMarketPhoneCountFieldSpecified = value;
        }
    }

    private bool localMarketContactByAddressEnabledField;

    private bool localMarketContactByAddressEnabledFieldSpecified;

    public bool LocalMarketContactByAddressEnabled {
        get {
            return this.localMarketContactByAddressEnabledField;
        }
        set {
            this.localMarketContactByAddressEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketContactByAddressEnabledSpecified {
        get {
            return this.localMarketContactByAddressEnabledFieldSpecified;
        }
        set {
            this.localMarketContactByAddressEnabledFieldSpecified = value;
        }
    }

    private int localMarketStreetCountField;

    private bool localMarketStreetCountFieldSpecified;

    public int LocalMarketStreetCount {
        get {
            return this.localMarketStreetCountField;
        }
        set {
            this.localMarketStreetCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketStreetCountSpecified {
        get {
            return this.localMarketStreetCountFieldSpecified;
        }
        set {
            this.localMarketStreetCountFieldSpecified = value;
        }
    }

    private bool localMarketCompanyNameEnabledField;

    private bool localMarketCompanyNameEnabledFieldSpecified;

    public bool LocalMarketCompanyNameEnabled {
        get {
            return this.localMarketCompanyNameEnabledField;
        }
        set {
            this.localMarketCompanyNameEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketCompanyNameEnabledSpecified {
        get {
            return this.localMarketCompanyNameEnabledFieldSpecified;
        }
        set {
            this.localMarketCompanyNameEnabledFieldSpecified = value;
        }
    }

    private bool localMarketContactByEmailEnabledField;

    private bool localMarketContactByEmailEnabledFieldSpecified;

    public bool LocalMarketContactByEmailEnabled {
        get {
            return this.localMarketContactByEmailEnabledField;
        }
        set {
            this.localMarketContactByEmailEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketContactByEmailEnabledSpecified {
        get {
            return this.localMarketContactByEmailEnabledFieldSpecified;
        }
        set {
            this.localMarketContactByEmailEnabledFieldSpecified = value;
        }
    }

    private ClassifiedAdBestOfferEnabledCodeType localMarketBestOfferEnabledField;

    private bool localMarketBestOfferEnabledFieldSpecified;

    public ClassifiedAdBestOfferEnabledCodeType LocalMarketBestOfferEnabled {
        get {
            return this.localMarketBestOfferEnabledField;
        }
        set {
            this.localMarketBestOfferEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketBestOfferEnabledSpecified {
        get {
            return this.localMarketBestOfferEnabledFieldSpecified;
        }
        set {
            this.localMarketBestOfferEnabledFieldSpecified = value;
        }
    }

    private bool localMarketAutoAcceptEnabledField;

    private bool localMarketAutoAcceptEnabledFieldSpecified;

    public bool LocalMarketAutoAcceptEnabled {
        get {
            return this.localMarketAutoAcceptEnabledField;
        }
        set {
            this.localMarketAutoAcceptEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketAutoAcceptEnabledSpecified {
        get {
            return this.localMarketAutoAcceptEnabledFieldSpecified;
        }
        set {
            this.localMarketAutoAcceptEnabledFieldSpecified = value;
        }
    }

    private bool localMarketAutoDeclineEnabledField;

    private bool localMarketAutoDeclineEnabledFieldSpecified;

    public bool LocalMarketAutoDeclineEnabled {
        get {
            return this.localMarketAutoDeclineEnabledField;
        }
        set {
            this.localMarketAutoDeclineEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketAutoDeclineEnabledSpecified {
        get {
            return this.localMarketAutoDeclineEnabledFieldSpecified;
        }
        set {
            this.localMarketAutoDeclineEnabledFieldSpecified = value;
        }
    }

    private ClassifiedAdPaymentMethodEnabledCodeType localMarketPaymentMethodCheckOutEnabledField;

    private bool localMarketPaymentMethodCheckOutEnabledFieldSpecified;

    public ClassifiedAdPaymentMethodEnabledCodeType LocalMarketPaymentMethodCheckOutEnabled {
        get {
            return this.localMarketPaymentMethodCheckOutEnabledField;
        }
        set {
            this.localMarketPaymentMethodCheckOutEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketPaymentMethodCheckOutEnabledSpecified {
        get {
            return this.localMarketPaymentMethodCheckOutEnabledFieldSpecified;
        }
        set {
            this.localMarketPaymentMethodCheckOutEnabledFieldSpecified = value;
        }
    }

    private bool localMarketShippingMethodEnabledField;

    private bool localMarketShippingMethodEnabledFieldSpecified;

    public bool LocalMarketShippingMethodEnabled {
        get {
            return this.localMarketShippingMethodEnabledField;
        }
        set {
            this.localMarketShippingMethodEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketShippingMethodEnabledSpecified {
        get {
            return this.localMarketShippingMethodEnabledFieldSpecified;
        }
        set {
            this.localMarketShippingMethodEnabledFieldSpecified = value;
        }
    }

    private bool localMarketCounterOfferEnabledField;

    private bool localMarketCounterOfferEnabledFieldSpecified;

    public bool LocalMarketCounterOfferEnabled {
        get {
            return this.localMarketCounterOfferEnabledField;
        }
        set {
            this.localMarketCounterOfferEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketCounterOfferEnabledSpecified {
        get {
            return this.localMarketCounterOfferEnabledFieldSpecified;
        }
        set {
            this.localMarketCounterOfferEnabledFieldSpecified = value;
        }
    }

    private bool localMarketSellerContactDetailsEnabledField;

    private bool localMarketSellerContactDetailsEnabledFieldSpecified;

    public bool LocalMarketSellerContactDetailsEnabled {
        get {
            return this.localMarketSellerContactDetailsEnabledField;
        }
        set {
            this.localMarketSellerContactDetailsEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LocalMarketSellerContactDetailsEnabledSpecified {
        get {
            return this.localMarketSellerContactDetailsEnabledFieldSpecified;
        }
        set {
            this.localMarketSellerContactDetailsEnabledFieldSpecified = value;
        }
    }

    private int classifiedAdPhoneCountField;

    private bool classifiedAdPhoneCountFieldSpecified;

    public int ClassifiedAdPhoneCount {
        get {
            return this.classifiedAdPhoneCountField;
        }
        set {
            this.classifiedAdPhoneCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdPhoneCountSpecified {
        get {
            return this.classifiedAdPhoneCountFieldSpecified;
        }
        set {
            this.classifiedAdPhoneCountFieldSpecified = value;
        }
    }

    private bool classifiedAdContactByAddressEnabledField;

    private bool classifiedAdContactByAddressEnabledFieldSpecified;

    public bool ClassifiedAdContactByAddressEnabled {
        get {
            return this.classifiedAdContactByAddressEnabledField;
        }
        set {
            this.classifiedAdContactByAddressEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdContactByAddressEnabledSpecified {
        get {
            return this.classifiedAdContactByAddressEnabledFieldSpecified;
        }
        set {
            this.classifiedAdContactByAddressEnabledFieldSpecified = value;
        }
    }

    private int classifiedAdStreetCountField;

    private bool classifiedAdStreetCountFieldSpecified;

    public int ClassifiedAdStreetCount {
        get {
            return this.classifiedAdStreetCountField;
        }
        set {
            this.classifiedAdStreetCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdStreetCountSpecified {
        get {
            return this.classifiedAdStreetCountFieldSpecified;
        }
        set {
            this.classifiedAdStreetCountFieldSpecified = value;
        }
    }

    private bool classifiedAdCompanyNameEnabledField;

    private bool classifiedAdCompanyNameEnabledFieldSpecified;

    public bool ClassifiedAdCompanyNameEnabled {
        get {
            return this.classifiedAdCompanyNameEnabledField;
        }
        set {
            this.classifiedAdCompanyNameEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ClassifiedAdCompanyNameEnabledSpecified {
        get {
            return this.classifiedAdCompanyNameEnabledFieldSpecified;
        }
        set {
            this.classifiedAdCompanyNameEnabledFieldSpecified = value;
        }
    }

    private GeographicExposureCodeType specialitySubscriptionField;

    private bool specialitySubscriptionFieldSpecified;

    public GeographicExposureCodeType SpecialitySubscription {
        get {
            return this.specialitySubscriptionField;
        }
        set {
            this.specialitySubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SpecialitySubscriptionSpecified {
        get {
            return this.specialitySubscriptionFieldSpecified;
        }
        set {
            this.specialitySubscriptionFieldSpecified = value;
        }
    }

    private GeographicExposureCodeType regularSubscriptionField;

    private bool regularSubscriptionFieldSpecified;

    public GeographicExposureCodeType RegularSubscription {
        get {
            return this.regularSubscriptionField;
        }
        set {
            this.regularSubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool RegularSubscriptionSpecified {
        get {
            return this.regularSubscriptionFieldSpecified;
        }
        set {
            this.regularSubscriptionFieldSpecified = value;
        }
    }

    private GeographicExposureCodeType premiumSubscriptionField;

    private bool premiumSubscriptionFieldSpecified;

    public GeographicExposureCodeType PremiumSubscription {
        get {
            return this.premiumSubscriptionField;
        }
        set {
            this.premiumSubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PremiumSubscriptionSpecified {
        get {
            return this.premiumSubscriptionFieldSpecified;
        }
        set {
            this.premiumSubscriptionFieldSpecified = value;
        }
    }

    private GeographicExposureCodeType nonSubscriptionField;

    private bool nonSubscriptionFieldSpecified;

    public GeographicExposureCodeType NonSubscription {
        get {
            return this.nonSubscriptionField;
        }
        set {
            this.nonSubscriptionField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NonSubscriptionSpecified {
        get {
            return this.nonSubscriptionFieldSpecified;
        }
        set {
            this.nonSubscriptionFieldSpecified = value;
        }
    }

    private INEscrowWorkflowTimelineCodeType iNEscrowWorkflowTimelineField;

    private bool iNEscrowWorkflowTimelineFieldSpecified;

    public INEscrowWorkflowTimelineCodeType INEscrowWorkflowTimeline {
        get {
            return this.iNEscrowWorkflowTimelineField;
        }
        set {
            this.iNEscrowWorkflowTimelineField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool INEscrowWorkflowTimelineSpecified {
        get {
            return this.iNEscrowWorkflowTimelineFieldSpecified;
        }
        set {
            this.iNEscrowWorkflowTimelineFieldSpecified = value;
        }
    }

    private bool payPalRequiredForStoreOwnerField;

    private bool payPalRequiredForStoreOwnerFieldSpecified;

    public bool PayPalRequiredForStoreOwner {
        get {
            return this.payPalRequiredForStoreOwnerField;
        }
        set {
            this.payPalRequiredForStoreOwnerField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PayPalRequiredForStoreOwnerSpecified {
        get {
            return this.payPalRequiredForStoreOwnerFieldSpecified;
        }
        set {
            this.payPalRequiredForStoreOwnerFieldSpecified = value;
        }
    }

    private bool reviseQuantityAllowedField;

    private bool reviseQuantityAllowedFieldSpecified;

    public bool ReviseQuantityAllowed {
        get {
            return this.reviseQuantityAllowedField;
        }
        set {
            this.reviseQuantityAllowedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReviseQuantityAllowedSpecified {
        get {
            return this.reviseQuantityAllowedFieldSpecified;
        }
        set {
            this.reviseQuantityAllowedFieldSpecified = value;
        }
    }

    private bool revisePriceAllowedField;

    private bool revisePriceAllowedFieldSpecified;

    public bool RevisePriceAllowed {
        get {
            return this.revisePriceAllowedField;
        }
        set {
            this.revisePriceAllowedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool RevisePriceAllowedSpecified {
        get {
            return this.revisePriceAllowedFieldSpecified;
        }
        set {
            this.revisePriceAllowedFieldSpecified = value;
        }
    }

    private bool storeOwnerExtendedListingDurationsEnabledField;

    private bool storeOwnerExtendedListingDurationsEnabledFieldSpecified;

    public bool StoreOwnerExtendedListingDurationsEnabled {
        get {
            return this.storeOwnerExtendedListingDurationsEnabledField;
        }
        set {
            this.storeOwnerExtendedListingDurationsEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StoreOwnerExtendedListingDurationsEnabledSpecified {
        get {
            return this.storeOwnerExtendedListingDurationsEnabledFieldSpecified;
        }
        set {
            this.storeOwnerExtendedListingDurationsEnabledFieldSpecified = value;
        }
    }

    private string[] storeOwnerExtendedListingDurationsField;

    [System.Xml.Serialization.XmlArrayItemAttribute("Duration", DataType="token", IsNullable=false)]
    public string[] StoreOwnerExtendedListingDurations {
        get {
            return this.storeOwnerExtendedListingDurationsField;
        }
        set {
            this.storeOwnerExtendedListingDurationsField = value;
        }
    }

    private bool returnPolicyEnabledField;

    private bool returnPolicyEnabledFieldSpecified;

    public bool ReturnPolicyEnabled {
        get {
            return this.returnPolicyEnabledField;
        }
        set {
            this.returnPolicyEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReturnPolicyEnabledSpecified {
        get {
            return this.returnPolicyEnabledFieldSpecified;
        }
        set {
            this.returnPolicyEnabledFieldSpecified = value;
        }
    }

    private bool handlingTimeEnabledField;

    private bool handlingTimeEnabledFieldSpecified;

    public bool HandlingTimeEnabled {
        get {
            return this.handlingTimeEnabledField;
        }
        set {
            this.handlingTimeEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HandlingTimeEnabledSpecified {
        get {
            return this.handlingTimeEnabledFieldSpecified;
        }
        set {
            this.handlingTimeEnabledFieldSpecified = value;
        }
    }

    private AmountType maxFlatShippingCostField;

    public AmountType MaxFlatShippingCost {
        get {
            return this.maxFlatShippingCostField;
        }
        set {
            this.maxFlatShippingCostField = value;
        }
    }

    private AmountType group1MaxFlatShippingCostField;

    public AmountType Group1MaxFlatShippingCost {
        get {
            return this.group1MaxFlatShippingCostField;
        }
        set {
            this.group1MaxFlatShippingCostField = value;
        }
    }

    private AmountType group2MaxFlatShippingCostField;

    public AmountType Group2MaxFlatShippingCost {
        get {
            return this.group2MaxFlatShippingCostField;
        }
        set {
            this.group2MaxFlatShippingCostField = value;
        }
    }

    private AmountType group3MaxFlatShippingCostField;

    public AmountType Group3MaxFlatShippingCost {
        get {
            return this.group3MaxFlatShippingCostField;
        }
        set {
            this.group3MaxFlatShippingCostField = value;
        }
    }

    private BuyerPaymentMethodCodeType[] paymentMethodField;

    [System.Xml.Serialization.XmlElementAttribute("PaymentMethod")]
    public BuyerPaymentMethodCodeType[] PaymentMethod {
        get {
            return this.paymentMethodField;
        }
        set {
            this.paymentMethodField = value;
        }
    }

    private bool variationsEnabledField;

    private bool variationsEnabledFieldSpecified;

    public bool VariationsEnabled {
        get {
            return this.variationsEnabledField;
        }
        set {
            this.variationsEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool VariationsEnabledSpecified {
        get {
            return this.variationsEnabledFieldSpecified;
        }
        set {
            this.variationsEnabledFieldSpecified = value;
        }
    }

    private AttributeConversionEnabledCodeType attributeConversionEnabledField;

    private bool attributeConversionEnabledFieldSpecified;

    public AttributeConversionEnabledCodeType AttributeConversionEnabled {
        get {
            return this.attributeConversionEnabledField;
        }
        set {
            this.attributeConversionEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AttributeConversionEnabledSpecified {
        get {
            return this.attributeConversionEnabledFieldSpecified;
        }
        set {
            this.attributeConversionEnabledFieldSpecified = value;
        }
    }

    private bool freeGalleryPlusEnabledField;

    private bool freeGalleryPlusEnabledFieldSpecified;

    public bool FreeGalleryPlusEnabled {
        get {
            return this.freeGalleryPlusEnabledField;
        }
        set {
            this.freeGalleryPlusEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FreeGalleryPlusEnabledSpecified {
        get {
            return this.freeGalleryPlusEnabledFieldSpecified;
        }
        set {
            this.freeGalleryPlusEnabledFieldSpecified = value;
        }
    }

    private bool freePicturePackEnabledField;

    private bool freePicturePackEnabledFieldSpecified;

    public bool FreePicturePackEnabled {
        get {
            return this.freePicturePackEnabledField;
        }
        set {
            this.freePicturePackEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FreePicturePackEnabledSpecified {
        get {
            return this.freePicturePackEnabledFieldSpecified;
        }
        set {
            this.freePicturePackEnabledFieldSpecified = value;
        }
    }

    private ItemCompatibilityEnabledCodeType itemCompatibilityEnabledField;

    private bool itemCompatibilityEnabledFieldSpecified;

    public ItemCompatibilityEnabledCodeType ItemCompatibilityEnabled {
        get {
            return this.itemCompatibilityEnabledField;
        }
        set {
            this.itemCompatibilityEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ItemCompatibilityEnabledSpecified {
        get {
            return this.itemCompatibilityEnabledFieldSpecified;
        }
        set {
            this.itemCompatibilityEnabledFieldSpecified = value;
        }
    }

    private int minItemCompatibilityField;

    private bool minItemCompatibilityFieldSpecified;

    public int MinItemCompatibility {
        get {
            return this.minItemCompatibilityField;
        }
        set {
            this.minItemCompatibilityField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MinItemCompatibilitySpecified {
        get {
            return this.minItemCompatibilityFieldSpecified;
        }
        set {
            this.minItemCompatibilityFieldSpecified = value;
        }
    }

    private int maxItemCompatibilityField;

    private bool maxItemCompatibilityFieldSpecified;

    public int MaxItemCompatibility {
        get {
            return this.maxItemCompatibilityField;
        }
        set {
            this.maxItemCompatibilityField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxItemCompatibilitySpecified {
        get {
            return this.maxItemCompatibilityFieldSpecified;
        }
        set {
            this.maxItemCompatibilityFieldSpecified = value;
        }
    }

    private ConditionEnabledCodeType conditionEnabledField;

    private bool conditionEnabledFieldSpecified;

    public ConditionEnabledCodeType ConditionEnabled {
        get {
            return this.conditionEnabledField;
        }
        set {
            this.conditionEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ConditionEnabledSpecified {
        get {
            return this.conditionEnabledFieldSpecified;
        }
        set {
            this.conditionEnabledFieldSpecified = value;
        }
    }

    private ConditionValuesType conditionValuesField;

    public ConditionValuesType ConditionValues {
        get {
            return this.conditionValuesField;
        }
        set {
            this.conditionValuesField = value;
        }
    }

    private ConditionValuesType specialFeaturesField;

    public ConditionValuesType SpecialFeatures {
        get {
            return this.specialFeaturesField;
        }
        set {
            this.specialFeaturesField = value;
        }
    }

    private bool valueCategoryField;

    private bool valueCategoryFieldSpecified;

    public bool ValueCategory {
        get {
            return this.valueCategoryField;
        }
        set {
            this.valueCategoryField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ValueCategorySpecified {
        get {
            return this.valueCategoryFieldSpecified;
        }
        set {
            this.valueCategoryFieldSpecified = value;
        }
    }

    private ProductCreationEnabledCodeType productCreationEnabledField;

    private bool productCreationEnabledFieldSpecified;

    public ProductCreationEnabledCodeType ProductCreationEnabled {
        get {
            return this.productCreationEnabledField;
        }
        set {
            this.productCreationEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ProductCreationEnabledSpecified {
        get {
            return this.productCreationEnabledFieldSpecified;
        }
        set {
            this.productCreationEnabledFieldSpecified = value;
        }
    }

    private ProductIdentiferEnabledCodeType eANEnabledField;

    private bool eANEnabledFieldSpecified;

    public ProductIdentiferEnabledCodeType EANEnabled {
        get {
            return this.eANEnabledField;
        }
        set {
            this.eANEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool EANEnabledSpecified {
        get {
            return this.eANEnabledFieldSpecified;
        }
        set {
            this.eANEnabledFieldSpecified = value;
        }
    }

    private ProductIdentiferEnabledCodeType iSBNEnabledField;

    private bool iSBNEnabledFieldSpecified;

    public ProductIdentiferEnabledCodeType ISBNEnabled {
        get {
            return this.iSBNEnabledField;
        }
        set {
            this.iSBNEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ISBNEnabledSpecified {
        get {
            return this.iSBNEnabledFieldSpecified;
        }
        set {
            this.iSBNEnabledFieldSpecified = value;
        }
    }

    private ProductIdentiferEnabledCodeType uPCEnabledField;

    private bool uPCEnabledFieldSpecified;

    public ProductIdentiferEnabledCodeType UPCEnabled {
        get {
            return this.uPCEnabledField;
        }
        set {
            this.uPCEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool UPCEnabledSpecified {
        get {
            return this.uPCEnabledFieldSpecified;
        }
        set {
            this.uPCEnabledFieldSpecified = value;
        }
    }

    private int maxGranularFitmentCountField;

    private bool maxGranularFitmentCountFieldSpecified;

    public int MaxGranularFitmentCount {
        get {
            return this.maxGranularFitmentCountField;
        }
        set {
            this.maxGranularFitmentCountField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxGranularFitmentCountSpecified {
        get {
            return this.maxGranularFitmentCountFieldSpecified;
        }
        set {
            this.maxGranularFitmentCountFieldSpecified = value;
        }
    }

    private string compatibleVehicleTypeField;

    public string CompatibleVehicleType {
        get {
            return this.compatibleVehicleTypeField;
        }
        set {
            this.compatibleVehicleTypeField = value;
        }
    }

    private PaymentOptionsGroupEnabledCodeType paymentOptionsGroupField;

    private bool paymentOptionsGroupFieldSpecified;

    public PaymentOptionsGroupEnabledCodeType PaymentOptionsGroup {
        get {
            return this.paymentOptionsGroupField;
        }
        set {
            this.paymentOptionsGroupField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PaymentOptionsGroupSpecified {
        get {
            return this.paymentOptionsGroupFieldSpecified;
        }
        set {
            this.paymentOptionsGroupFieldSpecified = value;
        }
    }

    private ProfileCategoryGroupCodeType shippingProfileCategoryGroupField;

    private bool shippingProfileCategoryGroupFieldSpecified;

    public ProfileCategoryGroupCodeType ShippingProfileCategoryGroup {
        get {
            return this.shippingProfileCategoryGroupField;
        }
        set {
            this.shippingProfileCategoryGroupField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ShippingProfileCategoryGroupSpecified {
        get {
            return this.shippingProfileCategoryGroupFieldSpecified;
        }
        set {
            this.shippingProfileCategoryGroupFieldSpecified = value;
        }
    }

    private ProfileCategoryGroupCodeType paymentProfileCategoryGroupField;

    private bool paymentProfileCategoryGroupFieldSpecified;

    public ProfileCategoryGroupCodeType PaymentProfileCategoryGroup {
        get {
            return this.paymentProfileCategoryGroupField;
        }
        set {
            this.paymentProfileCategoryGroupField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PaymentProfileCategoryGroupSpecified {
        get {
            return this.paymentProfileCategoryGroupFieldSpecified;
        }
        set {
            this.paymentProfileCategoryGroupFieldSpecified = value;
        }
    }

    private ProfileCategoryGroupCodeType returnPolicyProfileCategoryGroupField;

    private bool returnPolicyProfileCategoryGroupFieldSpecified;

    public ProfileCategoryGroupCodeType ReturnPolicyProfileCategoryGroup {
        get {
            return this.returnPolicyProfileCategoryGroupField;
        }
        set {
            this.returnPolicyProfileCategoryGroupField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReturnPolicyProfileCategoryGroupSpecified {
        get {
            return this.returnPolicyProfileCategoryGroupFieldSpecified;
        }
        set {
            this.returnPolicyProfileCategoryGroupFieldSpecified = value;
        }
    }

    private bool vINSupportedField;

    private bool vINSupportedFieldSpecified;

    public bool VINSupported {
        get {
            return this.vINSupportedField;
        }
        set {
            this.vINSupportedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool VINSupportedSpecified {
        get {
            return this.vINSupportedFieldSpecified;
        }
        set {
            this.vINSupportedFieldSpecified = value;
        }
    }

    private bool vRMSupportedField;

    private bool vRMSupportedFieldSpecified;

    public bool VRMSupported {
        get {
            return this.vRMSupportedField;
        }
        set {
            this.vRMSupportedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool VRMSupportedSpecified {
        get {
            return this.vRMSupportedFieldSpecified;
        }
        set {
            this.vRMSupportedFieldSpecified = value;
        }
    }

    private bool sellerProvidedTitleSupportedField;

    private bool sellerProvidedTitleSupportedFieldSpecified;

    public bool SellerProvidedTitleSupported {
        get {
            return this.sellerProvidedTitleSupportedField;
        }
        set {
            this.sellerProvidedTitleSupportedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SellerProvidedTitleSupportedSpecified {
        get {
            return this.sellerProvidedTitleSupportedFieldSpecified;
        }
        set {
            this.sellerProvidedTitleSupportedFieldSpecified = value;
        }
    }

    private bool depositSupportedField;

    private bool depositSupportedFieldSpecified;

    public bool DepositSupported {
        get {
            return this.depositSupportedField;
        }
        set {
            this.depositSupportedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DepositSupportedSpecified {
        get {
            return this.depositSupportedFieldSpecified;
        }
        set {
            this.depositSupportedFieldSpecified = value;
        }
    }
    
    private bool globalShippingEnabledField;

    private bool globalShippingEnabledFieldSpecified;
    
    public bool GlobalShippingEnabled {
        get {
            return this.globalShippingEnabledField;
        }
        set {
            this.globalShippingEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool GlobalShippingEnabledSpecified {
        get {
            return this.globalShippingEnabledFieldSpecified;
        }
        set {
            this.globalShippingEnabledFieldSpecified = value;
        }
    }
    
    private bool additionalCompatibilityEnabledField;

    private bool additionalCompatibilityEnabledFieldSpecified;
    
    public bool AdditionalCompatibilityEnabled {
        get {
            return this.additionalCompatibilityEnabledField;
        }
        set {
            this.additionalCompatibilityEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AdditionalCompatibilityEnabledSpecified {
        get {
            return this.additionalCompatibilityEnabledFieldSpecified;
        }
        set {
            this.additionalCompatibilityEnabledFieldSpecified = value;
        }
    }

    private bool pickupDropOffEnabledField;

    private bool pickupDropOffEnabledFieldSpecified;

    public bool PickupDropOffEnabled {
        get {
            return this.pickupDropOffEnabledField;
        }
        set {
            this.pickupDropOffEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PickupDropOffEnabledSpecified {
        get {
            return this.pickupDropOffEnabledFieldSpecified;
        }
        set {
            this.pickupDropOffEnabledFieldSpecified = value;
        }
    }

    private bool digitalGoodDeliveryEnabledField;

    private bool digitalGoodDeliveryEnabledFieldSpecified;

    public bool DigitalGoodDeliveryEnabled {
        get {
            return this.digitalGoodDeliveryEnabledField;
        }
        set {
            this.digitalGoodDeliveryEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DigitalGoodDeliveryEnabledSpecified {
        get {
            return this.digitalGoodDeliveryEnabledFieldSpecified;
        }
        set {
            this.digitalGoodDeliveryEnabledFieldSpecified = value;
        }
    }

    private bool epidSupportedField;

    private bool epidSupportedFieldSpecified;

    public bool EpidSupported {
        get {
            return this.epidSupportedField;
        }
        set {
            this.epidSupportedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool EpidSupportedSpecified {
        get {
            return this.epidSupportedFieldSpecified;
        }
        set {
            this.epidSupportedFieldSpecified = value;
        }
    }

    private bool kTypeSupportedField;

    private bool kTypeSupportedFieldSpecified;

    public bool KTypeSupported {
        get {
            return this.kTypeSupportedField;
        }
        set {
            this.kTypeSupportedField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool KTypeSupportedSpecified {
        get {
            return this.kTypeSupportedFieldSpecified;
        }
        set {
            this.kTypeSupportedFieldSpecified = value;
        }
    }

    private ProductRequiredEnabledCodeType productRequiredEnabledField;

    private bool productRequiredEnabledFieldSpecified;

    public ProductRequiredEnabledCodeType ProductRequiredEnabled {
        get {
            return this.productRequiredEnabledField;
        }
        set {
            this.productRequiredEnabledField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ProductRequiredEnabledSpecified {
        get {
            return this.productRequiredEnabledFieldSpecified;
        }
        set {
            this.productRequiredEnabledFieldSpecified = value;
        }
    }

    private ReturnsAcceptedCodeType[] domesticReturnsAcceptedValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("DomesticReturnsAccepted", IsNullable=false)]
    public ReturnsAcceptedCodeType[] DomesticReturnsAcceptedValues {
        get {
            return this.domesticReturnsAcceptedValuesField;
        }
        set {
            this.domesticReturnsAcceptedValuesField = value;
        }
    }

    private ReturnsAcceptedCodeType[] internationalReturnsAcceptedValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("InternationalReturnsAccepted", IsNullable=false)]
    public ReturnsAcceptedCodeType[] InternationalReturnsAcceptedValues {
        get {
            return this.internationalReturnsAcceptedValuesField;
        }
        set {
            this.internationalReturnsAcceptedValuesField = value;
        }
    }

    private ReturnsDurationCodeType[] domesticReturnsDurationValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("DomesticReturnsDuration", IsNullable=false)]
    public ReturnsDurationCodeType[] DomesticReturnsDurationValues {
        get {
            return this.domesticReturnsDurationValuesField;
        }
        set {
            this.domesticReturnsDurationValuesField = value;
        }
    }
    
    private ReturnsDurationCodeType[] internationalReturnsDurationValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("InternationalReturnsDuration", IsNullable=false)]
    public ReturnsDurationCodeType[] InternationalReturnsDurationValues {
        get {
            return this.internationalReturnsDurationValuesField;
        }
        set {
            this.internationalReturnsDurationValuesField = value;
        }
    }
    
    private ReturnsShipmentPayeeCodeType[] domesticReturnsShipmentPayeeValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("DomesticReturnsShipmentPayee", IsNullable=false)]
    public ReturnsShipmentPayeeCodeType[] DomesticReturnsShipmentPayeeValues {
        get {
            return this.domesticReturnsShipmentPayeeValuesField;
        }
        set {
            this.domesticReturnsShipmentPayeeValuesField = value;
        }
    }
    
    private ReturnsShipmentPayeeCodeType[] internationalReturnsShipmentPayeeValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("InternationalReturnsShipmentPayee", IsNullable=false)]
    public ReturnsShipmentPayeeCodeType[] InternationalReturnsShipmentPayeeValues {
        get {
            return this.internationalReturnsShipmentPayeeValuesField;
        }
        set {
            this.internationalReturnsShipmentPayeeValuesField = value;
        }
    }

    private ReturnsRefundMethodCodeType[] domesticRefundMethodValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("DomesticRefundMethod", IsNullable=false)]
    public ReturnsRefundMethodCodeType[] DomesticRefundMethodValues {
        get {
            return this.domesticRefundMethodValuesField;
        }
        set {
            this.domesticRefundMethodValuesField = value;
        }
    }

    private ReturnsRefundMethodCodeType[] internationalRefundMethodValuesField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("InternationalRefundMethod", IsNullable=false)]
    public ReturnsRefundMethodCodeType[] InternationalRefundMethodValues {
        get {
            return this.internationalRefundMethodValuesField;
        }
        set {
            this.internationalRefundMethodValuesField = value;
        }
    }

    private bool returnPolicyDescriptionEnabledField;

    private bool returnPolicyDescriptionEnabledFieldSpecified;
    
    public bool ReturnPolicyDescriptionEnabled {
        get {
            return this.returnPolicyDescriptionEnabledField;
        }
        set {
            this.returnPolicyDescriptionEnabledField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReturnPolicyDescriptionEnabledSpecified {
        get {
            return this.returnPolicyDescriptionEnabledFieldSpecified;
        }
        set {
            this.returnPolicyDescriptionEnabledFieldSpecified = value;
        }
    }
}

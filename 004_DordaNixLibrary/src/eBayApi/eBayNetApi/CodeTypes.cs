// eBay Trading API schema types (urn:ebay:apis:eBLBaseComponents), in the style of the xsd-generated
// classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;

namespace DordaNix.Library
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum AckCodeType
    {
        Success, Failure, Warning, PartialFailure, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum SeverityCodeType
    {
        Error, Warning, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ErrorClassificationCodeType
    {
        RequestError, SystemError, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum DetailLevelCodeType
    {
        ReturnAll, ItemReturnDescription, ItemReturnAttributes, ItemReturnCategories, ReturnSummary, ReturnHeaders,
        ReturnMessages
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum SiteCodeType
    {
        US, Canada, UK, Australia, Austria, Belgium_French, France, Germany, Italy, Belgium_Dutch, Netherlands,
        Spain, Switzerland, Taiwan, eBayMotors, HongKong, Singapore, India, China, Ireland, Malaysia, Philippines,
        Poland, Sweden, Russia, CanadaFrench, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ListingStatusCodeType
    {
        Active, Ended, Completed, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ListingTypeCodeType
    {
        Unknown, Chinese, Dutch, Live, Auction, AdType, StoresFixedPrice, PersonalOffer, FixedPriceItem, Half,
        LeadGeneration, Express, Shopping, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ListingSubtypeCodeType
    {
        ClassifiedAd, LocalMarketBestOfferOnly, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ListingEnhancementsCodeType
    {
        Border, BoldTitle, Featured, Highlight, HomePageFeatured, ProPackBundle, BasicUpgradePackBundle,
        ValuePackBundle, ProPackPlusBundle, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum EndReasonCodeType
    {
        LostOrBroken, NotAvailable, Incorrect, OtherListingError, CustomCode, SellToHighBidder, Sold
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum MeasurementSystemCodeType
    {
        English, Metric
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum CurrencyCodeType
    {
        USD, CAD, GBP, AUD, EUR, CHF, CNY, HKD, PHP, PLN, SEK, SGD, TWD, INR, MYR, RUB, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum CountryCodeType
    {
        AF, AL, DZ, AS, AD, AO, AI, AQ, AG, AR, AM, AW, AU, AT, AZ, BS, BH, BD, BB, BY, BE, BZ, BJ, BM, BT, BO, BA,
        BW, BV, BR, IO, BN, BG, BF, BI, KH, CM, CA, CV, KY, CF, TD, CL, CN, CX, CC, CO, KM, CG, CD, CK, CR, CI, HR,
        CU, CY, CZ, DK, DJ, DM, DO, TP, EC, EG, SV, GQ, ER, EE, ET, FK, FO, FJ, FI, FR, GF, PF, TF, GA, GM, GE, DE,
        GH, GI, GR, GL, GD, GP, GU, GT, GN, GW, GY, HT, HM, VA, HN, HK, HU, IS, IN, ID, IR, IQ, IE, IL, IT, JM, JP,
        JO, KZ, KE, KI, KP, KR, KW, KG, LA, LV, LB, LS, LR, LY, LI, LT, LU, MO, MK, MG, MW, MY, MV, ML, MT, MH, MQ,
        MR, MU, YT, MX, FM, MD, MC, MN, MS, MA, MZ, MM, NA, NR, NP, NL, AN, NC, NZ, NI, NE, NG, NU, NF, MP, NO, OM,
        PK, PW, PS, PA, PG, PY, PE, PH, PN, PL, PT, PR, QA, RE, RO, RU, RW, SH, KN, LC, PM, VC, WS, SM, ST, SA, SN,
        SC, SL, SG, SK, SI, SB, SO, ZA, GS, ES, LK, SD, SR, SJ, SZ, SE, CH, SY, TW, TJ, TZ, TH, TG, TK, TO, TT, TN,
        TR, TM, TC, TV, UG, UA, AE, GB, US, UM, UY, UZ, VU, VE, VN, VG, VI, WF, EH, YE, YU, ZM, ZW, AA, CS, RS, ME,
        TL, GG, JE, IM, AX, BL, MF, BQ, CW, SX, SS, QM, QN, QO, ZZ, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum BuyerPaymentMethodCodeType
    {
        None, MOCC, AmEx, PaymentSeeDescription, CCAccepted, PersonalCheck, COD, VisaMC, PaisaPayAccepted, Other,
        PayPal, Discover, CashOnPickup, MoneyXferAccepted, MoneyXferAcceptedInCheckout, OtherOnlinePayments, Escrow,
        PrePayDelivery, CODPrePayDelivery, PostalTransfer, CustomCode, LoanCheck, CashInPerson, ELV,
        PaisaPayEscrowEMI, IntegratedMerchantCreditCard, Moneybookers, Paymate, ProPay, PayOnPickup, Diners,
        StandardPayment, DirectDebit, CreditCard, PayUponInvoice, QIWI, PayPalCredit
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum BuyerProtectionCodeType
    {
        ItemIneligible, ItemEligible, ItemMarkedIneligible, ItemMarkedEligible, NoCoverage, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum DescriptionReviseModeCodeType
    {
        Replace, Prepend, Append, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum InventoryTrackingMethodCodeType
    {
        ItemID, SKU, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum QuantityAvailableHintCodeType
    {
        Limited, MoreThan, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ReasonHideFromSearchCodeType
    {
        DuplicateListing, OutOfStock
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum PricingTreatmentCodeType
    {
        None, MAP, STP, MFO, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum GalleryTypeCodeType
    {
        None, Featured, Gallery, Plus, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ShippingTypeCodeType
    {
        Flat, Calculated, Freight, Free, NotSpecified, FlatDomesticCalculatedInternational,
        CalculatedDomesticFlatInternational, FreightFlat, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ShippingServiceType
    {
        Domestic, International, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ShippingPackageCodeType
    {
        None, Letter, LargeEnvelope, USPSLargePack, VeryLargePack, ExtraLargePack, UPSLetter, USPSFlatRateEnvelope,
        PackageThickEnvelope, Roll, Europallet, OneWayPallet, BulkyGoods, Furniture, Cars, Motorbikes, Caravan,
        IndustryVehicles, ParcelOrPaddedEnvelope, SmallCanadaPostBox, MediumCanadaPostBox, LargeCanadaPostBox,
        SmallCanadaPostBubbleMailer, MediumCanadaPostBubbleMailer, LargeCanadaPostBubbleMailer, PaddedBags,
        ToughBags, ExpandableToughBags, MailingBoxes, Winepak, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum OrderStatusCodeType
    {
        Active, Inactive, Completed, Cancelled, Shipped, Default, Authenticated, InProcess, Invalid, CustomCode,
        All, CancelPending
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum SortOrderCodeType
    {
        Ascending, Descending, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum BestOfferActionCodeType
    {
        Accept, Decline, Counter, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum BestOfferStatusCodeType
    {
        Pending, Accepted, Declined, Expired, Retracted, AdminEnded, Active, Countered, All, PendingBuyerPayment,
        PendingBuyerConfirmation, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum CommentTypeCodeType
    {
        Positive, Neutral, Negative, Withdrawn, IndependentlyWithdrawn, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum FeedbackTypeCodeType
    {
        FeedbackLeft, FeedbackReceivedAsBuyer, FeedbackReceivedAsSeller, FeedbackReceived, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum FeedbackRatingDetailCodeType
    {
        ItemAsDescribed, Communication, ShippingTime, ShippingAndHandlingCharges, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum MessageTypeCodeType
    {
        AskSellerQuestion, ResponseToASQQuestion, ContactEbayMember, ContactTransactionPartner,
        ResponseToContacteBayMember, ContacteBayMemberViaAnonymousEmail, ContacteBayMemberViaCommunityLink, All,
        CustomCode, ContactMyBidder
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ProductStateCodeType
    {
        Update, UpdateMajor, UpdateNoDetails, NewProduct, Merge, Delete, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum AdFormatEnabledCodeType
    {
        Disabled, Enabled, Only, ClassifiedAdEnabled, ClassifiedAdOnly, LocalMarketBestOfferOnly, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum AttributeConversionEnabledCodeType
    {
        NotApplicable, Enabled, Disabled, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ClassifiedAdBestOfferEnabledCodeType
    {
        Disabled, Enabled, Required, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ClassifiedAdPaymentMethodEnabledCodeType
    {
        EnabledWithCheckout, EnabledWithoutCheckout, NotSupported, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ConditionEnabledCodeType
    {
        Disabled, Enabled, Required, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum GeographicExposureCodeType
    {
        National, LocalOnly, LocalOptional, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum INEscrowWorkflowTimelineCodeType
    {
        Default, WorkflowA, WorkflowB, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ItemCompatibilityEnabledCodeType
    {
        Disabled, ByApplication, BySpecification, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ItemSpecificsEnabledCodeType
    {
        Disabled, Enabled, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum PaymentOptionsGroupEnabledCodeType
    {
        eBayPaymentProcessEnabled, NonStandardPaymentsEnabled, eBayPaymentProcessExcluded, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ProductCreationEnabledCodeType
    {
        NotSupported, Enabled, Required, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ProductIdentiferEnabledCodeType
    {
        Disabled, Enabled, Required, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ProductRequiredEnabledCodeType
    {
        Disabled, Enabled, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ProfileCategoryGroupCodeType
    {
        Inherit, None, ALL_OTHERS, MOTORS_VEHICLE, PROPERTIES, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ReturnsAcceptedCodeType
    {
        ReturnsAccepted, ReturnsNotAccepted, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ReturnsDurationCodeType
    {
        Days_14, Days_30, Days_60, Months_1, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ReturnsShipmentPayeeCodeType
    {
        Buyer, Seller, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum ReturnsRefundMethodCodeType
    {
        MoneyBack, MoneyBackOrReplacement, MoneyBackOrExchange, CustomCode
    }
}

namespace DordaNix.Library.eBayApi.SellerProfilesManagementService {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ReturnPolicyInfo {
        
        private string descriptionField;
        
        private string refundOptionField;
        
        private string shippingCostPaidByOptionField;
        
        private string returnsWithinOptionField;
        
        private string returnsAcceptedOptionField;
        
        private string warrantyOfferedOptionField;
        
        private string warrantyTypeOptionField;
        
        private string warrantyDurationOptionField;
        
        private string restockingFeeValueField;
        
        private string holidayReturnsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=1)]
        public string refundOption {
            get {
                return this.refundOptionField;
            }
            set {
                this.refundOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=2)]
        public string shippingCostPaidByOption {
            get {
                return this.shippingCostPaidByOptionField;
            }
            set {
                this.shippingCostPaidByOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=3)]
        public string returnsWithinOption {
            get {
                return this.returnsWithinOptionField;
            }
            set {
                this.returnsWithinOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=4)]
        public string returnsAcceptedOption {
            get {
                return this.returnsAcceptedOptionField;
            }
            set {
                this.returnsAcceptedOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=5)]
        public string warrantyOfferedOption {
            get {
                return this.warrantyOfferedOptionField;
            }
            set {
                this.warrantyOfferedOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=6)]
        public string warrantyTypeOption {
            get {
                return this.warrantyTypeOptionField;
            }
            set {
                this.warrantyTypeOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=7)]
        public string warrantyDurationOption {
            get {
                return this.warrantyDurationOptionField;
            }
            set {
                this.warrantyDurationOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=8)]
        public string restockingFeeValue {
            get {
                return this.restockingFeeValueField;
            }
            set {
                this.restockingFeeValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=9)]
        public string holidayReturns {
            get {
                return this.holidayReturnsField;
            }
            set {
                this.holidayReturnsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class InternationalReturnPolicyInfo {
        
        private string returnsAcceptedOptionField;
        
        private string returnsWithinOptionField;
        
        private string shippingCostPaidByOptionField;
        
        private string refundOptionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=0)]
        public string returnsAcceptedOption {
            get {
                return this.returnsAcceptedOptionField;
            }
            set {
                this.returnsAcceptedOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=1)]
        public string returnsWithinOption {
            get {
                return this.returnsWithinOptionField;
            }
            set {
                this.returnsWithinOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=2)]
        public string shippingCostPaidByOption {
            get {
                return this.shippingCostPaidByOptionField;
            }
            set {
                this.shippingCostPaidByOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=3)]
        public string refundOption {
            get {
                return this.refundOptionField;
            }
            set {
                this.refundOptionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ShippingPolicyProfile : SellerProfile {
        
        private ShippingPolicyInfo shippingPolicyInfoField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ShippingPolicyInfo shippingPolicyInfo {
            get {
                return this.shippingPolicyInfoField;
            }
            set {
                this.shippingPolicyInfoField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ShippingPolicyInfo {
        
        private string shippingPolicyNameField;
        
        private string domesticShippingTypeField;
        
        private string intlShippingTypeField;
        
        private int dispatchTimeMaxField;
        
        private bool dispatchTimeMaxFieldSpecified;
        
        private string dispatchTimeReasonField;
        
        private string shippingOptionField;
        
        private string[] excludeShipToLocationField;
        
        private ShippingProfileDiscountInfo shippingProfileDiscountInfoField;
        
        private FreightShipping freightShippingField;
        
        private string[] shipToLocationsField;
        
        private ShippingPolicyInfoService[] domesticShippingPolicyInfoServiceField;
        
        private ShippingPolicyInfoService[] intlShippingPolicyInfoServiceField;
        
        private Insurance insuranceField;
        
        private string intlRateTableField;
        
        private string domesticRateTableField;
        
        private Amount packagingHandlingCostsField;
        
        private Amount internationalPackagingHandlingCostsField;
        
        private IsoCurrencyCode shippingPolicyCurrencyField;
        
        private ShippingPolicyIdentity shippingPolicyIdentityField;
        
        private bool globalShippingField;
        
        private bool globalShippingFieldSpecified;
        
        private bool eligibleForPickupDropOffField;
        
        private bool eligibleForPickupDropOffFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string shippingPolicyName {
            get {
                return this.shippingPolicyNameField;
            }
            set {
                this.shippingPolicyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=1)]
        public string domesticShippingType {
            get {
                return this.domesticShippingTypeField;
            }
            set {
                this.domesticShippingTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=2)]
        public string intlShippingType {
            get {
                return this.intlShippingTypeField;
            }
            set {
                this.intlShippingTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int dispatchTimeMax {
            get {
                return this.dispatchTimeMaxField;
            }
            set {
                this.dispatchTimeMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dispatchTimeMaxSpecified {
            get {
                return this.dispatchTimeMaxFieldSpecified;
            }
            set {
                this.dispatchTimeMaxFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string dispatchTimeReason {
            get {
                return this.dispatchTimeReasonField;
            }
            set {
                this.dispatchTimeReasonField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=5)]
        public string shippingOption {
            get {
                return this.shippingOptionField;
            }
            set {
                this.shippingOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("excludeShipToLocation", DataType="token", Order=6)]
        public string[] excludeShipToLocation {
            get {
                return this.excludeShipToLocationField;
            }
            set {
                this.excludeShipToLocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public ShippingProfileDiscountInfo shippingProfileDiscountInfo {
            get {
                return this.shippingProfileDiscountInfoField;
            }
            set {
                this.shippingProfileDiscountInfoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public FreightShipping freightShipping {
            get {
                return this.freightShippingField;
            }
            set {
                this.freightShippingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("shipToLocations", DataType="token", Order=9)]
        public string[] shipToLocations {
            get {
                return this.shipToLocationsField;
            }
            set {
                this.shipToLocationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("domesticShippingPolicyInfoService", Order=10)]
        public ShippingPolicyInfoService[] domesticShippingPolicyInfoService {
            get {
                return this.domesticShippingPolicyInfoServiceField;
            }
            set {
                this.domesticShippingPolicyInfoServiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("intlShippingPolicyInfoService", Order=11)]
        public ShippingPolicyInfoService[] intlShippingPolicyInfoService {
            get {
                return this.intlShippingPolicyInfoServiceField;
            }
            set {
                this.intlShippingPolicyInfoServiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public Insurance insurance {
            get {
                return this.insuranceField;
            }
            set {
                this.insuranceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=13)]
        public string intlRateTable {
            get {
                return this.intlRateTableField;
            }
            set {
                this.intlRateTableField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=14)]
        public string domesticRateTable {
            get {
                return this.domesticRateTableField;
            }
            set {
                this.domesticRateTableField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public Amount packagingHandlingCosts {
            get {
                return this.packagingHandlingCostsField;
            }
            set {
                this.packagingHandlingCostsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public Amount internationalPackagingHandlingCosts {
            get {
                return this.internationalPackagingHandlingCostsField;
            }
            set {
                this.internationalPackagingHandlingCostsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public IsoCurrencyCode shippingPolicyCurrency {
            get {
                return this.shippingPolicyCurrencyField;
            }
            set {
                this.shippingPolicyCurrencyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public ShippingPolicyIdentity shippingPolicyIdentity {
            get {
                return this.shippingPolicyIdentityField;
            }
            set {
                this.shippingPolicyIdentityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public bool GlobalShipping {
            get {
                return this.globalShippingField;
            }
            set {
                this.globalShippingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GlobalShippingSpecified {
            get {
                return this.globalShippingFieldSpecified;
            }
            set {
                this.globalShippingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public bool EligibleForPickupDropOff {
            get {
                return this.eligibleForPickupDropOffField;
            }
            set {
                this.eligibleForPickupDropOffField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EligibleForPickupDropOffSpecified {
            get {
                return this.eligibleForPickupDropOffFieldSpecified;
            }
            set {
                this.eligibleForPickupDropOffFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ShippingProfileDiscountInfo {
        
        private long domesticFlatCalcDiscountProfileIdField;
        
        private bool domesticFlatCalcDiscountProfileIdFieldSpecified;
        
        private long intlFlatCalcDiscountProfileIdField;
        
        private bool intlFlatCalcDiscountProfileIdFieldSpecified;
        
        private bool applyDomesticPromoShippingProfileField;
        
        private bool applyDomesticPromoShippingProfileFieldSpecified;
        
        private bool applyIntlPromoShippingProfileField;
        
        private bool applyIntlPromoShippingProfileFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public long domesticFlatCalcDiscountProfileId {
            get {
                return this.domesticFlatCalcDiscountProfileIdField;
            }
            set {
                this.domesticFlatCalcDiscountProfileIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool domesticFlatCalcDiscountProfileIdSpecified {
            get {
                return this.domesticFlatCalcDiscountProfileIdFieldSpecified;
            }
            set {
                this.domesticFlatCalcDiscountProfileIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public long intlFlatCalcDiscountProfileId {
            get {
                return this.intlFlatCalcDiscountProfileIdField;
            }
            set {
                this.intlFlatCalcDiscountProfileIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool intlFlatCalcDiscountProfileIdSpecified {
            get {
                return this.intlFlatCalcDiscountProfileIdFieldSpecified;
            }
            set {
                this.intlFlatCalcDiscountProfileIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool applyDomesticPromoShippingProfile {
            get {
                return this.applyDomesticPromoShippingProfileField;
            }
            set {
                this.applyDomesticPromoShippingProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool applyDomesticPromoShippingProfileSpecified {
            get {
                return this.applyDomesticPromoShippingProfileFieldSpecified;
            }
            set {
                this.applyDomesticPromoShippingProfileFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool applyIntlPromoShippingProfile {
            get {
                return this.applyIntlPromoShippingProfileField;
            }
            set {
                this.applyIntlPromoShippingProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool applyIntlPromoShippingProfileSpecified {
            get {
                return this.applyIntlPromoShippingProfileFieldSpecified;
            }
            set {
                this.applyIntlPromoShippingProfileFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class FreightShipping {
        
        private string originPickupLocationTypeField;
        
        private bool originPickupInsideField;
        
        private bool packagingHelpRequiredField;
        
        private string commodityTypeField;
        
        private double freightShippingClassField;
        
        private string destPickupLocationTypeField;
        
        private bool destPickupInsideField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=0)]
        public string originPickupLocationType {
            get {
                return this.originPickupLocationTypeField;
            }
            set {
                this.originPickupLocationTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool originPickupInside {
            get {
                return this.originPickupInsideField;
            }
            set {
                this.originPickupInsideField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool packagingHelpRequired {
            get {
                return this.packagingHelpRequiredField;
            }
            set {
                this.packagingHelpRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=3)]
        public string commodityType {
            get {
                return this.commodityTypeField;
            }
            set {
                this.commodityTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public double freightShippingClass {
            get {
                return this.freightShippingClassField;
            }
            set {
                this.freightShippingClassField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=5)]
        public string destPickupLocationType {
            get {
                return this.destPickupLocationTypeField;
            }
            set {
                this.destPickupLocationTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool destPickupInside {
            get {
                return this.destPickupInsideField;
            }
            set {
                this.destPickupInsideField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ShippingPolicyInfoService {
        
        private string[] shipToLocationField;
        
        private string shippingServiceField;
        
        private int sortOrderIdField;
        
        private bool sortOrderIdFieldSpecified;
        
        private bool freeShippingField;
        
        private bool freeShippingFieldSpecified;
        
        private Amount codFeeField;
        
        private bool fastShippingField;
        
        private bool fastShippingFieldSpecified;
        
        private Amount shippingServiceAdditionalCostField;
        
        private Amount shippingServiceCostField;
        
        private Amount shippingSurchargeField;
        
        private bool buyerResponsibleForShippingField;
        
        private bool buyerResponsibleForShippingFieldSpecified;
        
        private bool buyerResponsibleForPickupField;
        
        private bool buyerResponsibleForPickupFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("shipToLocation", DataType="token", Order=0)]
        public string[] shipToLocation {
            get {
                return this.shipToLocationField;
            }
            set {
                this.shipToLocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string shippingService {
            get {
                return this.shippingServiceField;
            }
            set {
                this.shippingServiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int sortOrderId {
            get {
                return this.sortOrderIdField;
            }
            set {
                this.sortOrderIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sortOrderIdSpecified {
            get {
                return this.sortOrderIdFieldSpecified;
            }
            set {
                this.sortOrderIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool freeShipping {
            get {
                return this.freeShippingField;
            }
            set {
                this.freeShippingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool freeShippingSpecified {
            get {
                return this.freeShippingFieldSpecified;
            }
            set {
                this.freeShippingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public Amount codFee {
            get {
                return this.codFeeField;
            }
            set {
                this.codFeeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool fastShipping {
            get {
                return this.fastShippingField;
            }
            set {
                this.fastShippingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fastShippingSpecified {
            get {
                return this.fastShippingFieldSpecified;
            }
            set {
                this.fastShippingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public Amount shippingServiceAdditionalCost {
            get {
                return this.shippingServiceAdditionalCostField;
            }
            set {
                this.shippingServiceAdditionalCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public Amount shippingServiceCost {
            get {
                return this.shippingServiceCostField;
            }
            set {
                this.shippingServiceCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public Amount shippingSurcharge {
            get {
                return this.shippingSurchargeField;
            }
            set {
                this.shippingSurchargeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool buyerResponsibleForShipping {
            get {
                return this.buyerResponsibleForShippingField;
            }
            set {
                this.buyerResponsibleForShippingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool buyerResponsibleForShippingSpecified {
            get {
                return this.buyerResponsibleForShippingFieldSpecified;
            }
            set {
                this.buyerResponsibleForShippingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool buyerResponsibleForPickup {
            get {
                return this.buyerResponsibleForPickupField;
            }
            set {
                this.buyerResponsibleForPickupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool buyerResponsibleForPickupSpecified {
            get {
                return this.buyerResponsibleForPickupFieldSpecified;
            }
            set {
                this.buyerResponsibleForPickupFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class Insurance {
        
        private Amount domesticInsuranceFeeField;
        
        private string domesticInsuranceOptionField;
        
        private string intlInsuranceOptionField;
        
        private Amount intlInsuranceFeeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public Amount domesticInsuranceFee {
            get {
                return this.domesticInsuranceFeeField;
            }
            set {
                this.domesticInsuranceFeeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=1)]
        public string domesticInsuranceOption {
            get {
                return this.domesticInsuranceOptionField;
            }
            set {
                this.domesticInsuranceOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="token", Order=2)]
        public string intlInsuranceOption {
            get {
                return this.intlInsuranceOptionField;
            }
            set {
                this.intlInsuranceOptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public Amount intlInsuranceFee {
            get {
                return this.intlInsuranceFeeField;
            }
            set {
                this.intlInsuranceFeeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ShippingPolicyIdentity {
        
        private long shippingPolicyIdField;
        
        private bool shippingPolicyIdFieldSpecified;
        
        private long shippingPolicyVersionIdField;
        
        private bool shippingPolicyVersionIdFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public long shippingPolicyId {
            get {
                return this.shippingPolicyIdField;
            }
            set {
                this.shippingPolicyIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool shippingPolicyIdSpecified {
            get {
                return this.shippingPolicyIdFieldSpecified;
            }
            set {
                this.shippingPolicyIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public long shippingPolicyVersionId {
            get {
                return this.shippingPolicyVersionIdField;
            }
            set {
                this.shippingPolicyVersionIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool shippingPolicyVersionIdSpecified {
            get {
                return this.shippingPolicyVersionIdFieldSpecified;
            }
            set {
                this.shippingPolicyVersionIdFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class SetSellerProfileResponse : BaseResponse {
        
        private PaymentProfile paymentProfileField;
        
        private ReturnPolicyProfile returnPolicyProfileField;
        
        private ShippingPolicyProfile shippingPolicyProfileField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public PaymentProfile paymentProfile {
            get {
                return this.paymentProfileField;
            }
            set {
                this.paymentProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ReturnPolicyProfile returnPolicyProfile {
            get {
                return this.returnPolicyProfileField;
            }
            set {
                this.returnPolicyProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public ShippingPolicyProfile shippingPolicyProfile {
            get {
                return this.shippingPolicyProfileField;
            }
            set {
                this.shippingPolicyProfileField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class AddSellerProfileResponse : BaseResponse {
        
        private PaymentProfile paymentProfileField;
        
        private ReturnPolicyProfile returnPolicyProfileField;
        
        private ShippingPolicyProfile shippingPolicyProfileField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public PaymentProfile paymentProfile {
            get {
                return this.paymentProfileField;
            }
            set {
                this.paymentProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ReturnPolicyProfile returnPolicyProfile {
            get {
                return this.returnPolicyProfileField;
            }
            set {
                this.returnPolicyProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public ShippingPolicyProfile shippingPolicyProfile {
            get {
                return this.shippingPolicyProfileField;
            }
            set {
                this.shippingPolicyProfileField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class RemoveProfileResponse : BaseResponse {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class GetVersionResponse : BaseResponse {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class RemoveOverridesRequest : BaseRequest {
        
        private long profileIdField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public long profileId {
            get {
                return this.profileIdField;
            }
            set {
                this.profileIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class GetConsolidationJobStatusRequest : BaseRequest {
        
        private long jobIdField;
        
        private bool jobIdFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public long JobId {
            get {
                return this.jobIdField;
            }
            set {
                this.jobIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobIdSpecified {
            get {
                return this.jobIdFieldSpecified;
            }
            set {
                this.jobIdFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ConsolidateShippingProfilesRequest : BaseRequest {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class RemoveSellerProfilesRequest : BaseRequest {
        
        private long[] profileIdsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("profileIds", Order=0)]
        public long[] profileIds {
            get {
                return this.profileIdsField;
            }
            set {
                this.profileIdsField = value;
            }
        }
    }
}

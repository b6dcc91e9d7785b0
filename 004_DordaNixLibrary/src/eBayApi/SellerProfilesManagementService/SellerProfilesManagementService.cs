namespace DordaNix.Library.eBayApi.SellerProfilesManagementService {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class GetSellerProfilesRequest : BaseRequest {
        
        private ProfileType[] profileTypeField;
        
        private long[] profileIdField;
        
        private string[] profileNameField;
        
        private bool includeDetailsField;
        
        private bool includeDetailsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("profileType", Order=0)]
        public ProfileType[] profileType {
            get {
                return this.profileTypeField;
            }
            set {
                this.profileTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("profileId", Order=1)]
        public long[] profileId {
            get {
                return this.profileIdField;
            }
            set {
                this.profileIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("profileName", Order=2)]
        public string[] profileName {
            get {
                return this.profileNameField;
            }
            set {
                this.profileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool includeDetails {
            get {
                return this.includeDetailsField;
            }
            set {
                this.includeDetailsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeDetailsSpecified {
            get {
                return this.includeDetailsFieldSpecified;
            }
            set {
                this.includeDetailsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class SetSellerProfileRequest : BaseRequest {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class AddSellerProfileRequest : BaseRequest {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class RemoveProfileRequest : BaseRequest {
        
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
}

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using DordaNix.Library;

namespace eBayApisNetCoreSDK.ShoppingApi
{
    // 
    // This source code was auto-generated.
    //
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThrough()]
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    [XmlInclude(typeof(GeteBayTimeResponseType))]
    [XmlInclude(typeof(GetUserProfileResponseType))]
    [XmlInclude(typeof(GetSingleItemResponseType))]
    [XmlInclude(typeof(GetShippingCostsResponseType))]
    [XmlInclude(typeof(GetMultipleItemsResponseType))]
    [XmlInclude(typeof(GetItemStatusResponseType))]
    [XmlInclude(typeof(GetCategoryInfoResponseType))]
    [XmlInclude(typeof(FindProductsResponseType))]
    public abstract class AbstractResponseType 
    {        
        private System.DateTime timestampField;        
        private bool timestampFieldSpecified;        
        private AckCodeType ackField;        
        private bool ackFieldSpecified;        
        private ErrorType[] errorsField;        
        private string buildField;        
        private string versionField;        
        private string correlationIDField;        
        private System.Xml.XmlElement[] anyField;

        [XmlElement(Order=0)]
        public System.DateTime Timestamp {
            get {
                return this.timestampField;
            }
            set {
                this.timestampField = value;
            }
        }
        
        [XmlIgnore()]
        public bool TimestampSpecified {
            get {
                return this.timestampFieldSpecified;
            }
            set {
                this.timestampFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=1)]
        public AckCodeType Ack {
            get {
                return this.ackField;
            }
            set {
                this.ackField = value;
            }
        }
        
        [XmlIgnore()]
        public bool AckSpecified {
            get {
                return this.ackFieldSpecified;
            }
            set {
                this.ackFieldSpecified = value;
            }
        }
        
        [XmlElement("Errors", Order=2)]
        public ErrorType[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        [XmlElement(Order=3)]
        public string Build {
            get {
                return this.buildField;
            }
            set {
                this.buildField = value;
            }
        }
        
        [XmlElement(Order=4)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [XmlElement(Order=5)]
        public string CorrelationID {
            get {
                return this.correlationIDField;
            }
            set {
                this.correlationIDField = value;
            }
        }
        
        [XmlAnyElement(Namespace="none", Order=6)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
}

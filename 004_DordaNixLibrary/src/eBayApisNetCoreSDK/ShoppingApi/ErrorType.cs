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
    public class ErrorType
    {        
        private string shortMessageField;        
        private string longMessageField;        
        private string errorCodeField;        
        private bool userDisplayHintField;        
        private bool userDisplayHintFieldSpecified;        
        private SeverityCodeType severityCodeField;        
        private bool severityCodeFieldSpecified;        
        private ErrorParameterType[] errorParametersField;        
        private ErrorClassificationCodeType errorClassificationField;        
        private bool errorClassificationFieldSpecified;        
        private System.Xml.XmlElement[] anyField;
             
        [XmlElement(Order=0)]
        public string ShortMessage {
            get {
                return this.shortMessageField;
            }
            set {
                this.shortMessageField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string LongMessage {
            get {
                return this.longMessageField;
            }
            set {
                this.longMessageField = value;
            }
        }
        
        [XmlElement(DataType="token", Order=2)]
        public string ErrorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        [XmlElement(Order=3)]
        public bool UserDisplayHint {
            get {
                return this.userDisplayHintField;
            }
            set {
                this.userDisplayHintField = value;
            }
        }
        
        [XmlIgnore()]
        public bool UserDisplayHintSpecified {
            get {
                return this.userDisplayHintFieldSpecified;
            }
            set {
                this.userDisplayHintFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=4)]
        public SeverityCodeType SeverityCode {
            get {
                return this.severityCodeField;
            }
            set {
                this.severityCodeField = value;
            }
        }
        
        [XmlIgnore()]
        public bool SeverityCodeSpecified {
            get {
                return this.severityCodeFieldSpecified;
            }
            set {
                this.severityCodeFieldSpecified = value;
            }
        }
        
        [XmlElement("ErrorParameters", Order=5)]
        public ErrorParameterType[] ErrorParameters {
            get {
                return this.errorParametersField;
            }
            set {
                this.errorParametersField = value;
            }
        }
        
        [XmlElement(Order=6)]
        public ErrorClassificationCodeType ErrorClassification {
            get {
                return this.errorClassificationField;
            }
            set {
                this.errorClassificationField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ErrorClassificationSpecified {
            get {
                return this.errorClassificationFieldSpecified;
            }
            set {
                this.errorClassificationFieldSpecified = value;
            }
        }
        
        [XmlAnyElement(Namespace="none", Order=7)]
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

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace eBayApisNetCoreSDK.ShoppingApi
{
    // 
    // This source code was auto-generated.
    //
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThrough()]
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public class ErrorParameterType
    {        
        private string valueField;
        
        private System.Xml.XmlElement[] anyField;
        
        private string paramIDField;
        
        [XmlElement(Order=0)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [XmlAnyElement(Namespace="none", Order=1)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [XmlAttribute()]
        public string ParamID {
            get {
                return this.paramIDField;
            }
            set {
                this.paramIDField = value;
            }
        }
    }
}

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
    public class DomainHistogramType
    {       
        private HistogramEntryType[] domainField;        
        private System.Xml.XmlElement[] anyField;
             
        [XmlElement("Domain", Order=0)]
        public HistogramEntryType[] Domain {
            get {
                return this.domainField;
            }
            set {
                this.domainField = value;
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
    }
}

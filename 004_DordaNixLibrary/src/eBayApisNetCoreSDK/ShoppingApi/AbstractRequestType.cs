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
    [XmlInclude(typeof(GeteBayTimeRequestType))]
    [XmlInclude(typeof(GetUserProfileRequestType))]
    [XmlInclude(typeof(GetSingleItemRequestType))]
    [XmlInclude(typeof(GetShippingCostsRequestType))]
    [XmlInclude(typeof(GetMultipleItemsRequestType))]
    [XmlInclude(typeof(GetItemStatusRequestType))]
    [XmlInclude(typeof(GetCategoryInfoRequestType))]
    [XmlInclude(typeof(FindProductsRequestType))]
    public abstract class AbstractRequestType {
        
        private string messageIDField;        
        private System.Xml.XmlElement[] anyField;
             
        [XmlElement(Order=0)]
        public string MessageID {
            get {
                return this.messageIDField;
            }
            set {
                this.messageIDField = value;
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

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
    public class GetSingleItemResponseType : AbstractResponseType
    {
        private SimpleItemType itemField;

        [XmlElement(Order=0)]
        public SimpleItemType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }        
    }
}

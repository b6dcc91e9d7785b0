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
    public class GetUserProfileRequestType : AbstractRequestType
    {        
        private string userIDField;
        private string includeSelectorField;
             
        [XmlElement(Order=0)]
        public string UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string IncludeSelector {
            get {
                return this.includeSelectorField;
            }
            set {
                this.includeSelectorField = value;
            }
        }
    }
}

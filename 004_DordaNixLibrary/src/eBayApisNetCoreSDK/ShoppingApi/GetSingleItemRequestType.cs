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
    public class GetSingleItemRequestType : AbstractRequestType
    {        
        private string itemIDField;        
        private string variationSKUField;        
        private NameValueListType[] variationSpecificsField;        
        private string includeSelectorField;

        [XmlElement(Order=0)]
        public string ItemID {
            get {
                return this.itemIDField;
            }
            set {
                this.itemIDField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public string VariationSKU {
            get {
                return this.variationSKUField;
            }
            set {
                this.variationSKUField = value;
            }
        }
        
        [XmlArray(Order=2)]
        [XmlArrayItem("NameValueList", IsNullable=false)]
        public NameValueListType[] VariationSpecifics {
            get {
                return this.variationSpecificsField;
            }
            set {
                this.variationSpecificsField = value;
            }
        }
        
        [XmlElement(Order=3)]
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

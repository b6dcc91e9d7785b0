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
    public class GetShippingCostsResponseType : AbstractResponseType
    {        
        private ShippingDetailsType shippingDetailsField;        
        private ShippingCostSummaryType shippingCostSummaryField;        
        private PickUpInStoreDetailsType pickUpInStoreDetailsField;
        
        [XmlElement(Order=0)]
        public ShippingDetailsType ShippingDetails {
            get {
                return this.shippingDetailsField;
            }
            set {
                this.shippingDetailsField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public ShippingCostSummaryType ShippingCostSummary {
            get {
                return this.shippingCostSummaryField;
            }
            set {
                this.shippingCostSummaryField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public PickUpInStoreDetailsType PickUpInStoreDetails {
            get {
                return this.pickUpInStoreDetailsField;
            }
            set {
                this.pickUpInStoreDetailsField = value;
            }
        }
    }
}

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
    public class GetCategoryInfoRequestType : AbstractRequestType
    {
        private string[] categoryIDField;
        private bool allCategoriesField;        
        private bool allCategoriesFieldSpecified;        
        private bool viewAllNodesField;        
        private bool viewAllNodesFieldSpecified;        
        private bool leafNodesOnlyField;        
        private bool leafNodesOnlyFieldSpecified;
             
        [XmlElement("CategoryID", Order=0)]
        public string[] CategoryID {
            get {
                return this.categoryIDField;
            }
            set {
                this.categoryIDField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public bool AllCategories {
            get {
                return this.allCategoriesField;
            }
            set {
                this.allCategoriesField = value;
            }
        }
        
        [XmlIgnore()]
        public bool AllCategoriesSpecified {
            get {
                return this.allCategoriesFieldSpecified;
            }
            set {
                this.allCategoriesFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=2)]
        public bool ViewAllNodes {
            get {
                return this.viewAllNodesField;
            }
            set {
                this.viewAllNodesField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ViewAllNodesSpecified {
            get {
                return this.viewAllNodesFieldSpecified;
            }
            set {
                this.viewAllNodesFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=3)]
        public bool LeafNodesOnly {
            get {
                return this.leafNodesOnlyField;
            }
            set {
                this.leafNodesOnlyField = value;
            }
        }
        
        [XmlIgnore()]
        public bool LeafNodesOnlySpecified {
            get {
                return this.leafNodesOnlyFieldSpecified;
            }
            set {
                this.leafNodesOnlyFieldSpecified = value;
            }
        }
    }
}

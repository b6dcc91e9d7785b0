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
    public class CategoryType
    {
        
        private string categoryIDField;

        private int categoryLevelField;

        private bool categoryLevelFieldSpecified;

        private string categoryNameField;

        private string categoryParentIDField;

        private string categoryParentNameField;

        private int itemCountField;

        private bool itemCountFieldSpecified;

        private string categoryNamePathField;

        private string categoryIDPathField;

        private bool leafCategoryField;

        private bool leafCategoryFieldSpecified;

        private System.Xml.XmlElement[] anyField;

        [XmlElement(Order=0)]
        public string CategoryID {
            get {
                return this.categoryIDField;
            }
            set {
                this.categoryIDField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public int CategoryLevel {
            get {
                return this.categoryLevelField;
            }
            set {
                this.categoryLevelField = value;
            }
        }
        
        [XmlIgnore()]
        public bool CategoryLevelSpecified {
            get {
                return this.categoryLevelFieldSpecified;
            }
            set {
                this.categoryLevelFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=2)]
        public string CategoryName {
            get {
                return this.categoryNameField;
            }
            set {
                this.categoryNameField = value;
            }
        }
        
        [XmlElement(Order=3)]
        public string CategoryParentID {
            get {
                return this.categoryParentIDField;
            }
            set {
                this.categoryParentIDField = value;
            }
        }
        
        [XmlElement(Order=4)]
        public string CategoryParentName {
            get {
                return this.categoryParentNameField;
            }
            set {
                this.categoryParentNameField = value;
            }
        }
        
        [XmlElement(Order=5)]
        public int ItemCount {
            get {
                return this.itemCountField;
            }
            set {
                this.itemCountField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ItemCountSpecified {
            get {
                return this.itemCountFieldSpecified;
            }
            set {
                this.itemCountFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=6)]
        public string CategoryNamePath {
            get {
                return this.categoryNamePathField;
            }
            set {
                this.categoryNamePathField = value;
            }
        }
        
        [XmlElement(Order=7)]
        public string CategoryIDPath {
            get {
                return this.categoryIDPathField;
            }
            set {
                this.categoryIDPathField = value;
            }
        }
        
        [XmlElement(Order=8)]
        public bool LeafCategory {
            get {
                return this.leafCategoryField;
            }
            set {
                this.leafCategoryField = value;
            }
        }
        
        [XmlIgnore()]
        public bool LeafCategorySpecified {
            get {
                return this.leafCategoryFieldSpecified;
            }
            set {
                this.leafCategoryFieldSpecified = value;
            }
        }
        
        [XmlAnyElement(Namespace="none", Order=9)]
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

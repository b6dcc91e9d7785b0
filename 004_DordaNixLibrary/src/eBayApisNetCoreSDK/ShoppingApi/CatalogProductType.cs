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
    public class CatalogProductType
    {        
        private string domainNameField;        
        private string detailsURLField;        
        private bool displayStockPhotosField;        
        private bool displayStockPhotosFieldSpecified;        
        private ProductIDType[] productIDField;        
        private int itemCountField;        
        private bool itemCountFieldSpecified;        
        private NameValueListType[] itemSpecificsField;        
        private int reviewCountField;        
        private bool reviewCountFieldSpecified;        
        private string stockPhotoURLField;        
        private string titleField;        
        private ProductStateCodeType productStateField;        
        private bool productStateFieldSpecified;        
        private System.Xml.XmlElement[] anyField;
             
        [XmlElement(Order=0)]
        public string DomainName {
            get {
                return this.domainNameField;
            }
            set {
                this.domainNameField = value;
            }
        }
        
        [XmlElement(DataType="anyURI", Order=1)]
        public string DetailsURL {
            get {
                return this.detailsURLField;
            }
            set {
                this.detailsURLField = value;
            }
        }
        
        [XmlElement(Order=2)]
        public bool DisplayStockPhotos {
            get {
                return this.displayStockPhotosField;
            }
            set {
                this.displayStockPhotosField = value;
            }
        }
        
        [XmlIgnore()]
        public bool DisplayStockPhotosSpecified {
            get {
                return this.displayStockPhotosFieldSpecified;
            }
            set {
                this.displayStockPhotosFieldSpecified = value;
            }
        }
        
        [XmlElement("ProductID", Order=3)]
        public ProductIDType[] ProductID {
            get {
                return this.productIDField;
            }
            set {
                this.productIDField = value;
            }
        }
        
        [XmlElement(Order=4)]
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
        
        [XmlArray(Order=5)]
        [XmlArrayItem("NameValueList", IsNullable=false)]
        public NameValueListType[] ItemSpecifics {
            get {
                return this.itemSpecificsField;
            }
            set {
                this.itemSpecificsField = value;
            }
        }
        
        [XmlElement(Order=6)]
        public int ReviewCount {
            get {
                return this.reviewCountField;
            }
            set {
                this.reviewCountField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ReviewCountSpecified {
            get {
                return this.reviewCountFieldSpecified;
            }
            set {
                this.reviewCountFieldSpecified = value;
            }
        }
        
        [XmlElement(DataType="anyURI", Order=7)]
        public string StockPhotoURL {
            get {
                return this.stockPhotoURLField;
            }
            set {
                this.stockPhotoURLField = value;
            }
        }
        
        [XmlElement(Order=8)]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [XmlElement(Order=9)]
        public ProductStateCodeType ProductState {
            get {
                return this.productStateField;
            }
            set {
                this.productStateField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ProductStateSpecified {
            get {
                return this.productStateFieldSpecified;
            }
            set {
                this.productStateFieldSpecified = value;
            }
        }
        
        [XmlAnyElement(Namespace="none", Order=10)]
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

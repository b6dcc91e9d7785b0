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
    public class FindProductsResponseType : AbstractResponseType
    {
        private int approximatePagesField;        
        private bool approximatePagesFieldSpecified;        
        private bool moreResultsField;        
        private bool moreResultsFieldSpecified;        
        private DomainHistogramType domainHistogramField;        
        private int pageNumberField;        
        private bool pageNumberFieldSpecified;        
        private CatalogProductType[] productField;        
        private int totalProductsField;        
        private bool totalProductsFieldSpecified;        
        private bool duplicateItemsField;        
        private bool duplicateItemsFieldSpecified;
        
        [XmlElement(Order=0)]
        public int ApproximatePages {
            get {
                return this.approximatePagesField;
            }
            set {
                this.approximatePagesField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ApproximatePagesSpecified {
            get {
                return this.approximatePagesFieldSpecified;
            }
            set {
                this.approximatePagesFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=1)]
        public bool MoreResults {
            get {
                return this.moreResultsField;
            }
            set {
                this.moreResultsField = value;
            }
        }
        
        [XmlIgnore()]
        public bool MoreResultsSpecified {
            get {
                return this.moreResultsFieldSpecified;
            }
            set {
                this.moreResultsFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=2)]
        public DomainHistogramType DomainHistogram {
            get {
                return this.domainHistogramField;
            }
            set {
                this.domainHistogramField = value;
            }
        }
        
        [XmlElement(Order=3)]
        public int PageNumber {
            get {
                return this.pageNumberField;
            }
            set {
                this.pageNumberField = value;
            }
        }
        
        [XmlIgnore()]
        public bool PageNumberSpecified {
            get {
                return this.pageNumberFieldSpecified;
            }
            set {
                this.pageNumberFieldSpecified = value;
            }
        }
        
        [XmlElement("Product", Order=4)]
        public CatalogProductType[] Product {
            get {
                return this.productField;
            }
            set {
                this.productField = value;
            }
        }
        
        [XmlElement(Order=5)]
        public int TotalProducts {
            get {
                return this.totalProductsField;
            }
            set {
                this.totalProductsField = value;
            }
        }
        
        [XmlIgnore()]
        public bool TotalProductsSpecified {
            get {
                return this.totalProductsFieldSpecified;
            }
            set {
                this.totalProductsFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=6)]
        public bool DuplicateItems {
            get {
                return this.duplicateItemsField;
            }
            set {
                this.duplicateItemsField = value;
            }
        }
        
        [XmlIgnore()]
        public bool DuplicateItemsSpecified {
            get {
                return this.duplicateItemsFieldSpecified;
            }
            set {
                this.duplicateItemsFieldSpecified = value;
            }
        }
    }
}

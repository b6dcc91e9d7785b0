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
    public class FindProductsRequestType : AbstractRequestType
    {        
        private string productIDField;        
        private bool productIDTypeField;        
        private bool productIDTypeFieldSpecified;        
        private string queryKeywordsField;        
        private DomainFilterType[] domainFilterField;        
        private PositiveInteger itemCountField;        
        private bool itemCountFieldSpecified;        
        private PositiveInteger maxEntriesField;        
        private bool maxEntriesFieldSpecified;        
        private PositiveInteger pageNumberField;        
        private bool pageNumberFieldSpecified;        
        private PositiveInteger reviewCountField;        
        private bool reviewCountFieldSpecified;        
        private bool showDescriptionField;        
        private bool showDescriptionFieldSpecified;        
        private bool showHistogramField;        
        private bool showHistogramFieldSpecified;        
        private bool showStockPhotosField;        
        private bool showStockPhotosFieldSpecified;        
        private PositiveInteger cacheAgeField;        
        private bool cacheAgeFieldSpecified;        
        private bool availableItemsOnlyField;        
        private bool availableItemsOnlyFieldSpecified;        
        private bool showAllFullDescriptionsField;        
        private bool showAllFullDescriptionsFieldSpecified;        
        private bool concatenateDescriptionsField;        
        private bool concatenateDescriptionsFieldSpecified;
        
        [XmlElement(Order=0)]
        public string ProductID {
            get {
                return this.productIDField;
            }
            set {
                this.productIDField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public bool ProductIDType {
            get {
                return this.productIDTypeField;
            }
            set {
                this.productIDTypeField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ProductIDTypeSpecified {
            get {
                return this.productIDTypeFieldSpecified;
            }
            set {
                this.productIDTypeFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=2)]
        public string QueryKeywords {
            get {
                return this.queryKeywordsField;
            }
            set {
                this.queryKeywordsField = value;
            }
        }
        
        [XmlElement("DomainFilter", Order=3)]
        public DomainFilterType[] DomainFilter {
            get {
                return this.domainFilterField;
            }
            set {
                this.domainFilterField = value;
            }
        }
        
        [XmlElement(Order=4)]
        public PositiveInteger ItemCount {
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
        
        [XmlElement(Order=5)]
        public PositiveInteger MaxEntries {
            get {
                return this.maxEntriesField;
            }
            set {
                this.maxEntriesField = value;
            }
        }
        
        [XmlIgnore()]
        public bool MaxEntriesSpecified {
            get {
                return this.maxEntriesFieldSpecified;
            }
            set {
                this.maxEntriesFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=6)]
        public PositiveInteger PageNumber {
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
        
        [XmlElement(Order=7)]
        public PositiveInteger ReviewCount {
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
        
        [XmlElement(Order=8)]
        public bool ShowDescription {
            get {
                return this.showDescriptionField;
            }
            set {
                this.showDescriptionField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ShowDescriptionSpecified {
            get {
                return this.showDescriptionFieldSpecified;
            }
            set {
                this.showDescriptionFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=9)]
        public bool ShowHistogram {
            get {
                return this.showHistogramField;
            }
            set {
                this.showHistogramField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ShowHistogramSpecified {
            get {
                return this.showHistogramFieldSpecified;
            }
            set {
                this.showHistogramFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=10)]
        public bool ShowStockPhotos {
            get {
                return this.showStockPhotosField;
            }
            set {
                this.showStockPhotosField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ShowStockPhotosSpecified {
            get {
                return this.showStockPhotosFieldSpecified;
            }
            set {
                this.showStockPhotosFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=11)]
        public PositiveInteger CacheAge {
            get {
                return this.cacheAgeField;
            }
            set {
                this.cacheAgeField = value;
            }
        }
        
        [XmlIgnore()]
        public bool CacheAgeSpecified {
            get {
                return this.cacheAgeFieldSpecified;
            }
            set {
                this.cacheAgeFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=12)]
        public bool AvailableItemsOnly {
            get {
                return this.availableItemsOnlyField;
            }
            set {
                this.availableItemsOnlyField = value;
            }
        }
        
        [XmlIgnore()]
        public bool AvailableItemsOnlySpecified {
            get {
                return this.availableItemsOnlyFieldSpecified;
            }
            set {
                this.availableItemsOnlyFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=13)]
        public bool ShowAllFullDescriptions {
            get {
                return this.showAllFullDescriptionsField;
            }
            set {
                this.showAllFullDescriptionsField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ShowAllFullDescriptionsSpecified {
            get {
                return this.showAllFullDescriptionsFieldSpecified;
            }
            set {
                this.showAllFullDescriptionsFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=14)]
        public bool ConcatenateDescriptions {
            get {
                return this.concatenateDescriptionsField;
            }
            set {
                this.concatenateDescriptionsField = value;
            }
        }
        
        [XmlIgnore()]
        public bool ConcatenateDescriptionsSpecified {
            get {
                return this.concatenateDescriptionsFieldSpecified;
            }
            set {
                this.concatenateDescriptionsFieldSpecified = value;
            }
        }
    }
}

using System;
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
    public class GetCategoryInfoResponseType : AbstractResponseType
    {        
        private CategoryType[] categoryArrayField;        
        private int categoryCountField;        
        private bool categoryCountFieldSpecified;        
        private DateTime updateTimeField;        
        private bool updateTimeFieldSpecified;        
        private string categoryVersionField;
             
        [XmlArray(Order=0)]
        [XmlArrayItem("Category", IsNullable=false)]
        public CategoryType[] CategoryArray {
            get {
                return this.categoryArrayField;
            }
            set {
                this.categoryArrayField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public int CategoryCount {
            get {
                return this.categoryCountField;
            }
            set {
                this.categoryCountField = value;
            }
        }
        
        [XmlIgnore()]
        public bool CategoryCountSpecified {
            get {
                return this.categoryCountFieldSpecified;
            }
            set {
                this.categoryCountFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=2)]
        public DateTime UpdateTime {
            get {
                return this.updateTimeField;
            }
            set {
                this.updateTimeField = value;
            }
        }
        
        [XmlIgnore()]
        public bool UpdateTimeSpecified {
            get {
                return this.updateTimeFieldSpecified;
            }
            set {
                this.updateTimeFieldSpecified = value;
            }
        }
        
        [XmlElement(Order=3)]
        public string CategoryVersion {
            get {
                return this.categoryVersionField;
            }
            set {
                this.categoryVersionField = value;
            }
        }
    }
}

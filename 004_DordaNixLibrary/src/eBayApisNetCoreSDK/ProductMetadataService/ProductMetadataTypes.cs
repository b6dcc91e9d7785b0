// eBay Product Metadata service types (http://www.ebay.com/marketplace/marketplacecatalog/v1/services),
// in the generated style of the ShoppingApi classes; only the members this library uses.
using System;
using System.Xml.Serialization;

namespace eBayApisNetCoreSDK.ProductMetadataService
{
    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public enum AckValue { Success, Failure, Warning, PartialFailure }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class BaseServiceResponse
    {
        public AckValue ack { get; set; }
        public ErrorMessage errorMessage { get; set; }
        public string version { get; set; }
        public DateTime timestamp { get; set; }
        [XmlIgnore] public bool timestampSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class ErrorMessage
    {
        [XmlElement("error")] public ErrorData[] error { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class ErrorData
    {
        public long errorId { get; set; }
        public string domain { get; set; }
        public string severity { get; set; }
        public string category { get; set; }
        public string message { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class GetProductSearchDataVersionResponse : BaseServiceResponse
    {
        public DataVersionDetails namesDetails { get; set; }
        public DataVersionDetails valueDetails { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class DataVersionDetails
    {
        public string version { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class GetProductSearchNamesResponse : BaseServiceResponse
    {
        [XmlElement("properties")] public Properties[] properties { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class Properties
    {
        public string categoryId { get; set; }
        [XmlElement("propertyName")] public Property[] propertyName { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class Property
    {
        public string propertyName { get; set; }
        public string propertyDisplayName { get; set; }
        public PropertyNameMetadata propertyNameMetadata { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class PropertyNameMetadata
    {
        public int displaySequence { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class GetCompatibilitySearchValuesBulkResponse : BaseServiceResponse
    {
        public PropertyValuesTree propertyValuesTree { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class PropertyValuesTree
    {
        [XmlElement("childPropertyNameValue")] public PropertyNameValue[] childPropertyNameValue { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class PropertyNameValue
    {
        public string propertyName { get; set; }
        public Value value { get; set; }
        [XmlElement("childPropertyNameValue")] public PropertyNameValue[] childPropertyNameValue { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class Value
    {
        [XmlElement("text", typeof(StringValue))] public object Item { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/marketplacecatalog/v1/services")]
    public partial class StringValue
    {
        public string value { get; set; }
    }
}

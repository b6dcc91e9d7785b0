// eBay Trading API schema types (urn:ebay:apis:eBLBaseComponents), in the style of the xsd-generated
// classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;
using DordaNix.Library;

namespace eBayApisNetCoreSDK.ShoppingApi
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetShippingCostsRequestType : AbstractRequestType
    {
        public string ItemID { get; set; }
        public int QuantitySold { get; set; }
        [XmlIgnore] public bool QuantitySoldSpecified { get; set; }
        public string DestinationPostalCode { get; set; }
        public CountryCodeType DestinationCountryCode { get; set; }
        [XmlIgnore] public bool DestinationCountryCodeSpecified { get; set; }
        public bool IncludeDetails { get; set; }
        [XmlIgnore] public bool IncludeDetailsSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SimpleItemType
    {
        public string ItemID { get; set; }
        public string Title { get; set; }
        public ListingStatusCodeType ListingStatus { get; set; }
        [XmlIgnore] public bool ListingStatusSpecified { get; set; }
        public int QuantitySold { get; set; }
        [XmlIgnore] public bool QuantitySoldSpecified { get; set; }
        public AmountType ConvertedCurrentPrice { get; set; }
        public AmountType CurrentPrice { get; set; }
        public DateTime EndTime { get; set; }
        [XmlIgnore] public bool EndTimeSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SimpleUserType
    {
        public string UserID { get; set; }
        public int FeedbackScore { get; set; }
        [XmlIgnore] public bool FeedbackScoreSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class FeedbackHistoryType
    {
        [XmlElement("AverageRatingDetails")] public AverageRatingDetailsType[] AverageRatingDetails { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ShippingCostSummaryType
    {
        public string ShippingServiceName { get; set; }
        public AmountType ShippingServiceCost { get; set; }
        public AmountType ListedShippingServiceCost { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PickUpInStoreDetailsType
    {
        public bool EligibleForPickupInStore { get; set; }
        [XmlIgnore] public bool EligibleForPickupInStoreSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ProductIDType
    {
        [XmlAttribute] public string type { get; set; }
        [XmlText] public string Value { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class DomainFilterType
    {
        public string DomainName { get; set; }
        public int TotalEntries { get; set; }
        [XmlIgnore] public bool TotalEntriesSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class PositiveInteger
    {
        [XmlText] public int Value { get; set; }
    }
}

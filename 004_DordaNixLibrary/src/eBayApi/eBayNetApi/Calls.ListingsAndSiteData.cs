// eBay Trading API schema types (urn:ebay:apis:eBLBaseComponents), in the style of the xsd-generated
// classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;
using Ebay.Api.Shipping;

namespace DordaNix.Library
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AddFixedPriceItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VerifyAddItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class VerifyAddFixedPriceItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReviseItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
        [XmlElement("DeletedField")] public string[] DeletedField { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReviseItemResponseType : AbstractResponseType
    {
        public string ItemID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [XmlArrayItem("Fee", IsNullable = false)] public FeeType[] Fees { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReviseFixedPriceItemRequestType : AbstractRequestType
    {
        public ItemType Item { get; set; }
        [XmlElement("DeletedField")] public string[] DeletedField { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ReviseFixedPriceItemResponseType : AbstractResponseType
    {
        public string ItemID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [XmlArrayItem("Fee", IsNullable = false)] public FeeType[] Fees { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetSellerListRequestType : AbstractRequestType
    {
        public DateTime EndTimeFrom { get; set; }
        [XmlIgnore] public bool EndTimeFromSpecified { get; set; }
        public DateTime EndTimeTo { get; set; }
        [XmlIgnore] public bool EndTimeToSpecified { get; set; }
        public DateTime StartTimeFrom { get; set; }
        [XmlIgnore] public bool StartTimeFromSpecified { get; set; }
        public DateTime StartTimeTo { get; set; }
        [XmlIgnore] public bool StartTimeToSpecified { get; set; }
        public PaginationType Pagination { get; set; }
        public bool IncludeWatchCount { get; set; }
        [XmlIgnore] public bool IncludeWatchCountSpecified { get; set; }
        public bool IncludeVariations { get; set; }
        [XmlIgnore] public bool IncludeVariationsSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetSellerEventsRequestType : AbstractRequestType
    {
        public DateTime StartTimeFrom { get; set; }
        [XmlIgnore] public bool StartTimeFromSpecified { get; set; }
        public DateTime StartTimeTo { get; set; }
        [XmlIgnore] public bool StartTimeToSpecified { get; set; }
        public DateTime EndTimeFrom { get; set; }
        [XmlIgnore] public bool EndTimeFromSpecified { get; set; }
        public DateTime EndTimeTo { get; set; }
        [XmlIgnore] public bool EndTimeToSpecified { get; set; }
        public DateTime ModTimeFrom { get; set; }
        [XmlIgnore] public bool ModTimeFromSpecified { get; set; }
        public DateTime ModTimeTo { get; set; }
        [XmlIgnore] public bool ModTimeToSpecified { get; set; }
        public bool IncludeVariations { get; set; }
        [XmlIgnore] public bool IncludeVariationsSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetSellerEventsResponseType : AbstractResponseType
    {
        public DateTime TimeTo { get; set; }
        [XmlArrayItem("Item", IsNullable = false)] public ItemType[] ItemArray { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetCategoriesRequestType : AbstractRequestType
    {
        public string CategorySiteID { get; set; }
        public int LevelLimit { get; set; }
        [XmlIgnore] public bool LevelLimitSpecified { get; set; }
        public bool ViewAllNodes { get; set; }
        [XmlIgnore] public bool ViewAllNodesSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetCategoryFeaturesRequestType : AbstractRequestType
    {
        public bool ViewAllNodes { get; set; }
        [XmlIgnore] public bool ViewAllNodesSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetCategoryMappingsRequestType : AbstractRequestType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GeteBayDetailsRequestType : AbstractRequestType
    {
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetDescriptionTemplatesRequestType : AbstractRequestType
    {
        public string CategoryID { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum EnableCodeType { Enable, Disable }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class ApplicationDeliveryPreferencesType
    {
        public EnableCodeType ApplicationEnable { get; set; }
        [XmlIgnore] public bool ApplicationEnableSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class NotificationEnableType
    {
        public string EventType { get; set; }
        public EnableCodeType EventEnable { get; set; }
        [XmlIgnore] public bool EventEnableSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SetNotificationPreferencesRequestType : AbstractRequestType
    {
        public ApplicationDeliveryPreferencesType ApplicationDeliveryPreferences { get; set; }
        [XmlArrayItem("NotificationEnable", IsNullable = false)] public NotificationEnableType[] UserDeliveryPreferenceArray { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class SetNotificationPreferencesResponseType : AbstractResponseType
    {
    }
}

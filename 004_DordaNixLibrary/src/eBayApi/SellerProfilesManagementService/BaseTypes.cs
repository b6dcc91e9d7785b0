// Base and profile classes of the Business Policies Management proxy that Reference.cs derives from,
// in the svcutil style of that file; only the members this library uses.
using System.Xml.Serialization;

namespace DordaNix.Library.eBayApi.SellerProfilesManagementService {

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class BaseRequest {
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class BaseResponse {
    }

    [XmlInclude(typeof(ShippingPolicyProfile))]
    [XmlInclude(typeof(PaymentProfile))]
    [XmlInclude(typeof(ReturnPolicyProfile))]
    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class SellerProfile {
        [XmlElement(Order = 0)] public long profileId { get; set; }
        [XmlIgnore] public bool profileIdSpecified { get; set; }
        [XmlElement(Order = 1)] public string profileName { get; set; }
        [XmlElement(Order = 2)] public string profileDesc { get; set; }
        [XmlElement(Order = 3)] public int siteId { get; set; }
        [XmlIgnore] public bool siteIdSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class PaymentProfile : SellerProfile {
        [XmlElement(Order = 0)] public PaymentInfo paymentInfo { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class ReturnPolicyProfile : SellerProfile {
        [XmlElement(Order = 0)] public ReturnPolicyInfo returnPolicyInfo { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class PaymentInfo {
        [XmlElement("acceptedPaymentMethod", Order = 0)] public string[] acceptedPaymentMethod { get; set; }
        [XmlElement(Order = 1)] public bool immediatePay { get; set; }
        [XmlIgnore] public bool immediatePaySpecified { get; set; }
        [XmlElement(Order = 2)] public string paypalEmailAddress { get; set; }
        [XmlElement(Order = 3)] public string paymentInstructions { get; set; }
        [XmlElement(Order = 4)] public int daysToFullPayment { get; set; }
        [XmlIgnore] public bool daysToFullPaymentSpecified { get; set; }
        [XmlElement(Order = 5)] public DepositDetails depositDetails { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class DepositDetails {
        [XmlElement(Order = 0)] public Amount depositAmount { get; set; }
        [XmlElement(Order = 1)] public int hoursToDeposit { get; set; }
        [XmlIgnore] public bool hoursToDepositSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public partial class Amount {
        [XmlAttribute] public string currencyId { get; set; }
        [XmlText] public double Value { get; set; }
    }
}

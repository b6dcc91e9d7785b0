using System.CodeDom.Compiler;
using System.Xml.Serialization;


namespace DordaNix.Library.eBayApi.SellerProfilesManagementService
{
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public enum ProfileType
    {
        /// <remarks/>
        PAYMENT,

        /// <remarks/>
        RETURN_POLICY,

        /// <remarks/>
        SHIPPING,

        /// <remarks/>
        SHIPPING_RATE,

        /// <remarks/>
        SHIPPING_EXCLUSION,

        /// <remarks/>
        SHIPPING_DISCOUNT,

        /// <remarks/>
        BUYER_REQUIREMENTS,
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [XmlTypeAttribute(Namespace = "http://www.ebay.com/marketplace/selling/v1/services")]
    public enum IsoCurrencyCode
    {
        /// <remarks/>
        USD,

        /// <remarks/>
        CAD,

        /// <remarks/>
        GBP,

        /// <remarks/>
        DEM,

        /// <remarks/>
        AUD,

        /// <remarks/>
        JPY,

        /// <remarks/>
        EUR,

        /// <remarks/>
        FRF,

        /// <remarks/>
        ATS,

        /// <remarks/>
        BEF,

        /// <remarks/>
        CHF,

        /// <remarks/>
        CNY,

        /// <remarks/>
        CZK,

        /// <remarks/>
        DKK,

        /// <remarks/>
        ESP,

        /// <remarks/>
        FIM,

        /// <remarks/>
        GRD,

        /// <remarks/>
        HKD,

        /// <remarks/>
        HUF,

        /// <remarks/>
        IDR,

        /// <remarks/>
        IEP,

        /// <remarks/>
        ILS,

        /// <remarks/>
        ITL,

        /// <remarks/>
        NLG,

        /// <remarks/>
        NOK,

        /// <remarks/>
        NZD,

        /// <remarks/>
        PHP,

        /// <remarks/>
        PLN,

        /// <remarks/>
        PTE,

        /// <remarks/>
        RUR,

        /// <remarks/>
        SEK,

        /// <remarks/>
        SGD,

        /// <remarks/>
        THB,

        /// <remarks/>
        TWD,

        /// <remarks/>
        ZAR,

        /// <remarks/>
        INR,

        /// <remarks/>
        PEN,

        /// <remarks/>
        MYR,

        /// <remarks/>
        VND,

        /// <remarks/>
        KRW,

        /// <remarks/>
        TRY,

        /// <remarks/>
        ANG,

        /// <remarks/>
        AWG,

        /// <remarks/>
        BMD,

        /// <remarks/>
        CRC,

        /// <remarks/>
        RON,

        /// <remarks/>
        VEF,

        /// <remarks/>
        BBD,

        /// <remarks/>
        BGN,

        /// <remarks/>
        BND,

        /// <remarks/>
        BSD,

        /// <remarks/>
        COP,

        /// <remarks/>
        DOP,

        /// <remarks/>
        GTQ,

        /// <remarks/>
        KYD,

        /// <remarks/>
        MVR,

        /// <remarks/>
        QAR,

        /// <remarks/>
        SAR,

        /// <remarks/>
        TTD,

        /// <remarks/>
        UAH,

        /// <remarks/>
        UYU,

        /// <remarks/>
        XCD,

        /// <remarks/>
        XPF,

        /// <remarks/>
        JMD,

        /// <remarks/>
        RUB,

        /// <remarks/>
        BRL,

        /// <remarks/>
        CLP,

        /// <remarks/>
        MXN,

        /// <remarks/>
        HNL,

        /// <remarks/>
        NIO,

        /// <remarks/>
        BOB,

        /// <remarks/>
        PYG,
    }
}

// eBay Trading API schema types for GetAccount (urn:ebay:apis:eBLBaseComponents), in the style of the
// xsd-generated classes beside them; only the members this library uses.
using System;
using System.Xml.Serialization;

namespace DordaNix.Library
{
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public enum AccountHistorySelectionCodeType
    {
        LastInvoice, SpecifiedInvoice, BetweenSpecifiedDates, OrderId, CustomCode
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetAccountRequestType : AbstractRequestType
    {
        public AccountHistorySelectionCodeType AccountHistorySelection { get; set; }
        [XmlIgnore] public bool AccountHistorySelectionSpecified { get; set; }
        public DateTime BeginDate { get; set; }
        [XmlIgnore] public bool BeginDateSpecified { get; set; }
        public DateTime EndDate { get; set; }
        [XmlIgnore] public bool EndDateSpecified { get; set; }
        public PaginationType Pagination { get; set; }
        public bool ExcludeSummary { get; set; }
        [XmlIgnore] public bool ExcludeSummarySpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class GetAccountResponseType : AbstractResponseType
    {
        public string AccountID { get; set; }
        [XmlArrayItem("AccountEntry", IsNullable = false)] public AccountEntryType[] AccountEntries { get; set; }
        public PaginationResultType PaginationResult { get; set; }
        public bool HasMoreEntries { get; set; }
        [XmlIgnore] public bool HasMoreEntriesSpecified { get; set; }
    }

    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public partial class AccountEntryType
    {
        public string AccountDetailsEntryType { get; set; }
        public string Description { get; set; }
        public AmountType Balance { get; set; }
        public DateTime Date { get; set; }
        public AmountType GrossDetailAmount { get; set; }
        public string ItemID { get; set; }
        public string Memo { get; set; }
        public AmountType ConversionRate { get; set; }
        public AmountType NetDetailAmount { get; set; }
        public string RefNumber { get; set; }
        public decimal VATPercent { get; set; }
        [XmlIgnore] public bool VATPercentSpecified { get; set; }
        public string Title { get; set; }
        public string OrderLineItemID { get; set; }
        public string TransactionID { get; set; }
        public bool ReceivedTopRatedDiscount { get; set; }
        [XmlIgnore] public bool ReceivedTopRatedDiscountSpecified { get; set; }
        public string OrderId { get; set; }
        public bool Netted { get; set; }
    }
}

/*
 * Describes a seller's return policy profile for domestic and international returns. Each pair of
 * a bool and an Option string shares one stored value: the bool holds the state, and the string
 * property reads and writes it as text, so setting either one updates both. A string that does not
 * match the expected text sets the bool to false.
 */
namespace DordaNix.Library.Api.Responses
{
    public class eBayReturnPolicyProfileResponse
    {
        public string? eBayUserId { get; set; }
        public string? SiteId { get; set; }
        public long ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string ProfileVersion { get; set; }
        public string ProfileDesc { get; set; }
        public DateTime? DeletedDate { get; set; }
        public string[] CategoryGroupNames { get; set; }
        public string DefaultCategoryGroupName { get; set; }
        public bool IsDefault { get; set; }
        public string Description { get; set; }
        public bool AreReturnsAccepted { get; set; }
        public string ReturnsAcceptedOption {
            get
            {
                // For example, AreReturnsAccepted true reads as "ReturnsAccepted", and false reads
                // as "ReturnsNotAccepted".
                return AreReturnsAccepted ? "ReturnsAccepted" : "ReturnsNotAccepted";
            }
            set
            {
                // The comparison is exact and case-sensitive, so "returnsaccepted" or null sets
                // AreReturnsAccepted to false.
                AreReturnsAccepted = value == "ReturnsAccepted";
            }
        }

        public string RefundOption { get; set; }
        public string ReturnsWithinOption { get; set; }
        public bool ShippingCostPaidByBuyer { get; set; }
        public string ShippingCostPaidByOption {
            get
            {
                return ShippingCostPaidByBuyer ? "Buyer" : "Seller";
            }
            set
            {
                // Any value other than exactly "Buyer", including "Seller" or null, means the
                // seller pays.
                ShippingCostPaidByBuyer = value == "Buyer";
            }
        }
        public string RestockingFeeValueOption { get; set; }
        public bool AreIntlReturnsAccepted { get; set; }
        public string IntlReturnsAcceptedOption
        {
            get
            {
                return AreIntlReturnsAccepted ? "ReturnsAccepted" : "ReturnsNotAccepted";
            }
            set
            {
                // Uses the same exact match as the domestic option, applied to the international
                // flag.
                AreIntlReturnsAccepted = value == "ReturnsAccepted";
            }
        }
        public string IntlRefundOption { get; set; }
        public string IntlReturnsWithinOption { get; set; }
        public bool IntlShippingCostPaidByBuyer { get; set; }
        public string IntlShippingCostPaidByOption {
            get
            {
                return IntlShippingCostPaidByBuyer ? "Buyer" : "Seller";
            }
            set
            {
                IntlShippingCostPaidByBuyer = value == "Buyer";
            }
        }
    }
}

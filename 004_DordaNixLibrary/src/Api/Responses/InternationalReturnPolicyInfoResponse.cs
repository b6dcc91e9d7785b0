/*
 * Holds international return terms: whether returns are accepted, refund and time-limit options,
 * and whether the buyer pays shipping.
 */
namespace DordaNix.Library.Api.Responses
{
    public class InternationalReturnPolicyInfoResponse
    {
        public bool ReturnsAcceptedOption { get; set; }
        public string? RefundOption { get; set; }
        public string? ReturnsWithinOption { get; set; }
        public bool ShippingCostPaidByBuyer { get; set; }
    }
}

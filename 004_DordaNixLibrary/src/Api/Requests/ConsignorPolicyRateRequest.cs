using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class ConsignorPolicyRateRequest
    {
        public PolicyTypeEnum PolicyType { get; set; }
        public decimal PercentOrAmount { get; set; }
        public decimal? EndingSaleAmount { get; set; }
        public bool SaleAmountIncludesBuyerPaidShipping { get; set; }
        public bool ExcludeShippingIncurredFromExpenses { get; set; }
        public decimal? AdditionalAmountToChargeForPercentBasedSlabRate { get; set; }
    }
}

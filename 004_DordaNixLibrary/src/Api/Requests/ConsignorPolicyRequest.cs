using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class ConsignorPolicyRequest
    {
        public decimal? AmountToChargeForEachListing { get; set; }
        public List<ConsignorPolicyRate> ConsignorPolicyRates { get; set; }
        public string PolicyName { get; set; }
    }
}
